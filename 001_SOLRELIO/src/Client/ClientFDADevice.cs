using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Feature;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Validators;

namespace SOLRELIO.Client
{
	/// <summary>
	/// The client device: reads and writes the device's variables through its data source, and
	/// gives the UI what the configurations its device definition names hold. The device
	/// configuration (DeviceConfigurationPath, the UI device definition's file) holds the groups and
	/// the features; the FDA configuration (FDADeviceConfigurationPath, the client device
	/// definition's file) holds the variables, enumerations, formatters and subscriptions.
	/// </summary>
	public class ClientFDADevice : Device, IDevice
	{
		public const string VariableSectionName = "variableSection";
		public const string FeatureSectionName = "featureSection";
		public const string FormatterSectionName = "formatterSection";
		public const string SubscriptionSectionName = "subscriptionSection";

		/// <summary>
		/// Milliseconds between two reads of the subscribed items.
		/// </summary>
		public const int SubscriptionInterval = 1000;

		protected IDPIContainer _Container;
		protected IDataSource _DataSource;
		private IResourceProvider _ResourceProvider;
		private DeviceConfiguration _DeviceConfiguration;
		private FDADeviceConfiguration _FDADeviceConfiguration;
		private List<KeyValuePair<string, IFeature>> _Features = new List<KeyValuePair<string, IFeature>>();
		private Dictionary<string, IValueFormatter> _Formatters = new Dictionary<string, IValueFormatter>();
		private Dictionary<string, DeviceVariable> _Variables = new Dictionary<string, DeviceVariable>();
		private Dictionary<string, DeviceDataSubscription> _Subscriptions = new Dictionary<string, DeviceDataSubscription>();
		private readonly object _DataSourceLock = new object();
		private Thread _SubscriptionThread;
		private ManualResetEvent _StopEvent = new ManualResetEvent(false);

		public ClientFDADevice(IDPIContainer container, IDataSource dataSource)
		{
			_Container = container;
			_DataSource = dataSource;
			_ResourceProvider = container.Resolve<IResourceProvider>();
		}

		#region Properties

		public override DeviceIdentity Identity
		{
			get { return _DataSource == null ? null : _DataSource.Identity; }
		}

		public IDataSource DataSource
		{
			get { return _DataSource; }
		}

		public IResourceProvider ResourceProvider
		{
			get { return _ResourceProvider; }
		}

		/// <summary>
		/// The file of the device configuration: groups and features.
		/// </summary>
		public string DeviceConfigurationPath { get; set; }

		/// <summary>
		/// The file of the FDA configuration: variables, enumerations, formatters, subscriptions.
		/// </summary>
		public string FDADeviceConfigurationPath { get; set; }

		public DeviceConfiguration DeviceConfiguration
		{
			get { return _DeviceConfiguration; }
		}

		public FDADeviceConfiguration FDADeviceConfiguration
		{
			get { return _FDADeviceConfiguration; }
		}

		public string DeviceName
		{
			get { return Identity == null ? null : Identity.DeviceName; }
		}

		public IControlFactory ControlFactory { get; set; }

		#endregion

		#region Initialization

		/// <summary>
		/// Loads both configurations, starts the subscriptions, then sets up formatters, validators
		/// and features.
		/// </summary>
		public virtual void Initialize()
		{
			InitializeDeviceConfiguration();
			InitializeUIConfiguration();
			InitializeSubscriptionThread();
			InitializeFormatters();
			InitializeValidators();
			InitializeFeatures();
		}

		protected void InitializeDeviceConfiguration()
		{
			_DeviceConfiguration = new DeviceConfiguration();
			_DeviceConfiguration.Load(DeviceConfigurationPath);
		}

		protected void InitializeUIConfiguration()
		{
			_FDADeviceConfiguration = new FDADeviceConfiguration();
			_FDADeviceConfiguration.Load(FDADeviceConfigurationPath);
		}

		/// <summary>
		/// Starts the background thread that reads the subscribed items again and again.
		/// </summary>
		protected void InitializeSubscriptionThread()
		{
			if (_SubscriptionThread != null)
			{
				return;
			}
			_StopEvent.Reset();
			_SubscriptionThread = new Thread(RunSubscriptions) { IsBackground = true, Name = "DeviceSubscriptions" };
			_SubscriptionThread.Start();
		}

		/// <summary>
		/// Creates one formatter of each type the formatter section names.
		/// </summary>
		protected void InitializeFormatters()
		{
			_Formatters.Clear();
			Section section = _FDADeviceConfiguration.GetSection(FormatterSectionName);
			if (section == null)
			{
				return;
			}
			foreach (FormatterDefinition definition in section.GetChildren().OfType<FormatterDefinition>())
			{
				try
				{
					IValueFormatter formatter = (IValueFormatter)Activator.CreateInstance(TypeLoader.LoadType(definition.Type));
					formatter.Initialize();
					_Formatters[definition.Name] = formatter;
				}
				catch (Exception exception)
				{
					Log.Error("Could not create the formatter " + definition.Name, exception);
				}
			}
		}

		/// <summary>
		/// Validators belong to the UI that shows the device's controls; this device keeps none.
		/// </summary>
		protected virtual void InitializeValidators()
		{
		}

		/// <summary>
		/// Creates the features of the feature section in the order written there and initializes
		/// each as it is created, so a feature may ask the ones before it.
		/// </summary>
		protected void InitializeFeatures()
		{
			foreach (KeyValuePair<string, IFeature> feature in _Features)
			{
				feature.Value.Dispose();
			}
			_Features.Clear();
			Section section = _DeviceConfiguration == null ? null : _DeviceConfiguration.GetSection(FeatureSectionName);
			if (section == null)
			{
				return;
			}
			foreach (ElementDefinition definition in section.GetChildren().OfType<ElementDefinition>())
			{
				try
				{
					IFeature feature = (IFeature)Activator.CreateInstance(TypeLoader.LoadType(definition.Type), definition.Value, this);
					_Features.Add(new KeyValuePair<string, IFeature>(definition.Name, feature));
					feature.InitializeFeature();
				}
				catch (Exception exception)
				{
					Log.Error("Could not initialize the feature " + definition.Name, exception);
				}
			}
		}

		#endregion

		#region Features and conditions

		/// <summary>
		/// Asks the feature created under the name; a name no feature has is not enabled.
		/// </summary>
		public virtual bool IsFeatureEnabled(string name)
		{
			foreach (KeyValuePair<string, IFeature> feature in _Features)
			{
				if (feature.Key == name)
				{
					return feature.Value.IsFeatureEnabled(name);
				}
			}
			return false;
		}

		/// <summary>
		/// A feature set: alternatives separated by '|', each a list of terms separated by '&amp;'
		/// or ',' that must all hold; a term is a feature name, '!' before it negates it.
		/// </summary>
		public virtual bool IsFeatureSetMatch(string featureSet)
		{
			return Evaluate(featureSet);
		}

		/// <summary>
		/// A condition is written as a feature set whose terms may also compare a variable's device
		/// value: "Name=Value" or "Name!=Value".
		/// </summary>
		public virtual bool IsConditionValid(string condition)
		{
			return Evaluate(condition);
		}

		private bool Evaluate(string expression)
		{
			if (string.IsNullOrWhiteSpace(expression))
			{
				return true;
			}
			return expression.Split('|').Any(alternative =>
				alternative.Split('&', ',').All(term => EvaluateTerm(term.Trim())));
		}

		private bool EvaluateTerm(string term)
		{
			int equals = term.IndexOf('=');
			if (equals > 0)
			{
				bool notEqual = term[equals - 1] == '!';
				string name = term.Substring(0, notEqual ? equals - 1 : equals).Trim();
				object value;
				bool isEqual = StatusCode.IsGood(Read(name, out value)) && value != null
					&& string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), term.Substring(equals + 1).Trim(), StringComparison.OrdinalIgnoreCase);
				return notEqual ? !isEqual : isEqual;
			}
			if (term.StartsWith("!", StringComparison.Ordinal))
			{
				return !IsFeatureEnabled(term.Substring(1).Trim());
			}
			return IsFeatureEnabled(term);
		}

		#endregion

		#region Definitions, data items, formatters

		/// <summary>
		/// The variable of the name in the FDA configuration's variable section, or null.
		/// </summary>
		public VariableDefinition GetVariableDefinition(string name)
		{
			Section section = _FDADeviceConfiguration == null ? null : _FDADeviceConfiguration.GetSection(VariableSectionName);
			return section == null || string.IsNullOrEmpty(name) ? null : section.GetElement(name) as VariableDefinition;
		}

		/// <summary>
		/// A data item for the variable, of the CLR type its definition names (type="..."); without
		/// one, an EnumDataItem for a variable with an enumeration, else a DataItem. Null for an
		/// unknown variable.
		/// </summary>
		public DataItem CreateBindableDataItem(string name)
		{
			VariableDefinition definition = GetVariableDefinition(name);
			if (definition == null)
			{
				Log.Error("No variable definition for data item " + name);
				return null;
			}
			Type type = !string.IsNullOrEmpty(definition.Type) ? TypeLoader.LoadType(definition.Type)
				: !string.IsNullOrEmpty(definition.Enumeration) ? typeof(EnumDataItem) : typeof(DataItem);
			return (DataItem)Activator.CreateInstance(type, definition, this, _ResourceProvider);
		}

		/// <summary>
		/// The formatter of the name in the formatter section, or null.
		/// </summary>
		public IValueFormatter GetFormatter(string name)
		{
			IValueFormatter formatter;
			return name != null && _Formatters.TryGetValue(name, out formatter) ? formatter : null;
		}

		#endregion

		#region Variables and subscriptions

		public IVariable GetVariable(string name)
		{
			lock (_Variables)
			{
				DeviceVariable variable;
				return _Variables.TryGetValue(name, out variable) ? variable : null;
			}
		}

		/// <summary>
		/// The variable of the name; each read of the device that returns its value updates it.
		/// </summary>
		public IVariable GetOrCreateVariable(string name)
		{
			lock (_Variables)
			{
				DeviceVariable variable;
				if (!_Variables.TryGetValue(name, out variable))
				{
					variable = new DeviceVariable(name);
					_Variables[name] = variable;
				}
				return variable;
			}
		}

		/// <summary>
		/// The subscription of the name, created with the items the subscription section lists
		/// for it.
		/// </summary>
		public IDeviceDataSubscription GetOrCreateSubscription(string name)
		{
			lock (_Subscriptions)
			{
				DeviceDataSubscription subscription;
				if (!_Subscriptions.TryGetValue(name, out subscription))
				{
					subscription = new DeviceDataSubscription(this, name);
					Section section = _FDADeviceConfiguration == null ? null : _FDADeviceConfiguration.GetSection(SubscriptionSectionName);
					IConfigurationElement definition = section == null ? null : section.GetElement(name);
					if (definition != null)
					{
						foreach (IConfigurationElement item in definition.Children)
						{
							subscription.AddItem(new Item(item.Name));
						}
					}
					_Subscriptions[name] = subscription;
				}
				return subscription;
			}
		}

		private void RunSubscriptions()
		{
			while (!_StopEvent.WaitOne(SubscriptionInterval))
			{
				List<DeviceDataSubscription> subscriptions;
				lock (_Subscriptions)
				{
					subscriptions = _Subscriptions.Values.Where(s => s.IsSubscribed).ToList();
				}
				foreach (DeviceDataSubscription subscription in subscriptions)
				{
					try
					{
						subscription.Poll();
					}
					catch (Exception exception)
					{
						Log.Error("Subscription " + subscription.Name + " failed", exception);
					}
				}
			}
		}

		private void UpdateVariables(IEnumerable<ItemValueResult> results)
		{
			if (results == null)
			{
				return;
			}
			foreach (ItemValueResult result in results)
			{
				if (result != null && StatusCode.IsGood(result.StatusCode))
				{
					DeviceVariable variable = GetVariable(result.Name) as DeviceVariable;
					if (variable != null)
					{
						variable.SetValue(result.Value);
					}
				}
			}
		}

		#endregion

		#region Read and write

		public StatusCode Read(string name, out object value)
		{
			ItemValueResult result;
			DiagnosticInfo diagnosticInfo;
			StatusCode status = Read(new OperationContext(), new Item(name), out result, out diagnosticInfo);
			value = result != null && StatusCode.IsGood(status) ? result.Value : null;
			return status;
		}

		public StatusCode Read(OperationContext context, Item item, out ItemValueResult itemValueResult, out DiagnosticInfo diagnosticInfo)
		{
			StatusCode status;
			lock (_DataSourceLock)
			{
				status = _DataSource.Read(context, item, out itemValueResult, out diagnosticInfo);
			}
			if (itemValueResult != null && itemValueResult.StatusCode == null)
			{
				itemValueResult.StatusCode = status;
			}
			UpdateVariables(new[] { itemValueResult });
			return status;
		}

		public StatusCode Read(OperationContext context, ItemCollection items, out ItemValueResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
		{
			StatusCode status;
			lock (_DataSourceLock)
			{
				status = _DataSource.Read(context, items, out results, out diagnosticInfos);
			}
			UpdateVariables(results);
			return status;
		}

		public ItemValueResultCollection ReadSync(OperationContext context, ItemCollection items, out DiagnosticInfoCollection diagnosticInfos)
		{
			ItemValueResultCollection results;
			Read(context, items, out results, out diagnosticInfos);
			return results;
		}

		public void ReadAsync(OperationContext context, ItemCollection items, Action<ReadResponse> callback)
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				ReadResponse response = new ReadResponse();
				try
				{
					DiagnosticInfoCollection diagnosticInfos;
					response.ResultCollection = ReadSync(context, items, out diagnosticInfos) ?? new ItemValueResultCollection();
				}
				catch (Exception exception)
				{
					Log.Error("Asynchronous read failed", exception);
				}
				if (callback != null)
				{
					callback(response);
				}
			});
		}

		/// <summary>
		/// The device value of the variable as T; the default of T when it can't be read.
		/// </summary>
		public T ReadValue<T>(string name)
		{
			object value;
			if (!StatusCode.IsGood(Read(name, out value)) || value == null)
			{
				return default(T);
			}
			if (value is T)
			{
				return (T)value;
			}
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public StatusCode Write(string name, object value)
		{
			ItemResult result;
			DiagnosticInfo diagnosticInfo;
			StatusCode status;
			lock (_DataSourceLock)
			{
				status = _DataSource.Write(new OperationContext(), new ItemValue(name, value), out result, out diagnosticInfo);
			}
			return status;
		}

		public StatusCode Write(OperationContext context, ItemValueCollection items, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
		{
			lock (_DataSourceLock)
			{
				return _DataSource.Write(context, items, out results, out diagnosticInfos);
			}
		}

		public void WriteAsync(OperationContext context, ItemValueCollection items, Action<WriteResponse> callback)
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				WriteResponse response = new WriteResponse();
				try
				{
					ItemResultCollection results;
					DiagnosticInfoCollection diagnosticInfos;
					response.Status = Write(context, items, out results, out diagnosticInfos);
					response.ResultCollection = results ?? new ItemResultCollection();
				}
				catch (Exception exception)
				{
					Log.Error("Asynchronous write failed", exception);
				}
				if (callback != null)
				{
					callback(response);
				}
			});
		}

		#endregion

		#region Widgets and validators

		/// <summary>
		/// The controller of the widget of that name that the control factory built, or null.
		/// </summary>
		public IWidgetController GetWidget(string widgetName)
		{
			return ControlFactory == null ? null : ControlFactory.GetWidget(widgetName);
		}

		public void RemoveWidget(IWidgetController controller)
		{
			if (ControlFactory != null)
			{
				ControlFactory.RemoveWidget(controller);
			}
		}

		/// <summary>
		/// A new validator of the type a validator definition names; a type that is not found throws.
		/// </summary>
		public IValidator GetValidator(string type)
		{
			return (IValidator)Activator.CreateInstance(TypeLoader.LoadType(type));
		}

		#endregion

		#region Stop and disconnect

		/// <summary>
		/// Ends the subscription reads.
		/// </summary>
		public void Stop()
		{
			_StopEvent.Set();
			if (_SubscriptionThread != null)
			{
				_SubscriptionThread.Join(SubscriptionInterval * 2);
				_SubscriptionThread = null;
			}
		}

		/// <summary>
		/// Gives the data source's channel back.
		/// </summary>
		public void Disconnect()
		{
			if (_DataSource != null)
			{
				_DataSource.Disconnect();
			}
		}

		#endregion
	}
}
