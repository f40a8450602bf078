/*
 * Derives one on/off notify control value from the low four bits of the data source's EventStatus
 * item. It reads EventStatus through _HartDataSource instead of running its own command. It
 * reports 1 if any of bits 0 to 3 is set, and 0 otherwise. The requested names are not consulted;
 * the result always holds exactly one item, HART7EventNotifyControl.
 */
using System;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    public class HART7EventNotifyReadCommand : HartCommand
    {
        #region -- Fields --
        private HartParameterCollection _extendedReplyParameter;
        #endregion

        #region -- Methods --
        public HART7EventNotifyReadCommand()
        {

        }

        public HART7EventNotifyReadCommand(Network.IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, Network.IChannel channel) : base(dataSource, tag, config, channel)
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
            values = new ItemValueResultCollection();
            diagnosticInfo = null;
            var itemvaluerescoll = new ItemValueResultCollection();
            var itemCollection = new ItemCollection();
            itemCollection.Add(new Item("EventStatus"));
            // The data source's diagnostics are passed back as this method's diagnosticInfo.
            StatusCode sCode = _HartDataSource.Read(context, itemCollection, out itemvaluerescoll, out diagnosticInfo);
            var itemValueRes = new ItemValueResult();
            itemValueRes.Name = "HART7EventNotifyControl";
            // Convert.ToByte throws for values above 255. Example: 0x1A & 15 gives 0x0A, which is
            // nonzero, so the value becomes 1; 0x30 & 15 gives 0 and stays 0.
            itemValueRes.Value = Convert.ToByte(itemvaluerescoll[0].Value) & 15;
            if (Convert.ToInt16(itemValueRes.Value) != 0)
            {
                itemValueRes.Value = 1;
            }
            itemValueRes.StatusCode = sCode;
            values.Add(itemValueRes);
            // Good is returned whatever the read status; that status is only carried on the item.
            return SOLRELIO.Common.StatusCode.Good;
        }
        #endregion
    }    
}
