using System;

namespace SOLRELIO.DataAccess
{
	/// <summary>
	/// The request half of a channel transaction as recorded: its bytes, time and whether it was valid.
	/// </summary>
	[Serializable]
	public class Request
	{
		public Request()
		{
			IsValid = true;
		}

		public object Data { get; set; }

		public DateTime TimeStamp { get; set; }

		public bool IsValid { get; set; }
	}
}
