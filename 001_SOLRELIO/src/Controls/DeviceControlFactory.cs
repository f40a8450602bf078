using System.Windows;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// Chooses the UI of device elements; the base has no templates.
	/// </summary>
	public class DeviceControlFactory
	{
		public virtual DataTemplate SelectTemplate(object item)
		{
			return null;
		}
	}
}
