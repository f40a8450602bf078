using System.Collections.Generic;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The widgets a launcher holds, in the order they were shown.
	/// </summary>
	public class UIWidgetCollection : List<IWidget>
	{
	}
}
