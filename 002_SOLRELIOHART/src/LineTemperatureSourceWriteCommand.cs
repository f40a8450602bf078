/*
 * Three write commands, one per type here, turn a temperature-source selection of 0, 1 or 2 into a
 * write of one enable flag on the HART data source. Each class targets a different flag:
 * EnableExternalTempModulusComp, EnableExternalTempVisc and EnableExternalTemperatureforGasCalc.
 * For 0 and 2 the ClearSlots helper first clears the source slots, and the flag is written only if
 * that clearing succeeds; 0 writes true and 2 writes false. For 1 the flag is written as 1 without
 * clearing. Each collection Write runs the single-item Write once per entry, and
 * PollingSourceReadCommand later reads these flags back and reports 2 when a flag is false.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Implementation of Command to write to the given address.
    /// Reference: Preconfigured HDMs > External Temperature for Modulus Computation
    /// Possibilities : 0,1,2 where 0 = External Temperature, 1 = Fixed Temperature,
    /// 2 = Polling Input Value
    /// </summary>
    public class LineTemperatureSourceWriteCommand : HartCommand
    {
        /// <summary>
        /// Created only by the parameterized constructor; an instance built with the empty
        /// constructor has it null, so writing 0 or 2 requires the parameterized constructor.
        /// </summary>
        ClearSlots _ClearSlots;


        #region Constructor
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public LineTemperatureSourceWriteCommand()
        {
        }


        /// <summary>
        /// Implements Parameterized Constructors
        /// </summary>
        public LineTemperatureSourceWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            // The helper shares this command's data source, so the slot clearing and the flag
            // write go to the same device data.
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

            // Status starts as 0 and stays so for any value other than 0, 1 or 2, since none of
            // the branches runs. Convert.ToInt32 maps a null Value to 0, so a null selection takes
            // the external analog path.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0);
            // Starts as an empty DiagnosticInfo; the data-source writes below overwrite it through
            // their out parameters.
            diagnosticInfo = new DiagnosticInfo(0);

            // Handling Fixed Temperature Value
            if (Convert.ToInt32(itemToWrite.Value) == 1)
            {
                // The status returned by this Write is discarded; the result status comes from the
                // out item result instead.
                ItemResult temp = null;
                ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTempModulusComp", 1), out temp, out diagnosticInfo );
                result.StatusCode = temp.StatusCode;
            }

            //Handling polling temperature value
            StatusCode tempstatus = StatusCode.Bad;
            if (Convert.ToInt32(itemToWrite.Value) == 2)
            {
                // The empty DiagnosticInfo created above is handed to the slot clearing; the flag
                // write below then replaces it with its own.
                tempstatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                // If clearing fails, the flag is left unchanged and the clearing status is
                // reported.
                if (StatusCode.IsGood(tempstatus))
                {
                    ItemResult temp = null; 
                    // Writing false marks the polling input as the temperature source;
                    // PollingSourceReadCommand reports 2 for LineTemparatureSource when this flag
                    // reads false.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTempModulusComp", false), out temp, out diagnosticInfo);
                }
                // The result takes whatever status the last step produced, either the clearing or
                // the flag write.
                result.StatusCode = tempstatus;
            }
            
            //Handling External Analog Input Temperature Signal
            if (Convert.ToInt32(itemToWrite.Value) == 0)
            {
                tempstatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                if (StatusCode.IsGood(tempstatus))
                {
                    ItemResult temp = null; 
                    // Same clearing step as for 2, but the flag is set true for the external
                    // analog input.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTempModulusComp", true), out temp, out diagnosticInfo);
                }
                result.StatusCode = tempstatus;
            }
            // At most one of the three branches runs, because each tests a different value.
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
            // These initial objects are only placeholders; each loop pass replaces them through
            // the out parameters.
            ItemResult tempResult = new ItemResult();
            DiagnosticInfo tempDiag = new DiagnosticInfo();
            diagnosticInfo = new DiagnosticInfoCollection();

            //
            // Iterate through item collection
            //
            foreach (ItemValue itemToWrite in itemsToWrite)
            {
                // Each item is written independently, and a failure does not stop the loop.
                status = Write(context, itemToWrite, out tempResult, out tempDiag);
                resultCollection.Add(tempResult);
                diagnosticInfo.Add(tempDiag);
            }
            // Only the status of the last item is returned; earlier failures show only in
            // resultCollection. Example: statuses bad then good return good.
            return status;
        }
        #endregion
    }


    /// <summary>
    /// Implementation of Command to write to the given address.
    /// Reference: Preconfigured HDMs > External Temperature for Viscosity Calculations
    /// </summary>
    public class ReferredViscTempSourceWriteCommand : HartCommand
    {
        /// <summary>
        /// Same helper pattern as in LineTemperatureSourceWriteCommand, with the same reliance on
        /// the parameterized constructor.
        /// </summary>
        ClearSlots _ClearSlots;


        #region Constructor
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public ReferredViscTempSourceWriteCommand()
        {
        }


        /// <summary>
        /// Implements Parameterized Constructors
        /// </summary>
        public ReferredViscTempSourceWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            // Built with the same constant and data source as the other write commands in this
            // file.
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

            // Status stays 0 unless the value is 0, 1 or 2; a null value converts to 0.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0);
            diagnosticInfo = new DiagnosticInfo(0);

            // Handling Fixed Temperature Value
            if (Convert.ToInt32(itemToWrite.Value) == 1)
            {
                // Fixed temperature: writes 1 to EnableExternalTempVisc without clearing slots and
                // takes the status from the out result.
                ItemResult temp = null;
                ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTempVisc", 1), out temp, out diagnosticInfo );
                result.StatusCode = temp.StatusCode;
            }

            //Handling polling temperature value
            StatusCode tempstatus = StatusCode.Bad;
            if (Convert.ToInt32(itemToWrite.Value) == 2)
            {
                // Slots are cleared before the flag is written false; the flag write is skipped if
                // clearing fails.
                tempstatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                if (StatusCode.IsGood(tempstatus))
                {
                    ItemResult temp = null; 
                    // PollingSourceReadCommand reports 2 for RefViscosityTempSource when this flag
                    // reads false.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTempVisc", false), out temp, out diagnosticInfo);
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
                    // External analog input: after a successful clear, the flag is set true.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTempVisc", true), out temp, out diagnosticInfo);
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
            ItemResult tempResult = new ItemResult();
            DiagnosticInfo tempDiag = new DiagnosticInfo();
            diagnosticInfo = new DiagnosticInfoCollection();

            //
            // Iterate through item collection
            //
            foreach (ItemValue itemToWrite in itemsToWrite)
            {
                status = Write(context, itemToWrite, out tempResult, out tempDiag);
                resultCollection.Add(tempResult);
                diagnosticInfo.Add(tempDiag);
            }
            // Returns the last item's status only.
            return status;
        }
        #endregion
    }


    /// <summary>
    /// Implementation of Command to write to the given address.
    /// Reference: Preconfigured HDMs > External Temperature for Gas Calculation
    /// </summary>
    public class GasTemperatureSourceWriteCommand : HartCommand
    {
        /// <summary>
        /// Same helper pattern; it is null when the empty constructor was used.
        /// </summary>
        ClearSlots _ClearSlots;


        #region Constructor
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public GasTemperatureSourceWriteCommand()
        {
        }


        /// <summary>
        /// Implements Parameterized Constructors
        /// </summary>
        public GasTemperatureSourceWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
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

            // Same selection rules as the other two write commands, applied to
            // EnableExternalTemperatureforGasCalc.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0);
            diagnosticInfo = new DiagnosticInfo(0);

            // Handling Fixed Temperature Value
            if (Convert.ToInt32(itemToWrite.Value) == 1)
            {
                // Value 1 does not call ClearSlots, so the slots are not cleared on this path.
                ItemResult temp = null;
                ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTemperatureforGasCalc", 1), out temp, out diagnosticInfo );
                result.StatusCode = temp.StatusCode;
            }

            //Handling polling temperature value
            StatusCode tempstatus = StatusCode.Bad;
            if (Convert.ToInt32(itemToWrite.Value) == 2)
            {
                tempstatus = _ClearSlots.ClearSourceSlots(context, diagnosticInfo);
                if (StatusCode.IsGood(tempstatus))
                {
                    ItemResult temp = null; 
                    // A false flag makes PollingSourceReadCommand report 2 for
                    // TemparatureSource_BaseDen.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTemperatureforGasCalc", false), out temp, out diagnosticInfo);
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
                    // Written only when clearing succeeded; otherwise the clearing status is
                    // returned.
                    tempstatus = ((DataSource)this._HartDataSource).Write(context, new ItemValue("EnableExternalTemperatureforGasCalc", true), out temp, out diagnosticInfo);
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
            ItemResult tempResult = new ItemResult();
            DiagnosticInfo tempDiag = new DiagnosticInfo();
            diagnosticInfo = new DiagnosticInfoCollection();

            //
            // Iterate through item collection
            //
            foreach (ItemValue itemToWrite in itemsToWrite)
            {
                // Per-item results and diagnostics are kept in input order; the returned status is
                // that of the last item.
                status = Write(context, itemToWrite, out tempResult, out tempDiag);
                resultCollection.Add(tempResult);
                diagnosticInfo.Add(tempDiag);
            }
            return status;
        }
        #endregion
    }
}
