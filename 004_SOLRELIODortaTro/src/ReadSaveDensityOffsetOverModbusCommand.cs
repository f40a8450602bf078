/*
 * Reads one fixed device register through the HART data source in two steps. It first stages a
 * Modbus request by writing a data type and a starting address. It then reads the result item back
 * and republishes it under the caller's first item name. Any further requested names are ignored
 * and get no entry.
 */
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Reads a fixed register at address 441 with data type 1 and returns it under the first
    /// requested item name.
    /// </summary>
    public class ReadSaveDensityOffsetOverModbusCommand : HartCommand
    {
        public ReadSaveDensityOffsetOverModbusCommand()
        {
        }
        /// <summary>
        /// Read works through the data source passed here to the base class.
        /// </summary>
        public ReadSaveDensityOffsetOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        /// <summary>
        /// diagnosticInfo starts null and then carries whatever the staging write reports. The
        /// read's own diagnostics stay in a local and are not returned.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = null;
            ItemValueCollection itemValCol = new ItemValueCollection();
            ItemValue itemValTemp;
            itemValTemp = new ItemValue("ModbusOverHartDataType", 1);
            itemValCol.Add(itemValTemp);
            itemValTemp = new ItemValue("ModbusOverHartStartingAddress", 441);
            itemValCol.Add(itemValTemp);
            ItemResultCollection results = new ItemResultCollection();
            // Type and address go in one write, so the data source holds a complete request before
            // the read. If the write fails, its status is returned with values still empty.
            status = this._HartDataSource.Write(context, itemValCol, out results, out diagnosticInfo);
            if (status != StatusCode.Good)
            {
                return status;
            }
            ItemValueResult result = new ItemValueResult();
            DiagnosticInfo diagnosticData = new DiagnosticInfo();
            // A failed read returns its status before any entry is added, so values stays empty on
            // every failure path.
            status = this._HartDataSource.Read(context, new Item("ModbusDataValue"), out result, out diagnosticData);
            if (status != StatusCode.Good)
            {
                return status;
            }
            // The result is named after itemsToRead[0], which relies on the non-empty guard at the
            // top.
            ItemValueResult valRes = new ItemValueResult(itemsToRead[0].Name);
            valRes.Value = result.Value;
            values.Add(valRes);

            // The status reflects the outcome of the staging write and the value read.
            return status;
        }
    }
}
