namespace SOLRELIO.Common
{
	/// <summary>
	/// A device kind the system's device registry knows (its DeviceDefinition).
	/// </summary>
	public interface ISystemDevice
	{
	}
}
