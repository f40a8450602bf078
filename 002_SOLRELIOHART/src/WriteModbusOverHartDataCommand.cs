using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using ItemIdentifier = SOLRELIO.Data.ItemIdentifier;
using NamedProperties = SOLRELIO.Common.NamedProperties;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Write only stores values in configuration data items. This class never calls ExecuteCommand,
    /// so nothing is sent to the device from here.
    /// </summary>
    public class WriteModbusOverHartDataCommand : HartCommand
    {
        #region Constructors

        public WriteModbusOverHartDataCommand()
        { 
        }

        public WriteModbusOverHartDataCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            this._Request.Parameters = GetWriteParameterCollection();
        }

        #endregion

        #region Protected Methods

        #region IHartCommand Members


        /// <summary>
        /// Write property values based on name and value mapping.
        /// </summary>
        /// <param name="context">The OperationContext of this request.</param>
        /// <param name="itemsToWrite">The item values to write.</param>
        /// <param name="resultCollection">The result of the write operation for each item.</param>
        /// <param name="diagnosticInfo">Diagnostic information.</param>
        /// <returns>The result of the operation.</returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            StatusCode result = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfo = null;

            foreach (ItemValue item in itemsToWrite)
            {
                // Items with no configuration definition of that name are skipped and get no
                // result.
                VariableDefinition definition = _Configuration.GetDataItemDefinition(item.Name);
                if (definition != null)
                {
                    // Convert.ToString turns a null value into an empty string.
                    definition.Value = Convert.ToString(item.Value);
                    // Result holds the written value itself, not a status.
                    ItemResult itemResult = new ItemResult() {Name = item.Name, Result = item.Value};
                    resultCollection.Add(itemResult);
                }
            }

            // Always Good, whatever was stored or skipped.
            return result;
        }

        /// <summary>
        /// Write a propoerty based on the name and value combination specified on the command tag.
        /// </summary>
        /// <param name="context">The OperationContext of this request.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result of the write operation.</param>
        /// <param name="diagnosticInfo">Diagnostic information.</param>
        /// <returns>The result of the operation.</returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // context is checked only by the collection overload.
            ItemValueCollection values = new ItemValueCollection();
            values.Add(itemToWrite);
            StatusCode status = StatusCode.Good;
            // The returned result and diagnosticInfo are new empty objects. Nothing from the
            // overload's output is copied into them, and status is always Good.
            result = new ItemResult();
            diagnosticInfo = new DiagnosticInfo();

            ItemResultCollection resultCollection = new ItemResultCollection();
            DiagnosticInfoCollection infoCollection = new DiagnosticInfoCollection();
            this.Write(context, values, out resultCollection, out infoCollection);

            return status;
        }

        #endregion

        #endregion
    }
}
