using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
	/// <summary>
	/// Base of the widget operations: the controller they act on. The controller creates each
	/// operation through the constructor that takes it.
	/// </summary>
	public abstract class OperationBase
	{
		protected IWidgetController _DeviceWidget;

		protected OperationBase(IWidgetController controller)
		{
			_DeviceWidget = controller;
		}

		public IDevice Device
		{
			get { return _DeviceWidget.Device; }
		}

		public IResourceProvider ResourceProvider
		{
			get { return _DeviceWidget.ResourceProvider; }
		}
	}
}
