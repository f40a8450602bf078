/*
 * Runs one HART command and maps its reply back to the requested items. Request parameters are
 * built from the definition's Request tags. A matching public property of HartDataSource supplies
 * the value; otherwise a cacheable tag takes the data source's indexed value, and other tags keep
 * their own stored value. Reply parameters are created empty, filled by ExecuteCommand, and
 * matched to items by name or through an extended-reply Group.
 */
using SOLRELIO.HART;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Reflection;

namespace SOLRELIO.DortaTro
{
    public class SimpleTransactionReadCommand : HartCommand
    {
        public SimpleTransactionReadCommand()
            : base()
        {

        }

        public SimpleTransactionReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {

        }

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
                // Starts with the tag's stored value, which the branches below may replace.
                HartParameter parameter = new HartParameter(item.Name, item.Length, item.DataType, item.Value);
                PropertyInfo propertyInfo = typeof(HartDataSource).GetProperty(item.Name);
                if (propertyInfo != null)
                {
                    item.Value = propertyInfo.GetValue(this._HartDataSource, null);
                    parameter.Value = item.Value;
                }
                else if (item.IsCacheable == true)
                {
                    // Cacheable parameters take the value the data source holds under that name.
                    parameter.Value = _HartDataSource.GetIndexItemValue(item.Name);
                }
                _Request.Parameters.Add(parameter);

            }
            foreach (HartParameterTag item in _Tag.Reply)
            {

                HartParameter parameter = new HartParameter(item.Name, item.Length, item.DataType);
                _Response.Parameters.Add(parameter);

            }
            // Runs with the parameters just built; its status is returned unchanged and no
            // per-item status is set.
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
                    // Items without their own reply parameter fall back to the group parameter
                    // named in their extended-reply tag.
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
