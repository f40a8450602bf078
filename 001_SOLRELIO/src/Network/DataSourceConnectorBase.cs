using SOLRELIO.Common;
using SOLRELIO.Core;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Base of data source connectors: the connection, its state and what it reached.
	/// </summary>
	public abstract class DataSourceConnectorBase
	{
		protected bool _IsInProgress;
		protected int _TimeRemaining;
		protected DiagnosticInfoCollection _DiagnosticInfoCollection = new DiagnosticInfoCollection();
		private IDPIApplication _SOLRELIOApplication;

		public DataSourceConnectorBase(IDPIApplication solrelioApplication)
		{
			_SOLRELIOApplication = solrelioApplication;
		}

		public IDPIApplication SOLRELIOApplication
		{
			get { return _SOLRELIOApplication; }
		}

		public IDPIApplication DPIApplication
		{
			get { return _SOLRELIOApplication; }
		}

		public NamedProperties ConnectionProperties { get; set; }

		public bool IsConnected { get; set; }

		public int MaxTime
		{
			get { return _TimeRemaining; }
		}

		public string ConnectedDeviceString { get; set; }

		public IDataSource DataSource { get; set; }

		/// <summary>
		/// The first diagnostic of the last connection attempt, or null.
		/// </summary>
		public DiagnosticInfo DiagnosticInfo
		{
			get { return _DiagnosticInfoCollection.Count > 0 ? _DiagnosticInfoCollection[0] : null; }
		}

		public DeviceIdentity Identity { get; set; }

		public object SessionID { get; set; }

		public IDeviceSetup DeviceSetup { get; set; }
	}
}
