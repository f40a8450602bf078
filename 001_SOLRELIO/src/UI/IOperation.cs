namespace SOLRELIO.UI
{
	/// <summary>
	/// An action of a widget, run by its buttons.
	/// </summary>
	public interface IOperation
	{
		bool Execute();
	}
}
