/*
 * Reads one device value by staging a Modbus request through the HART data source, with data type
 * 4 and starting address 4172, and then reading the ModbusFloatValue item. The value is always
 * published under the fixed name DEN_ViscRangeScale_Hart, whatever names the caller passed.
 * itemsToRead only has to pass the non-empty guard, and its contents are otherwise unused.
 */
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.DortaTro
{
    public class ReadVisRangeScaleOverModbusCmd : HartCommand
    {
        public ReadVisRangeScaleOverModbusCmd()
        {
        }
        public ReadVisRangeScaleOverModbusCmd(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        /// <summary>
        /// diagnosticInfo is set to null here and then replaced by the staging write's diagnostics.
        /// The read's diagnostics go to a local and are dropped.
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
            itemValTemp = new ItemValue("ModbusOverHartDataType", 4);
            itemValCol.Add(itemValTemp);
            itemValTemp = new ItemValue("ModbusOverHartStartingAddress", 4172);
            itemValCol.Add(itemValTemp);
            ItemResultCollection results = new ItemResultCollection();
            // The type and address must be written before the read, since the read uses whatever
            // request was last staged. If the write fails, its status is returned and nothing is read.
            StatusCode writeStatus = this._HartDataSource.Write(context, itemValCol, out results, out diagnosticInfo);
            if (!writeStatus.Equals(StatusCode.Good))
            {
                return writeStatus;
            }
            ItemValueResult result = new ItemValueResult();
            DiagnosticInfo diagnosticData = new DiagnosticInfo();
            // Reads ModbusFloatValue rather than ModbusDataValue, the item the other fixed
            // commands here read.
            status = this._HartDataSource.Read(context, new Item("ModbusFloatValue"), out result, out diagnosticData);
            // The read's status is not checked before this entry is added. The entry appears even
            // when the read fails, so callers must check the returned status before trusting its
            // value.
            ItemValueResult valRes = new ItemValueResult("DEN_ViscRangeScale_Hart");
            valRes.Value = result.Value;
            values.Add(valRes);

            // The read's status is returned.
            return status;
        }
    }
}
