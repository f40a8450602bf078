using System;
using System.Collections.ObjectModel;
using System.Globalization;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
	/// <summary>
	/// A data item whose value is chosen from the items of an enumeration.
	/// </summary>
	public class EnumDataItem : DataItem
	{
		protected EnumerationDefinition _EnumerationDefinition;
		private ObservableCollection<EnumItem> _Enumeration = new ObservableCollection<EnumItem>();
		private EnumItem _CurrentEnumDataValue;

		/// <summary>
		/// Attaches the enumeration the definition names, from the device's configuration.
		/// </summary>
		public EnumDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
			: base(dataItemDefinition, device, stringProvider)
		{
			if (!string.IsNullOrEmpty(dataItemDefinition.Enumeration))
			{
				AttachEnumeration(device.FDADeviceConfiguration.GetEnumeration(dataItemDefinition.Enumeration));
			}
		}

		public ObservableCollection<EnumItem> Enumeration
		{
			get { return _Enumeration; }
		}

		public EnumItem CurrentEnumDataValue
		{
			get { return _CurrentEnumDataValue; }
			set
			{
				_CurrentEnumDataValue = value;
				OnPropertyChanged("CurrentEnumDataValue");
			}
		}

		/// <summary>
		/// Uses the enumeration and fills the items from it.
		/// </summary>
		public void AttachEnumeration(EnumerationDefinition enumerationDefinition)
		{
			_EnumerationDefinition = enumerationDefinition;
			if (_EnumerationDefinition != null)
			{
				RefreshEnumItems();
			}
		}

		/// <summary>
		/// Fills the items from the enumeration: each item whose IncludeIf the device matches, its
		/// value typed as the variable's data type and its label localized.
		/// </summary>
		public virtual void RefreshEnumItems()
		{
			RemoveAllEnumItems();
			foreach (IConfigurationElement element in _EnumerationDefinition.Children)
			{
				EnumItemDefinition definition = element as EnumItemDefinition;
				if (definition == null || !(string.IsNullOrEmpty(definition.IncludeIf) || _Device.IsFeatureSetMatch(definition.IncludeIf)))
				{
					continue;
				}
				EnumItem enumItem = new EnumItem(definition.Name, ToDataType(definition.Value, GetAssociatedDataItemDefinition().DataType),
					_ResourceProvider.GetString(definition.Label));
				enumItem.EnumItemDefinition = definition;
				AddEnumItem(enumItem);
			}
		}

		private static object ToDataType(string value, string dataType)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			switch (dataType)
			{
				case "Bool":
					bool boolValue;
					bool.TryParse(value, out boolValue);
					return boolValue;
				case "String":
					return value;
				case "Float":
					float floatValue;
					float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue);
					return floatValue;
				default:
					int intValue;
					int.TryParse(value, out intValue);
					return intValue;
			}
		}

		/// <summary>
		/// Selects the item whose value has the same text as the given value, or none.
		/// </summary>
		public override void SetValue(object value)
		{
			EnumItem selected = value as EnumItem;
			if (selected == null && value != null)
			{
				foreach (EnumItem enumItem in _Enumeration)
				{
					if (enumItem.Value != null && enumItem.Value.ToString() == value.ToString())
					{
						selected = enumItem;
						break;
					}
				}
			}
			CurrentEnumDataValue = selected;
			base.SetValue(selected != null && value is EnumItem ? selected.Value : value);
		}

		/// <summary>
		/// The text of the selected item, else the value's own text.
		/// </summary>
		public override string GetFormatedText()
		{
			return _CurrentEnumDataValue != null ? _CurrentEnumDataValue.Text : base.GetFormatedText();
		}

		protected void AddEnumItem(EnumItem enumItem)
		{
			_Enumeration.Add(enumItem);
		}

		protected void RemoveAllEnumItems()
		{
			_Enumeration.Clear();
		}

		/// <summary>
		/// The definition of the variable whose values the items carry: this item's own.
		/// </summary>
		protected VariableDefinition GetAssociatedDataItemDefinition()
		{
			return Definition;
		}
	}
}
