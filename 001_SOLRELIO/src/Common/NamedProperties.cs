using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Named string properties, for example connection settings "PORT=COM1;ADDRESS=0".
	/// </summary>
	[Serializable]
	public class NamedProperties : Dictionary<string, string>
	{
		public NamedProperties()
		{
		}

		public NamedProperties(IDictionary<string, string> dictionary) : base(dictionary)
		{
		}

		protected NamedProperties(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The value under the key, or an empty string when the key is absent.
		/// </summary>
		public string GetFailSafeString(string key)
		{
			string value;
			return TryGetValue(key, out value) && value != null ? value : string.Empty;
		}

		public string GetValueAsString(string key)
		{
			return this[key];
		}

		public int GetValueAsInteger(string key)
		{
			return Convert.ToInt32(this[key], System.Globalization.CultureInfo.InvariantCulture);
		}

		public long GetAsInteger(string key)
		{
			return Convert.ToInt64(this[key], System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses "key=value;key=value" into properties; entries without '=' are skipped.
		/// </summary>
		public static NamedProperties Split(string text)
		{
			NamedProperties properties = new NamedProperties();
			if (string.IsNullOrEmpty(text))
			{
				return properties;
			}
			foreach (string entry in text.Split(';'))
			{
				int separator = entry.IndexOf('=');
				if (separator > 0)
				{
					properties[entry.Substring(0, separator).Trim()] = entry.Substring(separator + 1).Trim();
				}
			}
			return properties;
		}

		/// <summary>
		/// Writes the properties as "key=value;key=value", the form Split reads.
		/// </summary>
		public static string ToString(IDictionary<string, string> properties)
		{
			return string.Join(";", properties.Select(p => p.Key + "=" + p.Value));
		}

		/// <summary>
		/// The properties as "key=value;key=value", the text Split reads back.
		/// </summary>
		public override string ToString()
		{
			return ToString(this);
		}

		/// <summary>
		/// Parses an address set such as "0-15", "5" or "1,3,7-9" into its addresses.
		/// </summary>
		public static List<int> ToList(string addressSet)
		{
			List<int> list = new List<int>();
			if (string.IsNullOrEmpty(addressSet))
			{
				return list;
			}
			foreach (string part in addressSet.Split(','))
			{
				string[] range = part.Split('-');
				int first = Convert.ToInt32(range[0].Trim());
				int last = range.Length > 1 ? Convert.ToInt32(range[1].Trim()) : first;
				for (int address = first; address <= last; address++)
				{
					list.Add(address);
				}
			}
			return list;
		}
	}
}
