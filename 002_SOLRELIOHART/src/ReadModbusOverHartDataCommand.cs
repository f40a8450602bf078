/*
 * Reads and writes named items against the variable definitions held in the HART configuration,
 * without touching the channel in these methods. A Write stores each value as a string on its
 * definition, and a later Read hands that stored value back.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;

namespace SOLRELIO.HART
{
    public class ReadModbusOverHartDataCommand : HartCommand
    {
        private HartDataSource hartDataSource = new HartDataSource();


        public ReadModbusOverHartDataCommand()
            : base()
        { }

        public ReadModbusOverHartDataCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        { }

        /// <summary>
        /// Each name is looked up in the configuration, and names with no definition add nothing,
        /// so the result can hold fewer entries than were requested while the status stays Good.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode ret = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            foreach (Item tag in itemsToRead)
            {
                VariableDefinition vd = this._Configuration.GetDataItemDefinition(tag.Name);

                if (vd != null)
                {
                    ItemValueResult val = new ItemValueResult(new ItemIdentifier(tag.Name));
                    // After a Write this is the converted string, so an integer 5 written earlier
                    // reads back as "5".
                    val.Value = vd.Value;

                    values.Add(val);
                }
            }

            return ret;
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode ret = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            // Read returns an empty diagnostics collection, but here it is null, so callers must
            // check for null.
            diagnosticInfo = null;

            foreach (ItemValue tag in itemsToWrite)
            {
                VariableDefinition vd = this._Configuration.GetDataItemDefinition(tag.Name);

                if (vd != null)
                {
                    vd.Value = Convert.ToString(tag.Value);

                    ItemResult resultTag = new ItemResult();
                    resultTag.Name = tag.Name;
                    // Reports the caller's original value, not the string actually stored.
                    resultTag.Result = tag.Value;

                    resultCollection.Add(resultTag);
                }
            }

            return ret;
        }
    }
}
