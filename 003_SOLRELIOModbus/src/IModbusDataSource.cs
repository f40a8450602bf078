using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A Modbus data source as its commands, converters and frame builders use it: the device
    /// configuration, the handlers registered from it and the register-level read and write.
    /// </summary>
    public interface IModbusDataSource : IDataSource
    {
        IModbusDeviceConfiguration ModbusConfiguration { get; }

        string ConfigurationPath { get; set; }

        NamedProperties ConnectionProperties { get; set; }

        int Address { get; set; }

        void Initialize();

        IHostToDeviceConverter GetHostToDeviceConvertor(string name);

        IDeviceToHostConverter GetDeviceToHostConvertor(string name);

        StatusCode Read(OperationContext context, ModbusItem item, out ModbusItemValueResult result, out DiagnosticInfo diagnosticInfo);

        StatusCode Read(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);

        StatusCode Write(OperationContext context, ModbusItemValue item, out ModbusItemResult result, out DiagnosticInfo info);
    }
}
