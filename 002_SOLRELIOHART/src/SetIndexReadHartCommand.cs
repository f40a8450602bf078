/*
 * Reads values through a HART command whose request carries a single parameter taken from the
 * first request tag. That parameter's value comes from a same-named HartDataSource property when
 * one exists. Otherwise it comes from a Modbus-over-HART tunnelled read, from the data source's
 * index cache, or from a dedicated read or configuration value for a few known code names. The
 * command is then executed. Each requested item is answered from the reply parameter of the same
 * name or, through the extended reply tags, from the reply parameter of its group.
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
    public class SetIndexReadHartCommand : HartCommand
    {
        #region Constructors and Destructors

        public SetIndexReadHartCommand() { }

        public SetIndexReadHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel) {}

        #endregion

        #region Implementation of IDataRequest

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            // retStatus ends up as the command's status. Earlier statuses only matter through the
            // early return on a failed tunnelled write.
            StatusCode retStatus = StatusCode.Good;
            
            //Set the command request with command's first paramater

            HartParameterTag paramTag = _Tag.Request[0];
            // Only the first request tag is sent, and any further request tags are ignored. The
            // parameter keeps that tag's length and data type.
            HartParameter param = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
            
            // A HartDataSource property named like the tag supplies the value directly and skips
            // every other lookup below.
            PropertyInfo propertyInfo = typeof(HartDataSource).GetProperty(paramTag.Name);
            if (propertyInfo != null)
            {
                param.Value = propertyInfo.GetValue(_HartDataSource, null);

            }
            else
            {
                paramTag = _Tag.Request.Find(param.Name);
                // Tunnelled read: the type code and starting address must be written before
                // ModbusDataValue is read, because the read uses them. If either write fails, its
                // status is returned and nothing is read.
                if (paramTag != null && paramTag.UseModbusOverHart)
                {
                    retStatus = StatusCode.Good;
                                
                    VariableDefinition data = _Configuration.GetDataItemDefinition(paramTag.Name);
                    if (data != null)
                    {
                        //Modbus write context

                        ItemResult itemResult = null;
                        DiagnosticInfo itemDiagnosticInfo = new DiagnosticInfo(0);
                        retStatus = _HartDataSource.Write(context, new ItemValue("ModbusOverHartDataType", GetDataTypeValue(data.DataType)),
                            out itemResult, out itemDiagnosticInfo);
                        if (StatusCode.IsGood(retStatus))
                            retStatus = _HartDataSource.Write(context, new ItemValue("ModbusOverHartStartingAddress", data.Value),
                                out itemResult, out itemDiagnosticInfo);
                        if (!StatusCode.IsGood(retStatus))
                            return retStatus;
                        //Now issue a read for modbus values
                        ItemValueResult modbusItemValue = null;
                        DiagnosticInfo modbusItemDiagnosticInfo = null;
                        
                        
                        retStatus = _HartDataSource.Read(context, new Item("ModbusDataValue"), out modbusItemValue,
                                        out modbusItemDiagnosticInfo);

                        // The tunnelled value is narrowed to a 16-bit integer. This read's own
                        // status is not checked, and the command status overwrites it later.
                        param.Value = Convert.ToInt16(modbusItemValue.Value);
                    }
                }

                // A cacheable tag takes its value from the data source's index cache, which
                // overrides any tunnelled value read above.
                if (paramTag != null && paramTag.IsCacheable)
                {
                    param.Value = _HartDataSource.GetIndexItemValue(paramTag.Name);
                }
                else
                {
                    // For the four code names, the value is read from the data source item of the
                    // same name. For the two transmitter code names, it comes from the Value of
                    // the configured definition.
                    if (param.Name == "PVCode" || param.Name == "SVCode" || param.Name == "TVCode" || param.Name == "FVCode")
                    {
                        ItemValueResult extIntegerEnumeratorDataItemVal;
                        DiagnosticInfo diagnosticInfoExternalIntegerEnumererator= null;
                        _HartDataSource.Read(context, new Item(param.Name), out extIntegerEnumeratorDataItemVal, out diagnosticInfoExternalIntegerEnumererator);
                        param.Value = extIntegerEnumeratorDataItemVal.Value;
                    }
                    if (param.Name == "PVTransmitterCode" ||  param.Name == "ProcessVariableCode")
                    {
                        VariableDefinition pvCodeData = _Configuration.GetDataItemDefinition(param.Name);
                        param.Value = pvCodeData.Value;
                    }
                }
                

                
            }

            // The request parameters are rebuilt on every call so that nothing from an earlier
            // read is sent. The reply collection is reset from GetReadParameterCollection before
            // executing.
            _Request.Parameters = new HartParameterCollection();
            _Request.Parameters.Add(param);
            _Response.Parameters = GetReadParameterCollection();

            retStatus = ExecuteCommand();

            foreach (Item dataItem in itemsToRead)
            {
                ItemValueResult itemVal = new ItemValueResult();
                itemVal.Name = dataItem.Name;
                HartParameter respParam = _Response.Parameters.Find(dataItem.Name);

                if (respParam != null)
                {
                    itemVal.Value = respParam.Value;
                    itemVal.StatusCode = retStatus;
                    values.Add(itemVal);
                }
                else
                {
                    // An item that is not in the reply by name may be an extended reply tag, in
                    // which case it receives the whole value of its group's reply parameter. Items
                    // that match neither are left out of values, with no entry and no diagnostic.
                    HartParameterTag respParamTag = _Tag.ExtendedReply.Find(dataItem.Name);
                    if (respParamTag != null)
                    {
                        HartParameter hp = _Response.Parameters.Find(respParamTag.Group);
                        if (hp != null)
                        {
                            ItemValueResult groupItemVal = new ItemValueResult();
                            groupItemVal.Name = dataItem.Name;
                            groupItemVal.Value = hp.Value;
                            groupItemVal.StatusCode = retStatus;
                            values.Add(groupItemVal);
                        }
                    }
                }
            }
            
            return retStatus;
        }

        /// <summary>
        /// Uses the same type-name mapping as the tunnelled write: int16 and uint16 give 2, int32
        /// and uint32 give 3, float gives 4, bool gives 1, and any other name gives 2.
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
