/*
 * Holds an item to read with optional read settings, each paired with a Specified flag telling
 * whether it is set.
 */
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

		/// <summary>
		/// Copies name, path and both handles from the identifier; a null one leaves them unset.
		/// </summary>
		public Item(ItemIdentifier itemIdentifier) : base(itemIdentifier)
		{
		}

		public Type ReqType { get; set; }

		public int MaxAge { get; set; }

		public bool MaxAgeSpecified { get; set; }

		public float Deadband { get; set; }

		public bool DeadbandSpecified { get; set; }

		public bool Active { get; set; }

		public bool ActiveSpecified { get; set; }

		public int SamplingRate { get; set; }

		public bool SamplingRateSpecified { get; set; }
	}
}
