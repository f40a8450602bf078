namespace SOLRELIO.Controls
{
	/// <summary>
	/// How a text control is laid out.
	/// </summary>
	public enum ControlStyle
	{
		Line,
		Wave,
		Plain,
		Unit
	}
}
