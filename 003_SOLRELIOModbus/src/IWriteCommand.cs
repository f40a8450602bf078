using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Writes one named item.
    /// </summary>
    public interface IWriteCommand
    {
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo);
    }
}
