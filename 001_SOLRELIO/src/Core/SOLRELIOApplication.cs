namespace SOLRELIO.Core
{
	/// <summary>
	/// The application root under the framework's current name.
	/// </summary>
	public abstract class SOLRELIOApplication : DPIApplication
	{
		public SOLRELIOApplication(string absolutePath, int languageID = 1033) : base(absolutePath, languageID)
		{
		}
	}
}
