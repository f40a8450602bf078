/*
 * Carries an item's identity together with the status of its write, a result object and diagnostic
 * text.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
	/// <summary>
	/// The status of a write of an item.
	/// </summary>
	[Serializable]
	public class ItemResult : Item
	{
		/// <summary>
		/// Status starts as Good unless a status is passed in.
		/// </summary>
		public ItemResult()
		{
			StatusCode = StatusCode.Good;
		}

		public ItemResult(ItemIdentifier itemIdentifier) : base(itemIdentifier)
		{
			StatusCode = StatusCode.Good;
		}

		public ItemResult(ItemIdentifier itemIdentifier, StatusCode statusCode) : base(itemIdentifier)
		{
			StatusCode = statusCode;
		}

		public StatusCode StatusCode { get; set; }

		public object Result { get; set; }

		public string DiagnosticInfo { get; set; }
	}
}
