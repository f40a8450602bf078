using SOLRELIO.Common;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// The configuration of a client device: its groups and features.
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
