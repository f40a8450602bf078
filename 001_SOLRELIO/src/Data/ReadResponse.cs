namespace SOLRELIO.Data
{
	/// <summary>
	/// The answer of an asynchronous read.
	/// </summary>
	public class ReadResponse
	{
		public ReadResponse()
		{
			ResultCollection = new ItemValueResultCollection();
		}

		public ItemValueResultCollection ResultCollection { get; set; }
	}
}
