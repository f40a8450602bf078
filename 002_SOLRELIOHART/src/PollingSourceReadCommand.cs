/*
 * Reports, for each requested item, whether and where a source is assigned to a polling slot. It
 * uses the reply definition to find each item's tag and a PollingVariables helper over the data
 * source. Bool items get 1 when the tag's value is assigned to any slot and 0 otherwise. The five
 * temperature-source names first re-read four external-temperature enable flags and get 2 when the
 * matching flag is false. Non-bool items get the slot number returned by the helper, and the flags
 * checked here are the ones the temperature-source write commands set.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Implementation of Read Command during initial configuration
    /// for determining the Polling Source variable values.
    /// </summary>
    public class PollingSourceReadCommand : HartCommand
    {
        #region Constructor
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public PollingSourceReadCommand()
        {
        }


        /// <summary>
        /// Implements Parameterized Constructors
        /// </summary>
        public PollingSourceReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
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
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            diagnosticInfo = new DiagnosticInfoCollection();
            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            // One helper serves every item; its PollingValue is reset from each tag before
            // querying.
            PollingVariables datacollector = new PollingVariables(_HartDataSource);

            foreach (Item itemToRead in itemsToRead)
            {
                
                ItemValueResult result = new ItemValueResult();
                result.Name = itemToRead.Name;
                // Added before the tag lookup so every requested name has an entry; a name missing
                // from the reply definition keeps an entry with no value.
                values.Add(result); // populate the index

                // Lookup is by item name in the reply definition; a null result leaves the entry
                // without a value or status.
                HartParameterTag tag = _Tag.Reply.Find(itemToRead.Name);
                if (tag != null)
                {
                    if (tag.DataType == "Bool")
                    { // slot is enabled
                        bool pollingstatus = true;
                        if ((itemToRead.Name == "TemparatureSource") ||
                             (itemToRead.Name == "TemparatureSource_BaseDen") ||  ( itemToRead.Name == "LineTemparatureSource")
                            || itemToRead.Name == "RefViscosityTempSource" || itemToRead.Name == "TemparatureSourceExt")
                        {
                            // The flags are read again for each matching item, and the diagnostics
                            // of this read replace those of any earlier one.
                            diagnosticInfo = new SOLRELIO.Common.DiagnosticInfoCollection();
                            ItemCollection itemCollectionFlag = new ItemCollection();
                            itemCollectionFlag.Add(new Item("EnableUseExternalTempForCalcs"));
                            itemCollectionFlag.Add(new Item("EnableExternalTempModulusComp"));
                            itemCollectionFlag.Add(new Item("EnableExternalTemperatureforGasCalc"));
                            itemCollectionFlag.Add(new Item("EnableExternalTempVisc"));
                            ItemValueResultCollection itemCollectionFlagStatus = new ItemValueResultCollection();
                            status = _HartDataSource.Read(new SOLRELIO.Common.OperationContext(), itemCollectionFlag, out itemCollectionFlagStatus, out diagnosticInfo);
                            // Presence is checked by name, but values are taken by index 0 to 3,
                            // which assumes the results come back in request order.
                            if (StatusCode.IsGood(status) &&
                                itemCollectionFlagStatus.Contains("EnableUseExternalTempForCalcs") && itemCollectionFlagStatus[0].Value != null &&
                                itemCollectionFlagStatus.Contains("EnableExternalTempModulusComp") && itemCollectionFlagStatus[1].Value != null &&
                                itemCollectionFlagStatus.Contains("EnableExternalTemperatureforGasCalc") && itemCollectionFlagStatus[2].Value != null &&
                                itemCollectionFlagStatus.Contains("EnableExternalTempVisc") && itemCollectionFlagStatus[3].Value != null)
                            {
                                bool enableUseExternalTempForCalcs = Convert.ToBoolean(itemCollectionFlagStatus[0].Value);
                                bool enableExternalTempModulusComp = Convert.ToBoolean(itemCollectionFlagStatus[1].Value);
                                bool enableExternalTemperatureforGasCalc = Convert.ToBoolean(itemCollectionFlagStatus[2].Value);
                                bool enableExternalTempVisc = Convert.ToBoolean(itemCollectionFlagStatus[3].Value);

                                // Example: TemparatureSource with EnableUseExternalTempForCalcs
                                // false yields 2 and skips the slot lookup below.
                                if (enableUseExternalTempForCalcs == false && itemToRead.Name == "TemparatureSource")
                                { values[itemToRead.Name].Value = 2; pollingstatus = false; }

                                if (enableExternalTempModulusComp == false && itemToRead.Name == "LineTemparatureSource")
                                { values[itemToRead.Name].Value = 2; pollingstatus = false; }

                                if (enableExternalTemperatureforGasCalc == false && itemToRead.Name == "TemparatureSource_BaseDen")
                                { values[itemToRead.Name].Value = 2; pollingstatus = false; }



                                if (enableExternalTempVisc == false && itemToRead.Name == "RefViscosityTempSource")
                                { values[itemToRead.Name].Value = 2; pollingstatus = false; }



                                // TemparatureSourceExt yields 2 only when all four flags are
                                // false; if any is true, it falls through to the slot check.
                                if (enableUseExternalTempForCalcs== false && enableExternalTempModulusComp == false && enableExternalTemperatureforGasCalc == false 
                                    && enableExternalTempVisc == false && itemToRead.Name == "TemparatureSourceExt")
                                { values[itemToRead.Name].Value = 2; pollingstatus = false; }
                            }
                        }

                        // Also reached when the flag read failed or returned nulls, so the item is
                        // then reported as 0 or 1 from the slot check.
                        if (pollingstatus == true)
                        {
                            // Convert.ToInt16 throws if the tag value does not fit in a 16-bit
                            // integer.
                            datacollector.PollingValue = Convert.ToInt16(tag.Value);
                            bool isPolling = datacollector.PollingAssignedtoAnySlot();
                            if (!isPolling)
                            {
                                values[itemToRead.Name].Value = 0;
                            }
                            else
                            { values[itemToRead.Name].Value = 1; }

                            // For the five temperature names this is the flag read's status;
                            // otherwise it is whatever status the previous item left.
                            values[itemToRead.Name].StatusCode = status;
                        }
                    }
                    else //not a bool variable. Normal variable like data point / shedload
                        //Process for Polling Slot
                    {
                        // Non-bool items report the slot number itself rather than 0 or 1.
                        datacollector.PollingValue = Convert.ToInt16(tag.Value);
                        values[itemToRead.Name].Value = datacollector.GetPollingSlot();
                        values[itemToRead.Name].StatusCode = status;
                    }
                }
            }
            // status is not reset per item, so the return value is the last flag read's status, or
            // good if no flag read ran.
            return status;
        }

        #endregion
    }
}
