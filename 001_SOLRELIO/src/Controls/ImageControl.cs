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

		/// <summary>
		/// A source made on another thread is frozen there, so the UI thread may show it.
		/// </summary>
		public void SetImage(ImageSource source)
		{
			if (source != null && source.CanFreeze && !source.IsFrozen)
			{
				source.Freeze();
			}
			InvokeOnUI(() => _Image.Source = source);
		}
	}
}
