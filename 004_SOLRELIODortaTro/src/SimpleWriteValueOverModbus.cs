/*
 * Writes configured device values over Modbus through the HART data source, item by item. Each
 * item's value may first be assigned to a HartDataSource property of the same name by reflection.
 * For items whose name matches a request tag with a configured definition, one write sends the
 * data type code, starting address and value together. Each item is reported with a status code,
 * and the returned status comes from the last item that had a definition.
 */
using System;
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using System.Reflection;

namespace SOLRELIO.DortaTro
{
    public class SimpleWriteValueOverModbus : HartCommand
    {
        /// <summary>
        /// The configuration given to the base, kept for definition lookups. It stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private HartConfiguration Hartconfig = null;
        #region | constructor |

        public SimpleWriteValueOverModbus()
        {
        }
        public SimpleWriteValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            Hartconfig = config;
        }
        #endregion

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            diagnosticInfo = null;
            results = new ItemResultCollection();

            StatusCode status = StatusCode.Good;
            foreach (ItemValue tempItmeValue in itemsToWrite)
            {
                // When HartDataSource has a public property with the item's name, the raw value is
                // assigned to it before the Modbus exchange.
                PropertyInfo pp = typeof(SOLRELIO.HART.HartDataSource).GetProperty(tempItmeValue.Name);
                if (pp != null)
                {
                    pp.SetValue(_HartDataSource, tempItmeValue.Value, null);
                }
                HartParameterTag tag = this._Tag.Request.Find(tempItmeValue.Name);

                // No tag or no definition means no Modbus write for this item.
                VariableDefinition variable = tag != null ? Hartconfig.GetDataItemDefinition(tag.Name) : null;


                if (variable != null)
                {
                    ItemResultCollection resultsSub = new ItemResultCollection();
                    ItemValueCollection itmValCol = new ItemValueCollection();

                    // diagnosticInfo is reset for each item that has a definition and then
                    // replaced by the write's diagnostics, so it ends with the last such item's.
                    diagnosticInfo = new DiagnosticInfoCollection();
                    ItemValue itemValTemp;
                    
                    itemValTemp = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(variable.DataType));
                    itmValCol.Add(itemValTemp);
                    itemValTemp = new ItemValue("ModbusOverHartStartingAddress", variable.Value);
                    itmValCol.Add(itemValTemp);
                    itemValTemp = new ItemValue("ModbusDataValue", tempItmeValue.Value);
                    itmValCol.Add(itemValTemp);

                    // A new OperationContext is passed here instead of the caller's context.
                    status = this._HartDataSource.Write(new OperationContext(), itmValCol, out resultsSub, out diagnosticInfo);
                }

                ItemResult itmResult = new ItemResult(new ItemIdentifier(tempItmeValue.Name));
                // status carries over between items. An item with no definition is reported with
                // the previous item's status, or Good if it comes first.
                itmResult.StatusCode = status.Code;
                results.Add(itmResult);
            
            }
            return status;
        }

        /// <summary>
        /// Maps the type name, case-insensitively: 16-bit types give 2, 32-bit types give 3, float
        /// gives 4 and bool gives 1. Any other name, byte or 24-bit types included, gets 2.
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
