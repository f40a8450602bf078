using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Handles the Process Variable Code Write Command for the Hart interface
    /// </summary>
    public class ProcessVariableCodeWriteHartCommand : HartCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessVariableCodeWriteHartCommand" /> class.
        /// </summary>
        public ProcessVariableCodeWriteHartCommand()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessVariableCodeWriteHartCommand" /> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="config">The config.</param>
        /// <param name="channel">The channel.</param>
        public ProcessVariableCodeWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        /// <summary>
        /// Reads the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns></returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Reads come only from the locally cached configuration; the device is never queried.
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            //use a dummy implementation for this command.  This will read from locally cached values.
            foreach (Item item in itemsToRead)
            {
                VariableDefinition def = _Configuration.GetDataItemDefinition(item.Name);
                ItemValueResult temp = new ItemValueResult(new ItemIdentifier(item.Name));
                // A name with no cached definition still gets a result, with no value and Good
                // status.
                if (def != null)
                    temp.Value = def.Value;
                temp.StatusCode = StatusCode.Good;

                values.Add(temp);
            }

            return status;
        }

        /// <summary>
        /// Writes the item together with the PVTransmitterCode to the locally cached values.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            StatusCode status = StatusCode.Good;
            result = null;
            diagnosticInfo = null;

            // The item goes out with a PVTransmitterCode entry of the same value. The collection
            // overload then appends one more. For a write of X the batch becomes [X,
            // PVTransmitterCode, PVTransmitterCode], giving three cache writes and three Good
            // results.
            ItemValueCollection tempItems = new ItemValueCollection();
            ItemResultCollection temp = new ItemResultCollection();
            DiagnosticInfoCollection tempDiagnostic = new DiagnosticInfoCollection();
            tempItems.Add(itemToWrite);
            ItemValue tempPVTransCode = new ItemValue("PVTransmitterCode");
            tempPVTransCode.Value = itemToWrite.Value;
            tempItems.Add(tempPVTransCode);
            status = Write(context, tempItems, out temp, out tempDiagnostic);


            // Only the first result, the one for itemToWrite, is returned.
            if (temp != null && temp.Count > 0)
            {
                result = temp[0];
            }
            if (tempDiagnostic != null && tempDiagnostic.Count > 0)
            {
                diagnosticInfo = tempDiagnostic[0];
            }

            return status;
        }

        /// <summary>
        /// Writes the items to the locally cached values, and will always return Good - All items written.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The results.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfo = null;

            //The PVTransmitterCode (DeviceVarClass) is always written with the value of the first item,
            //as described in Specification 81, section 7.11, so that the cached code stays in step
            //with the value being written.
            ItemValue tempPVTransCode = new ItemValue("PVTransmitterCode");
            // Index 0 is safe here because the guard above rejects an empty collection.
            tempPVTransCode.Value = itemsToWrite[0].Value;
            // This appends to the caller's collection, so the caller sees the extra entry
            // afterwards. Reusing the same collection grows it on each call. The append happens
            // before the loop starts, so the new entry is written too.
            itemsToWrite.Add(tempPVTransCode);
            

            foreach (ItemValue item in itemsToWrite)
            {
                VariableDefinition def = _Configuration.GetDataItemDefinition(item.Name);
                // A null item value makes ToString throw, and the items after it are not written.
                if (def != null)
                    def.Value = item.Value.ToString();

                ItemResult result = new ItemResult(new ItemIdentifier(item.Name));
                result.StatusCode = StatusCode.Good;

                resultCollection.Add(result);
            }
            
            // Every item is reported Good, so the batch status is always Good.
            return status;
        }
    }
}
