using SOLRELIO.Common;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// The configuration of a client device's UI: its groups, features and widgets.
	/// </summary>
	public class DeviceConfiguration : Configuration
	{
		public const string WidgetSectionName = "widgetSection";

		/// <summary>
		/// The widget of the name in the widget section, or null.
		/// </summary>
		public WidgetDefinition GetWidgetDefinition(string name)
		{
			Section section = GetSection(WidgetSectionName);
			return section == null ? null : section.GetElement(name) as WidgetDefinition;
		}
	}
}
