using System;
using System.Collections.Generic;

namespace SOLRELIO.Data
{
	/// <summary>
	/// A list of items that are also found by name; a name may occur more than once, the first
	/// one is found.
	/// </summary>
	[Serializable]
	public class ItemIdentifierCollection<T> : List<T> where T : ItemIdentifier
	{
		/// <summary>
		/// The first item of the name, or null.
		/// </summary>
		public T this[string name]
		{
			get { return Find(item => item != null && item.Name == name); }
		}

		public bool Contains(string name)
		{
			return IndexOf(name) >= 0;
		}

		public int IndexOf(string name)
		{
			return FindIndex(item => item != null && item.Name == name);
		}

		/// <summary>
		/// Removes the first item of the name; false when there is none.
		/// </summary>
		public bool Remove(string name)
		{
			int index = IndexOf(name);
			if (index < 0)
			{
				return false;
			}
			RemoveAt(index);
			return true;
		}
	}
}
