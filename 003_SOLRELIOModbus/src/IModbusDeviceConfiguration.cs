using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The Modbus configuration of a device: its sections, data items and tasks.
    /// </summary>
    public interface IModbusDeviceConfiguration
    {
        bool Load(string configurationPath);

        void Initialize();

        Section GetSection(string name);

        ModbusCommandDefinition GetDataItemDefinition(string name);

        TaskDefinition GetTaskDefinition(string taskName);
    }
}
