/*
 * Turns a write of an external-temperature-source selection into a sequence of device writes
 * through the shared HART data source. The four-argument constructor builds a ClearSlots helper
 * over that same data source. The single-item Write runs that helper first and, for selection 2,
 * then writes false to four external-temperature flags one after another, stopping at the first
 * non-Good status. The collection Write repeats the single-item Write for each value.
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
    public class ExternalTemperatureSourceWriteCommand : HartCommand
    {
        #region Fields
        /// <summary>
        /// Set only in the four-argument constructor; the parameterless constructor leaves it null.
        /// </summary>
        private ClearSlots _ClearSlots;
        #endregion

        #region Constructors
        public ExternalTemperatureSourceWriteCommand() : base()
        {
        }

        public ExternalTemperatureSourceWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            _ClearSlots = new ClearSlots(55, _HartDataSource);
        }
        #endregion

        #region Methods
        // MODIFCIATION FOR RFC-280: ADDED HARTER OPS TO SUPPORT 4KN EXTERNAL TEMPERATURE SOURCE
        public override StatusCode Write(OperationContext context, V itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            result = new ItemResult(new WI(itemToWrite.Name), StatusCode.Good);
            diagnosticInfo = new DiagnosticInfo(StatusCode.Good);

            // Starts as Bad and is replaced by each step's status. The method's return value comes
            // from result.StatusCode, which is copied from this variable.
            StatusCode holdStatus = StatusCode.Bad;

            // Value 2 clears the slots and then writes false to each flag in turn. Each later step
            // runs only while the previous status is Good. For example, a Bad from the second flag
            // write leaves the third and fourth flags untouched and becomes the reported status.
            if (Convert.ToInt32 (itemToWrite.Value) == 2)   // 2 = Use External Temp
            {
                holdStatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                ItemResult holdResult = null;
                
                if (StatusCode.IsGood(holdStatus))
                {
                    holdResult = null;
                    // Each data-source write replaces diagnosticInfo through its out parameter, so
                    // the caller sees the diagnostic of the last write attempted.
                    holdStatus = _HartDataSource.Write(context, new V("EnableUseExternalTempForCalcs", false), out holdResult, out diagnosticInfo);
                }

                result.StatusCode = holdStatus;

                if (StatusCode.IsGood(holdStatus))
                {
                    holdResult = null;
                    holdStatus = _HartDataSource.Write(context, new V("EnableExternalTempModulusComp", false), out holdResult, out diagnosticInfo);
                }

                result.StatusCode = holdStatus;

                if (StatusCode.IsGood(holdStatus))
                {
                    holdResult = null;
                    holdStatus = _HartDataSource.Write(context, new V("EnableExternalTemperatureforGasCalc", false), out holdResult, out diagnosticInfo);
                }

                if (StatusCode.IsGood(holdStatus))
                {
                    holdResult = null;
                    holdStatus = _HartDataSource.Write(context, new V("EnableExternalTempVisc", false), out holdResult, out diagnosticInfo);
                }

                result.StatusCode = holdStatus;
            }

            // Value 0 only clears the slots. Any value other than 0 or 2 performs no device access
            // and leaves result at Good.
            if (Convert.ToInt32 (itemToWrite.Value) == 0)   // 0 = Clear Polling Slots
            {
                holdStatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                result.StatusCode = holdStatus;
            }

            // The outcome of the device writes, as also given in result.StatusCode.
            return result.StatusCode;
        }   

        /// <summary>
        /// Items are written one by one in collection order, and results and diagnostics are
        /// appended in that order. The returned status is that of the last item, so an earlier
        /// failure shows only in resultCollection.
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
