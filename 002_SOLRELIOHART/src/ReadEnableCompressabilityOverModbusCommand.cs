using System;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads one discrete through the tunnel. A write of data type and starting address selects it,
    /// and a read of ModbusDataValue then fetches it. Both writes throw NotSupportedException.
    /// </summary>
    public class ReadEnableCompressabilityOverModbusCommand : HartCommand
    {
        public ReadEnableCompressabilityOverModbusCommand()
            : base()
        {
        }

        public ReadEnableCompressabilityOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        #region Public Methods
        #endregion

        #region Read Interface
        /// <summary>
        /// Read a value from the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToRead">A list of items to read from the device.</param>
        /// <returns>A collection of values read from the device.</returns>
        public override SOLRELIO.Common.StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            values = new ItemValueResultCollection();
            diagnosticInfo = null;

                ItemValueCollection itemValues = new ItemValueCollection();
                // Data type 1 and address 442 match WriteEnableCompressabilityOverModbusCommand,
                // so the two commands must change together.
                ItemValue itemValue = new ItemValue("ModbusOverHartDataType", 1); // 0 for ReadCoils, 1 for ReadDiscretes, 2 for ReadRegisters, 3 for ReadRegistersFloat, 4 for WriteCoils, or 5 for WriteRegisters
                itemValues.Add(itemValue);

                itemValue = new ItemValue("ModbusOverHartStartingAddress", 442); //NOTE: Written after further decrementing, use 441 unadjusted for CompressibilityType 0 calculation, or 442 unadjusted for CompressibilityType 1 Calculation
                itemValues.Add(itemValue);

                ItemResultCollection results = new ItemResultCollection();
                // diagnosticInfo carries this write's diagnostics, and a failed selection is
                // reported with its own status without reading the register.
                StatusCode status = _HartDataSource.Write(context, itemValues, out results, out diagnosticInfo);
                if (!StatusCode.IsGood(status))
                {
                    ItemValueResult failedVal = new ItemValueResult("EnableCompressibilityCalculation");
                    failedVal.StatusCode = status;
                    values.Add(failedVal);
                    return status;
                }

                // read the data back
                ItemValueResult readVal = new ItemValueResult();
                DiagnosticInfo diagnosticInfo2 = new DiagnosticInfo();
                // Must run after the selection write above, or it returns whatever was selected
                // last.
                status = _HartDataSource.Read(context, new Item("ModbusDataValue"), out readVal, out diagnosticInfo2);

                // Always exactly one result, named EnableCompressibilityCalculation, whatever
                // items were requested.
                ItemValueResult outVal = new ItemValueResult("EnableCompressibilityCalculation");
                outVal.Value = readVal.Value;
                outVal.StatusCode = status;
                values.Add(outVal);

            return status;
        }

        /// <summary>
        /// Write values to the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToWrite">A list of items to write to the device.</param>
        /// <returns>The results of the write.</returns>
        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }

        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();  //DO NOT CALL
        }


        #endregion
    }
}
