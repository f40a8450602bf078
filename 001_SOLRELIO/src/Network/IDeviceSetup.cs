namespace SOLRELIO.Network
{
	/// <summary>
	/// Prepares a device once its connector has reached it.
	/// </summary>
	public interface IDeviceSetup
	{
		void SetupDevice(IDataSourceConnector connector);
	}
}
