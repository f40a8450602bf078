/*
 * Writes item values for a HART command by up to three routes per item. It copies the value into a
 * same-named HartDataSource property through reflection. It tunnels the value as a
 * Modbus-over-HART write when the command's request defines the item and the configuration has a
 * data item definition for it. It caches the value in the data source when the item's tag is
 * cacheable. Each item gets a result that carries the current write status, which is also the
 * return value.
 */
using System;
using System.Reflection;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class SetIndexHartCommand : HartCommand
    {
        #region Constructors and Destructors

        public SetIndexHartCommand() { }

        public SetIndexHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel) { }

        #endregion

        #region Implementation of IDataRequest

        /// <summary>
        /// retStatus is not reset between items, so an item that causes no tunnelled write reports
        /// the status of the last earlier tunnelled write, or Good when there was none.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            results = new ItemResultCollection();
            diagnosticInfo = null;
            StatusCode retStatus = StatusCode.Good;
            foreach (ItemValue itemVal in itemsToWrite)
            {
                // Any public HartDataSource property whose name equals the item name is set
                // directly, apart from the command tags. The value must be assignable to the
                // property's type.
                PropertyInfo propertyInfo = typeof(HartDataSource).GetProperty(itemVal.Name);
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(_HartDataSource, itemVal.Value, null);
                }

                HartParameterTag paramTag = _Tag.Request.Find(itemVal.Name);

                if (paramTag == null)
                {
                    // A tag found only in the reply is used for the cacheable check below but is
                    // never tunnelled.
                    paramTag = this._Tag.Reply.Find(itemVal.Name);
                }
                else
                {
                    VariableDefinition data = _Configuration.GetDataItemDefinition(paramTag.Name);
                    if (data != null)
                    {
                        ItemResultCollection modbusCommandResults = new ItemResultCollection();
                        ItemValueCollection modBusCommands = new ItemValueCollection();
                        diagnosticInfo = new DiagnosticInfoCollection();
                        // Three items go out in one write at command priority: the type code from
                        // GetDataTypeValue, the starting address held in the definition's Value,
                        // and the new value itself.
                        ItemValue val = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(data.DataType));
                        modBusCommands.Add(val);
                        val = new ItemValue("ModbusOverHartStartingAddress", data.Value);
                        modBusCommands.Add(val);
                        val = new ItemValue("ModbusDataValue", itemVal.Value);
                        modBusCommands.Add(val);
                        retStatus = _HartDataSource.Write(new OperationContext { Priority = ItemPriority.Command }, modBusCommands, out modbusCommandResults, out diagnosticInfo);
                        
                    }

                }



                if (paramTag != null &&  paramTag.IsCacheable)
                {
                    _HartDataSource.SetIndexItemValue(itemVal.Name, itemVal.Value);
                }
                
                
                ItemResult itemResult = new ItemResult(new ItemIdentifier(itemVal.Name));
                itemResult.StatusCode = retStatus.Code;
                results.Add(itemResult);
            }

            return retStatus;
        }

        /// <summary>
        /// Maps a configured type name, ignoring case, to a numeric code: int16 and uint16 give 2,
        /// int32 and uint32 give 3, float gives 4, bool gives 1, and any other name falls back to
        /// 2. DataType must not be null, since ToLower is called on it.
        /// </summary>
        private int GetDataTypeValue(string DataType)
        {
            int type = 2;

            switch (DataType.ToLower())
            {
                case "int16":
                case "uint16":
                    type = 2;
                    break;
                case "int32":
                case "uint32":
                    type = 3;
                    break;
                case "float":
                    type = 4;
                    break;
                case "bool":
                    type = 1;
                    break;
            }

            return type;
        }

        #endregion
    }
}
