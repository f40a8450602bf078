using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// Builds a device's widgets and page views from their definitions, and keeps the
	/// controllers of the widgets it built by widget name.
	/// </summary>
	public interface IControlFactory
	{
		IWidget CreateWidget(IDPIContainer container, IDevice device, object parent, WidgetDefinition definition);

		object CreateControl(IWidgetController controller, object wizardContainer, MethodPageDefinition definition);

		int GetTabOrder();

		IWidgetController GetWidget(string widgetName);

		void RemoveWidget(IWidgetController controller);
	}
}
