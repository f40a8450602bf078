/*
 * Values found by name; a repeated name finds its first entry.
 */
using System;

namespace SOLRELIO.Data
{
	[Serializable]
	public class ItemValueCollection : ItemIdentifierCollection<ItemValue>
	{
	}
}
