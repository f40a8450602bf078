/*
 * Defines a HART command whose Read checks its arguments and then answers with empty value and
 * diagnostic collections and the status built from code 0. It sends no request over the channel
 * and reads or changes no configuration.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class ReadModbusOverHartDataItemNameCommand: HartCommand
    {
        #region Private

        HartDataSource hartDataSource = new HartDataSource();

        #endregion

        #region Constructors

        public ReadModbusOverHartDataItemNameCommand()
        {
        }

        public ReadModbusOverHartDataItemNameCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        /// <summary>
        /// Whatever item names are requested, no values are produced for them.
        /// </summary>
        public override global::SOLRELIO.Common.StatusCode Read(global::SOLRELIO.Common.OperationContext context, global::SOLRELIO.Data.ItemCollection itemsToRead, out global::SOLRELIO.Data.ItemValueResultCollection values, out global::SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            StatusCode result = new StatusCode(0);

            // create a list of Hart response
            values = new ItemValueResultCollection();

            // create a diagnostic info object
            diagnosticInfo = new DiagnosticInfoCollection();

            // The status is not changed after it is built, so every call that gets past the guards
            // returns the same code.
            return result;

        }

        #endregion

    }
}
