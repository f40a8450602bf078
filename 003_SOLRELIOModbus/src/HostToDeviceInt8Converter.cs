using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The value in the item's length of bytes, high byte first (as the device-to-host converter folds them), padded with 0 to whole registers.
    /// </summary>
    public class HostToDeviceInt8Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt8Converter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            int val = System.Convert.ToInt32(modbusItem.Value);
            int length = Math.Max(1, modbusItem.Tag.Length);
            for (int i = length - 1; i >= 0; i--)
            {
                memStream.WriteByte((byte)(i < 4 ? val >> (8 * i) & 0xff : 0));
            }
            if (length % 2 != 0)
            {
                memStream.WriteByte((byte)0x00);
            }
        }
        #endregion
    }
}
