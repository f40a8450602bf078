/*
 * Writes an indexed item as two register writes found through a chain of configuration lookups.
 * The item's IndexCommandDefinition names a DataItem, and that command's ReadItem and WriteItem
 * elements name two further register definitions. The configured Index goes to the WriteItem
 * register and the item's own value to the ReadItem register. statusCode, result and
 * diagnosticInfo describe the last write that ran, or the ConfigurationException if a lookup
 * throws.
 */
namespace SOLRELIO.Modbus
{
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;

    /// <summary>
    /// This class used for indexed data items write operation
    /// It first wrote the index value to the Index register
    /// then it writes the actual value to the main register
    /// </summary>
    public class IndexedWriteCommand : WriteCommand
    {
        public IndexedWriteCommand(IModbusDataSource dataSource) : base(dataSource)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Good;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 5100);
            diagnosticInfo = new DiagnosticInfo(5100);

            try
            {
                IndexCommandDefinition indexedItem = this._DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as IndexCommandDefinition;
                ElementDefinition relationalItem = indexedItem.GetElement("DataItem") as ElementDefinition;
                ModbusCommandDefinition modbusCommand = this._DataSource.ModbusConfiguration.GetDataItemDefinition(relationalItem.Value);
                ElementDefinition modbusItemToRead = modbusCommand.GetElement("ReadItem") as ElementDefinition;
                ElementDefinition modbusItemToWrite = modbusCommand.GetElement("WriteItem") as ElementDefinition;
                ModbusCommandDefinition modbusCommandToRead = this._DataSource.ModbusConfiguration.GetDataItemDefinition(modbusItemToRead.Value);
                ModbusCommandDefinition modbusCommandToWrite = this._DataSource.ModbusConfiguration.GetDataItemDefinition(modbusItemToWrite.Value);

                ModbusItemResult modbusResult = null;

                //Write the index value first
                ModbusItemValue modbusCommandIndex = new ModbusItemValue(modbusCommandToWrite, indexedItem.Index);
                statusCode = this._DataSource.Write(context, modbusCommandIndex, out modbusResult, out diagnosticInfo);
                result.StatusCode = modbusResult.StatusCode;

                // The check uses the status inside modbusResult, not the returned statusCode. When
                // it is not Good, the value is never written and the index write's outcome is
                // returned.
                if (StatusCode.IsGood(modbusResult.StatusCode))
                {
                    //Write the actual value next
                    ModbusItemValue modbusCommand1 = new ModbusItemValue(modbusCommandToRead, itemToWrite.Value);
                    // The value goes to the register named by ReadItem, and this write's outcome
                    // replaces the index write's in all three outputs.
                    statusCode = this._DataSource.Write(context, modbusCommand1, out modbusResult, out diagnosticInfo);
                    result.StatusCode = modbusResult.StatusCode;

                }
            }
            catch (ConfigurationException ce)
            {
                Log.Error("Configuration Exception in Write", ce);
                result.StatusCode = ce.StatusCode;
                statusCode = ce.StatusCode;
                diagnosticInfo = ce.DiagnosticInfo;
            }

            return statusCode;
        }
    }
}
