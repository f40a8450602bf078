/*
 * Writes a host value into a Modbus write buffer as a signed 32-bit integer, four bytes, most
 * significant first.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class HostToDeviceInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt32Converter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            int val = System.Convert.ToInt32(modbusItem.Value);
            // The shift keeps the sign bits, but the byte cast keeps only the low eight, so -2
            // (0xFFFFFFFE) is written FF FF FF FE.
            memStream.WriteByte((byte) (val >> 24));
            memStream.WriteByte((byte)(val >> 16 & 0xff));
            memStream.WriteByte((byte)(val >> 8 & 0xff));
            memStream.WriteByte((byte)(val & 0xff));
        }
        #endregion
    }
}
