/*
 * Holds an item's identity together with a value and its timestamp, unit and label.
 */
using System;

namespace SOLRELIO.Data
{
	/// <summary>
	/// An item with a value, for example one to write.
	/// </summary>
	[Serializable]
	public class ItemValue : ItemIdentifier
	{
		public ItemValue()
		{
		}

		public ItemValue(string name) : base(name)
		{
		}

		public ItemValue(ItemIdentifier itemIdentifier) : base(itemIdentifier)
		{
		}

		/// <summary>
		/// Sets name and value only; path and handles stay null.
		/// </summary>
		public ItemValue(string name, object value) : base(name)
		{
			Value = value;
		}

		public object Value { get; set; }

		public DateTime Timestamp { get; set; }

		/// <summary>
		/// Tells whether Timestamp was set; a DateTime cannot be null, so its default value alone
		/// would not show that.
		/// </summary>
		public bool TimestampSpecified { get; set; }

		public bool QualitySpecified { get; set; }

		public string Unit { get; set; }

		public string Label { get; set; }
	}
}
