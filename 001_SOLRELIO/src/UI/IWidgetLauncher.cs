using SOLRELIO.Network;

namespace SOLRELIO.UI
{
	/// <summary>
	/// Hosts widgets by name.
	/// </summary>
	public interface IWidgetLauncher
	{
		IDevice Device { get; set; }

		void Launch(string widgetName);

		void Remove(string widgetName);

		void RemoveAll();
	}
}
