/*
 * Combines two out-of-range flags read from the HART data source into one derived item,
 * CorrectedTimePeriodSignalOutofRange. Read ignores which items were requested and reads its two
 * fixed source items in one call. It adds the derived item to values only when both source values
 * come back non-null.
 */
using System;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;


namespace SOLRELIO.HART
{
    /// <summary>
    /// Implementation of Read Command during initial configuration
    /// for determining whether the corrected time period signal is out of range.
    /// </summary>
    public class KDVTimePeriodStabilityReadCommand : HartCommand
    {
           #region Constructor
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public KDVTimePeriodStabilityReadCommand()
        {
        }


        /// <summary>
        /// Implements Parameterized Constructors
        /// </summary>
        public KDVTimePeriodStabilityReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }
        #endregion

        #region HartCommand Members

        /// <summary>
        /// Method perfoms the Read operation
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Validate the input received
            Guard.ArgumentNotNull(context, "context"); 
            // The caller's item list must be non-empty, but its names are never consulted; the
            // same two source items are read on every call.
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode status = StatusCode.Good;

            values = new ItemValueResultCollection();
            ItemValueResultCollection itemvalueresult = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            ItemCollection itemCollection = new ItemCollection();

            itemCollection.Add(new Item("0_CorrectedTimePeriodAverageOutofRange" ));
            itemCollection.Add(new Item("1_CorrectedTimeStabilityAverageOutofRange"));
            
            // A new OperationContext is used instead of the caller's, and the data source's
            // diagnostics replace the empty collection created above.
            status = _HartDataSource.Read(new OperationContext(), itemCollection , out itemvalueresult, out diagnosticInfo);
            if (StatusCode.IsGood(status))
            {
                ItemValueResult itemresult = new ItemValueResult(new ItemIdentifier("CorrectedTimePeriodSignalOutofRange"));
                // If either source item is missing or null, nothing is added, so values can be
                // empty while the returned status is still good.
                if (itemvalueresult.Contains("0_CorrectedTimePeriodAverageOutofRange") && itemvalueresult["0_CorrectedTimePeriodAverageOutofRange"].Value != null &&
                    itemvalueresult.Contains("1_CorrectedTimeStabilityAverageOutofRange") && itemvalueresult["1_CorrectedTimeStabilityAverageOutofRange"].Value != null)
                {
                    bool _CorrectedTimePeriodAverageOutofRange = Convert.ToBoolean(itemvalueresult["0_CorrectedTimePeriodAverageOutofRange"].Value);
                    bool _CorrectedTimeStabilityAverageOutofRange = Convert.ToBoolean(itemvalueresult["1_CorrectedTimeStabilityAverageOutofRange"].Value);

                    // Logical OR: period false and stability true gives true; only false and false
                    // gives false.
                    if (_CorrectedTimePeriodAverageOutofRange || _CorrectedTimeStabilityAverageOutofRange)
                    { itemresult.Value = true; }
                    else
                    { itemresult.Value = false; }
                    // The derived item carries the status of the combined read.
                    itemresult.StatusCode = status;
                    values.Add(itemresult);
                }
            }
            return status;
        }

        #endregion
    }
}
