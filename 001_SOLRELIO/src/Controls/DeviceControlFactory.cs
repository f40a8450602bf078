using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// Chooses the UI of device elements; the base has no templates. Builds widgets as the class
	/// their definition's Type names, and page views from the page's control definitions.
	/// </summary>
	public class DeviceControlFactory : IControlFactory
	{
		private readonly Dictionary<string, IWidgetController> _Widgets = new Dictionary<string, IWidgetController>();
		private int _TabOrder;

		public virtual DataTemplate SelectTemplate(object item)
		{
			return null;
		}

		/// <summary>
		/// Creates the widget, gives it the device and the definition, initializes it and keeps its
		/// controller under the widget's name.
		/// </summary>
		public virtual IWidget CreateWidget(IDPIContainer container, IDevice device, object parent, WidgetDefinition definition)
		{
			if (definition == null)
			{
				return null;
			}
			WidgetControl widget = (WidgetControl)Activator.CreateInstance(TypeLoader.LoadType(definition.Type));
			widget.Device = device;
			widget.Definition = definition;
			widget.Initialize();
			if (widget.Controller != null)
			{
				lock (_Widgets)
				{
					_Widgets[definition.Name] = widget.Controller;
				}
			}
			return widget;
		}

		/// <summary>
		/// The view of a page: its controls in order, each created as the class its Type names or
		/// from the template chosen for it, and joined to the controller. The mediators of the page
		/// are initialized and the widget's device variables read once the controls exist.
		/// </summary>
		public virtual object CreateControl(IWidgetController controller, object wizardContainer, MethodPageDefinition definition)
		{
			StackPanel view = new StackPanel();
			foreach (ControlDefinition controlDefinition in definition.Children.OfType<ControlDefinition>())
			{
				if (!string.IsNullOrEmpty(controlDefinition.IncludeIf) && !controller.Device.IsFeatureSetMatch(controlDefinition.IncludeIf))
				{
					continue;
				}
				UIElement element = CreateControlElement(controller, controlDefinition);
				if (element != null)
				{
					view.Children.Add(element);
				}
			}
			WidgetController widgetController = controller as WidgetController;
			if (widgetController != null)
			{
				widgetController.InitializeMediators(definition.Name);
				widgetController.Subscribe();
			}
			return view;
		}

		private UIElement CreateControlElement(IWidgetController controller, ControlDefinition definition)
		{
			object element = null;
			if (!string.IsNullOrEmpty(definition.Type))
			{
				element = Activator.CreateInstance(TypeLoader.LoadType(definition.Type));
			}
			else
			{
				DataTemplate template = SelectTemplate(definition);
				if (template != null)
				{
					element = template.LoadContent();
				}
			}

			DataControl control = element as DataControl;
			if (control != null)
			{
				control.Device = controller.Device;
				control.Controller = controller;
				control.Definition = definition;
				control.Initialize();
				control.Visible = definition.Visible;
				control.Enabled = definition.Enabled;
				WidgetController widgetController = controller as WidgetController;
				if (widgetController != null)
				{
					widgetController.AddControl(control);
				}
			}
			else if (element is FrameworkElement)
			{
				((FrameworkElement)element).DataContext = definition;
			}
			return element as UIElement;
		}

		/// <summary>
		/// The next tab index of the controls built.
		/// </summary>
		public int GetTabOrder()
		{
			return ++_TabOrder;
		}

		/// <summary>
		/// The controller of the widget of the name this factory built, or null.
		/// </summary>
		public IWidgetController GetWidget(string widgetName)
		{
			lock (_Widgets)
			{
				IWidgetController controller;
				_Widgets.TryGetValue(widgetName, out controller);
				return controller;
			}
		}

		public void RemoveWidget(IWidgetController controller)
		{
			lock (_Widgets)
			{
				foreach (string name in _Widgets.Where(pair => pair.Value == controller).Select(pair => pair.Key).ToList())
				{
					_Widgets.Remove(name);
				}
			}
		}
	}
}
