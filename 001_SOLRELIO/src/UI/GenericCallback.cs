namespace SOLRELIO.UI
{
	/// <summary>
	/// Called when an asynchronous step of a widget is done.
	/// </summary>
	public delegate void GenericCallback(object result);
}
