using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A coil state as write single coil sends it: FF 00 for on, 00 00 for off.
    /// </summary>
    public class HostToDeviceBoolConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceBoolConverter(IModbusDataSource dataSource) : base(dataSource) { }

        #region IHostToDeviceConverter Members
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        {
            bool on = System.Convert.ToBoolean(modbusItem.Value);
            memStream.WriteByte((byte)(on ? 0xFF : 0x00));
            memStream.WriteByte((byte)0x00);
        }
        #endregion
    }
}
