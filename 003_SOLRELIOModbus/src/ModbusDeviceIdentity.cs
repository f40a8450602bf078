/*
 * Builds a Modbus device's identity from a key-value dictionary, setting -1 for a missing address,
 * type code, vendor or version. Composes a DeviceID from host name, connection type, optional IP,
 * port and address.
 */
using System.Collections.Generic;
using System.Net;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
	public class ModbusDeviceIdentity : DeviceIdentity
	{
        public ModbusDeviceIdentity(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
            Initialize();
            DeviceType = "PhysicalDevice";
        }

        private void Initialize()
        {
            if (!ContainsKey("ADDRESS")) Address = -1;
            if (!ContainsKey("DEVICE_TYPE_CODE")) DeviceTypeCode = -1;
            if (!ContainsKey("VENDOR")) VendorCode = -1;
            if (!ContainsKey("VERSION")) SoftwareRevision = -1;
            DeviceID = "device://" + Dns.GetHostName() + "/" + ConnectionType + "/";
            // The IP segment is added only for the TCP connection type when IPADDRESS is present.
            if (ConnectionType == "solrelio.modbus.serial.tcp" && ContainsKey("IPADDRESS"))
            {
                DeviceID += this["IPADDRESS"].ToString() + "/";
            }
            DeviceID += Port + "/" + Address;
        }
	}
}
