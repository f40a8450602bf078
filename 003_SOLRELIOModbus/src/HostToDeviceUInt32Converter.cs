/*
 * Writes a host value into a Modbus write buffer as an unsigned 32-bit integer, four bytes, most
 * significant first.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class HostToDeviceUInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceUInt32Converter(IModbusDataSource dataSource) : base(dataSource) {}
        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            UInt32 val = System.Convert.ToUInt32(modbusItem.Value);
            // The shifts take the bytes from high to low, so 65536 (0x00010000) is written 00 01
            // 00 00.
            memStream.WriteByte((byte) (val >> 24 & 0xff));
            memStream.WriteByte((byte) (val >> 16 & 0xff));
            memStream.WriteByte((byte) (val >> 8  & 0xff));
            memStream.WriteByte((byte) (val       & 0xff));
        }
        #endregion
    }
}
