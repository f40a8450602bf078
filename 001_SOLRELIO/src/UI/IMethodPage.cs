using SOLRELIO.Common;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The logic of one page of a method wizard.
	/// </summary>
	public interface IMethodPage
	{
		IWizard Wizard { get; set; }

		IWidgetController Controller { get; set; }

		MethodPageDefinition PageDefinition { get; set; }

		IWizardContainer WizardContainer { get; set; }

		/// <summary>
		/// The page is shown for the first time.
		/// </summary>
		void Enter();

		/// <summary>
		/// The page is shown again.
		/// </summary>
		void ReEnter();

		void Leave();

		/// <summary>
		/// Next was pressed; the page calls the callback when the wizard may go on.
		/// </summary>
		void OnNext(LoadNextCallback callback);

		void OnBack();

		void OnCancel();

		void OnFinish();

		void WidgetClosing();
	}
}
