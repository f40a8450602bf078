namespace SOLRELIO.Core
{
	/// <summary>
	/// A protocol command: its request and response parameters.
	/// </summary>
	public interface ICommand
	{
		string Name { get; set; }

		RequestParameterCollection Requests { get; set; }

		ResponseParameterCollection Responses { get; set; }
	}
}
