using SOLRELIO.Common;

namespace SOLRELIO.UI
{
	/// <summary>
	/// A widget as launchers and windows host it.
	/// </summary>
	public interface IWidget
	{
		string WidgetName { get; set; }

		bool EnableCloseWidget { get; set; }

		WidgetDefinition Definition { get; }

		/// <summary>
		/// True while the widget holds values the user changed and did not write.
		/// </summary>
		bool IsDirty { get; }

		void ActivateWidget();

		void DeactivateWidget();

		void Close();
	}
}
