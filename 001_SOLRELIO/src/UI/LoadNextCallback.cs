namespace SOLRELIO.UI
{
	/// <summary>
	/// Called by a page when the wizard may load the next page.
	/// </summary>
	public delegate void LoadNextCallback();
}
