/*
 * Adds the status and diagnostic info of a read to an item value.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
	/// <summary>
	/// The value read for an item and the status of the read.
	/// </summary>
	[Serializable]
	public class ItemValueResult : ItemValue
	{
		/// <summary>
		/// Each constructor without a status argument starts at Good, so a result counts as good
		/// until set otherwise.
		/// </summary>
		public ItemValueResult()
		{
			StatusCode = StatusCode.Good;
		}

		public ItemValueResult(string name) : base(name)
		{
			StatusCode = StatusCode.Good;
		}

		public ItemValueResult(ItemIdentifier itemIdentifier) : base(itemIdentifier)
		{
			StatusCode = StatusCode.Good;
		}

		public ItemValueResult(string name, StatusCode statusCode) : base(name)
		{
			StatusCode = statusCode;
		}

		/// <summary>
		/// Copies name, path and handles from the identifier, then takes the given status.
		/// </summary>
		public ItemValueResult(ItemIdentifier itemIdentifier, StatusCode statusCode) : base(itemIdentifier)
		{
			StatusCode = statusCode;
		}

		public StatusCode StatusCode { get; set; }

		public DiagnosticInfo DiagnosticInfo { get; set; }
	}
}
