/*
 * Turns single bits of Modbus registers into boolean item values. GetReadCommandParameters maps
 * each requested item through its DataItem element to the register holding it, and rebuilds
 * _ReadCommandParameters with one ModbusItem per distinct register. Read takes the register
 * results from _modbusItemResultCollection, which it does not fill itself, and extracts each
 * item's configured bit. GetReadCommandParameters has to run for the same items before Read, and
 * the register results must be in place by then, or items come back Bad.
 */
namespace SOLRELIO.Modbus
{
    using System;
    using System.Collections;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;

    /// <summary>
    /// Reads single bits of a Modbus register and returns them as boolean values.
    /// </summary>
    public class BitwiseIndexReadCommand : ReadCommand
    {
        public BitwiseIndexReadCommand(IModbusDataSource dataSource)
            :
            base(dataSource)
        {
            this._DataSource = dataSource;
        }

        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The list is rebuilt on every call, so it holds only registers for the latest items.
            this._ReadCommandParameters.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
                    ModbusCommandDefinition bitwiseIndexDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as ModbusCommandDefinition;

                    // Items with missing or unusable configuration are logged and skipped, so the
                    // returned list can be shorter than itemsToRead, or empty.
                    if (bitwiseIndexDefinition == null)
                    {
                        Log.Error(string.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusBitIndexDataItemDefinition is not found for {0}", item.Name));
                        continue;
                    }

                    SOLRELIO.Configuration.ElementDefinition relationalItem = bitwiseIndexDefinition.GetElement("DataItem") as ElementDefinition;

                    if (relationalItem == null || string.IsNullOrEmpty(relationalItem.Value))
                    {
                        Log.Error(string.Format("BitwiseIBitwiseIndexReadCommand::GetModbusItemCollection: Element definition not found for {0}", item.Name));
                        continue;
                    }

                    ModbusCommandDefinition modbusCommandDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(relationalItem.Value) as ModbusCommandDefinition;

                    if (modbusCommandDefinition == null)
                    {
                        Log.Error(string.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusDataItemDefinition not found for {0}", relationalItem.Value));
                        continue;
                    }

                    ModbusItem modbusItem = new ModbusItem(modbusCommandDefinition);

                    // Two bit items in the same register add that register once.
                    if (this._ReadCommandParameters.Find(p => p.Tag == modbusItem.Tag) == null)
                    {
                        this._ReadCommandParameters.Add(modbusItem);
                    }
                }
                catch (ConfigurationException ce)
                {
                    // A ConfigurationException skips only the current item.
                    Log.Error("Problem to Read Command Parameters :", ce);
                    continue;
                }
            }

            return this._ReadCommandParameters;
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode result = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (Item item in itemsToRead)
            {
                // Every item starts Bad. The finally block adds value and diagnosticInfo even when
                // the try body leaves through continue or the catch, so both collections get one
                // entry per item, in itemsToRead order.
                ItemValueResult value = new ItemValueResult
                {
                    StatusCode = StatusCode.Bad.Code
                };

                DiagnosticInfo diagnosticInfo = new DiagnosticInfo
                {
                    StatusCode = StatusCode.Bad
                };

                try
                {
                    BitIndexCommandDefinition bitIndexDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as BitIndexCommandDefinition;

                    if (bitIndexDefinition == null)
                    {
                        Log.Error(string.Format("BitwiseIndexReadCommand::Read: ModbusBitIndexCommandDefinition is not found for {0}", item.Name));
                        continue;
                    }

                    ElementDefinition relationalItem = bitIndexDefinition.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        Log.Error(string.Format("BitwiseIndexReadCommand::Read: ElementDefinition is not found for {0}", item.Name));
                        continue;
                    }

                    // The register must be one chosen by GetReadCommandParameters; its result is
                    // then matched by name in _modbusItemResultCollection.
                    ModbusItem commandParameter = this._ReadCommandParameters.Find(p => p.Tag.Name == relationalItem.Value);

                    if (commandParameter != null)
                    {
                        ModbusItemValueResult modbusValue = this._modbusItemResultCollection.Where(MC => MC.Tag.Name == relationalItem.Value).FirstOrDefault();

                        if (modbusValue == null)
                        {
                            Log.Error(string.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                            continue;
                        }

                        // The item takes the register's status, so a bad register read marks the
                        // item, and the whole Read, as Bad even when a bit can still be extracted.
                        diagnosticInfo.StatusCode = modbusValue.StatusCode;

                        value.Name = item.Name;
                        value.Timestamp = DateTime.Now;
                        value.TimestampSpecified = true;
                        value.QualitySpecified = false;
                        value.StatusCode = modbusValue.StatusCode;

                        int? Value = this.GetBitValue(modbusValue, bitIndexDefinition.BitPosition);

                        // A null register value leaves value.Value unset, while the status still
                        // comes from the register.
                        if (Value.HasValue)
                        {
                            value.Value = Convert.ToBoolean(Value);
                        }

                    }

                    else
                    {
                        Log.Error(string.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                    }
                }
                catch (ConfigurationException ce)
                {
                    Log.Error("Failed to Read", ce);
                }
                finally
                {
                    values.Add(value);
                    diagnosticInfoCollection.Add(diagnosticInfo);

                    // A single item that is not Good makes Read return Bad; the other items keep
                    // their own values and statuses.
                    if (diagnosticInfo.StatusCode.Code != StatusCode.Good.Code)
                    {
                        result = StatusCode.Bad;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Register bytes arrive most significant first, so they are reversed before building the
        /// BitArray, which makes index 0 the least significant bit of the register. For bytes
        /// {0x00, 0x04} the reversed array is {0x04, 0x00}, and index 2 gives 1. index must be
        /// below 8 times the byte count. Returns null only when the result holds no value.
        /// </summary>
        private int? GetBitValue(ModbusItemValueResult valueResult, int index)
        {
            int? value = default(int?);

            if (valueResult.Value == null)
            {
                Log.Error(string.Format("BitwiseIndexReadCommand::GetBitValue: {0} is Null", valueResult.Tag.Name));
            }
            else
            {
                byte[] val = valueResult.Value as byte[];
                var bitArray = new BitArray(val.Reverse().ToArray());

                value = Convert.ToInt16(bitArray.Get(index));
            }

            return value;
        }
    }
}
