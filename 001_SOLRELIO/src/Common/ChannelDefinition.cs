using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A channel kind of the registry, named by its connection type: the channel class (Type), an
	/// optional IChannelProvider class that gives the channel, the device finder class and the
	/// data source a device finder uses on it.
	/// </summary>
	[Serializable]
	public class ChannelDefinition : ElementDefinition
	{
		[ConfigXMLField("provider")]
		public string Provider { get; set; }

		[ConfigXMLField("deviceFinder")]
		public string DeviceFinder { get; set; }

		[ConfigXMLField("deviceFinderDataSourceType")]
		public string DeviceFinderDataSourceType { get; set; }

		[ConfigXMLField("deviceFinderDataSourceConfigurationPath")]
		public string DeviceFinderDataSourceConfigurationPath { get; set; }
	}
}
