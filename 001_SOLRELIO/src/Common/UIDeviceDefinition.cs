using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The UI device class (Type) of a device definition and its configuration file.
	/// </summary>
	[Serializable]
	public class UIDeviceDefinition : ElementDefinition
	{
		[ConfigXMLField("configurationPath")]
		public string ConfigurationPath { get; set; }
	}
}
