using SOLRELIO.Common;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// The configuration of a device's UI: variables, enumerations, groups and features.
	/// </summary>
	public class FDADeviceConfiguration : Configuration
	{
		public const string EnumerationSectionName = "enumerationSection";

		/// <summary>
		/// The enumeration of the name in the enumeration section, or null.
		/// </summary>
		public EnumerationDefinition GetEnumeration(string name)
		{
			Section section = GetSection(EnumerationSectionName);
			return section == null ? null : section.GetElement(name) as EnumerationDefinition;
		}
	}
}
