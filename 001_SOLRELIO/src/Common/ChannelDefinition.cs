using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A channel kind of the registry, named by its connection type: the channel provider class
	/// (Type) and the data source a device finder uses on it.
	/// </summary>
	[Serializable]
	public class ChannelDefinition : ElementDefinition
	{
		[ConfigXMLField("deviceFinderDataSourceType")]
		public string DeviceFinderDataSourceType { get; set; }

		[ConfigXMLField("deviceFinderDataSourceConfigurationPath")]
		public string DeviceFinderDataSourceConfigurationPath { get; set; }
	}
}
