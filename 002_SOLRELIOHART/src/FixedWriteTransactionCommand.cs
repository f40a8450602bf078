/*
 * Builds a HART request from the command definition's request tags, sends it, and then updates the
 * data source's index cache. The multi-item Write fills each request parameter from one of several
 * sources: a fixed tag value, the caller's written value, the index cache, or one batched read
 * from the data source. Request and response parameter collections are rebuilt on every call.
 * Cacheable values supplied by the caller are stored back into the index cache only after the
 * command returns a good status. The _Request, _Response, _Tag and _HartDataSource members used
 * here belong to the HartCommand base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Network;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class FixedWriteTransactionCommand : HartCommand
    {

        /// <summary>
        /// Request tag whose configured value is always sent as is, even when that value is null,
        /// before any other source is considered.
        /// </summary>
        private readonly string TRANSACTION_COMMAND_NUMBER_PARAM = "TransactionCommandNumber";


        public FixedWriteTransactionCommand() : base() { }

        public FixedWriteTransactionCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotImplementedException();
        }

        // 1、读取为cache的item值
        // 2、读取没cache的item值
        // 3、把请求参数写到设备里
        // 4、将新的item值存到cache里面
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            // Stays null unless a cacheable request tag gets a non-null value from the caller;
            // while it is null, the write-back after the command is skipped.
            Dictionary<string, object> cachedWrites = null;

            StatusCode result = StatusCode.Good;
            results = new ItemResultCollection();
            diagnosticInfo = null;
            // One result entry per written item, in input order, identified by the item's name.
            foreach (ItemValue item in itemsToWrite)
            {
                ItemResult ir = new ItemResult(new ItemIdentifier(item.Name));
                results.Add(ir);
            }
            // Fresh collections on each call, so parameters from a previous call on this instance
            // are not sent again.
            _Request.Parameters = new HartParameterCollection();
            _Response.Parameters = new HartParameterCollection();

            ItemCollection itemsToRead = new ItemCollection();
            // Each request tag yields exactly one parameter, in the definition's order. The order
            // of the checks sets precedence: transaction number, fixed tag value, caller value,
            // index cache, then a device read.
            foreach (HartParameterTag rq in _Tag.Request)
            {
                HartParameter requestParameter; object value; Item itemToRead;
                if (rq.Name == TRANSACTION_COMMAND_NUMBER_PARAM)
                {
                    requestParameter = new HartParameter(rq.Name, rq.Length, rq.DataType, rq.Value);
                    _Request.Parameters.Add(requestParameter);
                    continue;
                }
                if (rq.Value != null)
                {
                    requestParameter = new HartParameter(rq.Name, rq.Length, rq.DataType, rq.Value);
                    _Request.Parameters.Add(requestParameter);
                    continue;
                }
                value = null;
                // A caller value takes precedence over the cache. For example, writing X=5 to a
                // cacheable tag sends 5 and remembers it for write-back, while a null caller value
                // is sent as an unset parameter and is not remembered.
                if (itemsToWrite.Contains(rq.Name))
                {
                    value = itemsToWrite[rq.Name].Value;
                    if (rq.IsCacheable && value != null)
                    {
                        if (cachedWrites == null)
                        {
                            cachedWrites = new Dictionary<string, object>();
                        }
                        // If two request tags share a name, the second Add throws
                        // ArgumentException.
                        cachedWrites.Add(rq.Name, value);
                    }
                }
                else if (rq.IsCacheable)
                {
                    // A cacheable tag the caller did not supply takes its last stored value from
                    // the data source's index cache.
                    value = _HartDataSource.GetIndexItemValue(rq.Name);
                }
                else
                {
                    // Other tags are queued for a single batched read; their parameter is added
                    // below without a value and is filled in after that read.
                    itemToRead = new Item(new ItemIdentifier(rq.Name));
                    itemsToRead.Add(itemToRead);
                }
                requestParameter = new HartParameter(rq.Name, rq.Length, rq.DataType);
                if (value != null)
                {
                    requestParameter.Value = value;
                }
                _Request.Parameters.Add(requestParameter);
            }

            if (itemsToRead.Count > 0)
            {
                ItemValueResultCollection values = null;
                DiagnosticInfoCollection diagnostics = null;
                // If this read is not good, the command is not sent and the read status is returned.
                result = _HartDataSource.Read(context, itemsToRead, out values, out diagnostics);

                if (StatusCode.IsGood(result))
                {
                    // Values are matched back by parameter name; a parameter the read did not
                    // return keeps the value it already had.
                    foreach (HartParameter requestParameter in _Request.Parameters)
                    {
                        if (values.Contains(requestParameter.Name))
                        {
                            requestParameter.Value = values[requestParameter.Name].Value;
                        }
                    }
                }
                else
                {
                    return result;
                }
            }

            // Response parameters start empty, one per reply tag in definition order, for
            // ExecuteCommand to fill.
            foreach (HartParameterTag rp in _Tag.Reply)
            {
                HartParameter responseParameter = new HartParameter(rp.Name, rp.Length, rp.DataType);
                _Response.Parameters.Add(responseParameter);
            }
            result = ExecuteCommand();
            // 将缓存的值回写到数据源中
            if (cachedWrites != null && StatusCode.IsGood((StatusCode)result.Code))
            {
                // Values reach the cache only after a good command status, so a failed command
                // leaves the cached values unchanged.
                foreach (string key in cachedWrites.Keys)
                {
                    _HartDataSource.SetIndexItemValue(key, cachedWrites[key]);
                }
            }
            return result;
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotImplementedException();
        }
    }
}
