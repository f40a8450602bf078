/*
 * Assigns a named source to one of four polled-variable slots on the device. The source's code is
 * found by item name among the command definition's reply tags. The ClearSlots helper built in the
 * four-argument constructor is given that code and run, and only once it reports Good is the code
 * written to the slot chosen by the item's value. The collection Write loops over the single-item
 * Write.
 */
using System;
using SOLRELIO.Network;

using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Common;

using WI = SOLRELIO.Data.ItemIdentifier;
using V = SOLRELIO.Data.ItemValue;
using VC = SOLRELIO.Data.ItemValueCollection;
using Vr = SOLRELIO.Data.ItemValueResult;
using VRC = SOLRELIO.Data.ItemValueResultCollection;
using DI = SOLRELIO.Data.Item;
using DIC = SOLRELIO.Data.ItemCollection;

namespace SOLRELIO.HART
{
    public class PollingSlotWriteCommand : HartCommand
    {
        private ClearSlots _ClearSlots;

        #region Constructors
        public PollingSlotWriteCommand() : base()
        {
        }

        public PollingSlotWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            _ClearSlots = new ClearSlots(53, _HartDataSource);
        }
        #endregion

        #region Methods
        public override StatusCode Write(OperationContext context, V itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            StatusCode stat = StatusCode.Good;
            result = new ItemResult(new WI(itemToWrite.Name), StatusCode.Good);
            diagnosticInfo = new DiagnosticInfo(StatusCode.Good);

            // The item name selects a reply tag whose Value is the code later written to the
            // device. An unknown name skips all device access and returns Bad.
            HartParameterTag holdInfo = _Tag.Reply.Find(itemToWrite.Name);

            if (holdInfo != null)
            {
                _ClearSlots.SourceValue = Convert.ToInt16(holdInfo.Value);
                // SourceValue is set first so that ClearSourceSlots runs with this tag's code. A
                // non-Good result returns Bad before any slot is written.
                result.StatusCode = new SOLRELIO.Common.StatusCode (_ClearSlots.ClearSourceSlots(context, diagnosticInfo));

                if (result.StatusCode.Code != StatusCode.Good)
                {
                    return (StatusCode.Bad);
                }

                ItemResult iRes = null;

                // Slot indexes 0 to 3 map to PolledVariableCode1, PolledVariableCode2,
                // DEN_PolledVariable_Code3 and DEN_PolledVariable_Code4. For example, value 2
                // writes the tag code to DEN_PolledVariable_Code3 and returns that write's status,
                // while result keeps the ClearSlots status. Any other index falls through to Bad.
                if (Convert.ToInt16(itemToWrite.Value) == 0)
                {
                    return (_HartDataSource.Write(context, new V("PolledVariableCode1", holdInfo.Value), out iRes, out diagnosticInfo));
                }
                else if (Convert.ToInt16(itemToWrite.Value) == 1)
                {
                    return (_HartDataSource.Write(context, new V("PolledVariableCode2", holdInfo.Value), out iRes, out diagnosticInfo));
                }
                else if (Convert.ToInt16(itemToWrite.Value) == 2)
                {
                    return (_HartDataSource.Write(context, new V ("DEN_PolledVariable_Code3", holdInfo.Value), out iRes, out diagnosticInfo));
                }
                else if (Convert.ToInt16(itemToWrite.Value) == 3)
                {
                    return (_HartDataSource.Write(context, new V ("DEN_PolledVariable_Code4", holdInfo.Value), out iRes, out diagnosticInfo));
                }

            }
            return (StatusCode.Bad);
        }   

        /// <summary>
        /// Returns only the status of the last item; per-item outcomes are in resultCollection, in
        /// input order.
        /// </summary>
        public override StatusCode Write(OperationContext context, VC itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode stat = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            ItemResult holdResult = new ItemResult();
            DiagnosticInfo holdDiag = new DiagnosticInfo();
            diagnosticInfo = new DiagnosticInfoCollection();

            foreach (V value in itemsToWrite)
            {
                stat = Write(context, value, out holdResult, out holdDiag);
                resultCollection.Add(holdResult);
                diagnosticInfo.Add(holdDiag);
            }

            return stat;
        }
        #endregion
    }
}
