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
		/// The first item whose value is the given text, or null.
		/// </summary>
		public EnumItemDefinition GetItemMatchingValue(string value)
		{
			foreach (IConfigurationElement element in Children)
			{
				EnumItemDefinition item = element as EnumItemDefinition;
				if (item != null && item.Value == value)
				{
					return item;
				}
			}
			return null;
		}
	}
}
