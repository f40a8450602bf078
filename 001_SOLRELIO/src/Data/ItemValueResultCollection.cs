using System;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
	[Serializable]
	public class ItemValueResultCollection : ItemIdentifierCollection<ItemValueResult>
	{
		/// <summary>
		/// True when the item was read with a good status and a value.
		/// </summary>
		public bool HasValidValue(string name)
		{
			ItemValueResult result = this[name];
			return result != null && result.Value != null && StatusCode.IsGood(result.StatusCode);
		}
	}
}
