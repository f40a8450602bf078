using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The client device class (Type) of a device definition and its configuration files.
	/// </summary>
	[Serializable]
	public class ClientDeviceDefinition : ElementDefinition
	{
		[ConfigXMLField("configurationPath")]
		public string ConfigurationPath { get; set; }

		[ConfigXMLField("deviceConfigurationPath")]
		public string DeviceConfigurationPath { get; set; }
	}
}
