/*
 * Runs one HART command whose request carries values taken from the data source and maps the reply
 * back to the requested items. Request parameters come from the definition's Request tags. Each
 * takes its value from a matching public property of HartDataSource or, except for
 * TransactionCommandNumber, from a read of that item on the data source. Reply parameters are
 * created empty from the Reply tags and filled by ExecuteCommand. The request and response
 * parameter lists are rebuilt on every call.
 */
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Reflection;

namespace SOLRELIO.DortaTro
{
    public class SetTransactionReadCommand : HartCommand
    {
        public SetTransactionReadCommand()
            : base()
        {

        }

		public SetTransactionReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {

        }

        /// <summary>
        /// Returns ExecuteCommand's status; item values are set but item statuses are not, and
        /// items that match no reply parameter keep their initial value.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = null;
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = new ItemValueResult(new ItemIdentifier(item.Name));
                values.Add(itemResult);
            }


            _Request.Parameters = new HartParameterCollection();
            _Response.Parameters = new HartParameterCollection();

            foreach (HartParameterTag item in _Tag.Request)
            {
                HartParameter parameter = new HartParameter(item.Name, item.Length, item.DataType, item.Value);
                // Looked up on the HartDataSource type by the parameter name, so a request tag
                // named like one of its public properties takes that property's current value.
                PropertyInfo propertyInfo = typeof(HartDataSource).GetProperty(item.Name);
                if (propertyInfo != null)
                {
                    // The value is also stored on the tag object, where it stays after this call.
                    item.Value = propertyInfo.GetValue(this._HartDataSource, null);
                    parameter.Value = item.Value;
                }
                else if (item.Name != "TransactionCommandNumber")
                {
                    // TransactionCommandNumber keeps the value from its tag. Any other parameter
                    // is read from the data source as a single item, and its value is used
                    // whatever status that read returns.
                    ItemValueResult itemResult = new ItemValueResult();
                    DiagnosticInfo info = new DiagnosticInfo();
                    base._HartDataSource.Read(context, new Item(parameter.Name), out itemResult, out info);
                    parameter.Value = itemResult.Value;
                }
                _Request.Parameters.Add(parameter);

            }
            foreach (HartParameterTag item in _Tag.Reply)
            {

                HartParameter parameter = new HartParameter(item.Name, item.Length, item.DataType);
                _Response.Parameters.Add(parameter);

            }
            statusCode = base.ExecuteCommand();
            foreach (ItemValueResult value in values)
            {
                HartParameter parameter = _Response.Parameters.Find(value.Name);
                if (parameter != null)
                {
                    value.Value = parameter.Value;
                }
                else
                {
                    // An item with no reply parameter of its own takes the whole value of the
                    // reply parameter named by its extended-reply tag's Group.
                    HartParameterTag tag = _Tag.ExtendedReply.Find(value.Name);
                    if (tag != null)
                    {
                        parameter = _Response.Parameters.Find(tag.Group);
                        if (parameter != null)
                        {
                            value.Value = parameter.Value;
                        }
                    }

                }

            }
            return statusCode;
        }

    }
}
