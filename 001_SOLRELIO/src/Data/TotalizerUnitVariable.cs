using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using System;
using System.Collections.Generic;

namespace SOLRELIO.Data
{
	/// <summary>
	/// Represents a data item which will use Totalizer source as well as Totalizer HART Unit variables
	/// to generate total unit to display. 
	/// </summary>
	public class TotalizerUnitVariable : DataItem
	{
		/// <summary>
		/// holds the value of the total unit
		/// </summary>
		private int _TotalizerUnitvalue;

		/// <summary>
		/// holds the value of the total source item
		/// </summary>
		private int _TotalizerSourcevalue;


		/// <summary>
		/// Holds the name of the total unit data items
		/// </summary>
		public string OldUnitdataItemName = string.Empty;

		/// <summary>
		/// Holds the name of the total unit data items
		/// </summary>
		public string NewUnitdataItemName = string.Empty;

		/// <summary>
		/// total unit property
		/// </summary>
		private string FormattedText = string.Empty;

		/// <summary>
		/// Holds the total unit data item
		/// </summary>
		private DataItem _UnitdataItem;

		private Dictionary<string, DataItem> _DataItemDictionary = new Dictionary<string, DataItem>();
		private VariableDefinition _DataItemDef;
		private IResourceProvider _StringProvider;

		#region Constructor
		public TotalizerUnitVariable(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider) : base(dataItemDefinition, device, stringProvider)
		{
			// The definition is kept because the subscription handlers look up the HARTUnit
			// element and the SpecialUnit item from it.
			_DataItemDef = dataItemDefinition;
			_StringProvider = stringProvider;

			IDeviceDataSubscription totalizerUnitSubscription = device.GetOrCreateSubscription("TotalizerunitCodeSubscription");
			if (totalizerUnitSubscription != null)
			{
				totalizerUnitSubscription.DeviceSubscriptionEvent += UnitDataSubscription_DeviceSubscriptionEvent;
				totalizerUnitSubscription.DeviceSubscriptionEvent += DataSubscription_DeviceSubscriptionEvent;
				// The HART unit code is subscribed only when the definition has a HARTUnit
				// element, and the item is added only if it is not already there, because the
				// subscription is shared by name.
				ElementDefinition hartUnits = _DataItemDef.GetElement("HARTUnit") as ElementDefinition;
				if (hartUnits != null)
				{
					if (!totalizerUnitSubscription.ContainsItem(hartUnits.Value))
					{
						totalizerUnitSubscription.AddItem(new Item(hartUnits.Value));
					}

					totalizerUnitSubscription.Subscribe();
				}
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Get string representation of combined value with unit
		/// </summary>
		public override string GetFormatedText()
		{
			return FormattedText;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Updates the unit based on Totalizer source value
		/// </summary>
		private void UpdateUnit()
		{
			//Don't try to chase this number, it's what the spec says (F# Spec Rev8 - Table 5.2.3 – Totalizer Source Configuration)
			EnumerationDefinition source = _Device.FDADeviceConfiguration.GetEnumeration("TotalizerSourceConfigurationEnumeration");
			if (source == null)
			{
				return;
			}

			// The source value selects an enumeration item, and that item's variable names its
			// unit variable. If any step fails, the shown unit stays as it was.
			EnumItemDefinition enumDefItem = source.GetItemMatchingValue(_TotalizerSourcevalue);
			if (enumDefItem == null)
			{
				return;
			}

			VariableDefinition definition = _Device.GetVariableDefinition(enumDefItem.Name);
			if (definition != null && !string.IsNullOrWhiteSpace(definition.Unit))
			{
				VariableDefinition unitObjectdefinition = _Device.GetVariableDefinition(definition.Unit);
				if (unitObjectdefinition != null)
				{
					// The previous name is remembered so GetOrCreateBindableDataItem can drop it
					// from the shared unit subscription.
					if (unitObjectdefinition.Name != NewUnitdataItemName)
					{
						OldUnitdataItemName = NewUnitdataItemName;
						NewUnitdataItemName = unitObjectdefinition.Name;
					}

					_UnitdataItem = GetOrCreateBindableDataItem(unitObjectdefinition.Name);
					if (_UnitdataItem != null)
					{
						ForceSetDeviceValue(_UnitdataItem.Text);
						Text = FormattedText = _UnitdataItem.Text;
					}
				}
			}
		}

		/// <summary>
		/// handles updating properties that require additional attention before the value change kicks off the conditional logic
		/// </summary>
		private void UpdateHARTUnit()
		{
			//Don't try to chase this number, it's what the spec says (F# Spec Rev8 - Table 5.2.2 – Totalizer Flow Rate)
			if (_TotalizerUnitvalue == 253)
			{
				FormattedText = GetSpecialUnit();
				return;
			}

			EnumerationDefinition unit = _Device.FDADeviceConfiguration.GetEnumeration("TotalizerUnitCodeHartEnumeration");
			if (unit == null)
			{
				return;
			}

			foreach (EnumItemDefinition item in unit.Children)
			{
				// Convert.ToInt16 throws on a value that is not numeric or that lies outside the
				// range -32768 to 32767.
				if (Convert.ToInt16(item.Value) == _TotalizerUnitvalue)
				{
					FormattedText = _Device.ResourceProvider.GetString(item.Label);
					ForceSetDeviceValue(FormattedText);
					Text = FormattedText;
					break;
				}
			}
		}

		/// <summary>
		/// Gets the special unit.
		/// </summary>
		/// <returns></returns>
		private string GetSpecialUnit()
		{
			string specialUnit = string.Empty;
			string specialUnitVariableName = string.Empty;

			//Find the source of the special unit. I don't like this, but its what the documentation says
			//(F# Spec Rev8 - Table 5.2.2 – Totalizer Flow Rate)
			short specialUnitSource = _Device.ReadValue<short>(_DataItemDef.SpecialUnit);
			// The source code selects which string variable holds the special unit. Any other code
			// leaves the name empty, so the method returns an empty unit.
			switch (specialUnitSource)
			{
				case 0:
				case 26:
				case 219:
					specialUnitVariableName = "SpecialMassTotalOrInventUnit_Str8";
					break;
				case 5:
				case 16:
				case 23:
				case 29:
					specialUnitVariableName = "SpecialVolumeTotalOrInventUnit_Str8";
					break;
				case 62:
					specialUnitVariableName = "SpecialGSVTotalOrInventUnit_Str8";
					break;
			}

			if (!string.IsNullOrWhiteSpace(specialUnitVariableName))
			{
				specialUnit = _Device.ReadValue<string>(specialUnitVariableName);
			}

			return specialUnit;
		}

		/// <summary>
		/// Handles managing the data item Dictionary
		/// </summary>
		/// <param name="dataItemName">Name of the data item.</param>
		/// <returns></returns>
		private DataItem GetOrCreateBindableDataItem(string dataItemName)
		{
			// Unit items are cached by name, so each one is created and subscribed only once.
			if (_DataItemDictionary.ContainsKey(dataItemName))
			{
				return _DataItemDictionary[dataItemName];
			}

			DataItem item = _Device.CreateBindableDataItem(dataItemName);
			_DataItemDictionary[dataItemName] = item;

			IDeviceDataSubscription totalizerUnitDataSubscription = _Device.GetOrCreateSubscription("TotalizerUnitAssignment");
			if (totalizerUnitDataSubscription != null)
			{
				if (!string.IsNullOrWhiteSpace(OldUnitdataItemName))
				{
					if (totalizerUnitDataSubscription.ContainsItem(OldUnitdataItemName))
					{
						totalizerUnitDataSubscription.RemoveItem(OldUnitdataItemName);
					}
				}

				if (!totalizerUnitDataSubscription.ContainsItem(dataItemName))
				{
					totalizerUnitDataSubscription.AddItem(new Item(dataItemName));
				}

				// The handler is removed before it is added so that it is attached only once to
				// this shared subscription.
				totalizerUnitDataSubscription.DeviceSubscriptionEvent -= DeviceDataSubscription_DeviceSubscriptionEvent;
				totalizerUnitDataSubscription.DeviceSubscriptionEvent += DeviceDataSubscription_DeviceSubscriptionEvent;
				totalizerUnitDataSubscription.Subscribe();
			}

			return item;
		}
		#endregion

		#region Events Handler
		/// <summary>
		/// Unit Data subcription event handler
		/// </summary>
		private void UnitDataSubscription_DeviceSubscriptionEvent(object sender, SubscriptionEvent eventArgs)
		{
			if (eventArgs != null && eventArgs.Response != null && eventArgs.Response.ResultCollection != null)
			{
				ElementDefinition hartUnits = _DataItemDef.GetElement("HARTUnit") as ElementDefinition;
				if (hartUnits != null && eventArgs.Response.ResultCollection.Contains(hartUnits.Value))
				{
					ItemValueResult result = eventArgs.Response.ResultCollection[hartUnits.Value];
					_TotalizerUnitvalue = Convert.ToInt16(result.Value);
					UpdateHARTUnit();
				}
			}
		}

		/// <summary>
		/// Data subcription event handler
		/// </summary>
		private void DataSubscription_DeviceSubscriptionEvent(object sender, SubscriptionEvent eventArgs)
		{
			if (eventArgs != null && eventArgs.Response != null && eventArgs.Response.ResultCollection != null && eventArgs.Response.ResultCollection.Contains(_DataItemDef.SpecialUnit))
			{
				ItemValueResult result = eventArgs.Response.ResultCollection[_DataItemDef.SpecialUnit];
				_TotalizerSourcevalue = Convert.ToInt16(result.Value);
				UpdateUnit();
			}
		}

		/// <summary>
		/// Handles events raised from the device data subscription object when one of its subscribed items changes values
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void DeviceDataSubscription_DeviceSubscriptionEvent(object sender, SubscriptionEvent eventArgs)
		{
			if (eventArgs != null && eventArgs.Response != null && eventArgs.Response.ResultCollection != null && eventArgs.Response.ResultCollection.Contains(NewUnitdataItemName))
			{
				ItemValueResult unitFromDevice = eventArgs.Response.ResultCollection[NewUnitdataItemName];
				// Convert.ToInt16 throws if the device value lies outside the short range.
				int unitValueFromDevice = Convert.ToInt16(unitFromDevice.Value);

				//Updates the value of the data item to be what was received from the device.
				if (_UnitdataItem != null)
				{
					_UnitdataItem.SetUserValue(unitValueFromDevice);
				}
			}
		}
		#endregion
	}
}
