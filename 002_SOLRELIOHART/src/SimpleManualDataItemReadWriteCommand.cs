/*
 * Serves reads and writes of data items purely from in-memory configuration, without device
 * traffic. Both directions look up a VariableDefinition by item name through _Configuration. Read
 * copies its Value out, and Write stores the new value into it as a string, so a later Read
 * returns what was written. The single-item Write wraps its item in a collection and delegates to
 * the collection Write.
 */
using System.Linq;
using SOLRELIO.Network;

using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// This class is used to build commands that either read and write from XML only
    /// </summary>
    public class SimpleManualDataItemReadWriteCommand : HartCommand
    {
        public SimpleManualDataItemReadWriteCommand()
            : base()
        {
        }

        public SimpleManualDataItemReadWriteCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        // MODIFICATION FOR RFC-069, RFC-071
        #region ReadMethods
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode stat = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            
            foreach (Item item in itemsToRead)
            {
                // A name without a definition still yields a result, with Value left unset but
                // status Good. No diagnostics are added, so diagnosticInfo is returned empty.
                VariableDefinition iPar = _Configuration.GetDataItemDefinition(item.Name);

                ItemValueResult iResult = new ItemValueResult(new ItemIdentifier(item.Name));

                if (iPar != null)
                {
                    iResult.Value = iPar.Value;
                }
                iResult.StatusCode = StatusCode.Good;
                values.Add(iResult);
            }

            return stat;
        }
        #endregion

        #region Write Methodds
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            StatusCode stat = StatusCode.Good;
            result = null;
            diagnosticInfo = null;
            // Use a blank collection - not performance optimal, but effective in this situation
            ItemValueCollection holdColl = new ItemValueCollection();
            ItemResultCollection holdResult = new ItemResultCollection();
            DiagnosticInfoCollection holdDiag = new DiagnosticInfoCollection();
            holdColl.Add (itemToWrite);
            // The collection overload sets diagnosticInfo to null, so holdDiag comes back null and
            // diagnosticInfo stays null here. Result takes the single entry produced for
            // itemToWrite.
            stat = Write(context, holdColl, out holdResult, out holdDiag);

            if ((holdResult != null) && (holdResult.Count > 0))
            {
                result = holdResult[0];
            }

            if ( (holdDiag != null) && (holdDiag.Count > 0))
            {
                diagnosticInfo = holdDiag[0];
            }

            return stat;
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode stat = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            // Writes produce no diagnostics, and callers receive null rather than an empty
            // collection.
            diagnosticInfo = null;

            foreach (ItemValue value in itemsToWrite)
            {
                VariableDefinition iPar = _Configuration.GetDataItemDefinition(value.Name);
                
                if (iPar != null)
                {
                    // The value is kept as its ToString() text. For example, writing the integer 5
                    // makes a later Read return the string "5", not an int.
                    iPar.Value = value.Value.ToString();
                }

                // Every item, defined or not, gets a Good result in input order, and the method
                // always returns Good.
                ItemResult itemRes = new ItemResult(new ItemIdentifier(value.Name));
                itemRes.StatusCode = StatusCode.Good;
                resultCollection.Add(itemRes);
            }

            return stat;
        }
        #endregion
    }
}
