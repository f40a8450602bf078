/*
 * Answers reads by returning the shared HART data source's device address for each requested item,
 * without querying anything per item. The base HartCommand constructor supplies _HartDataSource,
 * and this class overrides only Read.
 */
using SOLRELIO.Network;

using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    public class DeviceAddressReadCommand : HartCommand
    {
        public DeviceAddressReadCommand()
            : base()
        {
        }

        public DeviceAddressReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        #region Read Methodds
        /// <summary>
        /// Each item, whatever its name, gets the same Address value with Good status and a
        /// matching Good diagnostic, so values and diagnosticInfo stay index-aligned with
        /// itemsToRead. The method itself always returns Good.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode stat = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult iResult = new ItemValueResult(item.Name, StatusCode.Good);
                iResult.Value = _HartDataSource.Address;
                values.Add(iResult);
                diagnosticInfo.Add(new DiagnosticInfo(StatusCode.Good));
            }

            return stat;
        }
        #endregion
    }
}
