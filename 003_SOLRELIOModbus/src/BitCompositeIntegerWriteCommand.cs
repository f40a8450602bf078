/*
 * Writes an integer item by spreading its bits over single bits of one or more Modbus registers,
 * keeping every other bit of those registers unchanged. Write first gets the distinct registers
 * named by the item's configuration from GetModbusItemCollection and reads them all. It then walks
 * the OrExprDefinition children and their BitEqualExpressionDefinition children in order, and each
 * definition takes the next bit of the input value. Changed register values are collected locally
 * and written back only after every bit is placed, so a missing read result stops the call before
 * any register is written.
 */
namespace SOLRELIO.Modbus
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;

    public class BitCompositeIntegerWriteCommand : CompositeIntegerWriteCommand
    {
        public BitCompositeIntegerWriteCommand(IModbusDataSource dataSource)
        : base(dataSource)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            // result and diagnosticInfo start with code 5100, and result keeps it on every early
            // return, because only the write loop and the ConfigurationException handler change
            // it.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 5100);
            diagnosticInfo = new DiagnosticInfo(5100);
            ItemValueResultCollection values = new ItemValueResultCollection();
            ModbusItemResult modbusResult = null;

            try
            {
                ModbusItemCollection modbusCommandToRead = this.GetModbusItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection modbusRDiagnosticInfoCollection = null;
                ModbusItemValueResultCollection modbusItemResultCollection = null;

                // The registers are read before anything changes, so bits not named in the
                // definition are written back with the values they already hold.
                statusCode = this._DataSource.Read(context, modbusCommandToRead, out modbusItemResultCollection, out modbusRDiagnosticInfoCollection);

                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("BitCompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return statusCode;
                }

                //It converts the input integer value in to a byte array.
                byte[] bytedata = BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value));

                //Converted byte array is then used to create the BitArray object.
                BitArray arr = new BitArray(bytedata);
                // counter walks arr in step with the bit definitions: the first
                // BitEqualExpressionDefinition gets bit 0 of arr, the next gets bit 1, and so on,
                // up to the 32 bits of the Int32. On a little-endian machine an input of 5 makes
                // the first and third definitions set their register bit and the second clear it.
                int counter = 0;
                // Holds one ModbusItemValue per register, so several bits in the same register
                // build up in one value and that register is written once.
                List<ModbusItemValue> modbusItemValues = new List<ModbusItemValue>();

                // The item's definition must be a BitCompositeIntegerCommandDefinition here; any
                // other type returns Bad after the read has run and before anything is written.
                BitCompositeIntegerCommandDefinition commandDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitCompositeIntegerCommandDefinition;

                if (commandDefinition == null)
                {
                    Log.Error(string.Format("BitCompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }

                foreach (OrExprDefinition orExprDefinition in commandDefinition.Children)
                {
                    foreach (BitEqualExpressionDefinition bitItemDefinition in orExprDefinition.Children)
                    {
                        ModbusCommandDefinition modbusCommandDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);
                        // A register already in the list is reused, so this bit is applied on top
                        // of earlier changes and not on a fresh copy of the read value.
                        ModbusItemValue modbusItem = modbusItemValues.Where(I => I.Tag.Name == bitItemDefinition.Register).FirstOrDefault();

                        if (modbusItem == null)
                        {
                            modbusItem = new ModbusItemValue(modbusCommandDefinition);
                            modbusItemValues.Add(modbusItem);

                            // A register's first use seeds its value from the read result with the
                            // same tag name.
                            ModbusItemValueResult modbusItemResult = modbusItemResultCollection.Where(RC => RC.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
                            if (modbusItemResult == null)
                            {
                                Log.Error(string.Format("BitCompositeIntegerWriteCommand::Write: Register {0} was not read for {1}.", bitItemDefinition.Register, itemToWrite.Name));
                                return StatusCode.Bad;
                            }

                            byte[] returnValue = modbusItemResult.Value as byte[];
                            modbusItem.Value = this.ConvertToInteger(returnValue);
                        }

                        // setbit has only the configured bit set. With Index 0 and a register
                        // value of 258, an input bit of 1 gives 258 | 1 = 259, and an input bit of
                        // 0 gives 258 & ~1 = 258.
                        int setbit = 1 << bitItemDefinition.Index;
                        int resultValue = Convert.ToInt32(modbusItem.Value);
                        modbusItem.Value = Convert.ToBoolean(arr.Get(counter)) == true ? (resultValue | setbit) : (resultValue & ~setbit);
                        counter++;
                    }
                }

                // Every register is written; statusCode and result report the first failed write,
                // or the last register written when all succeed.
                foreach (ModbusItemValue item in modbusItemValues)
                {
                    // Each write replaces diagnosticInfo, so it ends as the diagnostic of the last
                    // register written.
                    StatusCode writeStatus = this._DataSource.Write(context, item, out modbusResult, out diagnosticInfo);
                    if (StatusCode.IsGood(statusCode))
                    {
                        statusCode = writeStatus;
                        result.StatusCode = modbusResult.StatusCode;
                    }
                }

                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("BitCompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
                }
            }
            catch (ConfigurationException ce)
            {
                // A ConfigurationException from any lookup puts the exception's status into both
                // result and the return value, and its diagnostic into diagnosticInfo.
                Log.Error("BitCompositeIntegerWriteCommand::Write Item {0} is failed" + itemToWrite.Name, ce);
                result.StatusCode = ce.StatusCode;
                statusCode = ce.StatusCode;
                diagnosticInfo = ce.DiagnosticInfo;
            }

            return statusCode;
        }

        /// <summary>
        /// Collects the distinct registers named by the item's bit definitions, compared by Tag, so
        /// each register is read once even when several bits live in it. A register with no
        /// definition is logged and left out. A ConfigurationException for one bit is recorded in
        /// the single ItemValueResult and in diagnosticInfo, and the loop goes on with the next
        /// bit. values gets exactly one entry, carrying the item's client and server handles.
        /// </summary>
        private ModbusItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            ModbusItemCollection modbusItems = new ModbusItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            ModbusCommandDefinition commandDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(itemToRead.Name);

            var result = new ItemValueResult(new ItemIdentifier(itemToRead.Name), 0);
            DiagnosticInfo diagItemInfo = new DiagnosticInfo(0);

            result.ClientHandle = itemToRead.ClientHandle;
            result.ServerHandle = itemToRead.ServerHandle;

            foreach (OrExprDefinition orExprDefinition in commandDefinition.GetChildren())
            {
                foreach (BitEqualExpressionDefinition bitItemDefinition in orExprDefinition.GetChildren())
                {
                    try
                    {
                        ModbusCommandDefinition modbusCommandDefinition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);

                        if (modbusCommandDefinition != null)
                        {
                            ModbusItem modbusItem = new ModbusItem(modbusCommandDefinition);

                            if (modbusItems.Find(p => p.Tag == modbusItem.Tag) == null)
                            {
                                modbusItems.Add(modbusItem);
                            }
                        }

                        else
                        {
                            Log.Debug(string.Format("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", bitItemDefinition.Register));
                        }
                    }
                    catch (ConfigurationException ce)
                    {
                        Log.Error("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} " + bitItemDefinition.Register, ce);
                        result.StatusCode = ce.StatusCode;
                        diagItemInfo = ce.DiagnosticInfo;
                    }
                }
            }

            values.Add(result);
            diagnosticInfo = diagItemInfo;

            return modbusItems;
        }

        /// <summary>
        /// Packs the bytes most significant first, so {0x01, 0x02} gives 0x0102 = 258. Each byte
        /// shifts the earlier ones 8 bits left, so with more than four bytes only the last four
        /// remain.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            int result = 0;
            for (int i = 0; i < data.Count(); i++)
            {
                result <<= 8;
                result |= data[i];
            }

            return result;
        }
    }
}
