/*
 * Reads one device value by staging a Modbus request through the HART data source, with data type
 * 2 and starting address 4165, and then reading ModbusDataValue. The result is always published
 * under the fixed name MBUS_ViscRangeSelIndex_Hart. The caller's item names are not used beyond
 * the non-empty guard.
 */
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.DortaTro
{
    public class ReadViscosityRangeSelectionOverModbusCommand : HartCommand
    {
        public ReadViscosityRangeSelectionOverModbusCommand()
        {
        }
        public ReadViscosityRangeSelectionOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {

            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = null;
            ItemValueCollection itemValCol = new ItemValueCollection();
            ItemValue itemValTemp;
            itemValTemp = new ItemValue("ModbusOverHartDataType", 2);
            itemValCol.Add(itemValTemp);
            itemValTemp = new ItemValue("ModbusOverHartStartingAddress", 4165);
            itemValCol.Add(itemValTemp);
            ItemResultCollection results = new ItemResultCollection();
            // Type and address are staged together before the read. On a failed write, its status
            // is returned, values stays empty and diagnosticInfo holds the write's diagnostics.
            StatusCode writeStatus = this._HartDataSource.Write(context, itemValCol, out results, out diagnosticInfo);
            if (writeStatus != StatusCode.Good)
            {
                return writeStatus;
            }
            ItemValueResult result = new ItemValueResult();
            DiagnosticInfo diagnosticData = new DiagnosticInfo();
            // The read's status is not tested before the entry below is built.
            status = this._HartDataSource.Read(context, new Item("ModbusDataValue"), out result, out diagnosticData);
            // The entry is added even if the read failed. Only the returned status tells the
            // caller whether its value is usable.
            ItemValueResult valRes = new ItemValueResult("MBUS_ViscRangeSelIndex_Hart");
            valRes.Value = result.Value;
            values.Add(valRes);

            // The read's status is returned.
            return status;
        }
    }

}
