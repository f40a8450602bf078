/*
 * Reads configured device values over Modbus through the HART data source, one item at a time. For
 * each requested item, it looks up the tag in the command's request and its variable definition in
 * the configuration. It stages the definition's data type code and starting address, then reads
 * ModbusDataValue. Values of 24-bit types are trimmed to their low 24 bits. A failed item still
 * gets an entry, with no value, and sets the returned status.
 */
using System;
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;

namespace SOLRELIO.DortaTro
{
    public class SimpleReadValueOverModbus : HartCommand
    {
        /// <summary>
        /// Keeps the configuration passed to the base so Read can look up definitions. It stays
        /// null when the parameterless constructor is used.
        /// </summary>
        private HartConfiguration Hartconfig = null;
        
        #region | constructor |
        public SimpleReadValueOverModbus()
        {
        }
        public SimpleReadValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            Hartconfig = config;
        }
        #endregion

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {

            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            diagnosticInfo = null;
            values = new ItemValueResultCollection();

            StatusCode status = StatusCode.Good;
            // Each pass rewrites the shared staging items on the data source, so items must be
            // exchanged in sequence.
            foreach (Item tempItem in itemsToRead)
            {
                HartParameterTag tag = this._Tag.Request.Find(tempItem.Name);
                VariableDefinition variable = Hartconfig.GetDataItemDefinition(tag.Name);
                ItemValueCollection itmValCol = new ItemValueCollection();
                ItemValue itemValTemp;
                itemValTemp = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(variable.DataType));
                itmValCol.Add(itemValTemp);
                itemValTemp = new ItemValue("ModbusOverHartStartingAddress", variable.Value);
                itmValCol.Add(itemValTemp);
                ItemResultCollection results = new ItemResultCollection();
                // diagnosticInfo is replaced by each item's staging write, so after the loop it
                // holds the last item's diagnostics.
                StatusCode writeStatus = this._HartDataSource.Write(context, itmValCol, out results, out diagnosticInfo);
                ItemValueResult result = new ItemValueResult();
                DiagnosticInfo diagnosticData = new DiagnosticInfo();
                // The read is issued even when the staging write failed. Both statuses are judged
                // together below.
                StatusCode readStatus = this._HartDataSource.Read(context, new Item("ModbusDataValue"), out result, out diagnosticData);
                ItemValueResult valRes = new ItemValueResult(tag.Name);
                // A write failure takes precedence over a read failure. Because status is
                // overwritten per failing item, the last failing item's status is what gets
                // returned.
                if (writeStatus != StatusCode.Good || readStatus != StatusCode.Good)
                {
                    status = writeStatus != StatusCode.Good ? writeStatus : readStatus;
                    values.Add(valRes);
                    continue;
                }
                // 24-bit types are staged with the 32-bit code 3, so the read value is masked to
                // 24 bits. For example, 0x01ABCDEF becomes 0x00ABCDEF.
                if (variable.DataType.ToLower() == "int24" || variable.DataType.ToLower() == "uint24")
                    valRes.Value = Convert.ToUInt32(result.Value) & 0x00FFFFFF;
                else
                    valRes.Value = result.Value;
                values.Add(valRes);
            }
            // Good unless an item's exchange failed.
            return status;
        }

        /// <summary>
        /// Maps the configured type name, case-insensitively, to the request code: 16-bit types
        /// give 2, 32- and 24-bit types give 3, float gives 4, and bool and byte give 1. Unknown
        /// names get 2.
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
                case "int24":
                case "uint24":
                    dataType = 3;
                    break;
                case "float":
                    dataType = 4;
                    break;
                case "bool":
                    dataType = 1;
                    break;
                case "byte":
                    dataType = 1;
                    break;

                default:
                    break;
            }

            return dataType;
        }
    }
}
