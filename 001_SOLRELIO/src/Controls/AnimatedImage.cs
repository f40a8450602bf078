/*
 * Shows an animated GIF in WPF: ImageAnimator advances the bitmap's frames, and on each change the
 * current frame is copied as PNG into the inner Image on the UI thread. LoadImage stops any
 * running animation and shows the first frame; StartAnimate must be called to animate.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// An animated picture (a GIF): each frame the animator moves to is shown.
	/// </summary>
	public class AnimatedImage : DataControl
	{
		private readonly Image _Image = new Image();
		private Bitmap _Bitmap;
		/// <summary>
		/// Keeps the Animate and StopAnimate calls paired, so repeated starts or stops do not add
		/// or remove the handler twice.
		/// </summary>
		private bool _Animating;

		public AnimatedImage()
		{
			Content = _Image;
		}

		public void LoadImage(Bitmap bitmap)
		{
			// Must run before _Bitmap is replaced, since StopAnimate acts on the bitmap it holds.
			StopAnimate();
			_Bitmap = bitmap;
			InvokeOnUI(ShowFrame);
		}

		public void StartAnimate()
		{
			if (_Bitmap != null && !_Animating)
			{
				ImageAnimator.Animate(_Bitmap, OnFrameChanged);
				_Animating = true;
			}
		}

		public void StopAnimate()
		{
			if (_Bitmap != null && _Animating)
			{
				ImageAnimator.StopAnimate(_Bitmap, OnFrameChanged);
				_Animating = false;
			}
		}

		public void SetVisibility(Visibility visibility)
		{
			InvokeOnUI(() => Visibility = visibility);
		}

		private void OnFrameChanged(object sender, EventArgs e)
		{
			// The frame event may come from another thread, so the image is updated only on the UI
			// thread.
			InvokeOnUI(ShowFrame);
		}

		private void ShowFrame()
		{
			if (_Bitmap == null)
			{
				return;
			}
			ImageAnimator.UpdateFrames(_Bitmap);
			using (MemoryStream stream = new MemoryStream())
			{
				_Bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				stream.Position = 0;
				BitmapImage frame = new BitmapImage();
				frame.BeginInit();
				// OnLoad reads the whole stream at EndInit, so the frame stays usable after the
				// stream is disposed.
				frame.CacheOption = BitmapCacheOption.OnLoad;
				frame.StreamSource = stream;
				frame.EndInit();
				_Image.Source = frame;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopAnimate();
			}
			base.Dispose(disposing);
		}
	}
}
