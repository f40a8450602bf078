namespace SOLRELIO.DortaTro
{
	using System.Collections.Generic;
	using System.Windows.Controls;
	using SOLRELIO.Controls;
	using SOLRELIO.UI;

	/// <summary>
	/// Interface defining the contract for launching dynamic widgets
	/// </summary>
	public interface ITabWidgetLauncher : IWidgetLauncher
	{
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Gets a reference to the active widget.
		/// </summary>
		IWidget GetActiveWidget();

		/// <summary>
		/// Gets a reference to the widget collection
		/// </summary>
		List<IWidget> GetWidgets();

		/// <summary>
		/// Clears the hot item tab style.
		/// </summary>
		void ClearHotItemTabStyle();

		/// <summary>
		/// Gets a value indicating whether this instance is dirty.
		/// </summary>
		bool IsDirty { get; }

		/// <summary>
		/// Occurs when the selection changes.
		/// </summary>
		event SelectionChangedEventHandler SelectionChanged;
	}
}
