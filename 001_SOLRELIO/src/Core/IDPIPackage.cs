namespace SOLRELIO.Core
{
	/// <summary>
	/// The installed files of an application.
	/// </summary>
	public interface IDPIPackage
	{
		string AbsolutePath { get; }

		string GetFileAbsoultePath(string relativePath);
	}
}
