namespace SOLRELIO.UI
{
	/// <summary>
	/// The widget that holds the pages of a method.
	/// </summary>
	public interface IWizardContainer
	{
		bool IsCustomMethodAbort { get; set; }

		void RemoveAllPages();
	}
}
