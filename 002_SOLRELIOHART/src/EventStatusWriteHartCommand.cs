/*
 * Writes single bits of packed HART status groups, then sends the command. For each written item
 * that names a bit in the extended reply definitions, the group that owns it is found in the reply
 * definitions and read once through the data source. The bit is then set or cleared in a per-call
 * dictionary, so several bits in one group merge into one value. Request parameters are built from
 * the command definition: fixed values, directly written items, merged groups, and any remaining
 * names fetched in one batched read. Response slots come from the reply definitions before
 * ExecuteCommand runs, and the single-item overload wraps the collection form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class EventStatusWriteHartCommand : HartCommand
    {
        /// <summary>
        /// This request parameter is always sent with its defined value, even when that value is
        /// null.
        /// </summary>
        private readonly string TRANSACTION_COMMAND_NUMBER_PARAM = "TransactionCommandNumber";

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusWriteHartCommand"/> class.
        /// </summary>
        public EventStatusWriteHartCommand()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusWriteHartCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="config">HART configuration tag object.</param>
        /// <param name="channel">HART I/O manager channel.</param>
        public EventStatusWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config,
            IChannel channel)
            : base(dataSource, tag, config, channel)
        {

        }

        #endregion

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode result = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            // Maps a group name to its merged Int64 value. Only the first item of a group triggers
            // a read; later items in the same group change the stored value. For example, setting
            // bits 0 and 2 on a read value of 0x10 gives 0x11 and then 0x15.
            Dictionary<string, object> dataDic = new Dictionary<string, object>();

            diagnosticInfo = null;

            #region client parameters

            foreach (ItemValue itemToWrite in itemsToWrite)
            {
                // One result per written item is added in input order, whether or not the item
                // names a known bit, and the entries are not updated afterwards.
                ItemResult resultTemp = new ItemResult(new ItemIdentifier(itemToWrite.Name));
                resultCollection.Add(resultTemp);

                // Items missing from the extended reply, or whose group has no reply definition,
                // are skipped without error.
                HartParameterTag parameterTag = _Tag.ExtendedReply.Find(itemToWrite.Name);
                if (parameterTag != null)
                {
                    HartParameterTag groupTag = _Tag.Reply.Find(parameterTag.Group);

                    if (groupTag != null)
                    {
                        if (!dataDic.ContainsKey(groupTag.Name))
                        {
                            ItemValueResultCollection values = null;
                            DiagnosticInfoCollection diagnostics = null;

                            ItemCollection itemsToRead = new ItemCollection();
                            itemsToRead.Add(new Item(groupTag.Name));

                            // If this read fails the write stops with the read's status. If it
                            // returns no value for the group, the group is left out of dataDic
                            // and the bit change is dropped.
                            result = this._HartDataSource.Read(context, itemsToRead, out values, out diagnostics);
                            if (StatusCode.IsGood(result))
                            {
                                if (values.Contains(groupTag.Name))
                                {

                                    // The bit position comes from the tag's Index, so Index 3
                                    // gives mask 0x08. A written value of zero clears that bit
                                    // with AND NOT, and any other value sets it with OR. Values
                                    // outside the Int16 range make Convert throw.
                                    int writeValue = 0x01 << parameterTag.Index;
                                    if (Convert.ToInt16(itemToWrite.Value) == 0)
                                    {
                                        dataDic.Add(groupTag.Name, (Convert.ToInt64(values[groupTag.Name].Value)) & ~writeValue);
                                    }
                                    else
                                    {
                                        dataDic.Add(groupTag.Name, Convert.ToInt64(values[groupTag.Name].Value) | writeValue);
                                    }
                                }
                            }
                            else
                            {
                                return result;
                            }
                        }
                        else
                        {
                            // The same bit rule as above is applied to the value already merged
                            // for this group, instead of to a fresh read.
                            int writeValue = 0x01 << parameterTag.Index;
                            if (Convert.ToInt16(itemToWrite.Value) == 0)
                            {
                                dataDic[groupTag.Name] = (Convert.ToInt64(dataDic[groupTag.Name]) & ~writeValue);
                            }
                            else
                            {
                                dataDic[groupTag.Name] = (Convert.ToInt64(dataDic[groupTag.Name]) | writeValue);
                            }
                        }
                    }
                }
            }

            #endregion

            #region server parameters

            // Both collections are rebuilt on every call, replacing whatever the previous call
            // left on the shared request and response objects.
            _Request.Parameters = new HartParameterCollection();
            _Response.Parameters = new HartParameterCollection();

            //=========HANDLING FOR RERAD COMMON DATA======//
            ItemCollection readItem = new ItemCollection();

            foreach (HartParameterTag parameterTag in (this._Tag.Request))
            {
                // Parameters with a fixed value in the definition are sent as defined, and a
                // written item of the same name does not override them.
                if (parameterTag.Name == TRANSACTION_COMMAND_NUMBER_PARAM || parameterTag.Value != null)
                {
                    HartParameter parameter = new HartParameter(parameterTag.Name, parameterTag.Length, parameterTag.DataType, parameterTag.Value);
                    _Request.Parameters.Add(parameter);
                }
                else
                {
                    HartParameter parameter = new HartParameter(parameterTag.Name, parameterTag.Length, parameterTag.DataType);

                    ItemValue itemToWrite = null;

                    // A written item that matches a request parameter by name is sent as its raw
                    // value, unlike bit items, which go through the group merge.
                    if (itemsToWrite.Contains(parameterTag.Name))
                    {
                        itemToWrite = itemsToWrite[parameterTag.Name];
                        parameter.Value = itemToWrite.Value;
                    }
                    else
                    {
                        Item item = new Item(new ItemIdentifier(parameterTag.Name));
                        // Names with no merged group value are queued once for the batched read
                        // below, while names merged above take their value from dataDic.
                        if (!dataDic.ContainsKey(parameterTag.Name) && !readItem.Contains(item))
                        {
                            readItem.Add(item);
                        }
                        else
                        {
                            parameter.Value = dataDic[parameterTag.Name];
                        }
                    }

                    _Request.Parameters.Add(parameter);
                }
            }

            // One read fills all queued parameters. Only parameters whose name comes back in the
            // results get a value; if the read fails, the command is not sent.
            if (readItem.Count > 0)
            {
                ItemValueResultCollection values = null;
                DiagnosticInfoCollection diagnostics = null;

                result = _HartDataSource.Read(context, readItem, out values, out diagnostics);
                if (StatusCode.IsGood(result))
                {
                    foreach (HartParameter parameter in _Request.Parameters)
                    {
                        HartParameter hartParameter = parameter;
                        if (values.Contains(hartParameter.Name))
                        {
                            hartParameter.Value = values[hartParameter.Name].Value;
                        }
                    }
                }
                else
                {
                    return result;
                }
            }

            // Response parameters are created without values, one per reply definition, in
            // definition order.
            foreach (HartParameterTag parameterTag in (this._Tag.Reply))
            {
                HartParameter parameter = new HartParameter(parameterTag.Name, parameterTag.Length, parameterTag.DataType);
                _Response.Parameters.Add(parameter);
            }

            #endregion
            // The returned status is ExecuteCommand's, and neither resultCollection nor
            // diagnosticInfo is filled from it.
            result = ExecuteCommand();
            return result;
        }

        /// <summary>
        /// Wraps the item in a one-element collection and returns the first result and diagnostic,
        /// if any. The collection form sets diagnostics to null, so diagnosticInfo stays the empty
        /// instance created here.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            ItemValueCollection itemValues = new ItemValueCollection();
            itemValues.Add(itemToWrite);

            StatusCode stat = StatusCode.Good;
            result = new ItemResult();
            diagnosticInfo = new DiagnosticInfo();

            ItemResultCollection results = new ItemResultCollection();
            DiagnosticInfoCollection diagnostics = new DiagnosticInfoCollection();

            stat = Write(context, itemValues, out results, out diagnostics);
            if (results != null && results.Count > 0)
            {
                result = results[0];
            }
            if (diagnostics != null && diagnostics.Count > 0)
            {
                diagnosticInfo = diagnostics[0];
            }

            return stat;        
        }
                
    }
}
