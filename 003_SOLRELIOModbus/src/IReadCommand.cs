using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Reads named items: it names the registers it needs, takes their values once they are read
    /// and turns them into the items' values.
    /// </summary>
    public interface IReadCommand
    {
        ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead);

        void SetReadResult(ModbusItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection);

        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
    }
}
