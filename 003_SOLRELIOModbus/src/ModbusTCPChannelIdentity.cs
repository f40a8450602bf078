/*
 * Identifies a Modbus TCP channel by its IP address and port. The key takes the form
 * "modbus.serial.tcp-<IPADDRESS>-<PORT>". Identities with the same key compare equal and share the
 * hash cached at construction.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Linq.Expressions;

namespace SOLRELIO.Modbus
{
    public class ModbusTCPChannelIdentity : ChannelIdentity
    {
        public ModbusTCPChannelIdentity(NamedProperties properties)
        {
            // IPADDRESS is read with GetFailSafeString, while PORT is read directly through the
            // indexer.
            string IPAddress = properties.GetFailSafeString("IPADDRESS");
            string PortName = properties["PORT"];
            string Prefix = "modbus.serial.tcp";
            _UniqueKey = Prefix + "-" + IPAddress + "-" + PortName;
            _HashKey = _UniqueKey.GetHashCode();
        }
        public override int GetHashCode()
        {
            return _HashKey;
        }
        public override bool Equals(object obj)
        {
            // Equality holds only between ModbusTCPChannelIdentity instances; any other type gives
            // false.
            ModbusTCPChannelIdentity that = obj as ModbusTCPChannelIdentity;
            if (that == null)
            {
                return false;
            }
            if (this._UniqueKey == that._UniqueKey)
            {
                return true;
            }
            return false;
        }
        public override string ToString()
        {
            return _UniqueKey;
        }
    }
}
