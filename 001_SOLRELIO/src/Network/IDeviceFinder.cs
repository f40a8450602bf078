using System.Collections.Generic;
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Polls the addresses of a connection for devices.
	/// </summary>
	public interface IDeviceFinder
	{
		NamedProperties ConnectionProperties { get; set; }

		IDataSource DataSource { get; }

		void Initialize(NamedProperties connectionProperties);

		void Find();

		bool IsInProgress();

		IList<DeviceIdentity> GetDeviceList();

		DiagnosticInfoCollection GetErrors();

		int GetCurrentPollAddress();

		int GetTimeRemaining();
	}
}
