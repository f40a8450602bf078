using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Core
{
	/// <summary>
	/// The root of an application: its container, package, resources, registry, device and data source.
	/// </summary>
	public interface IDPIApplication
	{
		IDevice Device { get; }

		IDataSource DataSource { get; }

		IDPIPackage Package { get; }

		IResourceProvider ResourceProvider { get; }

		DeviceRegistry DeviceRegistry { get; }

		IDPIContainer Container { get; }

		bool BuildDevice();
	}
}
