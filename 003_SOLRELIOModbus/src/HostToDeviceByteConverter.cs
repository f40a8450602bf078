using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// One byte in the high byte of its register (where the device-to-host converter reads it), the low byte 0.
    /// </summary>
    public class HostToDeviceByteConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceByteConverter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            byte val = System.Convert.ToByte(modbusItem.Value);
            memStream.WriteByte(val);
            memStream.WriteByte((byte)0x00);
        }
        #endregion
    }
}
