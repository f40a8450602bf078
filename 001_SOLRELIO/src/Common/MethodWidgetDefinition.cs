using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A wizard widget: its child named "methodPaths" lists the paths (MethodPathCollectionDefinition),
	/// its child named "view" the pages (MethodPageDefinition).
	/// </summary>
	[Serializable]
	public class MethodWidgetDefinition : WidgetDefinition
	{
		public const string ViewElementName = "view";

		/// <summary>
		/// The path the wizard starts with.
		/// </summary>
		[ConfigXMLField("defaultMethodPath")]
		public string DefaultMethodPath { get; set; }

		/// <summary>
		/// The element that holds the page definitions, or null.
		/// </summary>
		public ConfigurationElement View
		{
			get { return GetElement(ViewElementName) as ConfigurationElement; }
		}
	}
}
