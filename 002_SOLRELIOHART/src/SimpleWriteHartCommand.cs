/*
 * Writes item values to the device through a HART request built from the command's Request tags.
 * Each request parameter is filled from a written item of the same name, or from a written
 * extended item grouped under it. Otherwise it uses a stored index value when the tag is
 * cacheable, or a data source read made before sending. The single-item Write wraps the item,
 * calls the collection Write and unwraps the first result and diagnostic. After ExecuteCommand
 * succeeds, written cacheable values are stored in the data source so later writes can reuse them.
 * Both Read overloads throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLRELIO;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    public class SimpleWriteHartCommand: HartCommand
    {
        #region Constructors
            public SimpleWriteHartCommand()
            {
            }

            public SimpleWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag,
                                          HartConfiguration config, IChannel channel)
                : base(dataSource, tag, config, channel)
            {
            }
        #endregion

        #region Inherited methods
            public override StatusCode Read(OperationContext context,
                                            SOLRELIO.Data.ItemCollection itemsToRead,
                                            out ItemValueResultCollection values,
                                            out DiagnosticInfoCollection diagnosticInfo
                                           )
            {
                throw new NotImplementedException();
            }

            public override StatusCode Write(OperationContext context,
                                             ItemValue itemToWrite,
                                             out ItemResult result,
                                             out DiagnosticInfo diagnosticInfo
                                            )
            {
                Guard.ArgumentNotNull(context, "context");
                Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

                StatusCode code = StatusCode.Good;
                // Both outputs stay null when the collection Write returns no entries.
                result = null;
                diagnosticInfo = null;

                ItemValueCollection values = new ItemValueCollection();
                ItemResultCollection results = new ItemResultCollection();
                DiagnosticInfoCollection infoCollection = new DiagnosticInfoCollection();

                values.Add(itemToWrite);
                code = Write(context, values, out results, out infoCollection);
                if (results != null &&
                    results.Count > 0)
                    result = results[0];
                if (infoCollection != null &&
                    infoCollection.Count > 0)
                    diagnosticInfo = infoCollection[0];
                return code;
            }

            public override StatusCode Write(OperationContext context,
                                             ItemValueCollection itemsToWrite,
                                             out ItemResultCollection resultCollection,
                                             out DiagnosticInfoCollection diagnosticInfo
                                            )
            {
                Guard.ArgumentNotNull(context, "context");
                Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

                StatusCode code = StatusCode.Good;

                resultCollection = new ItemResultCollection();
                diagnosticInfo = new DiagnosticInfoCollection();

                // The cache is created lazily and stays null when no cacheable value is written. A
                // null cache skips the update after the command.
                Dictionary<string, object> cache = null;

                ItemResult result;
                foreach (var item in itemsToWrite)
                {
                    // One result is added per written item, in input order.
                    result = new ItemResult(new ItemIdentifier(item.Name));
                    resultCollection.Add(result);
                }

                SOLRELIO.Data.ItemCollection addedItemsToRead = new SOLRELIO.Data.ItemCollection();

                /*
                Define command request
                 */
                _Request.Parameters.Clear();
                // Request parameters follow the order of _Tag.Request, not the order of
                // itemsToWrite.
                foreach (HartParameterTag paramTag in _Tag.Request)
                {
                    object val = null;
                    HartParameter param = null;

                    if (itemsToWrite.Contains(paramTag.Name))
                    {
                        val = itemsToWrite[paramTag.Name].Value;

                        param = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);

                        // Null values are not cached. Cached values are stored only after a
                        // successful command.
                        if (paramTag.IsCacheable && val != null)
                        {
                            if (cache == null)
                                cache = new Dictionary<string, object>();
                            cache.Add(paramTag.Name, val);
                        }
                    }
                    else
                    {
                        
                        // An ExtendedRequest tag whose Group equals this tag's name can supply the
                        // value under its own name. For example, writing item "Y", whose tag has
                        // Group "X", fills parameter "X". Only the first matching tag is used.
                        HartParameterTag paramTag2 = _Tag.ExtendedRequest.Find(compareItem =>
                        {
                            return compareItem.Group == paramTag.Name;
                        });
                        if (paramTag2 != null &&
                            itemsToWrite.Contains(paramTag2.Name))
                        {
                            val = itemsToWrite[paramTag2.Name].Value;
                            param = new HartParameter( paramTag.Name, paramTag.Length, paramTag.DataType);
                        }
                        else if (paramTag.IsCacheable)
                        {
                            // A cacheable parameter that is not being written reuses the value
                            // stored by an earlier successful write.
                            val = _HartDataSource.GetIndexItemValue(paramTag.Name);
                            param = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                        }
                        else
                        {
                            // Any other parameter gets no value yet and is queued for the single
                            // read below.
                            param = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                            SOLRELIO.Data.Item item = new SOLRELIO.Data.Item(new ItemIdentifier(paramTag.Name));
                            addedItemsToRead.Add(item);
                        }
                    }

                    // A null value leaves the parameter's default value in place.
                    if (val != null)
                    {
                        param.Value = val;
                    }

                    _Request.Parameters.Add(param);
                }

                // All missing parameters are read in one call. If that read is not good, the
                // command is not sent and the read status is returned.
                if (addedItemsToRead.Count > 0)
                {
                    SOLRELIO.Data.ItemValueResultCollection changedValues = null;
                    DiagnosticInfoCollection diagInfo = null;

                    // This read uses the caller's context, and its diagnostics are not passed on.
                    code = _HartDataSource.Read(context, addedItemsToRead, out changedValues, out diagInfo);
                    if (StatusCode.IsGood(code))
                    {
                        foreach (HartParameter param in _Request.Parameters)
                        {
                            // Parameters are matched by name. Any parameter absent from the read
                            // results keeps its current value.
                            if (changedValues.Contains(param.Name))
                                param.Value = changedValues[param.Name].Value;
                        }
                    }
                    else
                        return code;
                }

                /*
                Define command response
                 */
                _Response.Parameters.Clear();
                // The response layout comes from _Tag.Reply, and its values stay empty until the
                // command runs.
                foreach (HartParameterTag paramTag in _Tag.Reply)
                {
                    HartParameter param = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                    _Response.Parameters.Add(param);
                }

                // The command status replaces the status of the earlier read.
                code = ExecuteCommand();

                if (cache != null &&
                    StatusCode.IsGood(code))
                    foreach (string name in cache.Keys)
                    {
                        // Stored index values change only after a Good command, so a failed write
                        // leaves them as they were.
                        _HartDataSource.SetIndexItemValue(name, cache[name]);
                    }
                return code;
            }
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
            // Reading is not supported by this command.
            throw new NotImplementedException();
        }

        #endregion
    }
}
