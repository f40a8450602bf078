/*
 * Selects the temperature source for general calculations by writing the
 * EnableUseExternalTempForCalcs flag. It follows the same rules as the write commands for modulus,
 * viscosity and gas temperature: 0 clears the source slots and then writes true, 2 clears them and
 * writes false, and 1 writes 1 without clearing. The collection Write applies the single-item
 * Write to each entry and returns the last status.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Implementation of command to select the temperature source used for calculations.
    /// </summary>
    public class TemperaturePollingSourceWriteCommand : HartCommand
    {
        /// <summary>
        /// Set only by the parameterized constructor; values 0 and 2 depend on it.
        /// </summary>
        ClearSlots _ClearSlots;


        #region Constructor
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public TemperaturePollingSourceWriteCommand()
        {
        }


        /// <summary>
        /// Implements Parameterized Constructors
        /// </summary>
        public TemperaturePollingSourceWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            _ClearSlots = new ClearSlots(55, this._HartDataSource);
        }
        #endregion

        #region HartCommand Members

        /// <summary>
        /// Method perfoms the Write operation
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Validate the input received
            Guard.ArgumentNotNull(context, "context"); 
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");  

            // Any value other than 0, 1 or 2 leaves this initial status of 0; null converts to 0.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0);
            // Replaced by the diagnostics of whichever data-source write runs last.
            diagnosticInfo = new DiagnosticInfo(0);

            // Handling Fixed Temperature Value
            if (Convert.ToInt32(itemToWrite.Value) == 1)
            {
                // The returned status of this write is ignored in favour of the out result's
                // status.
                ItemResult temp = null;
                ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableUseExternalTempForCalcs", 1), out temp, out diagnosticInfo );
                result.StatusCode = temp.StatusCode;
            }

            //Handling polling temperature value
            StatusCode tempstatus = StatusCode.Bad;
            if (Convert.ToInt32(itemToWrite.Value) == 2)
            {
                // If clearing fails, the flag is not written and the clearing status is returned.
                tempstatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                if (StatusCode.IsGood(tempstatus))
                {
                    ItemResult temp = null; 
                    // A false flag makes PollingSourceReadCommand report 2 for TemparatureSource,
                    // and, when the other three flags are also false, for TemparatureSourceExt.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableUseExternalTempForCalcs", false), out temp, out diagnosticInfo);
                }
                result.StatusCode = tempstatus;
            }
            
            //Handling External Analog Input Temperature Signal
            if (Convert.ToInt32(itemToWrite.Value) == 0)
            {
                tempstatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                if (StatusCode.IsGood(tempstatus))
                {
                    ItemResult temp = null; 
                    // True selects the external analog input after a successful clear.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableUseExternalTempForCalcs", true), out temp, out diagnosticInfo);
                }
                result.StatusCode = tempstatus;
            }
            return result.StatusCode;
        }

        /// <summary>
        /// Method perfoms the Write operation
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Validate the input received
            Guard.ArgumentNotNull(context, "context"); 
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            // Placeholders replaced on each pass through the out parameters.
            ItemResult tempResult = new ItemResult();
            DiagnosticInfo tempDiag = new DiagnosticInfo();
            diagnosticInfo = new DiagnosticInfoCollection();

            //
            // Iterate through item collection
            //
            foreach (ItemValue itemToWrite in itemsToWrite)
            {
                // Processing continues after a failed item.
                status = Write(context, itemToWrite, out tempResult, out tempDiag);
                resultCollection.Add(tempResult);
                diagnosticInfo.Add(tempDiag);
            }
            // Returns the last item's status; earlier results are in resultCollection.
            return status;
        }
        #endregion
    }
}
