using System;
using System.Globalization;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// An enumeration: its children are EnumItemDefinitions, or EnumGroupDefinitions of them.
	/// </summary>
	[Serializable]
	public class EnumerationDefinition : ElementDefinition
	{
		/// <summary>
		/// The name of a variable whose value is kept across a refresh of the items.
		/// </summary>
		[ConfigXMLField("rememberableItem")]
		public string RememberableItem { get; set; }

		/// <summary>
		/// The first item whose value is the given number, or null.
		/// </summary>
		public EnumItemDefinition GetItemMatchingValue(int value)
		{
			foreach (IConfigurationElement element in Children)
			{
				EnumItemDefinition item = element as EnumItemDefinition;
				int itemValue;
				if (item != null && int.TryParse(item.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out itemValue) && itemValue == value)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// The first item whose value is the number the text gives, or null.
		/// </summary>
		public EnumItemDefinition GetItemMatchingValue(string value)
		{
			int number;
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? GetItemMatchingValue(number) : null;
		}
	}
}
