namespace SOLRELIO.Common
{
	/// <summary>
	/// Status codes a server hands back when it has no result of a device: the general bad code, and
	/// the code for a connection id no device is connected under. Both are non-negative, so they
	/// convert to the int and uint codes of the status classes.
	/// </summary>
	public static class StatusCodes
	{
		public const int Bad = StatusCode.BadCode;

		public const int BadNotConnected = 5114;
	}
}
