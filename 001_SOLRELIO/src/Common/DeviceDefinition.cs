using System;
using System.Linq;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A device kind of the registry, keyed by vendor code, device type code, revision and device
	/// type (protocol), with its client and UI device and the data sources that reach it.
	/// </summary>
	[Serializable]
	public class DeviceDefinition : ElementDefinition, ISystemDevice
	{
		public const string DataSourcesName = "DataSources";

		[ConfigXMLField("label")]
		public string Label { get; set; }

		[ConfigXMLField("vendor")]
		public string Vendor { get; set; }

		[ConfigXMLField("vendorCode")]
		public string VendorCode { get; set; }

		[ConfigXMLField("deviceTypeCode")]
		public string DeviceTypeCode { get; set; }

		[ConfigXMLField("deviceType")]
		public string DeviceType { get; set; }

		[ConfigXMLField("revision")]
		public string Revision { get; set; }

		public ClientDeviceDefinition ClientDeviceDefinition
		{
			get { return GetChildren().OfType<ClientDeviceDefinition>().FirstOrDefault(); }
		}

		public UIDeviceDefinition UIDeviceDefinition
		{
			get { return GetChildren().OfType<UIDeviceDefinition>().FirstOrDefault(); }
		}

		/// <summary>
		/// The element named DataSources whose children are the DataSourceDefinitions.
		/// </summary>
		public ConfigurationElement DataSources
		{
			get { return GetElement(DataSourcesName) as ConfigurationElement; }
		}

		/// <summary>
		/// The data source for the connection type, or null.
		/// </summary>
		public DataSourceDefinition GetDataSource(string connectionType)
		{
			return DataSources == null ? null : DataSources.GetElement(connectionType) as DataSourceDefinition;
		}
	}
}
