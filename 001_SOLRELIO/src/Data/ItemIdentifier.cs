using System;

namespace SOLRELIO.Data
{
	/// <summary>
	/// Names an item of a data source, with the handles a client or server attaches to it.
	/// </summary>
	[Serializable]
	public class ItemIdentifier
	{
		public ItemIdentifier()
		{
		}

		public ItemIdentifier(string name)
		{
			Name = name;
		}

		public ItemIdentifier(ItemIdentifier itemIdentifier)
		{
			if (itemIdentifier != null)
			{
				Name = itemIdentifier.Name;
				ItemPath = itemIdentifier.ItemPath;
				ClientHandle = itemIdentifier.ClientHandle;
				ServerHandle = itemIdentifier.ServerHandle;
			}
		}

		public string Name { get; set; }

		public string ItemPath { get; set; }

		public object ClientHandle { get; set; }

		public object ServerHandle { get; set; }
	}
}
