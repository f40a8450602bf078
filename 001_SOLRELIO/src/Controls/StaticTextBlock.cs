using System.Windows.Controls;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// A text that shows its translated label, or a text set by the code.
	/// </summary>
	public class StaticTextBlock : DataControl
	{
		private readonly TextBlock _Text = new TextBlock();

		public StaticTextBlock()
		{
			Content = _Text;
		}

		public void SetLabelText(string text)
		{
			InvokeOnUI(() => _Text.Text = text);
		}

		protected override void ApplyLabels()
		{
			if (!string.IsNullOrEmpty(ControlLabel))
			{
				SetLabelText(Controller.ResourceProvider.GetString(ControlLabel));
			}
		}
	}
}
