/*
 * Writes indexed device values over Modbus through the HART data source, one item at a time. Each
 * item may first set a public HartDataSource property of the same name through reflection. If the
 * item's name matches a tag in the command's request and that tag has a configured definition, the
 * code writes the tag's index to TimePeriodCoeffIndex. Only if that succeeds does it send a second
 * write with the data type, starting address and value. Every item is reported with a status code,
 * and the status from the last item that had a definition is returned.
 */
using System;
using System.Linq;
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using System.Reflection;

namespace SOLRELIO.DortaTro
{
    public class SimpleWriteIndexValueOverModbus : HartCommand
    {
        public SimpleWriteIndexValueOverModbus()
        {
        }
        public SimpleWriteIndexValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {

            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            diagnosticInfo = null;
            results = new ItemResultCollection();

            StatusCode status = StatusCode.Good;
            foreach (ItemValue tempItmeValue in itemsToWrite)
            {
                // Looks up a public property of HartDataSource named after the item. When one
                // exists, the item's value is assigned to it directly on the data source before
                // any Modbus exchange.
                PropertyInfo pp = typeof(SOLRELIO.HART.HartDataSource).GetProperty(tempItmeValue.Name);
                if (pp != null)
                {
                    pp.SetValue(_HartDataSource, tempItmeValue.Value, null);
                }
                ItemResult itemRes = null;
                DiagnosticInfo diaginostics = new DiagnosticInfo();
                HartParameterTag tag = this._Tag.Request.Find(tempItmeValue.Name);

                // Items with no matching tag, or a tag with no definition, skip the Modbus
                // exchange entirely.
                VariableDefinition variable = tag != null ? _Configuration.GetDataItemDefinition(tag.Name) : null;
                

                if (variable != null)
                {
                    ItemResultCollection resultsSub = new ItemResultCollection();
                    ItemValueCollection itmValCol = new ItemValueCollection();

                    // If the index write fails, diagnosticInfo is left as this fresh collection,
                    // because the second write never runs.
                    diagnosticInfo = new DiagnosticInfoCollection();
                    // The index is selected first, so the register write below applies to this
                    // tag's index.
                    status = this._HartDataSource.Write(context, new ItemValue("TimePeriodCoeffIndex", tag.Index), out itemRes, out diaginostics);
                    ItemValue itemValTemp;
                    itemValTemp = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(variable.DataType));
                    itmValCol.Add(itemValTemp);
                    itemValTemp = new ItemValue("ModbusOverHartStartingAddress", variable.Value);
                    itmValCol.Add(itemValTemp);
                    // Type, address and value travel in one write, so the data source gets the
                    // whole Modbus write request at once.
                    itemValTemp = new ItemValue("ModbusDataValue", tempItmeValue.Value);
                    itmValCol.Add(itemValTemp);


                    // Runs only after a successful index write, and then replaces the index-write
                    // status.
                    if (status.Code == StatusCode.Good.Code)
                    {
                        status = this._HartDataSource.Write(context, itmValCol, out resultsSub, out diagnosticInfo);
                    }
                }

                ItemResult itmResult = new ItemResult(new ItemIdentifier(tempItmeValue.Name));
                // status is not reset per item. An item that skipped the exchange is reported with
                // the status left from the previous item, or Good for the first item.
                itmResult.StatusCode = status.Code;
                results.Add(itmResult);
            }

            return status;
        }

        /// <summary>
        /// Same type mapping as for reads, with no entries for byte or 24-bit types. Those names
        /// fall to the default code 2.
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
