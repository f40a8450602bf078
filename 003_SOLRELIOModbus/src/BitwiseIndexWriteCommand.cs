/*
 * Changes one bit of a Modbus register by reading it, changing it and writing it back. The bit
 * item's definition leads through its "DataItem" element to the register's definition. That
 * register is read through the data source, its bytes are folded into an int, and the bit is set
 * or cleared. The whole int is then written back with the same context. Until the write reports,
 * the result carries code 5100; a ConfigurationException sets the result and diagnostic from the
 * exception.
 */
namespace SOLRELIO.Modbus
{
    using System;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;

    /// <summary>
    /// Writes single bits of a Modbus register: the register named by the item's "DataItem"
    /// element is read, the bit at BitPosition set or cleared from the boolean value, and the
    /// register written back whole (the counterpart of BitwiseIndexReadCommand).
    /// </summary>
    public class BitwiseIndexWriteCommand : WriteCommand
    {
        public BitwiseIndexWriteCommand(IModbusDataSource dataSource) : base(dataSource)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            // On each early return the result keeps code 5100; only the register write or a caught
            // ConfigurationException replaces it.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 5100);
            diagnosticInfo = new DiagnosticInfo(5100);
            try
            {
                BitIndexCommandDefinition bitIndexDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitIndexCommandDefinition;
                if (bitIndexDefinition == null)
                {
                    Log.Error(string.Format("BitwiseIndexWriteCommand::Write: BitIndexCommandDefinition is not found for {0}", itemToWrite.Name));
                    return statusCode;
                }
                ElementDefinition relationalItem = bitIndexDefinition.GetElement("DataItem") as ElementDefinition;
                ModbusCommandDefinition registerDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(relationalItem.Value);

                ModbusItemValueResult registerValue = null;
                statusCode = this._DataSource.Read(context, new ModbusItem(registerDefinition), out registerValue, out diagnosticInfo);
                // The read's status is returned as it is, so a good read that gave no value also
                // ends here without writing, with the result still at 5100.
                if (!StatusCode.IsGood(statusCode) || registerValue.Value == null)
                {
                    Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Read of {0} before write is failed.", registerDefinition.Name));
                    return statusCode;
                }

                int value = 0;
                // Folds the bytes high byte first, so the bytes {0x12, 0x34} give 0x1234.
                foreach (byte registerByte in (byte[])registerValue.Value)
                {
                    value = (value << 8) | registerByte;
                }
                // BitPosition counts from the least significant bit of the folded value: with
                // BitPosition 3 the mask is 0x0008, so true turns 0x1234 into 0x123C and false
                // leaves it 0x1234.
                int mask = 1 << bitIndexDefinition.BitPosition;
                value = Convert.ToBoolean(itemToWrite.Value) ? (value | mask) : (value & ~mask);

                ModbusItemResult modbusResult = null;
                statusCode = this._DataSource.Write(context, new ModbusItemValue(registerDefinition, value), out modbusResult, out diagnosticInfo);
                // The item's result takes the register write's status, and the method returns the
                // status of that write call.
                result.StatusCode = modbusResult.StatusCode;
            }
            catch (ConfigurationException ce)
            {
                Log.Error("Configuration Exception in Write", ce);
                result.StatusCode = ce.StatusCode;
                diagnosticInfo = ce.DiagnosticInfo;
            }
            return statusCode;
        }
    }
}
