using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using ItemIdentifier = SOLRELIO.Data.ItemIdentifier;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Sends the configured Modbus data type and starting address as request parameters. It then
    /// returns the reply parameters whose names match the requested items, plus a decoded
    /// ModbusDataValue when the command tag's extended reply declares one.
    /// </summary>
    public class ReadModbusOverHartCommand : HartCommand
    {
        #region Private

        HartDataSource hartDataSource = new HartDataSource();

        #endregion

        #region Constructors

        public ReadModbusOverHartCommand()
        {
        }

        public ReadModbusOverHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            // When dataSource is not a HartDataSource, the as-cast stores null here and replaces
            // the instance created by the field initializer.
            hartDataSource = dataSource as HartDataSource;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Decodes the reply by its ModbusHartDataType parameter, compared as text: "1" gives the
        /// coil value as received, "2" a UInt16, "3" a 32-bit value built from two words, "4" a
        /// Single. Returns null when the type parameter or its value is missing, when the type is
        /// any other text, or when the matching value parameter is absent.
        /// </summary>
        private object GetModbusDataValue()
        {
            object value = null;

            HartParameter paramModbusHartDataType = null;

            if (this._Response.Parameters.Contains("ModbusHartDataType"))
            {
                paramModbusHartDataType = this._Response.Parameters.Find("ModbusHartDataType");
            }

            if (paramModbusHartDataType == null)
                return value;

            if (paramModbusHartDataType.Value != null && paramModbusHartDataType.Value.ToString() == "1")
            {
                if (_Response.Parameters.Contains("ModbusCoilValue"))
                {
                    var parameter = _Response.Parameters.Find("ModbusCoilValue");
                    value = parameter.Value;
                }
            }
            if (paramModbusHartDataType.Value != null && paramModbusHartDataType.Value.ToString() == "2")
            {
                if (_Response.Parameters.Contains("ModbusUInt16Value"))
                {
                    var parameter = _Response.Parameters.Find("ModbusUInt16Value");
                    value = Convert.ToUInt16(parameter.Value);
                }
            }
            if (paramModbusHartDataType.Value != null && paramModbusHartDataType.Value.ToString() == "3")
            {
                if (_Response.Parameters.Contains("ModbusUInt32Value_HiWord") && _Response.Parameters.Contains("ModbusUInt32Value_LoWord"))
                {
                    HartParameter hiWordParam = _Response.Parameters.Find("ModbusUInt32Value_HiWord");
                    HartParameter loWordParam = _Response.Parameters.Find("ModbusUInt32Value_LoWord");
                    Int32 hiWord = Convert.ToInt32(hiWordParam.Value);
                    Int32 loWord = Convert.ToInt32(loWordParam.Value);
                    // The high word fills bits 16-31 and only the low 16 bits of loWord are kept,
                    // so hi 0x1234 and lo 0x5678 give 0x12345678 (305419896). The uint mask widens
                    // the expression to long, so the boxed value is an Int64, and hi 0x8000 gives
                    // 2147483648 rather than a negative number.
                    value = (((hiWord) << 16) & 0xFFFF0000) | (loWord & 0x0000FFFF);
                }
            }
            if (paramModbusHartDataType.Value != null && paramModbusHartDataType.Value.ToString() == "4")
            {
                if (_Response.Parameters.Contains("ModbusFloatValue"))
                {
                    HartParameter param = _Response.Parameters.Find("ModbusFloatValue");
                    value = Convert.ToSingle(param.Value);
                }
            }

            return value;
        }

        #region IHartCommand Members

        /// <summary>
        /// Read the values for the specified items.
        /// </summary>
        /// <param name="context">The OperationContext of this request.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values for the specified items.</param>
        /// <param name="diagnosticInfo">Diagnostic information.</param>
        /// <returns>The result of the operation.</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            StatusCode result = new StatusCode(0);

            // create a list of Hart response
            values = new ItemValueResultCollection();

            // create a diagnostic info object
            diagnosticInfo = new DiagnosticInfoCollection();

            // iterate through each define request parameter defined in the command tag
            foreach (HartParameterTag tag in _Tag.Request)
            {
                HartParameterTag item = tag;

                // create new hart request and initialize it to its default value 
                // as specified on the config.
                HartParameter request = new HartParameter(item.Name, item.Length, item.DataType);

                // Querying the dataitems that are defined as 
                VariableDefinition definition = null;
                // Only the request parameter named ModbusHartDataType takes the configured data
                // type. Every other request parameter, whatever its name, is seeded from
                // ModbusOverHartStartingAddress.
                if (item.Name == "ModbusHartDataType")
                    definition = _Configuration.GetDataItemDefinition("ModbusOverHartDataType");
                else
                    definition = _Configuration.GetDataItemDefinition("ModbusOverHartStartingAddress");

                // if there, initialize the hart request parameter default value with value in the config
                if (definition != null)
                {
                    request.Value = definition.Value;
                }

                // add the parameter to request parameters
                _Request.Parameters.Add(request);
            }

            // iterate through each defined response parameter defined in the command tag
            foreach (HartParameterTag tag in _Tag.Reply)
            {
                HartParameterTag item = tag;

                // create the response parameter and add it to the reply parameters
                HartParameter reply = new HartParameter(item.Name, item.Length, item.DataType);
                _Response.Parameters.Add(reply);
            }

            // dispatch the command to the server
            result = this.ExecuteCommand();
            SetModbusDataItemName();

            // iterate through each requested item
            foreach (SOLRELIO.Data.Item item in itemsToRead)
            {
                // find the correspodning response in the hart response
                HartParameter param = _Response.Parameters.Find(item.Name);

                // if found, then convert it to item value result
                if (param != null)
                {
                    ItemValueResult value = new ItemValueResult();

                    value.Name = param.Name;
                    value.Value = param.Value;
                    value.StatusCode = result;

                    // as the result back to client
                    values.Add(value);
                }
            }

            // ModbusDataValue is appended whenever the extended reply declares it, even if it was
            // not requested. Its value is null when decoding finds nothing.
            var modbusDataValueTag = _Tag.ExtendedReply.Find("ModbusDataValue");
            if (modbusDataValueTag != null)
            {
                ItemValueResult modbusDataValue = new ItemValueResult(new ItemIdentifier("ModbusDataValue"));
                modbusDataValue.Value = GetModbusDataValue();
                modbusDataValue.StatusCode = result;
                values.Add(modbusDataValue);
            }

            return result;
        }


        /// <summary>
        /// Finds the first configuration data item whose value equals the starting address in the
        /// reply, and stores that item's name in ModbusDataItemName. Any exception is logged and
        /// swallowed, so the caller sees no failure.
        /// </summary>
        private void SetModbusDataItemName()
        {
            try
            {
                HartParameter paramModbusHartDataType = null;

                if (this._Response.Parameters.Contains("ModbusHartDataType"))
                {
                    paramModbusHartDataType = this._Response.Parameters.Find("ModbusHartDataType");
                }

                if (paramModbusHartDataType == null)
                    return;

                if (paramModbusHartDataType.Value == null)
                    return;

                String modbusHartDataType = paramModbusHartDataType.Value.ToString();
                if (modbusHartDataType == null)
                {
                    return;
                }

                VariableDefinition modbusStartingAddressVariable = this._Configuration.GetDataItemDefinition("ModbusStartingAddress");

                if (_Response.Parameters.Contains("ModbusStartingAddress"))
                {
                    // Falls back to 120 when the reply's address parameter has no value.
                    Int32 modbusStartingAddress = 120;
                    HartParameter paramModbusStartingAddress = _Response.Parameters.Find("ModbusStartingAddress");

                    if (paramModbusStartingAddress.Value != null)
                    {
                        modbusStartingAddress = Convert.ToInt32(paramModbusStartingAddress.Value);
                    }

                    String modbusDataType = String.Empty;

                    if (modbusHartDataType == "1")
                    {
                        modbusDataType = "Coil";
                    }

                    // The first match wins. A data item whose value is not numeric makes
                    // Convert.ToInt32 throw, and the catch below then ends the whole search.
                    foreach (IConfigurationElement element in ((SOLRELIO.Configuration.ConfigurationElement)_Configuration.GetSection("variableSection")).Children)
                    {
                        var configElement = (SOLRELIO.Configuration.ConfigurationElement)element;
                        var varDef = configElement as VariableDefinition;
                        if (varDef != null)
                        {
                            if (Convert.ToInt32(varDef.Value) == modbusStartingAddress)
                            {
                                var modbusDataItemDef = this._Configuration.GetDataItemDefinition("ModbusDataItemName");
                                // This overwrites the configured value of ModbusDataItemName. A
                                // missing definition throws NullReferenceException, which is also
                                // caught below.
                                modbusDataItemDef.Value = configElement.Name;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
            
        }

        /// <summary>
        /// Write a propoerty based on the name and value combination specified on the command tag.
        /// </summary>
        /// <param name="context">The OperationContext of this request.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result of the write operation.</param>
        /// <param name="diagnosticInfo">Diagnostic information.</param>
        /// <returns>The result of the operation.</returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");
            StatusCode status = StatusCode.Good;
            result = null;
            diagnosticInfo = null;
            ItemValueCollection values = new ItemValueCollection();
            ItemResultCollection resultCollection = new ItemResultCollection();
            DiagnosticInfoCollection infoCollection = new DiagnosticInfoCollection();

            // Wraps the one item in a collection and returns only the first result and the first
            // diagnostic. Both stay null when the collection overload yields none.
            values.Add(itemToWrite);

            status = this.Write(context, values, out resultCollection, out infoCollection);

            if (resultCollection != null && resultCollection.Count > 0)
            {
                result = resultCollection[0];
            }

            if (infoCollection != null && infoCollection.Count > 0)
            {
                diagnosticInfo = infoCollection[0];
            }

            return status;
        }

        /// <summary>
        /// Write property values based on name and value mapping.
        /// </summary>
        /// <param name="context">The OperationContext of this request.</param>
        /// <param name="itemsToWrite">The item values to write.</param>
        /// <param name="resultCollection">The result of the write operation for each item.</param>
        /// <param name="diagnosticInfo">Diagnostic information.</param>
        /// <returns>The result of the operation.</returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            StatusCode result = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfo = null;

            // One default result per item is added before anything is sent, and it is not updated
            // with the command's outcome.
            foreach (ItemValue itemValue in itemsToWrite)
            {
                // create the default result
                ItemResult item = new ItemResult(new ItemIdentifier(itemValue.Name));
                resultCollection.Add(item);
            }

            // iterate through each define request parameter defined in the command tag
            foreach (HartParameterTag tag in _Tag.Request)
            {
                HartParameterTag item = tag;

                ItemValue itemValueToWrite = null;
                // A parameter that is not written goes out with its configured value.
                HartParameter request = new HartParameter(item.Name, item.Length, item.DataType, item.Value);

                // Tags are matched by name against the items, so the request order follows
                // _Tag.Request, not itemsToWrite.
                if (itemsToWrite.Contains(item.Name))
                {
                    itemValueToWrite = (ItemValue)itemsToWrite[item.Name];
                    request = new HartParameter(item.Name, item.Length, item.DataType);
                }

                // if there, initialize the hart request parameter with the value to write
                if (itemValueToWrite != null)
                {
                    request.Value = itemValueToWrite.Value;
                }

                // add the parameter to request parameters
                _Request.Parameters.Add(request);
            }

            // iterate through each defined response parameter defined in the command tag
            foreach (HartParameterTag tag in _Tag.Reply)
            {
                HartParameterTag item = tag;

                // create the response parameter and add it to the reply parameters
                HartParameter hartParam = new HartParameter(item.Name, item.Length, item.DataType);
                _Response.Parameters.Add(hartParam);
            }

            // dispatch the command to the server
            try
            {
                result = this.ExecuteCommand();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the write is reported Bad.
                Log.Error("Exception Captured", ex);
                result = StatusCode.Bad;
            }

            return result;
        }

        #endregion

        #endregion

    }
}
