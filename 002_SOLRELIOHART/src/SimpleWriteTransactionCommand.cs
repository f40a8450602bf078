/*
 * Writes items through a HART command by assembling its full request from several sources. Each
 * request parameter takes its value from the items being written, from the data source's cache of
 * index values, from a fixed configured value for the transaction command number, or from a device
 * read made first. Only after every value is in place are the reply parameters laid out and the
 * command executed. Cached index values are refreshed only when that execution succeeds.
 */
using System;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    public class SimpleWriteTransactionCommand : HartCommand
    {
        /// <summary>
        /// The request tag with this name is filled from the tag's configured Value and never from
        /// the written items.
        /// </summary>
        private readonly string TRANSACTION_COMMAND_NUMBER_PARAM = "TransactionCommandNumber";

        public SimpleWriteTransactionCommand() 
        {
        }

        public SimpleWriteTransactionCommand(IDataSource dataSource,
									HartCommandDefinition tag, 
									HartConfiguration config,
									SOLRELIO.Network.IChannel channel)
									:base (dataSource, tag, config, channel)
        {
        }

        public override StatusCode Write(OperationContext context,
                                         ItemValueCollection itemsToWrite,
                                         out ItemResultCollection results,
                                         out DiagnosticInfoCollection diagnosticInfo) {
            SOLRELIO.Util.Guard.ArgumentNotNull(context, "context");
            SOLRELIO.Util.Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            StatusCode result = StatusCode.Good;
            
            results = new ItemResultCollection();
            diagnosticInfo = null;
            // Collects the cacheable values being written. It stays null when there are none,
            // which skips the cache update at the end.
            System.Collections.Generic.Dictionary<string, object> itemIndexList = null;

            // One result per written item is added up front, and this method sets no status on
            // them. So results has one entry per input item even when the method returns early
            // after a failed read.
            foreach (ItemValue item in itemsToWrite) {
                ItemResult valueResult = new ItemResult(new ItemIdentifier(item.Name));
                results.Add(valueResult);
            }

            // Both collections are rebuilt on every call, so no parameters from a previous Write
            // carry over.
            _Request.Parameters = new HartParameterCollection();
            _Response.Parameters = new HartParameterCollection();
            ItemCollection itemsToReadFirst = new ItemCollection();

			// Create HART request parameter collection
			foreach (HartParameterTag parameterTag in _Tag.Request) { 
                HartParameter parameter;
                if (parameterTag.Name != TRANSACTION_COMMAND_NUMBER_PARAM) {
                    object newValue = null;
                    // A written value takes precedence over both the cache and a device read.
                    if (itemsToWrite.Contains(parameterTag.Name)) {
                        newValue = itemsToWrite[parameterTag.Name].Value;
                        // Only non-null cacheable values are remembered for writing back to the
                        // cache.
                        if (parameterTag.IsCacheable && newValue != null) {
                            if (itemIndexList == null) {
                                itemIndexList = new System.Collections.Generic.Dictionary<string,object>();
                            }
                            itemIndexList.Add(parameterTag.Name, newValue);
                        }
                    } else if(parameterTag.IsCacheable) {
                        newValue = _HartDataSource.GetIndexItemValue(parameterTag.Name);
                    } else {
                        // Neither written nor cacheable: the value is queued to be read from the
                        // device, so the request carries the parameter's current setting.
                        Item itemToRead = new Item(new ItemIdentifier(parameterTag.Name));
                        itemsToReadFirst.Add(itemToRead);
                    }
                    parameter = new HartParameter(parameterTag.Name, parameterTag.Length, parameterTag.DataType);
                    if (newValue != null) {
                        parameter.Value = newValue;
                    }
                    // Parameters are added in the order of _Tag.Request whether or not a value was
                    // found, so the request layout follows the tag definition.
                    _Request.Parameters.Add(parameter);
                } else {
                    parameter = new HartParameter(parameterTag.Name, parameterTag.Length, parameterTag.DataType, parameterTag.Value);
                    _Request.Parameters.Add(parameter);
                }
            }
			// All missing values are fetched in one read. If that read fails, the command is not
			// sent and the read status is returned.
			if (itemsToReadFirst.Count > 0) {
                ItemValueResultCollection readValues;
                DiagnosticInfoCollection readDiagnosticInfo;
                result = _HartDataSource.Read(context, itemsToReadFirst, out readValues, out readDiagnosticInfo);
                if (StatusCode.IsGood(result)) {
                    foreach (HartParameter parameter in _Request.Parameters) {
                        // Only names the read returned get a value; any other queued parameter
                        // stays without one.
                        if (readValues.Contains(parameter.Name)) {
                            parameter.Value = readValues[parameter.Name].Value;
                        }
                    }
                } else {
                    return result;
                }
            }

            // Reply parameters start without values, one per reply tag, in tag order.
            foreach (HartParameterTag parameterTag in _Tag.Reply) { 
                HartParameter parameter;
                parameter = new HartParameter(parameterTag.Name, parameterTag.Length, parameterTag.DataType);
                _Response.Parameters.Add(parameter);
            }

			result = ExecuteCommand();
            // The cache changes only after a good command result, so a failed write leaves the
            // cached index values as they were. For example, writing 3 to a cacheable tag stores 3
            // in the cache only if the command succeeds.
            if (itemIndexList != null && StatusCode.IsGood(result.Code)) {
                foreach (string name in itemIndexList.Keys) {
                    _HartDataSource.SetIndexItemValue(name, itemIndexList[name]);
                }
            }
			return result;
		}
    }
}
