using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Writes an item's host value to the stream as the device's register or coil bytes.
    /// </summary>
    public interface IHostToDeviceConverter
    {
        void Initialize();

        void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream);
    }
}
