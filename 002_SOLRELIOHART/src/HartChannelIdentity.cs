/*
 * Identifies a HART channel by a string key built from named connection properties, and bases
 * equality, hashing and ToString on that key. The key and its hash are computed once, in the
 * constructor.
 */
using System;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
	public class HartChannelIdentity : ChannelIdentity
	{
		public HartChannelIdentity(SOLRELIO.Common.NamedProperties properties)
		{
			Util.Guard.CollectionNotNullOrEmpty( properties, "properties" );

			String port = properties["PORT"];
			String uniqueKey = "solrelio.Hart.serial";

			// Only for the "solrelio.ams" connection type is the device tag, when present,
			// appended directly after "serial" with no separator.
			if( properties["CONNECTION_TYPE"].ToString().Equals("solrelio.ams") )
				uniqueKey += 
					properties.ContainsKey("DEVICE_TAG") ? properties["DEVICE_TAG"].ToString() : String.Empty;

			// A serial link on port "COM1" gives the key "solrelio.Hart.serial.COM1".
			_UniqueKey = uniqueKey + "." + port;
			_HashKey   = _UniqueKey.GetHashCode();		
		}

		public override Int32 GetHashCode() 
		{
			return _HashKey; 
		}

		public override Boolean Equals(Object obj) 
		{
			Util.Guard.ArgumentNotNull( obj, "obj" );
			HartChannelIdentity val = obj as HartChannelIdentity;
			if ( val == null ) 
			{
				return false;
			}
			else if ( _UniqueKey == val._UniqueKey ) 
			{
				return true;
			} 
			return false;
		}

		public override String ToString() 
		{
			return _UniqueKey;
		}
	}
}
