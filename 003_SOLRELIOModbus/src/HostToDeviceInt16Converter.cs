/*
 * Writes a 16-bit signed item value as one register, high byte first; a value outside the short
 * range makes Convert.ToInt16 throw.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A 16-bit signed value, high byte first.
    /// </summary>
    public class HostToDeviceInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceInt16Converter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            short val = System.Convert.ToInt16(modbusItem.Value);
            // For -2 (0xFFFE) this writes FF and then FE.
            memStream.WriteByte((byte)(val >> 8 & 0xff));
            memStream.WriteByte((byte)(val & 0xff));
        }
        #endregion
    }
}
