using System;
using System.Reflection;

using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Read-only command. Request parameters come from the definition, except that a parameter
    /// named like a public HartDataSource property takes that property's current value, and a
    /// cacheable one the data source's cached index value. Both writes
    /// throw NotSupportedException.
    /// </summary>
    public class SimpleTransactionReadCommand : HartCommand
    {
        public SimpleTransactionReadCommand() : base()
        {
        }


        public SimpleTransactionReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel) : base(dataSource, tag, config, channel)
        {

        }

        #region Read Interface
        /// <summary>
        /// Read a value from the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToRead">A list of items to read from the device.</param>
        /// <returns>A collection of values read from the device.</returns>
        public override SOLRELIO.Common.StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = null;

            // create a empty data value for each item to read
            foreach (Item item in itemsToRead)
            {
                ItemValueResult resultValue = new ItemValueResult(new ItemIdentifier(item.Name));
                values.Add(resultValue);
            }

            // fill items with value
            _Request.Parameters = new HartParameterCollection();
            _Response.Parameters = new HartParameterCollection();

            HartParameter parameter;
            HartParameterTag paramTag;
            foreach (HartParameterTag tmp in _Tag.Request)
            {
                paramTag = tmp as HartParameterTag;

                parameter = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType, paramTag.Value);

                // The lookup by parameter name is case-sensitive. The property value also
                // overwrites the tag's stored Value, so the definition keeps the last value sent.
                PropertyInfo propertyInfo = typeof(HartDataSource).GetProperty(paramTag.Name);

                if (propertyInfo != null)
                {
                    paramTag.Value = propertyInfo.GetValue(_HartDataSource, null);
                    parameter.Value = paramTag.Value;
                }
                else if (paramTag.IsCacheable == true)
                {
                    // Cacheable parameters take the value kept in the data source's index cache.
                    parameter.Value = _HartDataSource.GetIndexItemValue(paramTag.Name);
                }
                _Request.Parameters.Add(parameter);


            }
            foreach (HartParameterTag tmp in _Tag.Reply)
            {
                paramTag = tmp as HartParameterTag;
                parameter = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                _Response.Parameters.Add(parameter);
            }

            // One device transaction serves all requested items, and every matched item gets the
            // same overall status.
            status = this.ExecuteCommand();

            foreach (ItemValueResult resultValue in values)
            {
                // Items found neither here nor through ExtendedReply keep their empty value and
                // get no status from this method.
                HartParameter result = _Response.Parameters.Find(resultValue.Name);
                
                if (result != null)
                {
                    resultValue.Value = result.Value;
                    resultValue.StatusCode = status;  //only set the global result flag, subsequent calls will flag comm errors
                }
                else
                {
                    //look in the extended list (lists with repeated data groups
                    HartParameterTag parameterTag = _Tag.ExtendedReply.Find(resultValue.Name);
                    if (parameterTag != null)
                    {
                        // An extended-reply name maps to its Group, the reply parameter holding
                        // the repeated data. The item receives that whole group value.
                        result = _Response.Parameters.Find(parameterTag.Group);
                        if (result != null)
                        {
                            resultValue.Value = result.Value;
                            resultValue.StatusCode = status;  //only set the global result flag, subsequent calls will flag comm errors
                        }
                    }
                }

            }

            return status;
        }

        /// <summary>
        /// Write values to the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToWrite">A list of items to write to the device.</param>
        /// <returns>The results of the write.</returns>
        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();  //DO NOT CALL
        }

        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();  //DO NOT CALL
        }


        #endregion

    }
}
