using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A configured response code with its classification and message key.
	/// </summary>
	public class ErrorDefinition : ElementDefinition
	{
		[ConfigXMLField("code")]
		public int Code { get; set; }

		[ConfigXMLField("classification")]
		public string Classification { get; set; }

		[ConfigXMLField("message")]
		public string Message { get; set; }
	}
}
