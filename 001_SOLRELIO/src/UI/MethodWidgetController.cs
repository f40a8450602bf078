using SOLRELIO.Network;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The controller of a method (wizard) widget.
	/// </summary>
	public class MethodWidgetController : WidgetController
	{
		public MethodWidgetController(IDevice device) : base(device)
		{
		}
	}
}
