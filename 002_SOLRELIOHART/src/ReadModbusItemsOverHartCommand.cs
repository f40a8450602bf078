using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using ItemIdentifier = SOLRELIO.Data.ItemIdentifier;
using NamedProperties = SOLRELIO.Common.NamedProperties;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Each requested item names an extended-reply tag whose value holds DataType and ModbusAddress
    /// entries. Read writes that type and address through Write, then reads ModbusDataValue from
    /// the data source and returns it under the item's name.
    /// </summary>
    public class ReadModbusItemsOverHartCommand : HartCommand
    {

        #region Constructors

        public ReadModbusItemsOverHartCommand()
        {
        }

        public ReadModbusItemsOverHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        #endregion

        #region Protected Methods

        #region IHartCommand Members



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
            _Request.Parameters = new HartParameterCollection();
            _Response.Parameters = new HartParameterCollection();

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

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            StatusCode result = new StatusCode(0);

            // create a list of Hart response
            values = new ItemValueResultCollection();

            // create a diagnostic info object
            diagnosticInfo = new DiagnosticInfoCollection();

            // Extended-reply tags become lookup parameters carrying their configured values, so
            // the loop below can find each requested item by name.
            HartParameterCollection lookup = new HartParameterCollection();
            foreach (HartParameterTag tag in _Tag.ExtendedReply)
            {
                // create new hart request and initialize it to its default value 
                // as specified on the config.
                HartParameter request = new HartParameter(tag.Name, tag.Length, tag.DataType, tag.Value);

                lookup.Add(request);
            }

            // iterate through each requested item
            foreach (SOLRELIO.Data.Item item in itemsToRead)
            {
                // Items with no matching extended-reply tag are skipped and get no entry in
                // values.
                HartParameter param = lookup.Find(item.Name);

                if ( param != null )
                {
                    // The tag value must be a string; a non-string value makes this cast throw
                    // InvalidCastException.
                    NamedProperties split = NamedProperties.Split((string)param.Value);
                    ItemValueCollection hartRequest_HartDataType_Address = new ItemValueCollection();
                    VariableDefinition definition = null;

                    // These configuration definitions are overwritten, so after Read they hold the
                    // type and address of the last handled item.
                    definition = _Configuration.GetDataItemDefinition("ModbusOverHartDataType");
                    definition.Value = split.GetValueAsString("DataType");

                    VariableDefinition addressDefinition = _Configuration.GetDataItemDefinition("ModbusOverHartStartingAddress");
                    addressDefinition.Value = split.GetValueAsString("ModbusAddress");

                    ItemValue valueHartDataType = new ItemValue(new ItemIdentifier("ModbusHartDataType"));
                    valueHartDataType.Value = definition.Value;
                    hartRequest_HartDataType_Address.Add(valueHartDataType);

                    ItemValue itemValueAddress = new ItemValue(new ItemIdentifier("ModbusStartingAddress"));
                    itemValueAddress.Value = addressDefinition.Value;
                    hartRequest_HartDataType_Address.Add(itemValueAddress);

                    ItemResultCollection resultCollection = null;
                    // A failed write or read ends Read with its status; the values read before it
                    // are returned. Write sets diagnosticInfo to null, replacing the collection
                    // created above.
                    result = this.Write(context, hartRequest_HartDataType_Address, out resultCollection, out diagnosticInfo);
                    if (!StatusCode.IsGood(result))
                        return result;

                    // Go get the addressed value and place it in a result.
                    // 1. Go to the real DataSource 
                    ItemValueResult resultModbus = null;
                    DiagnosticInfo diag = null;
                    DataSource hartDataSource = (DataSource)this._HartDataSource;
                    result = hartDataSource.Read(context, new SOLRELIO.Data.Item("ModbusDataValue"), out resultModbus, out diag);
                    if (!StatusCode.IsGood(result))
                        return result;

                    // 2. get the value
                    ItemValueResult itemvalue = new ItemValueResult(new ItemIdentifier(item.Name));
                    itemvalue.Value = resultModbus.Value;
                    values.Add(itemvalue);
                    continue;
                }
            }

            return result;
        }

        #endregion

        #endregion
    }
}
