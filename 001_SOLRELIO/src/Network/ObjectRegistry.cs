using System;
using System.Collections.Generic;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Objects shared across the application by key and type, for example open channels.
	/// </summary>
	public static class ObjectRegistry
	{
		private static readonly Dictionary<string, object> _Components = new Dictionary<string, object>();

		/// <summary>
		/// The object registered under the key if it is of the type, else null.
		/// </summary>
		public static object GetComponent(string key, Type type)
		{
			lock (_Components)
			{
				object component;
				return _Components.TryGetValue(key, out component) && type.IsInstanceOfType(component) ? component : null;
			}
		}

		public static void RegisterComponentInstance(string key, Type type, object instance)
		{
			lock (_Components)
			{
				_Components[key] = instance;
			}
		}

		public static void UnregisterComponent(string key)
		{
			lock (_Components)
			{
				_Components.Remove(key);
			}
		}
	}
}
