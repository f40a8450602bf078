using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// Base of the configured controls: a user control with its definition, the controller of its
	/// widget and the data item it shows. A derived control that names its parts "Label" (a
	/// TextBlock) and "Text" (a TextBox) gets the label and the value shown in them.
	/// </summary>
	public class DataControl : UserControl, IControl, IDisposable
	{
		public IDevice Device { get; set; }

		public IWidgetController Controller { get; set; }

		public ControlDefinition Definition { get; set; }

		public DataItem DataItem { get; protected set; }

		public ControlStyle ControlType { get; set; }

		public string ControlName { get; set; }

		public string ControlLabel { get; set; }

		public string IncludeIf { get; set; }

		/// <summary>
		/// The state of the last input or output of the value.
		/// </summary>
		public IOStatus Status { get; private set; }

		public bool Visible
		{
			get { return Visibility == Visibility.Visible; }
			set { InvokeOnUI(() => Visibility = value ? Visibility.Visible : Visibility.Collapsed); }
		}

		public virtual bool Enabled
		{
			get { return IsEnabled; }
			set { InvokeOnUI(() => IsEnabled = value); }
		}

		/// <summary>
		/// Takes name, label and condition from the definition, binds the data item it names
		/// unless one is bound, and shows the label.
		/// </summary>
		public virtual void Initialize()
		{
			ControlName = Definition.Name;
			ControlLabel = Definition.Label;
			IncludeIf = Definition.IncludeIf;
			if (DataItem == null && !string.IsNullOrEmpty(Definition.DataItem))
			{
				SetDataItem(Definition.DataItem);
			}
			ApplyLabels();
		}

		/// <summary>
		/// Binds the control to the widget's data item of the name.
		/// </summary>
		public void SetDataItem(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				DataItem = Controller.GetOrCreateBindableDataItem(name);
			}
		}

		/// <summary>
		/// Shows the label again.
		/// </summary>
		public void UpdateText()
		{
			ApplyLabels();
		}

		/// <summary>
		/// Binds the "Text" part to the data item's value.
		/// </summary>
		public void InitializeConverter()
		{
			TextBox text = FindName("Text") as TextBox;
			if (text != null && DataItem != null)
			{
				text.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = DataItem, Mode = BindingMode.TwoWay });
			}
		}

		public void SetStatus(IOStatus status)
		{
			Status = status;
		}

		public virtual void OnCultureChanged(string culture)
		{
		}

		/// <summary>
		/// A definition of the control as it stands.
		/// </summary>
		public virtual ControlDefinition CreateControlDefinition()
		{
			return Definition;
		}

		/// <summary>
		/// Shows the translated label in the "Label" part.
		/// </summary>
		protected virtual void ApplyLabels()
		{
			TextBlock label = FindName("Label") as TextBlock;
			if (label != null && !string.IsNullOrEmpty(ControlLabel) && Controller != null)
			{
				label.Text = Controller.ResourceProvider.GetString(ControlLabel);
			}
		}

		protected virtual void ApplyControlState()
		{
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

		/// <summary>
		/// Lets go of the data item.
		/// </summary>
		public virtual void Close()
		{
			DataItem = null;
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
				Close();
			}
		}
	}
}
