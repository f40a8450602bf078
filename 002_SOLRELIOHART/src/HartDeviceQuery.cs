/*
 * Builds a channel identity for a HART query from a property set by joining "Hart", the PORT value
 * and the ADDRESS value into one key, and hashing it once in the constructor. Hashing and string
 * output then use that stored key.
 */
using System;

using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class HartDeviceQuery : ChannelIdentity
    {
        #region Lifecycle
        public HartDeviceQuery(NamedProperties properties)
        {
            string key = string.Empty;

            Guard.CollectionNotNullOrEmpty(properties, "properties");
            Guard.ExpectedKeysPresentInDictionary(properties, "properties", "PORT", "ADDRESS");

            key = properties["PORT"];

            string protocolName = "Hart";
            

            string queryAddress = string.Empty;
            if (properties.ContainsKey("ADDRESS"))
                queryAddress = Convert.ToString(properties["ADDRESS"]);
            string address = queryAddress.ToString();

            // For example, PORT "COM3" and ADDRESS "5" give "Hart.COM3.5".
            _UniqueKey = protocolName + "." + key + "." + address;
            // Computed once here, so GetHashCode returns the same value for the object's whole
            // life.
            _HashKey = this.UniqueKey.GetHashCode(); ;
        }
        #endregion Lifecycle

        #region Methods

        public override int GetHashCode()
        {
            return _HashKey;
        }

        public override string ToString()
        {
            return UniqueKey;
        }

        #endregion Methods

    }
}
