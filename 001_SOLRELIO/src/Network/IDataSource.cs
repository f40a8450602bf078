/*
 * Declares how one device's items are read and written, each in single-item, collection and array
 * forms that return an overall status plus per-item results and diagnostics.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Reads and writes the items of one device over a channel.
	/// </summary>
	public interface IDataSource
	{
		DeviceIdentity Identity { get; set; }

		IChannel Channel { get; }

		DataSourceDefinition DataSourceDefinition { get; set; }

		void Initialize(DeviceDefinition deviceDefinition);

		void SetCommunicationStatus(int status);

		int GetCommunicationStatus();

		StatusCode Read(OperationContext context, ItemCollection items, out ItemValueResultCollection results, out DiagnosticInfoCollection diagnosticInfos);

		StatusCode Read(OperationContext context, Item item, out ItemValueResult result, out DiagnosticInfo diagnosticInfo);

		StatusCode Read(OperationContext context, ItemCollection items, out ItemValueResult[] results, out DiagnosticInfo[] diagnosticInfos);

		StatusCode Write(OperationContext context, ItemValueCollection items, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfos);

		StatusCode Write(OperationContext context, ItemValue item, out ItemResult result, out DiagnosticInfo diagnosticInfo);

		/// <summary>
		/// Takes ref arrays: DataSource's collection Write presizes them to the item count before
		/// calling this form.
		/// </summary>
		StatusCode Write(OperationContext context, ItemValueCollection items, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos);

		/// <summary>
		/// DataSource releases its channel here and drops the reference; its Dispose also calls it.
		/// </summary>
		void Disconnect();
	}
}
