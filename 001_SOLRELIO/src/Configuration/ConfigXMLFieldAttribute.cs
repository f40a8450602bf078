using System;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// Marks a property that the configuration loader fills from the XML attribute of the given name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class ConfigXMLFieldAttribute : Attribute
	{
		public ConfigXMLFieldAttribute(string xmlName)
		{
			XmlName = xmlName;
		}

		public string XmlName { get; private set; }
	}
}
