namespace SOLRELIO.Windows
{
	/// <summary>
	/// The kinds of node of the device tree.
	/// </summary>
	public enum NodeTypes
	{
		ComPort
	}
}
