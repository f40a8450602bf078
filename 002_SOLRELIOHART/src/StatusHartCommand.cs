/*
 * Reads status items with one ExecuteCommand call. It then fills each requested name either
 * straight from the response parameter of the same name or, through an ExtendedReply tag, from one
 * bit of the response parameter named by the tag's Group. The request parameters are not rebuilt
 * in this method, and bits are taken only from the low 16 bits. Every filled item carries the
 * command's status, which is also returned.
 */
using System;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    public class StatusHartCommand : HartCommand
    {
        #region -- Fields --
        private HartParameterCollection _extendedReplyParameter;
        #endregion

        #region -- Methods --
        public StatusHartCommand()
        {           
        }

        public StatusHartCommand(Network.IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, Network.IChannel channel) : base(dataSource, tag, config, channel)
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

            // Each requested name gets a result slot; a name matching neither a parameter nor a
            // tag keeps no value and no status.
            foreach (Item i in itemsToRead)
            {
                var aq = new ItemValueResult(new ItemIdentifier(i.Name));
                values.Add(aq);
            }

            result = ExecuteCommand();
            foreach(ItemValueResult iValueRes in values)
            {
                var p = _Response.Parameters.Find(iValueRes.Name);
                if(p != null)
                {
                    iValueRes.Value = p.Value;
                    iValueRes.StatusCode = result;
                }
                else
                {
                    var tag = _Tag.ExtendedReply.Find(iValueRes.Name);
                    if(tag != null)
                    {
                        p = _Response.Parameters.Find(tag.Group);
                        if(p != null)
                        {
                            int value = (int)Convert.ToInt64(p.Value);
                            // Example: response 0x10004 with Index 2 masks to 4 and then 4, so
                            // true; Index 16 gives 0 after the 16-bit mask, so false.
                            value &= 65535;
                            value &= (1 << tag.Index);
                            if (tag.DataType == "Bool")
                            {
                                iValueRes.Value = (value == 0) ? false : true;
                                iValueRes.StatusCode = result;
                            }
                            else
                            {
                                // Non-Bool tags get the isolated bit's weight, e.g. 4 rather than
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
