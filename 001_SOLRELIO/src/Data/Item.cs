using System;

namespace SOLRELIO.Data
{
	/// <summary>
	/// An item to read.
	/// </summary>
	[Serializable]
	public class Item : ItemIdentifier
	{
		public Item()
		{
		}

		public Item(string name) : base(name)
		{
		}

		public Item(ItemIdentifier itemIdentifier) : base(itemIdentifier)
		{
		}
	}
}
