using System.Windows;
using System.Windows.Controls;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// A button that runs the operation its definition names: the one instance the widget's
	/// controller keeps under that name.
	/// </summary>
	public class ButtonControl : DataControl
	{
		private readonly Button _Button = new Button();

		public ButtonControl()
		{
			Content = _Button;
			_Button.Click += Button_Click;
		}

		protected override void ApplyLabels()
		{
			if (!string.IsNullOrEmpty(ControlLabel))
			{
				_Button.Content = Controller.ResourceProvider.GetString(ControlLabel);
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			WidgetController controller = Controller as WidgetController;
			if (controller != null && !string.IsNullOrEmpty(Definition.Operation))
			{
				IOperation operation = controller.GetOrCreateOperation(Definition.Operation);
				if (operation != null)
				{
					operation.Execute();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_Button.Click -= Button_Click;
			}
			base.Dispose(disposing);
		}
	}
}
