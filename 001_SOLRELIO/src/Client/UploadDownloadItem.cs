using System.Collections.Generic;

namespace SOLRELIO.Client
{
	/// <summary>
	/// An item of a transfer, with its value and, for an indexed item, its index variable and
	/// the index values to go through.
	/// </summary>
	public class UploadDownloadItem
	{
		public UploadDownloadItem(string itemName)
		{
			ItemName = itemName;
		}

		public UploadDownloadItem(string itemName, object value) : this(itemName)
		{
			Value = value;
		}

		public string ItemName { get; set; }

		public object Value { get; set; }

		public string IndexType { get; set; }

		public bool IsIndexed { get; set; }

		public List<string> IndexItemList { get; set; }

		public string IndexItemName { get; set; }
	}
}
