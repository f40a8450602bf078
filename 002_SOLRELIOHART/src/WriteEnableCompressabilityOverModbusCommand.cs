using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Writes one value through the tunnel in a single data source Write that carries the data
    /// type, the starting address and the value. Read throws NotSupportedException.
    /// </summary>
    public class WriteEnableCompressabilityOverModbusCommand : HartCommand
    {
        public WriteEnableCompressabilityOverModbusCommand()
            : base()
        {
        }

        public WriteEnableCompressabilityOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        #region Read Interface
        /// <summary>
        /// Read a value from the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToRead">A list of items to read from the device.</param>
        /// <returns>A collection of values read from the device.</returns>
        public override SOLRELIO.Common.StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Write a value to the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToWrite">A list of items to write to the device.</param>
        /// <param name="results">A list of results for each item in the write request.</param>
        /// <returns>The results of the write.</returns>
        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Only itemsToWrite[0] is used; any further items are ignored.
            ItemValueCollection itemValues = new ItemValueCollection();

            // Data type 1 and address 442 match ReadEnableCompressabilityOverModbusCommand, so the
            // two commands must change together.
            ItemValue itemValue = new ItemValue("ModbusOverHartDataType", 1); // 0 for ReadCoils, 1 for ReadDiscretes, 2 for ReadRegisters, 3 for ReadRegistersFloat, 4 for WriteCoils, or 5 for WriteRegisters
            itemValues.Add(itemValue);

            itemValue = new ItemValue("ModbusOverHartStartingAddress", 442); //NOTE: Written after further decrementing, use 441 unadjusted for CompressibilityType 0 calculation, or 442 unadjusted for CompressibilityType 1 Calculation
            itemValues.Add(itemValue);

            itemValue = new ItemValue("ModbusDataValue", itemsToWrite[0].Value);
            itemValues.Add(itemValue);

            // Replaced by the results the data source Write hands back.
            results = new ItemResultCollection();

            return _HartDataSource.Write(context, itemValues, out results, out diagnosticInfo);

        }

        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();  //DO NOT CALL
        }
        #endregion
    }
}
