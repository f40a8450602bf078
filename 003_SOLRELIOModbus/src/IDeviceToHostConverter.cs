using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Turns the device's register or coil bytes in the stream into the item's host value.
    /// </summary>
    public interface IDeviceToHostConverter
    {
        void Initialize();

        void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem);
    }
}
