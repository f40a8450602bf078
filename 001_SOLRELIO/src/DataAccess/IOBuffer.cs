using System;

namespace SOLRELIO.DataAccess
{
	/// <summary>
	/// One recorded transaction of a channel: request and response.
	/// </summary>
	[Serializable]
	public class IOBuffer
	{
		public IOBuffer()
		{
			DateTime = DateTime.Now;
			RequestData = new Request();
			ResponseData = new Response();
		}

		public long ID { get; set; }

		public int Address { get; set; }

		public DateTime DateTime { get; set; }

		public Request RequestData { get; set; }

		public Response ResponseData { get; set; }
	}
}
