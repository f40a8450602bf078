using SOLRELIO.Common;

namespace SOLRELIO.UI
{
	/// <summary>
	/// A page with no logic of its own; the base of the method pages. Next goes on at once.
	/// </summary>
	public class MethodPage : IMethodPage
	{
		public IWizard Wizard { get; set; }

		public IWidgetController Controller { get; set; }

		public MethodPageDefinition PageDefinition { get; set; }

		public IWizardContainer WizardContainer { get; set; }

		public virtual void Enter()
		{
		}

		public virtual void ReEnter()
		{
		}

		public virtual void Leave()
		{
		}

		public virtual void OnNext(LoadNextCallback callback)
		{
			callback();
		}

		public virtual void OnBack()
		{
		}

		public virtual void OnCancel()
		{
		}

		public virtual void OnFinish()
		{
		}

		public virtual void WidgetClosing()
		{
		}
	}
}
