using System.Windows;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// A choice of a group (the definition's Value names the group) whose data item holds
	/// whether it is chosen; choosing it is a user value the mediators are told of.
	/// </summary>
	public class RadioButton : DataControl
	{
		private readonly System.Windows.Controls.RadioButton _Radio = new System.Windows.Controls.RadioButton();

		public RadioButton()
		{
			Content = _Radio;
			_Radio.Checked += Radio_Checked;
			_Radio.Unchecked += Radio_Unchecked;
		}

		public override void Initialize()
		{
			base.Initialize();
			_Radio.GroupName = Definition.Value;
		}

		/// <summary>
		/// Chooses it or not, as if the user had.
		/// </summary>
		public void SetDataItemChecked(bool isChecked)
		{
			InvokeOnUI(() => _Radio.IsChecked = isChecked);
		}

		protected override void ApplyLabels()
		{
			if (!string.IsNullOrEmpty(ControlLabel))
			{
				_Radio.Content = Controller.ResourceProvider.GetString(ControlLabel);
			}
		}

		private void Radio_Checked(object sender, RoutedEventArgs e)
		{
			if (DataItem != null)
			{
				Controller.SetUserValue(DataItem.Name, true);
			}
		}

		private void Radio_Unchecked(object sender, RoutedEventArgs e)
		{
			if (DataItem != null)
			{
				Controller.SetValue(DataItem.Name, false);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_Radio.Checked -= Radio_Checked;
				_Radio.Unchecked -= Radio_Unchecked;
			}
			base.Dispose(disposing);
		}
	}
}
