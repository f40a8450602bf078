using System;
using System.Windows;
using SOLRELIO.Common;

namespace SOLRELIO.UI
{
	/// <summary>
	/// One page of a method wizard: its definition, and once shown its logic and its view.
	/// </summary>
	public class PageNode : IDisposable
	{
		public MethodPageDefinition Definition { get; set; }

		public IMethodPage Page { get; set; }

		public UIElement View { get; set; }

		public void Dispose()
		{
			IDisposable page = Page as IDisposable;
			if (page != null)
			{
				page.Dispose();
			}
			IDisposable view = View as IDisposable;
			if (view != null)
			{
				view.Dispose();
			}
			Page = null;
			View = null;
		}
	}
}
