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
    /// Write stores each item's Modbus data type and address in configuration, then sends the
    /// item's value as ModbusDataValue through the data source. Read resolves type and address the
    /// same way and reads ModbusDataValue back.
    /// </summary>
    public class WriteModbusItemsOverHartCommand : HartCommand
    {

        #region Constructors

        public WriteModbusItemsOverHartCommand()
        { 
        }

        public WriteModbusItemsOverHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            // Write and Read look up items by name in this collection, so an item is handled only
            // if a parameter of that name is in it.
            this._Request.Parameters = GetWriteParameterCollection();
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

            // Items without such a parameter are skipped and get no result, so resultCollection
            // can be shorter than itemsToWrite.
            foreach (ItemValue item in itemsToWrite)
            {
                HartParameter param = _Request.Parameters.Find(item.Name);
                if (param != null)
                {
                    // The parameter value must be a string holding DataType and ModbusAddress
                    // entries; a non-string value makes this cast throw.
                    NamedProperties split = NamedProperties.Split((string)param.Value);
                    ItemValueCollection hartRequest_HartDataType_Address = new ItemValueCollection();
                    VariableDefinition definition = null;

                    // Type and address go into configuration before the data-source write, which
                    // itself carries only the value under ModbusDataValue.
                    definition = _Configuration.GetDataItemDefinition("ModbusOverHartDataType");
                    definition.Value = split.GetValueAsString("DataType");

                    definition = _Configuration.GetDataItemDefinition("ModbusOverHartStartingAddress");
                    definition.Value = split.GetValueAsString("ModbusAddress");

                    // Go get the addressed value and place it in a result.
                    // 1. Go to the real DataSource 
                    ItemResult writeResult = null;
                    DiagnosticInfo diag = null;
                    // result is overwritten per item, so the status returned is that of the last
                    // write. With no handled item, Good is returned.
                    result = ((DataSource)this._HartDataSource).Write(context, new SOLRELIO.Data.ItemValue("ModbusDataValue", item.Value), out writeResult, out diag);

                    resultCollection.Add(writeResult);
                }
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

            // Extended-reply tags are appended to the parameters set in the constructor, so
            // requested items can be found among either.
            foreach (HartParameterTag tag in _Tag.ExtendedReply)
            {
                // create new hart request and initialize it to its default value 
                // as specified on the config.
                HartParameter request = new HartParameter(tag.Name, tag.Length, tag.DataType, tag.Value);

                // add the parameter to request parameters
                if (this._Request.Parameters.Find(tag.Name) == null)
                    this._Request.Parameters.Add(request);
            }

            // iterate through each requested item
            foreach (SOLRELIO.Data.Item item in itemsToRead)
            {
                HartParameter param = _Request.Parameters.Find(item.Name);

                if (param != null)
                {
                    NamedProperties split = NamedProperties.Split((string)param.Value);
                    ItemValueCollection hartRequest_HartDataType_Address = new ItemValueCollection();
                    VariableDefinition definition = null;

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

                    // call into ourselves to setup the Modbus read information
                    ItemResultCollection resultCollection = null;
                    // The status of this Write is replaced by that of the read below, and Write
                    // sets diagnosticInfo to null.
                    result = this.Write(context, hartRequest_HartDataType_Address, out resultCollection, out diagnosticInfo);

                    // Go get the addressed value and place it in a result.
                    // 1. Go to the real DataSource 
                    ItemValueResult resultModbus = null;
                    // The status of the following read becomes Read's return value.
                    DiagnosticInfo diag = null;
                    result = ((DataSource)this._HartDataSource).Read(context, new SOLRELIO.Data.Item("ModbusDataValue"), out resultModbus, out diag);

                    ItemValueResult itemvalue = new ItemValueResult(new ItemIdentifier(item.Name));
                    itemvalue.Value = resultModbus != null ? resultModbus.Value : null;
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
