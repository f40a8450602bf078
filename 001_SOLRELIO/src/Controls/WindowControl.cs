using System;
using System.ComponentModel;
using System.Windows;

namespace SOLRELIO.Controls
{
	/// <summary>
	/// Base of the windows that host widgets: WindowClosing is asked on closing, and the window
	/// disposes what it holds once closed.
	/// </summary>
	public class WindowControl : Window
	{
		public WindowControl()
		{
			Closing += WindowClosing;
			Closed += WindowControl_Closed;
		}

		/// <summary>
		/// Setting e.Cancel keeps the window open.
		/// </summary>
		public virtual void WindowClosing(object sender, CancelEventArgs e)
		{
		}

		private void WindowControl_Closed(object sender, EventArgs e)
		{
			Closing -= WindowClosing;
			Closed -= WindowControl_Closed;
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
