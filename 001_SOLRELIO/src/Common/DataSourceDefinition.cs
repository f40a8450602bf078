using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A data source of a device definition, named by its connection type: its class (Type),
	/// configuration file and timing.
	/// </summary>
	[Serializable]
	public class DataSourceDefinition : ElementDefinition
	{
		[ConfigXMLField("configurationPath")]
		public string ConfigurationPath { get; set; }

		[ConfigXMLField("readDelay")]
		public int ReadDelay { get; set; }

		[ConfigXMLField("writeDelay")]
		public int WriteDelay { get; set; }

		[ConfigXMLField("retryDelay")]
		public int RetryDelay { get; set; }
	}
}
