/*
 * Reads a set of indexed device values over Modbus through the HART data source, one exchange
 * sequence per requested item. For each item whose name is in the command's request, it first
 * writes the tag's index to TimePeriodCoeffIndex. It then stages the register's data type and
 * starting address from the configuration's definition, and reads ModbusDataValue. Each item's
 * status is the first failure among those three calls, and a value is attached only when all three
 * succeed. GetDataTypeValue turns the configured type name into the code written with the request.
 */
using System;
using System.Linq;
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;

namespace SOLRELIO.DortaTro
{
    public class SimpleReadIndexValueOverModbus :    HartCommand
    {
        public SimpleReadIndexValueOverModbus()
        {
        }
        public SimpleReadIndexValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            diagnosticInfo = null;
            values = new ItemValueResultCollection();

            StatusCode status = StatusCode.Good;
            // Items are handled strictly one after another. Each sequence writes the shared index
            // and staging items on the data source, so the next item overwrites them.
            foreach (Item tempItem in itemsToRead)
            {
                ItemResult itemRes = null;
                DiagnosticInfo diaginostics = new DiagnosticInfo();
                // Find gives no match for a name outside the request; that item is not read.
                HartParameterTag tag = this._Tag.Request.Find(tempItem.Name);
                if (tag == null)
                    continue;

                // Selects the index before the Modbus request, so the register read below applies
                // to this tag's index.
                StatusCode itemStatus = this._HartDataSource.Write(context, new ItemValue("TimePeriodCoeffIndex", tag.Index), out itemRes, out diaginostics);
                // The tag's configured definition supplies the register: DataType picks the type
                // code and Value is the starting address.
                VariableDefinition variable = _Configuration.GetDataItemDefinition(tag.Name);
                ItemValueCollection itmValCol = new ItemValueCollection();
                ItemValue itemValTemp;
                itemValTemp = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(variable.DataType));
                itmValCol.Add(itemValTemp);
                itemValTemp = new ItemValue("ModbusOverHartStartingAddress", variable.Value);
                itmValCol.Add(itemValTemp);
                ItemResultCollection results = new ItemResultCollection();
                // diagnosticInfo is overwritten by each item's staging write, so after the loop it
                // holds the last matched item's diagnostics.
                StatusCode stageStatus = this._HartDataSource.Write(context, itmValCol, out results, out diagnosticInfo);
                // Staging runs even after a failed index write, but its status counts only if the
                // index write succeeded. This keeps the first failure in index, stage, read order.
                if (itemStatus.Equals(StatusCode.Good))
                    itemStatus = stageStatus;
                ItemValueResult result = new ItemValueResult();
                DiagnosticInfo diagnosticData = new DiagnosticInfo();
                // The read also runs regardless. Its status replaces itemStatus only when both
                // earlier writes were Good.
                StatusCode readStatus = this._HartDataSource.Read(context, new Item("ModbusDataValue"), out result, out diagnosticData);
                if (itemStatus.Equals(StatusCode.Good))
                    itemStatus = readStatus;
                // A failing item still gets an entry under its tag name, but with no value
                // assigned.
                ItemValueResult valRes = new ItemValueResult(tag.Name);
                if (itemStatus.Equals(StatusCode.Good))
                    valRes.Value = result.Value;
                values.Add(valRes);
                // Once status leaves Good, later items cannot change it. For example, with items A
                // failing at staging and B failing at the read, A's staging status is returned.
                if (status.Equals(StatusCode.Good))
                    status = itemStatus;
            }
            // Holds the first failing status of any item, or Good.
            return status;

        }


        /// <summary>
        /// Maps a configured type name, case-insensitively, to the code written as
        /// ModbusOverHartDataType: int16/uint16 give 2, int32/uint32 give 3, float gives 4 and bool
        /// gives 1. Any other name, such as "byte" or "int24", falls through to the default of 2.
        /// </summary>
        private int GetDataTypeValue(string DataType)
        {
            int dataType = 2;
            switch (DataType.ToLower())
            {
                case "int16":
                case "uint16":
                    dataType = 2;
                    break;
                case "int32":
                case "uint32":
                    dataType = 3;
                    break;
                case "float":
                    dataType = 4;
                    break;
                case "bool":
                    dataType = 1;
                    break;

                default:
                    break;
            }

            return dataType;
        }
    }
}
