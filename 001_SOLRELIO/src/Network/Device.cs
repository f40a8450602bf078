using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	/// <summary>
	/// The base of the devices the application builds: what every device is known by.
	/// </summary>
	public abstract class Device
	{
		public abstract DeviceIdentity Identity { get; }
	}
}
