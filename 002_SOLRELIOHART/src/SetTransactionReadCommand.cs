/*
 * Reads items by running one HART command whose request values are gathered at call time. For each
 * request tag, a public HartDataSource property of the same name supplies the value and is stored
 * back into the tag. Otherwise the value is read from the data source as an item of that name,
 * except for TransactionCommandNumber, which keeps the definition's value. The response list is
 * rebuilt from the Reply tags before ExecuteCommand, and each requested item is then matched by
 * name to a response parameter, or through ExtendedReply to its group parameter. Both writes throw
 * NotSupportedException.
 */
using System;
using System.Reflection;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class SetTransactionReadCommand : HartCommand
    {
        /// <summary>
        /// The base constructor leaves channel, definition and data sources null, so Read cannot
        /// run on such an instance.
        /// </summary>
        public SetTransactionReadCommand()
            : base()
        {
        }

        public SetTransactionReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        #region Public Methods
        #endregion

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
                // A result entry is created for every requested item before the command runs, so
                // items that match nothing are still returned, with no value set.
                ItemValueResult resultValue = new ItemValueResult(new ItemIdentifier(item.Name));
                values.Add(resultValue);
            }

            //
            // fill items with value
            //
            _Request.Parameters = new HartParameterCollection();
            // Both lists are rebuilt on every call so values from an earlier read never leak into
            // this request.
            _Response.Parameters = new HartParameterCollection();


            foreach (HartParameterTag paramTag in _Tag.Request)
            {

                HartParameter parameter = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType, paramTag.Value);
                // Reflection looks up a public property by the tag's exact, case-sensitive name.
                PropertyInfo propertyInfo = typeof(HartDataSource).GetProperty(paramTag.Name);

                if (propertyInfo != null)
                {
                    // The fetched value is also written into the shared definition tag, so the tag
                    // keeps the last value used.
                    paramTag.Value = propertyInfo.GetValue(_HartDataSource, null);
                    parameter.Value = paramTag.Value;
                }
                else
                {
                    // TransactionCommandNumber keeps the value it was given from the definition.
                    if (paramTag.Name != "TransactionCommandNumber")
                    {
                        ItemValueResult   dataTag = new ItemValueResult();
                        DiagnosticInfo diagnosticInfo2 = new DiagnosticInfo();
                        // Only the value of this read is used; its returned status is not
                        // examined.
                        _HartDataSource.Read(context, new Item(parameter.Name), out dataTag, out diagnosticInfo2);
                        parameter.Value = dataTag.Value;
                    }

                }
                _Request.Parameters.Add(parameter);
            }

            foreach (HartParameterTag tmp in _Tag.Reply)
            {
                HartParameterTag paramTag = tmp as HartParameterTag;
                HartParameter parameter = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                _Response.Parameters.Add(parameter);
            }

            // Packing, sending and unpacking all happen here, and the one status returned applies
            // to every matched item.
            status = this.ExecuteCommand();

            foreach (ItemValueResult resultValue in values)
            {
                // A direct name match against the reply parameters is tried first.
                HartParameter result = _Response.Parameters.Find(resultValue.Name);

                if (result != null)
                {
                    resultValue.Value = result.Value;
                    resultValue.StatusCode = status;
                }
                else
                {
                    //look in the extended list (lists with repeated data groups
                    HartParameterTag parameterTag = _Tag.ExtendedReply.Find(resultValue.Name);
                    if (parameterTag != null)
                    {
                        // ExtendedReply entries name a repeated data group; the item takes the
                        // whole group parameter's value.
                        result = _Response.Parameters.Find(parameterTag.Group);
                        if (result != null)
                        {
                            resultValue.Value = result.Value;
                            resultValue.StatusCode = status;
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
            // Writing is not part of this command.
            throw new NotSupportedException();
        }

        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();  //DO NOT CALL
        }


        #endregion
    }

}
