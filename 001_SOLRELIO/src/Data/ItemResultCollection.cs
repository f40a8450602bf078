/*
 * Write results found by name, the first of a repeated name.
 */
using System;

namespace SOLRELIO.Data
{
	[Serializable]
	public class ItemResultCollection : ItemIdentifierCollection<ItemResult>
	{
	}
}
