/*
 * Switches the notify control on or off with a read-modify-write of the data source's EventStatus
 * item, changing only bit 0. The single-item Write wraps its value and delegates to the collection
 * form, so both paths follow the same sequence. That sequence reads EventStatus, stops if the read
 * is not Good, sets or clears the bit, and writes the whole value back.
 */
using System;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    public class HART7EventNotifyWriteCommand : HartCommand
    {
        #region Constant
        /// <summary>
        /// Mask for bit 0 of EventStatus.
        /// </summary>
        const int enableBit = 1;
        #endregion

        #region Constructor
        public HART7EventNotifyWriteCommand()
        {
            
        }

        public HART7EventNotifyWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel) : base(dataSource, tag, config, channel)
        {

        }
        #endregion

        #region Public Method
        public override SOLRELIO.Common.StatusCode Write(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemValueCollection itemsToWrite, out SOLRELIO.Data.ItemResultCollection resultCollection, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo)
        {
            Util.Guard.ArgumentNotNull(context, "context");
            Util.Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            resultCollection = new ItemResultCollection();
            diagnosticInfo = null;
            var itemvaluerescoll = new ItemValueResultCollection();
            var itemCollection = new ItemCollection();
            itemCollection.Add(new Item("EventStatus"));
            StatusCode sCode = _HartDataSource.Read(context, itemCollection, out itemvaluerescoll, out diagnosticInfo);
            if (sCode != StatusCode.Good)
            {
                // The write is skipped and resultCollection stays empty.
                return sCode;
            }
            int b = enableBit;
            var itemValColl = new ItemValueCollection();
            var itemValue = new ItemValue();
            itemValue.Name = "EventStatus";
            // Only the first item's value is used; zero clears the bit and any nonzero value sets
            // it.
            if (Convert.ToInt16(itemsToWrite[0].Value) == 0)
            {
                // Example: EventStatus 0x0B with a write of 0 becomes 0x0A; 0x0A with a write of 1
                // becomes 0x0B.
                itemValue.Value = Convert.ToInt64(itemvaluerescoll[0].Value) & ~b;
            }
            else
            {
                itemValue.Value = Convert.ToInt64(itemvaluerescoll[0].Value) | b;
            }
            itemValColl.Add(itemValue);
            // The result collection, diagnostics and status all come straight from the data source
            // write.
            sCode = _HartDataSource.Write(context, itemValColl, out resultCollection, out diagnosticInfo);               
            return sCode;
        }
        #endregion

        #region Base Class Methods
        /// <summary>
        /// The single-item form wraps the item in a collection and delegates. It returns the first
        /// item result, a new diagnostic object and the status of the delegated write.
        /// </summary>
        public override SOLRELIO.Common.StatusCode Write(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out SOLRELIO.Common.DiagnosticInfo diagnosticInfo)
        {
            var itemValColl = new ItemValueCollection();
            itemValColl.Add(itemToWrite);
            StatusCode sCode = StatusCode.Good;
            result = new ItemResult();
            diagnosticInfo = new DiagnosticInfo();
            var itemResCol = new ItemResultCollection();
            var diagCol = new DiagnosticInfoCollection();
            sCode = Write(context, itemValColl, out itemResCol, out diagCol);
            // If no results came back, including after a failed EventStatus read, result stays the
            // new empty ItemResult.
            if (itemResCol != null && itemResCol.Count > 0)
            {
                result = itemResCol[0];
            }
            return sCode;
        }
        #endregion
    }
}
