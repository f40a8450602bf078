namespace SOLRELIO.Common
{
	/// <summary>
	/// Standard status codes carried in StatusCode.Code.
	/// </summary>
	public enum StandardStatusValue
	{
		Good = StatusCode.GoodCode,
		Bad = StatusCode.BadCode
	}
}
