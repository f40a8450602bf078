using System.Collections.Generic;
using SOLRELIO.Common;

namespace SOLRELIO.Client
{
	/// <summary>
	/// The result of a transfer item: its value and status, with the index details of the item.
	/// </summary>
	public class UploadDownloadResultItem
	{
		public UploadDownloadResultItem(string itemName, object value, StatusCode statuscode)
		{
			ItemName = itemName;
			Value = value;
			Statuscode = statuscode;
		}

		public string ItemName { get; set; }

		public object Value { get; set; }

		public StatusCode Statuscode { get; set; }

		public string IndexType { get; set; }

		public bool IsIndexed { get; set; }

		public List<string> IndexItemList { get; set; }

		public string IndexItemName { get; set; }
	}
}
