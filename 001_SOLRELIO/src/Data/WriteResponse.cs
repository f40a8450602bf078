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
	}
}
