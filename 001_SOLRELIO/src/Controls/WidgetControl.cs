using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// Base of the widgets: a user control with a controller over its device, built by the
	/// control factory from a widget definition.
	/// </summary>
	public class WidgetControl : UserControl, IWidget, IControl, IDisposable
	{
		public IDevice Device { get; set; }

		public IWidgetController Controller { get; set; }

		public WidgetDefinition Definition { get; set; }

		ControlDefinition IControl.Definition
		{
			get { return Definition; }
		}

		public string WidgetName { get; set; }

		public bool EnableCloseWidget { get; set; }

		/// <summary>
		/// The window that hosts the widget.
		/// </summary>
		public Window ParentWindow { get; set; }

		public void SetParentWindow(Window window)
		{
			ParentWindow = window;
		}

		/// <summary>
		/// True while the controller holds values the user changed and did not write.
		/// </summary>
		public virtual bool IsDirty
		{
			get
			{
				WidgetController controller = Controller as WidgetController;
				return controller != null && controller.HotItems.Any();
			}
		}

		public bool Visible
		{
			get { return Visibility == Visibility.Visible; }
			set { InvokeOnUI(() => Visibility = value ? Visibility.Visible : Visibility.Collapsed); }
		}

		public bool Enabled
		{
			get { return IsEnabled; }
			set { InvokeOnUI(() => IsEnabled = value); }
		}

		/// <summary>
		/// Creates the controller and gives it the definition and this widget.
		/// </summary>
		public virtual void Initialize()
		{
			Controller = CreateDeviceWidget();
			if (Controller != null)
			{
				Controller.Definition = Definition;
				Controller.Widget = this;
			}
		}

		protected virtual IWidgetController CreateDeviceWidget()
		{
			return new WidgetController(Device);
		}

		/// <summary>
		/// Asked before the hosting window closes; false keeps it open.
		/// </summary>
		public virtual bool PrepareToClose()
		{
			return true;
		}

		public virtual void ActivateWidget()
		{
			Enabled = true;
		}

		public virtual void DeactivateWidget()
		{
			Enabled = false;
		}

		public virtual void Close()
		{
			Dispose();
		}

		protected void InvokeOnUI(Action action)
		{
			if (Dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				Dispatcher.Invoke(action);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				IDisposable controller = Controller as IDisposable;
				if (controller != null)
				{
					controller.Dispose();
				}
				Controller = null;
			}
		}
	}
}
