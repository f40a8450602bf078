/*
 * Items to read, found by name; AddItems appends one new Item per given name, duplicates included.
 */
using System;

namespace SOLRELIO.Data
{
	[Serializable]
	public class ItemCollection : ItemIdentifierCollection<Item>
	{
		public void AddItems(string[] names)
		{
			foreach (string name in names)
			{
				Add(new Item(name));
			}
		}
	}
}
