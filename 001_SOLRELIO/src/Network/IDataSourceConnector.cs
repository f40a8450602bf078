using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Finds the device of connection properties and builds the data source for it.
	/// </summary>
	public interface IDataSourceConnector
	{
		bool IsConnected { get; }

		/// <summary>
		/// Milliseconds the connection may still take.
		/// </summary>
		int MaxTime { get; }

		string ConnectedDeviceString { get; }

		NamedProperties ConnectionProperties { get; }

		IDataSource DataSource { get; }

		DiagnosticInfo DiagnosticInfo { get; }

		DeviceIdentity Identity { get; }

		object SessionID { get; set; }

		IDeviceSetup DeviceSetup { get; set; }

		StatusCode Initialize(NamedProperties connectionProperties);

		DiagnosticInfo Connect();
	}
}
