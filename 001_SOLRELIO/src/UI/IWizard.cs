namespace SOLRELIO.UI
{
	/// <summary>
	/// The wizard a method page runs in.
	/// </summary>
	public interface IWizard
	{
		void SetButtonState(MethodPageButtonState state);
	}
}
