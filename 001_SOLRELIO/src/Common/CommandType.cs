namespace SOLRELIO.Common
{
	/// <summary>
	/// Whether a command reads or writes.
	/// </summary>
	public enum CommandType
	{
		Read,
		Write
	}
}
