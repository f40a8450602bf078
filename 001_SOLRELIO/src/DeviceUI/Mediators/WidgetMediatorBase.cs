using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.DeviceUI.Mediators
{
	/// <summary>
	/// Base of the mediators: the logic between a widget's controls and its device. The controller
	/// creates them from the widget definition, initializes them once their page's controls exist,
	/// and passes on each subscription read and each value the user changes.
	/// </summary>
	public abstract class WidgetMediatorBase
	{
		protected IWidgetController _DeviceWidget;

		protected WidgetMediatorBase(string name, IWidgetController controller, WidgetDefinition widgetDefinition)
		{
			Name = name;
			_DeviceWidget = controller;
			WidgetDefinition = widgetDefinition;
		}

		public string Name { get; private set; }

		public WidgetDefinition WidgetDefinition { get; private set; }

		public IDevice Device
		{
			get { return _DeviceWidget.Device; }
		}

		public virtual void Initialize()
		{
		}

		public virtual void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
		{
		}

		public virtual void UserValueChanged(object sender, DataItemEventArgs eventArgs)
		{
		}
	}
}
