/*
 * Writes alarm severity settings with a HART command. Each request parameter is filled from the
 * supplied items, from an extended request tag grouped under it, or, failing both, from its
 * current value read from the data source first. A write of AlarmIndexCode alone sends nothing and
 * only stores the index on the data source. A write of AlarmSeverityCode alone gets that stored
 * index added, so the command carries it.
 */
using System;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class SeverityWriteHartCommand : HartCommand
    {
        #region Constructors and Destructors

        public SeverityWriteHartCommand() { }

        public SeverityWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel) {}

        #endregion

        #region Implementation of IDataRequest

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode retVal = StatusCode.Good;
            results = new ItemResultCollection();
            diagnosticInfo = null;
            foreach (var itemVal in itemsToWrite)
            {
                // A result entry is created for every item up front, and its status is never set
                // here; the overall status is only in the return value.
                ItemResult item = new ItemResult(new ItemIdentifier(itemVal.Name));
                results.Add(item);

            }        
            if (itemsToWrite.Count == 1)
            {
                if (itemsToWrite.Contains("AlarmIndexCode"))
                {
                    _HartDataSource.AlarmIndexCode = Convert.ToInt32(itemsToWrite["AlarmIndexCode"].Value);
                    return retVal;
                }

                if (itemsToWrite.Contains("AlarmSeverityCode"))
                {
                    // The stored index is appended to the caller's own collection, so that
                    // collection holds two items after the call.
                    ItemValue index = new ItemValue("AlarmIndexCode");
                    index.Value = _HartDataSource.AlarmIndexCode;
                    itemsToWrite.Add(index);
                }
            }

            ItemCollection readItems = new ItemCollection();

            // Each request tag yields exactly one parameter, in tag order, whichever source its
            // value comes from.
            foreach (HartParameterTag paramTag in _Tag.Request)
            {
                ItemValue itemValue = null;
                HartParameter hp = null;
                if (itemsToWrite.Contains(paramTag.Name))
                {
                    itemValue = itemsToWrite[paramTag.Name];
                    hp = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                } 
                else
                {
                    // An extended request tag whose Group is this request tag lets a caller write
                    // the parameter under the extended name; its value is copied unchanged.
                    HartParameterTag extParamTag = this._Tag.ExtendedRequest.Find(compareItem => compareItem.Group == paramTag.Name);
                    if (extParamTag != null && itemsToWrite.Contains(extParamTag.Name))
                    {
                        itemValue = new ItemValue(paramTag.Name);
                        itemValue.Value = itemsToWrite[extParamTag.Name].Value;
                        hp = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                    }
                    else
                    {
                        // Parameters with no supplied value are queued for one combined read, so
                        // the command goes out with their current values.
                        hp = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                        Item readParam = new Item(new ItemIdentifier(paramTag.Name));
                        readItems.Add(readParam);
                    }
                }

                if (itemValue != null)
                {
                    hp.Value = itemValue.Value;
                }
                _Request.Parameters.Add(hp);
            }

            if (readItems.Count > 0)
            {
                ItemValueResultCollection tmpvalues = null;
                DiagnosticInfoCollection tmpDiagnosticInfo = null;
                retVal = _HartDataSource.Read(context, readItems, out tmpvalues, out tmpDiagnosticInfo);
                // If this read fails, the command is not sent and the read status is returned.
                if (StatusCode.IsGood(retVal))
                {
                    // Only parameters present in the read results are filled; any others are left
                    // without a value.
                    foreach (HartParameter hp in _Request.Parameters)
                    {
                        if (tmpvalues.Contains(hp.Name))
                        {
                            hp.Value = tmpvalues[hp.Name].Value;
                        }
                    }
                }
                else
                {
                    return retVal;
                }

            }

            foreach (HartParameterTag paramTag in _Tag.Reply)
            {
                HartParameter hp = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                _Response.Parameters.Add(hp);
            }

            return ExecuteCommand();
        }

        #endregion
    }
}
