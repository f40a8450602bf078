using System;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads one register through the tunnel. A write of data type and starting address to the data
    /// source selects the register, and a read of ModbusDataValue then fetches it. Both writes
    /// throw NotSupportedException.
    /// </summary>
    public class ReadCalSetNumberOverModbusCommand : HartCommand
    {
        public ReadCalSetNumberOverModbusCommand()
            : base()
        {
        }

        public ReadCalSetNumberOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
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

                // The selection write must come before the read of ModbusDataValue, or the read
                // returns whatever register was selected last.
                ItemValueCollection itemValues = new ItemValueCollection();

                ItemValue itemValue = new ItemValue("ModbusOverHartDataType", 2); // 0 for ReadCoils, 1 for ReadDiscretes, 2 for ReadRegisters, 3 for ReadRegistersFloat, 4 for WriteCoils, or 5 for WriteRegisters
                itemValues.Add(itemValue);

                itemValue = new ItemValue("ModbusOverHartStartingAddress", 4659); // 0-indexed -- 40 for ReadCoils, 10087 for ReadDiscretes, 40 for ReadRegisters, 40 for WriteCoils, or 40 for WriteRegisters
                itemValues.Add(itemValue);

                ItemResultCollection results = new ItemResultCollection();
                // diagnosticInfo carries this write's diagnostics, and a failed selection is
                // reported with its own status without reading the register.
                StatusCode status = _HartDataSource.Write(context, itemValues, out results, out diagnosticInfo);
                if (!StatusCode.IsGood(status))
                {
                    ItemValueResult failedVal = new ItemValueResult("CalSetNumber");
                    failedVal.StatusCode = status;
                    values.Add(failedVal);
                    return status;
                }

                // read the data back
                ItemValueResult readVal = new ItemValueResult();
                DiagnosticInfo diag = new DiagnosticInfo();
                status = _HartDataSource.Read(context, new Item("ModbusDataValue"), out readVal, out diag);

                // Always exactly one result, named CalSetNumber, whatever items were requested.
                ItemValueResult outVal = new ItemValueResult("CalSetNumber");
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
