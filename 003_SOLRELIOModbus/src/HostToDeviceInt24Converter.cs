using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A 24-bit value, high byte first, in two registers whose last byte is 0 (the device-to-host converter reads the first three).
    /// </summary>
    public class HostToDeviceInt24Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt24Converter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            int val = System.Convert.ToInt32(modbusItem.Value);
            memStream.WriteByte((byte)(val >> 16 & 0xff));
            memStream.WriteByte((byte)(val >> 8 & 0xff));
            memStream.WriteByte((byte)(val & 0xff));
            memStream.WriteByte((byte)0x00);
        }
        #endregion
    }
}
