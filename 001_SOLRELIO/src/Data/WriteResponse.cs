namespace SOLRELIO.Data
{
	/// <summary>
	/// The answer of an asynchronous write.
	/// </summary>
	public class WriteResponse
	{
		public WriteResponse()
		{
			ResultCollection = new ItemResultCollection();
		}

		public ItemResultCollection ResultCollection { get; set; }

		/// <summary>
		/// The status of the write as a whole.
		/// </summary>
		public SOLRELIO.Common.StatusCode Status { get; set; }
	}
}
