using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// A sheet that shows a web page: the browser fills the sheet and opens the page its
	/// subclass names in OnBrowserInit once the sheet loads.
	/// </summary>
	public class MISWebBrowserForm : wpfc_w_sheet
	{
		public g.CefWebBrowser Browser = new g.CefWebBrowser();

		public MISWebBrowserForm()
		{
			Browser.Dock = DockStyle.Fill;
			this.Controls.Add(Browser);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			g.CefWebBrowserSettings settings = new g.CefWebBrowserSettings();
			OnBrowserInit(settings);
			Browser.Initialize(settings);
		}

		protected virtual void OnBrowserInit(g.CefWebBrowserSettings settings)
		{
		}
	}
}
