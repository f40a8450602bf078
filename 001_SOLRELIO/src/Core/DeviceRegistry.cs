using System.IO;

namespace SOLRELIO.Core
{
	/// <summary>
	/// The device and channel definitions of a package, loaded from its DeviceRegistry.xml.
	/// </summary>
	public class DeviceRegistry
	{
		public const string RegistryFileName = "DeviceRegistry.xml";

		private DeviceRegistryConfiguration _Configuration = new DeviceRegistryConfiguration();

		public DeviceRegistry(IDPIPackage package)
		{
			string path = package.GetFileAbsoultePath(RegistryFileName);
			if (File.Exists(path))
			{
				_Configuration.Load(path);
			}
			else
			{
				Log.Error("Device registry " + path + " not found");
			}
		}

		public DeviceRegistryConfiguration Configuration
		{
			get { return _Configuration; }
		}
	}
}
