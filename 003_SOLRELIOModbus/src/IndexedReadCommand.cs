/*
 * Reads items whose value is reached through an index. For each item it resolves a chain of
 * definitions: the item's index command names a DataItem definition, and that definition names
 * ReadItem and WriteItem definitions. It writes the index to the write definition, and only if
 * that write succeeds does it read the read definition. The read bytes are then converted to a
 * host value with the read definition's DeviceToHostConverter. The single-item overload wraps its
 * item in a collection and delegates to the collection overload.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DataAccess;
using SOLRELIO.Util;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.Modbus
{
    public class IndexedReadCommand : ReadCommand
    {
        public IndexedReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        { }

        /// <summary>
        /// ReadsTheItem
        /// </summary>
        /// <param name="context">Operation Context</param>
        /// <param name="itemToRead">Dictionary of id and item to be Read</param>
        /// <param name="result">the result.</param>
        /// <param name="diagnosticInfo">Output the Diagnostic Information</param>
        /// <returns>Status</returns>
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.Item itemToRead,
            out SOLRELIO.Data.ItemValueResult result,
            out DiagnosticInfo diagnosticInfo)
        {
            var status = StatusCode.Bad;
            SOLRELIO.Data.ItemValueResultCollection Results = null;
            DiagnosticInfoCollection DiagnosticInfoColl = null;
            var ItemColl = new SOLRELIO.Data.ItemCollection();
            ItemColl.Add(itemToRead);
            status = Read(context, ItemColl, out Results, out DiagnosticInfoColl);

            // The collection overload adds exactly one result and one diagnostic per input item,
            // so index 0 is the entry for the one item passed in.
            result = Results.ElementAt(0);
            diagnosticInfo = DiagnosticInfoColl.ElementAt(0);
            return status;
        }

        /// <summary>
        /// Reads the items from the dictionary
        /// </summary>
        /// <param name="context">Operation Context</param>
        /// <param name="itemsToRead">Dictionary of id and item to be Read</param>
        /// <param name="values">Successfully Read values</param>
        /// <param name="diagnosticInfoCollection">Output the Diagnostic Information</param>
        /// <returns>Status</returns>
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead,
            out SOLRELIO.Data.ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            var status = StatusCode.Bad;
            values = new SOLRELIO.Data.ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (SOLRELIO.Data.Item CurrItem in itemsToRead)
            {
                // Each result starts with code 5100 and keeps it if no later step overwrites it,
                // such as when the DataItem element is missing.
                var diagnosticInfo = new DiagnosticInfo(5100);
                var result = new SOLRELIO.Data.ItemValueResult(new SOLRELIO.Data.ItemIdentifier(CurrItem.Name), 5100);
                result.ClientHandle = CurrItem.ClientHandle;
                result.ServerHandle = CurrItem.ServerHandle;
                try
                {
                    // The item's name must resolve to an IndexCommandDefinition, whose Index is
                    // the value that is written before the read.
                    var IndexCommand = this._DataSource.ModbusConfiguration.GetDataItemDefinition(CurrItem.Name) as IndexCommandDefinition;
                    var DataItemElement = IndexCommand.GetElement("DataItem") as ElementDefinition;
                    // A missing DataItem element is only traced, and the item is skipped with its
                    // initial code still in place.
                    if(DataItemElement == null)
                    {
                        Tracing.Error(CurrItem.Name );
                    }
                    if (DataItemElement != null)
                    {
                        //Step 1: Get the Command Definition for ElementDefinition
                        var EnumCommand = this._DataSource.ModbusConfiguration.GetDataItemDefinition(DataItemElement.Value);

                        var ReadItemElement = EnumCommand.GetElement("ReadItem") as ElementDefinition;
                        var WriteItemElement = EnumCommand.GetElement("WriteItem") as ElementDefinition;
                        //Step 2: Get The ItemDefinition for Read Item Element and Write Element
                        var ReadCommand = this._DataSource.ModbusConfiguration.GetDataItemDefinition(ReadItemElement.Value);
                        var WriteCommand = this._DataSource.ModbusConfiguration.GetDataItemDefinition(WriteItemElement.Value);

                        //Step 3 : Write the Register No
                        var WriteItem = new ModbusItemValue(WriteCommand, IndexCommand.Index);

                        //Step 4 : Write the value to the item
                        ModbusItemResult ModbusWriteResult = null;
                        // The write selects the index on the device, so the read below returns the
                        // value for that index.
                        status =this._DataSource.Write(context, WriteItem, out ModbusWriteResult, out diagnosticInfo);

                        result.StatusCode = ModbusWriteResult.StatusCode;
                        // The read is attempted only after a good write; if the write fails, the
                        // result carries the write's status and has no value.
                        if (StatusCode.IsGood(result.StatusCode))
                        {
                            ModbusItemValueResult ModbusReadResult = null;
                            //Step 5 : Read the Value from the item
                            status = this._DataSource.Read(context, new ModbusItem(ReadCommand), out ModbusReadResult, out diagnosticInfo);

                            // The timestamp is the local time taken after the read attempt, and
                            // quality is marked as not specified.
                            result.Timestamp = System.DateTime.Now;
                            result.TimestampSpecified = true;
                            result.QualitySpecified = false;
                            // If the data source gives back no read result, the result keeps the
                            // write's status code.
                            if (ModbusReadResult != null)
                            {
                                result.StatusCode = ModbusReadResult.StatusCode;
                                // Only a byte array payload is converted; any other payload type
                                // leaves the value null.
                                var Data = ModbusReadResult.Value == null ? null : ModbusReadResult.Value as byte[];
                                result.Value = Data != null ? GetHostValue(Data, ReadCommand.DeviceToHostConverter) : null;
                            }
                        }
                    }
                }
                catch (ConfigurationException CE)
                {
                    // Only ConfigurationException is handled here; the result takes its status
                    // code and diagnostic, and the loop goes on to the next item.
                    Tracing.Error("Error while Configuring", CE);
                    result.StatusCode = CE.StatusCode;
                    diagnosticInfo = CE.DiagnosticInfo;
                }

                // Results and diagnostics are appended in the same order, so a given index refers
                // to the same item in both collections.
                values.Add(result);
                diagnosticInfoCollection.Add(diagnosticInfo);
            }
            // The returned status comes from the last data-source call made for the last item;
            // per-item outcomes live in the values collection.
            return status;
        }
    }

}
