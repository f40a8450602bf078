/*
 * Gives typed names to the string entries of the base property bag. Each integer property writes
 * its number as invariant-culture text and reads it back through GetValueAsInteger. Each string
 * property reads through GetFailSafeString and writes the string as given. A typed property and a
 * direct write of its key change the same entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Identity of a device as named properties. The typed properties are stored under their keys
	/// (ADDRESS, DEVICE_TYPE_CODE, VENDOR, VERSION, ...), so code that reads the keys sees them.
	/// </summary>
	[Serializable]
	public class DeviceIdentity : NamedProperties
	{
		public DeviceIdentity()
		{
		}

		/// <summary>
		/// Fills the identity from the dictionary through the base, so keys such as ADDRESS show
		/// through the typed properties.
		/// </summary>
		public DeviceIdentity(IDictionary<string, string> dictionary) : base(dictionary)
		{
		}

		/// <summary>
		/// Deserialization constructor for the Serializable type; it hands info and context to the
		/// base.
		/// </summary>
		protected DeviceIdentity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		public int Address
		{
			get { return GetValueAsInteger("ADDRESS"); }
			// The invariant culture keeps the stored text independent of the current locale, e.g.
			// -5 is stored as "-5".
			set { this["ADDRESS"] = value.ToString(CultureInfo.InvariantCulture); }
		}

		public int DeviceTypeCode
		{
			get { return GetValueAsInteger("DEVICE_TYPE_CODE"); }
			set { this["DEVICE_TYPE_CODE"] = value.ToString(CultureInfo.InvariantCulture); }
		}

		public int VendorCode
		{
			// VENDOR holds the numeric code; the vendor's name is under VENDOR_NAME.
			get { return GetValueAsInteger("VENDOR"); }
			set { this["VENDOR"] = value.ToString(CultureInfo.InvariantCulture); }
		}

		public int SoftwareRevision
		{
			// The software revision lives under the VERSION key.
			get { return GetValueAsInteger("VERSION"); }
			set { this["VERSION"] = value.ToString(CultureInfo.InvariantCulture); }
		}

		public string ConnectionType
		{
			get { return GetFailSafeString("CONNECTION_TYPE"); }
			set { this["CONNECTION_TYPE"] = value; }
		}

		public string Port
		{
			get { return GetFailSafeString("PORT"); }
			set { this["PORT"] = value; }
		}

		public string DeviceType
		{
			get { return GetFailSafeString("DEVICE_TYPE"); }
			set { this["DEVICE_TYPE"] = value; }
		}

		public string DeviceID
		{
			get { return GetFailSafeString("DEVICE_ID"); }
			set { this["DEVICE_ID"] = value; }
		}

		public string DeviceModel
		{
			get { return GetFailSafeString("DEVICE_MODEL"); }
			set { this["DEVICE_MODEL"] = value; }
		}

		public string DeviceTag
		{
			get { return GetFailSafeString("DEVICE_TAG"); }
			set { this["DEVICE_TAG"] = value; }
		}

		public string VendorName
		{
			get { return GetFailSafeString("VENDOR_NAME"); }
			set { this["VENDOR_NAME"] = value; }
		}

		public string DeviceName
		{
			get { return GetFailSafeString("DEVICE_NAME"); }
			set { this["DEVICE_NAME"] = value; }
		}

		public string DisplayName
		{
			get { return GetFailSafeString("DISPLAY_NAME"); }
			set { this["DISPLAY_NAME"] = value; }
		}
	}
}
