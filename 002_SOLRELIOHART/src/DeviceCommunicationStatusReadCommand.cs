/*
 * Reports the data source's communication status as one fixed result item, whatever items were
 * asked for. Read checks its arguments, takes the value from the inherited _HartDataSource, and
 * marks both the item and the call Good. Both constructors only forward to the base.
 */
using SOLRELIO;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    public class DeviceCommunicationStatusReadCommand : HartCommand
    {
        #region Constructors
            public DeviceCommunicationStatusReadCommand()
            {
            }

            public DeviceCommunicationStatusReadCommand(IDataSource dataSource, HartCommandDefinition tag,
                                                        HartConfiguration config, IChannel channel)
                : base(dataSource, tag, config, channel)
            {
            }
        #endregion

        #region Inherited methods
            public override StatusCode Read(OperationContext context,
                                            SOLRELIO.Data.ItemCollection itemsToRead,
                                            out ItemValueResultCollection values,
                                            out DiagnosticInfoCollection diagnosticInfoCollection
                                           )
            {
                Guard.ArgumentNotNull(context, "context");
                Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

                values = new ItemValueResultCollection();
                // The diagnostic collection is always returned empty.
                diagnosticInfoCollection = new DiagnosticInfoCollection();
                ItemValueResult itemValue = new SOLRELIO.Data.ItemValueResult();

                // The requested item names are not used, so the single result always carries this
                // fixed name even when several items were asked for.
                itemValue.Name ="DeviceCommunicationStatus";
                // The value comes straight from the data source. This method sends no device query
                // of its own.
                itemValue.Value = _HartDataSource.GetCommunicationStatus();
                itemValue.StatusCode = StatusCode.Good ;

                values.Add(itemValue);

                return StatusCode.Good;
            }

        #endregion
    }
}
