/*
 * Declares what the application needs from one device: its identity, data source, resources and
 * configuration, name-based variables and subscriptions, bindable data items, feature and
 * condition checks, widgets with their validators and formatters, and reads and writes in several
 * forms.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Validators;

namespace SOLRELIO.Network
{
	/// <summary>
	/// A device as the application uses it: its identity and configuration, reads and writes of
	/// its variables, subscriptions, features and data items for the UI.
	/// </summary>
	public interface IDevice
	{
		DeviceIdentity Identity { get; }

		IDataSource DataSource { get; }

		IResourceProvider ResourceProvider { get; }

		FDADeviceConfiguration FDADeviceConfiguration { get; }

		DeviceConfiguration DeviceConfiguration { get; }

		string DeviceConfigurationPath { get; set; }

		string FDADeviceConfigurationPath { get; set; }

		string DeviceName { get; }

		/// <summary>
		/// Builds the device's widgets and keeps them by name.
		/// </summary>
		IControlFactory ControlFactory { get; set; }

		IWidgetController GetWidget(string widgetName);

		void RemoveWidget(IWidgetController controller);

		IValidator GetValidator(string type);

		IValueFormatter GetFormatter(string name);

		void Initialize();

		void Stop();

		void Disconnect();

		VariableDefinition GetVariableDefinition(string name);

		DataItem CreateBindableDataItem(string name);

		IVariable GetVariable(string name);

		IVariable GetOrCreateVariable(string name);

		IDeviceDataSubscription GetOrCreateSubscription(string name);

		bool IsConditionValid(string condition);

		bool IsFeatureEnabled(string name);

		bool IsFeatureSetMatch(string featureSet);

		StatusCode Read(string name, out object value);

		/// <summary>
		/// Item forms mirror IDataSource's signatures: overall status returned, per-item results
		/// and diagnostics as out parameters.
		/// </summary>
		StatusCode Read(OperationContext context, Item item, out ItemValueResult itemValueResult, out DiagnosticInfo diagnosticInfo);

		StatusCode Read(OperationContext context, ItemCollection items, out ItemValueResultCollection results, out DiagnosticInfoCollection diagnosticInfos);

		/// <summary>
		/// Unlike Read by name, which gives a status and an untyped value, this returns the value
		/// as T.
		/// </summary>
		T ReadValue<T>(string name);

		/// <summary>
		/// Name-based write yields only a status; per-item results come from the collection Write.
		/// </summary>
		StatusCode Write(string name, object value);

		StatusCode Write(OperationContext context, ItemValueCollection items, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfos);

		/// <summary>
		/// Returns the results directly and gives diagnostics through the out parameter, not an
		/// overall status.
		/// </summary>
		ItemValueResultCollection ReadSync(OperationContext context, ItemCollection items, out DiagnosticInfoCollection diagnosticInfos);

		/// <summary>
		/// No result is returned; the outcome arrives later as a ReadResponse passed to the
		/// callback, as WriteAsync does with WriteResponse.
		/// </summary>
		void ReadAsync(OperationContext context, ItemCollection items, Action<ReadResponse> callback);

		void WriteAsync(OperationContext context, ItemValueCollection items, Action<WriteResponse> callback);
	}
}
