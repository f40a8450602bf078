/*
 * Writes a host value into a Modbus write buffer as ASCII text, padding with zero bytes up to the
 * item's Tag.Length.
 */
using System;
using System.Text;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class HostToDeviceStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {       

        public HostToDeviceStringConverter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

            // ASCIIEncoding gives one byte per character and turns each character outside 0–127
            // into '?'.
            Byte[] retBytes = encoding.GetBytes(System.Convert.ToString(modbusItem.Value));

            memStream.Write(retBytes, 0, retBytes.Length);

            // This step only pads, and text longer than Tag.Length is written in full; "AB" with
            // Tag.Length 4 gives 41 42 00 00.
            if (retBytes.Length < modbusItem.Tag.Length)
            {
                for (int i = retBytes.Length; i < modbusItem.Tag.Length; i++)
                    memStream.WriteByte((byte)0x00);
            }
        }
        #endregion
    }
}
