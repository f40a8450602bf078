using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The logic behind a widget: its data items and their values, its controls by name, its
	/// operations and the device it works on.
	/// </summary>
	public interface IWidgetController
	{
		IDevice Device { get; }

		IResourceProvider ResourceProvider { get; }

		WidgetDefinition Definition { get; set; }

		/// <summary>
		/// The widget that shows this controller.
		/// </summary>
		IWidget Widget { get; set; }

		IAsyncIO AsyncIO { get; }

		/// <summary>
		/// Creates the mediators the definition names.
		/// </summary>
		void Initialize();

		/// <summary>
		/// The control of the name, or null.
		/// </summary>
		IControl GetControl(string name);

		/// <summary>
		/// The data item of the name the widget holds, or null.
		/// </summary>
		DataItem GetItem(string name);

		DataItem GetOrCreateBindableDataItem(string name);

		object GetValue(string name);

		void SetValue(string name, object value);

		/// <summary>
		/// Sets a value as the user entered it and tells the mediators.
		/// </summary>
		void SetUserValue(string name, object value);

		void ShowControl(IControl control);

		void HideControl(IControl control);

		void EnableControl(IControl control);

		void DisableControl(IControl control);

		void HideItem(string name);

		void EnableItem(string name);

		/// <summary>
		/// Marks the items that were written well as no longer changed by the user.
		/// </summary>
		void ClearHotItems(ItemResultCollection results);

		void ClearHotItem(string name);

		/// <summary>
		/// The operation of the name if it was created, else null.
		/// </summary>
		IOperation GetOperation(string name);

		void ShowControlHelp(string help);
	}
}
