/*
 * Reads event-status items with a single command whose request parameters are all set to zero.
 * Each requested name is first matched directly against the response parameters. Names not found
 * there are resolved through an ExtendedReply tag to one bit of the response parameter named by
 * the tag's Group. Every item that gets filled carries the status of the one ExecuteCommand call,
 * and that status is also returned.
 */
using System;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    public class EventStatusHartCommand : HartCommand
    {
        #region -- Fields --
        private HartParameterCollection _extendedReplyParameter;
        #endregion

        #region -- Methods --
        public EventStatusHartCommand()
        {
        }

        public EventStatusHartCommand(Network.IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, Network.IChannel channel) : base(dataSource, tag, config, channel)
        {
            _Response.Parameters = GetReadParameterCollection();
            _extendedReplyParameter = new HartParameterCollection();
            foreach (HartParameterTag p in _Tag.ExtendedReply)
            {
                var aq = new HartParameter(p.Name, p.Length, p.DataType);
                _extendedReplyParameter.Add(aq);
            }
        }

        public override SOLRELIO.Common.StatusCode Read(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo)
        {
            Util.Guard.ArgumentNotNull(context, "context");
            Util.Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            var result = Common.StatusCode.Good;
            values = new ItemValueResultCollection();
            // Diagnostics are returned as null, not as an empty collection.
            diagnosticInfo = null;

            // The request is rebuilt on every read, with each parameter's Value set to 0.
            _Request.Parameters = new HartParameterCollection();
            foreach (HartParameterTag tag in _Tag.Request)
            {
                var p = new HartParameter(tag.Name, tag.Length, tag.DataType);
                p.Value = 0;
                _Request.Parameters.Add(p);
            }

            foreach (Item i in itemsToRead)
            {
                var aq = new ItemValueResult(new ItemIdentifier(i.Name));
                values.Add(aq);
            }

            // One exchange serves all items; a name that matches neither a parameter nor a tag
            // keeps no value and no status.
            result = ExecuteCommand();

            foreach (ItemValueResult iValueRes in values)
            {
                var p = _Response.Parameters.Find(iValueRes.Name);
                if (p != null)
                {
                    iValueRes.Value = p.Value;
                    iValueRes.StatusCode = result;
                }
                else
                {
                    var tag = _Tag.ExtendedReply.Find(iValueRes.Name);
                    if (tag != null)
                    {
                        p = _Response.Parameters.Find(tag.Group);
                        if (p != null)
                        {
                            long value = Convert.ToInt64(p.Value);
                            // Keeps the low 32 bits. Example: response 0x100000008 with Index 3
                            // masks to 8 and then 8, so a Bool tag reads true.
                            value &= 4294967295;
                            value &= (1 << tag.Index);
                            if (tag.DataType == "Bool")
                            {
                                iValueRes.Value = (value == 0) ? false : true;
                                iValueRes.StatusCode = result;
                            }
                            else
                            {
                                // Non-Bool tags get the isolated bit's weight, e.g. 8 rather than
                                // 1.
                                iValueRes.Value = value;
                                iValueRes.StatusCode = result;
                            }
                        }
                    }
                }
            }
            return result;
        }
        #endregion

    }
}
