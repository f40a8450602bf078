using System.Windows.Controls;
using System.Windows.Media;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// An image the code sets.
	/// </summary>
	public class ImageControl : DataControl
	{
		private readonly Image _Image = new Image();

		public ImageControl()
		{
			Content = _Image;
		}

		public ImageSource Source
		{
			set { SetImage(value); }
		}

		public void SetImage(ImageSource source)
		{
			InvokeOnUI(() => _Image.Source = source);
		}
	}
}
