namespace SOLRELIO.Configuration
{
	/// <summary>
	/// The configuration of a client device: its groups and features.
	/// </summary>
	public class DeviceConfiguration : Configuration
	{
	}
}
