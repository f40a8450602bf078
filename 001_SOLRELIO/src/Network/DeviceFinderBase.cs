using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Core;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Base of device finders: the connection, the devices found, the errors met and the time left.
	/// </summary>
	public abstract class DeviceFinderBase
	{
		protected bool _IsInProgress;
		protected string _CurrentPollDevice;
		private List<DeviceIdentity> _DeviceList = new List<DeviceIdentity>();
		private DiagnosticInfoCollection _ErrorCollection = new DiagnosticInfoCollection();
		private IDPIApplication _SOLRELIOApplication;

		public DeviceFinderBase(IDPIApplication solrelioApplication)
		{
			_SOLRELIOApplication = solrelioApplication;
		}

		public IDPIApplication SOLRELIOApplication
		{
			get { return _SOLRELIOApplication; }
		}

		public NamedProperties ConnectionProperties { get; set; }

		/// <summary>
		/// Milliseconds the search may still take.
		/// </summary>
		public int TimeRemaining { get; set; }

		/// <summary>
		/// Set to end the search before the next address.
		/// </summary>
		public bool IsStop { get; set; }

		public DiagnosticInfoCollection ErrorCollection
		{
			get { return _ErrorCollection; }
		}

		/// <summary>
		/// Takes the connection and starts afresh: no devices, no errors, not stopped.
		/// </summary>
		public virtual void Initialize(NamedProperties connectionProperties)
		{
			ConnectionProperties = connectionProperties;
			_DeviceList.Clear();
			_ErrorCollection.Clear();
			IsStop = false;
		}

		public bool IsInProgress()
		{
			return _IsInProgress;
		}

		public IList<DeviceIdentity> GetDeviceList()
		{
			return _DeviceList;
		}

		public DiagnosticInfoCollection GetErrors()
		{
			return _ErrorCollection;
		}

		protected void AddDeviceList(DeviceIdentity identity)
		{
			_DeviceList.Add(identity);
		}

		/// <summary>
		/// The addresses of an address set such as "0-15", "5" or "1,3,7-9".
		/// </summary>
		public List<int> ParseToStringList(string addressSet)
		{
			return NamedProperties.ToList(addressSet);
		}
	}
}
