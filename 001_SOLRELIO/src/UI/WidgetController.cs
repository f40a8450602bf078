using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The controller of a widget. It holds the data items the widget shows (device variables,
	/// read through the widget's subscription, and plain values of the widget), its controls by
	/// name, one instance of each operation, and the mediators its definition names.
	/// </summary>
	public class WidgetController : IWidgetController, IDisposable
	{
		/// <summary>
		/// The name of the element of the widget definition that lists the operations.
		/// </summary>
		public const string OperationsElementName = "operations";

		/// <summary>
		/// The name of the element of the widget definition that lists the mediators.
		/// </summary>
		public const string MediatorsElementName = "mediators";

		protected IDevice _Device;
		private readonly DataItemCollection _Items = new DataItemCollection();
		private readonly Dictionary<string, IControl> _Controls = new Dictionary<string, IControl>();
		private readonly Dictionary<string, IOperation> _Operations = new Dictionary<string, IOperation>();
		private readonly Dictionary<string, WidgetMediatorBase> _Mediators = new Dictionary<string, WidgetMediatorBase>();
		private IDeviceDataSubscription _Subscription;
		private IAsyncIO _AsyncIO;

		public WidgetController(IDevice device)
		{
			_Device = device;
		}

		public IDevice Device
		{
			get { return _Device; }
		}

		public IResourceProvider ResourceProvider
		{
			get { return _Device.ResourceProvider; }
		}

		public WidgetDefinition Definition { get; set; }

		public IWidget Widget { get; set; }

		public IAsyncIO AsyncIO
		{
			get
			{
				if (_AsyncIO == null)
				{
					_AsyncIO = new WidgetAsyncIO(this);
				}
				return _AsyncIO;
			}
		}

		/// <summary>
		/// The mediators by name.
		/// </summary>
		public Dictionary<string, WidgetMediatorBase> MediatorCollection
		{
			get { return _Mediators; }
		}

		/// <summary>
		/// The controls of the widget.
		/// </summary>
		public IEnumerable<IControl> BindableItemCollection
		{
			get
			{
				lock (_Controls)
				{
					return new List<IControl>(_Controls.Values);
				}
			}
		}

		/// <summary>
		/// The data items the user changed and did not write yet.
		/// </summary>
		public IEnumerable<DataItem> HotItems
		{
			get
			{
				lock (_Items)
				{
					return _Items.FindAll(item => item.IsHot);
				}
			}
		}

		/// <summary>
		/// Creates each mediator of the definition's mediators element, as the type it names,
		/// through the constructor (name, controller, widget definition).
		/// </summary>
		public virtual void Initialize()
		{
			ConfigurationElement mediators = Definition == null ? null : Definition.GetElement(MediatorsElementName) as ConfigurationElement;
			if (mediators == null)
			{
				return;
			}
			foreach (MediatorDefinition definition in mediators.Children.OfType<MediatorDefinition>())
			{
				Type type = TypeLoader.LoadType(definition.Type);
				WidgetMediatorBase mediator = (WidgetMediatorBase)Activator.CreateInstance(type, definition.Name, this, Definition);
				_Mediators[definition.Name] = mediator;
			}
		}

		/// <summary>
		/// Initializes the mediators that belong to the page, once its controls exist.
		/// </summary>
		public void InitializeMediators(string pageName)
		{
			ConfigurationElement mediators = Definition == null ? null : Definition.GetElement(MediatorsElementName) as ConfigurationElement;
			if (mediators == null)
			{
				return;
			}
			foreach (MediatorDefinition definition in mediators.Children.OfType<MediatorDefinition>())
			{
				WidgetMediatorBase mediator;
				if (definition.Page == pageName && _Mediators.TryGetValue(definition.Name, out mediator))
				{
					mediator.Initialize();
				}
			}
		}

		#region Controls

		/// <summary>
		/// Adds a control under the name of its definition.
		/// </summary>
		public void AddControl(IControl control)
		{
			lock (_Controls)
			{
				_Controls[control.Definition.Name] = control;
			}
		}

		public IControl GetControl(string name)
		{
			lock (_Controls)
			{
				IControl control;
				_Controls.TryGetValue(name, out control);
				return control;
			}
		}

		public void ShowControl(IControl control)
		{
			if (control != null)
			{
				control.Visible = true;
			}
		}

		public void HideControl(IControl control)
		{
			if (control != null)
			{
				control.Visible = false;
			}
		}

		public void EnableControl(IControl control)
		{
			if (control != null)
			{
				control.Enabled = true;
			}
		}

		public void DisableControl(IControl control)
		{
			if (control != null)
			{
				control.Enabled = false;
			}
		}

		/// <summary>
		/// Hides the control that shows the item.
		/// </summary>
		public void HideItem(string name)
		{
			HideControl(GetControl(name));
		}

		/// <summary>
		/// Enables the control that shows the item.
		/// </summary>
		public void EnableItem(string name)
		{
			EnableControl(GetControl(name));
		}

		/// <summary>
		/// The help text of the control last asked for.
		/// </summary>
		public string ControlHelp { get; private set; }

		public void ShowControlHelp(string help)
		{
			ControlHelp = help;
		}

		#endregion

		#region Data items and values

		public DataItem GetItem(string name)
		{
			lock (_Items)
			{
				return _Items[name];
			}
		}

		/// <summary>
		/// The item of the name; a new one is the device's bindable item of a device variable,
		/// which joins the widget's subscription, else a plain item that only holds a value.
		/// </summary>
		public DataItem GetOrCreateBindableDataItem(string name)
		{
			lock (_Items)
			{
				DataItem item = _Items[name];
				if (item != null)
				{
					return item;
				}
				if (_Device.GetVariableDefinition(name) != null)
				{
					item = _Device.CreateBindableDataItem(name);
					IDeviceDataSubscription subscription = GetSubscription();
					if (!subscription.ContainsItem(name))
					{
						subscription.AddItem(new Item(name));
					}
				}
				if (item == null)
				{
					item = new DataItem(new VariableDefinition { Name = name }, _Device, _Device.ResourceProvider);
				}
				_Items.Add(item);
				return item;
			}
		}

		/// <summary>
		/// The value of the item, or null when the widget has no item of the name.
		/// </summary>
		public object GetValue(string name)
		{
			DataItem item = GetItem(name);
			return item == null ? null : item.Value;
		}

		public void SetValue(string name, object value)
		{
			GetOrCreateBindableDataItem(name).SetValue(value);
		}

		public void SetUserValue(string name, object value)
		{
			DataItem item = GetOrCreateBindableDataItem(name);
			item.SetUserValue(value);
			OnUserValueChanged(item);
		}

		public void ClearHotItem(string name)
		{
			DataItem item = GetItem(name);
			if (item != null)
			{
				item.IsHot = false;
			}
		}

		/// <summary>
		/// Clears the hot flag of each item whose write was good.
		/// </summary>
		public void ClearHotItems(ItemResultCollection results)
		{
			foreach (ItemResult result in results)
			{
				if (StatusCode.IsGood(result.StatusCode))
				{
					ClearHotItem(result.Name);
				}
			}
		}

		protected virtual void OnUserValueChanged(DataItem item)
		{
			DataItemEventArgs args = new DataItemEventArgs(item);
			foreach (WidgetMediatorBase mediator in new List<WidgetMediatorBase>(_Mediators.Values))
			{
				mediator.UserValueChanged(this, args);
			}
		}

		#endregion

		#region Subscription

		private IDeviceDataSubscription GetSubscription()
		{
			if (_Subscription == null)
			{
				_Subscription = _Device.GetOrCreateSubscription(Definition.Name);
				_Subscription.DeviceSubscriptionEvent += Subscription_DeviceSubscriptionEvent;
			}
			return _Subscription;
		}

		/// <summary>
		/// Starts the reads of the widget's subscription: the device variables its items show and
		/// those the device's subscription section lists under the widget's name. Each read sets
		/// the items (but not those the user changed) and is then passed to the mediators.
		/// </summary>
		public void Subscribe()
		{
			GetSubscription().Subscribe();
		}

		private void Subscription_DeviceSubscriptionEvent(object sender, SubscriptionEvent eventArgs)
		{
			foreach (ItemValueResult result in eventArgs.Response.ResultCollection)
			{
				if (StatusCode.IsGood(result.StatusCode))
				{
					DataItem item = GetOrCreateBindableDataItem(result.Name);
					if (!item.IsHot)
					{
						item.SetValue(result.Value);
					}
				}
			}
			foreach (WidgetMediatorBase mediator in new List<WidgetMediatorBase>(_Mediators.Values))
			{
				mediator.AfterSubscribe(sender, eventArgs);
			}
		}

		#endregion

		#region Operations

		/// <summary>
		/// The operation of the name if it was created, else null.
		/// </summary>
		public IOperation GetOperation(string name)
		{
			lock (_Operations)
			{
				IOperation operation;
				_Operations.TryGetValue(name, out operation);
				return operation;
			}
		}

		/// <summary>
		/// The one instance of the operation of the name: the buttons run this instance and the
		/// pages read its state. A new one is created as the type the definition's operations
		/// element names for it (else the name is the type name), with this controller.
		/// </summary>
		public IOperation GetOrCreateOperation(string name)
		{
			lock (_Operations)
			{
				IOperation operation;
				if (!_Operations.TryGetValue(name, out operation))
				{
					operation = Activator.CreateInstance(TypeLoader.LoadType(GetOperationType(name)), this) as IOperation;
					_Operations[name] = operation;
				}
				return operation;
			}
		}

		private string GetOperationType(string name)
		{
			ConfigurationElement operations = Definition == null ? null : Definition.GetElement(OperationsElementName) as ConfigurationElement;
			ElementDefinition definition = operations == null ? null : operations.GetElement(name) as ElementDefinition;
			return definition == null || string.IsNullOrEmpty(definition.Type) ? name : definition.Type;
		}

		#endregion

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_Subscription != null)
				{
					_Subscription.DeviceSubscriptionEvent -= Subscription_DeviceSubscriptionEvent;
					_Subscription = null;
				}
				_Mediators.Clear();
				_Operations.Clear();
				lock (_Controls)
				{
					_Controls.Clear();
				}
				lock (_Items)
				{
					_Items.Dispose();
				}
			}
		}
	}
}
