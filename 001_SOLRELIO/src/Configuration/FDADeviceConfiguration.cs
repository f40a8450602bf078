using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// The configuration of a device's data: variables, enumerations, validators, formatters and
	/// subscriptions.
	/// </summary>
	public class FDADeviceConfiguration : Configuration
	{
		public const string EnumerationSectionName = "enumerationSection";
		public const string ValidatorSectionName = "validatorSection";

		/// <summary>
		/// The enumeration of the name in the enumeration section, or null.
		/// </summary>
		public EnumerationDefinition GetEnumeration(string name)
		{
			Section section = GetSection(EnumerationSectionName);
			return section == null ? null : section.GetElement(name) as EnumerationDefinition;
		}

		/// <summary>
		/// The validators listed under the control's name in the validator section (none when
		/// the control has no entry).
		/// </summary>
		public List<ValidatorDefinition> GetValidators(string name)
		{
			Section section = GetSection(ValidatorSectionName);
			ConfigurationElement element = section == null ? null : section.GetElement(name) as ConfigurationElement;
			return element == null ? new List<ValidatorDefinition>() : element.GetChildren().OfType<ValidatorDefinition>().ToList();
		}
	}
}
