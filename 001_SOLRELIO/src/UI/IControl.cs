using SOLRELIO.Common;

namespace SOLRELIO.UI
{
	/// <summary>
	/// A configured control: its definition and its visual state.
	/// </summary>
	public interface IControl
	{
		ControlDefinition Definition { get; }

		bool Visible { get; set; }

		bool Enabled { get; set; }
	}
}
