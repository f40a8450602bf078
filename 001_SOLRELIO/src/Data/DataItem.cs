using System;
using System.ComponentModel;
using System.Globalization;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
	/// <summary>
	/// A device variable as the UI binds it: its value and the text shown for it.
	/// </summary>
	public class DataItem : INotifyPropertyChanged, IDisposable
	{
		protected IDevice _Device;
		protected IResourceProvider _ResourceProvider;
		/// <summary>
		/// The value shown: the last one from the device or from the user.
		/// </summary>
		protected object _UserValue;
		private VariableDefinition _Definition;

		public DataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
		{
			_Definition = dataItemDefinition;
			_Device = device;
			_ResourceProvider = stringProvider;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public VariableDefinition Definition
		{
			get { return _Definition; }
		}

		public string Name
		{
			get { return _Definition.Name; }
		}

		/// <summary>
		/// True while the user changed the value and it was not written to the device.
		/// </summary>
		public bool IsHot { get; set; }

		/// <summary>
		/// The message of the last failed check of the user's text; empty when it passed.
		/// </summary>
		public string ValidationError { get; set; }

		public bool IsInvalidData { get; set; }

		public object Value
		{
			get { return _UserValue; }
			set { SetValue(value); }
		}

		/// <summary>
		/// The text of the value as GetFormatedText gives it; setting it only tells the binding.
		/// </summary>
		public string Text
		{
			get { return GetFormatedText(); }
			set
			{
				OnPropertyChanged("Text");
			}
		}

		/// <summary>
		/// The value through the definition's format string; an empty string with no value.
		/// </summary>
		public virtual string GetFormatedText()
		{
			if (_UserValue == null)
			{
				return string.Empty;
			}
			if (string.IsNullOrEmpty(_Definition.FormatString))
			{
				return Convert.ToString(_UserValue, CultureInfo.CurrentCulture);
			}
			return string.Format(CultureInfo.CurrentCulture, _Definition.FormatString, _UserValue);
		}

		/// <summary>
		/// Sets the value shown.
		/// </summary>
		public virtual void SetValue(object value)
		{
			_UserValue = value;
			OnPropertyChanged("Value");
			OnPropertyChanged("Text");
		}

		/// <summary>
		/// Sets the value the user entered.
		/// </summary>
		public virtual void SetUserValue(object value)
		{
			SetValue(value);
		}

		/// <summary>
		/// Sets the value from the device, over any value the user entered.
		/// </summary>
		protected void ForceSetDeviceValue(object value)
		{
			SetValue(value);
		}

		/// <summary>
		/// Called with the result of a variable this item depends on; the base does nothing.
		/// </summary>
		public virtual void UpdateRelatedItem(ItemValueResult itemValueResult)
		{
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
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
				_Device = null;
				_ResourceProvider = null;
			}
		}
	}
}
