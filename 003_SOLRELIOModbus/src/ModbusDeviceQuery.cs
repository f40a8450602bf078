/*
 * Builds a channel key for one device on a port, in the form "MODBUS.<PORT>.<ADDRESS>", and caches
 * its hash.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    public class ModbusDeviceQuery : ChannelIdentity
    {
        public ModbusDeviceQuery(NamedProperties properties)
        {
            string PortName = properties["PORT"];
            string Prefix = "MODBUS";
            string Address = string.Empty;
            // When ADDRESS is missing the key ends with a bare dot, so "COM1" gives
            // "MODBUS.COM1.".
            if (properties.ContainsKey("ADDRESS"))
            {
                Address = Convert.ToString(properties["ADDRESS"]); 
            }
            string SlaveAddress = Address.ToString();
            _UniqueKey = Prefix + "." + PortName + "." + SlaveAddress;
            _HashKey = UniqueKey.GetHashCode();
        }
        public override int GetHashCode()
        {
            return _HashKey;
        }
        public override string ToString()
        {

            return UniqueKey;
        }
    }
}
