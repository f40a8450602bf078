using System;
using System.Collections.Generic;

namespace SOLRELIO.Data
{
	/// <summary>
	/// Data items found by the name of their variable.
	/// </summary>
	public class DataItemCollection : List<DataItem>, IDisposable
	{
		public DataItem this[string name]
		{
			get { return Find(item => item != null && item.Definition.Name == name); }
		}

		public bool Contains(string name)
		{
			return this[name] != null;
		}

		/// <summary>
		/// Disposes the items and empties the collection.
		/// </summary>
		public void Dispose()
		{
			foreach (DataItem item in this)
			{
				if (item != null)
				{
					item.Dispose();
				}
			}
			Clear();
		}
	}
}
