using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class HostToDeviceUInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceUInt16Converter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            // A value that does not convert is passed on, so the write fails and nothing is sent.
            try
            {
                // Modbus registers are stored in big endian format ... hoowerver .... x86 is little endian
                // ignore the shorts (16bit) lower byte .... do the most significant byte first then the 
                // lower byte 

                UInt16 val = System.Convert.ToUInt16(modbusItem.Value);
                // The high byte goes first, so 0x1234 is written as 12 34, the big-endian register
                // layout.
                memStream.WriteByte((byte)(val >> 8 & 0xff));
                memStream.WriteByte((byte)(val & 0xff));

            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion
    }
}
