using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.Core
{
	/// <summary>
	/// The registry file: DeviceDefinitions in the deviceSection, ChannelDefinitions (named by
	/// connection type) in the channelSection.
	/// </summary>
	public class DeviceRegistryConfiguration : SOLRELIO.Configuration.Configuration
	{
		public const string DeviceSectionName = "deviceSection";
		public const string ChannelSectionName = "channelSection";

		public IEnumerable<DeviceDefinition> DeviceDefinitionList
		{
			get
			{
				Section section = GetSection(DeviceSectionName);
				return section == null ? Enumerable.Empty<DeviceDefinition>() : section.GetChildren().OfType<DeviceDefinition>();
			}
		}

		/// <summary>
		/// The definition of vendor code, device type code, revision and device type, or null.
		/// </summary>
		public DeviceDefinition GetDeviceDefinition(string vendorCode, string deviceTypeCode, string revision, string deviceType)
		{
			return DeviceDefinitionList.FirstOrDefault(d => d.VendorCode == vendorCode && d.DeviceTypeCode == deviceTypeCode
				&& d.Revision == revision && d.DeviceType == deviceType);
		}

		/// <summary>
		/// The definition whose vendor and device type codes are those of the identity, or null.
		/// </summary>
		public DeviceDefinition GetDeviceDefinition(DeviceIdentity identity)
		{
			return DeviceDefinitionList.FirstOrDefault(d => d.VendorCode == identity.GetFailSafeString("VENDOR")
				&& d.DeviceTypeCode == identity.GetFailSafeString("DEVICE_TYPE_CODE"));
		}

		/// <summary>
		/// The first definition of the device type code, or null.
		/// </summary>
		public DeviceDefinition GetDeviceInformation(string deviceTypeCode)
		{
			return DeviceDefinitionList.FirstOrDefault(d => d.DeviceTypeCode == deviceTypeCode);
		}

		/// <summary>
		/// The device of vendor code, device type code and device type (protocol), or null.
		/// </summary>
		public ISystemDevice GetDeviceInformation(string vendorCode, string deviceTypeCode, string deviceType)
		{
			return DeviceDefinitionList.FirstOrDefault(d => d.VendorCode == vendorCode && d.DeviceTypeCode == deviceTypeCode
				&& d.DeviceType == deviceType);
		}

		public ChannelDefinition GetChannelDefinition(string connectionType)
		{
			Section section = GetSection(ChannelSectionName);
			return section == null ? null : section.GetElement(connectionType) as ChannelDefinition;
		}
	}
}
