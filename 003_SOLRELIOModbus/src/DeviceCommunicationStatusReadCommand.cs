/*
 * Answers a read with one value named DeviceCommunicationStatus, taken from the data source's
 * communication status, whatever items are requested.
 */
using SOLRELIO.Data;
using SOLRELIO.Common;
namespace SOLRELIO.Modbus {
    public class DeviceCommunicationStatusReadCommand : ReadCommand {
        public DeviceCommunicationStatusReadCommand(IModbusDataSource dataSource) : base(dataSource) {
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection) {
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            ItemValueResult result = new ItemValueResult();
            result.Name = "DeviceCommunicationStatus";
            result.Value = _DataSource.GetCommunicationStatus();
            // Status is set to Good every time, and the single diagnostic mirrors it, so values
            // and diagnostics each hold exactly one entry.
            result.StatusCode = StatusCode.Good;
            values.Add(result);
            diagnosticInfoCollection.Add(new DiagnosticInfo(result.StatusCode));

            return StatusCode.Good;
        }
    }
}
