/*
 * Identifies a serial Modbus channel by its port alone. The key takes the form
 * "modbus.serial.<PORT>", so "COM3" gives "modbus.serial.COM3". Two identities with the same port
 * compare equal and share the hash that is cached at construction.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Linq.Expressions;

namespace SOLRELIO.Modbus
{
    public class ModbusChannelIdentity : ChannelIdentity
    {
        public ModbusChannelIdentity(NamedProperties properties)
        {
          
            // The PORT entry is read through the indexer, with no check that the key exists.
            string PortName = properties["PORT"];
            string Prefix = "modbus.serial";
            _UniqueKey = Prefix + "." + PortName;
            _HashKey = _UniqueKey.GetHashCode();
        }
        public override int GetHashCode()
        {
            return _HashKey;
        }
        public override bool Equals(object obj)
        {
            // An object of any other type, including other ChannelIdentity subclasses, is never
            // equal to this identity.
            ModbusChannelIdentity that = obj as ModbusChannelIdentity;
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
