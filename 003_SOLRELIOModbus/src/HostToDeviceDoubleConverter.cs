/*
 * Writes a host value into a Modbus write buffer as an 8-byte IEEE 754 double, most significant
 * byte first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Convert a .NET double to a Modbus 64bit Double
    /// </summary>
    public class HostToDeviceDoubleConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceDoubleConverter(IModbusDataSource dataSource) : base (dataSource) { }


        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            byte[] getBytes = BitConverter.GetBytes(System.Convert.ToDouble(modbusItem.Value));

            // BitConverter gives the host's byte order, and on a little-endian host the reverse
            // makes it big endian: 1.0, held as 00 00 00 00 00 00 F0 3F, is written 3F F0 00 00 00
            // 00 00 00.
            Array.Reverse(getBytes);

            foreach (byte b in getBytes)
                memStream.WriteByte(b);       
        }
        #endregion
    }
}
