using System;
using System.Linq;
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
		public string RemoveMenuItems = string.Empty;
		public ToolStrip tbar1 = new ToolStrip { Dock = DockStyle.Top };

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

		/// <summary>Opens a page; maxmis.ini [WebHost] &lt;host:port&gt;=http://127.0.0.1:port points a vendor host elsewhere.</summary>
		public void OpenUrl(string as_url)
		{
			Uri lu_url = new Uri(as_url);
			string ls_host = Program.Options?.GetString("WebHost", lu_url.Authority) ?? string.Empty;
			Browser.OpenUrl(ls_host == string.Empty ? as_url : ls_host.TrimEnd('/') + lu_url.PathAndQuery);
		}

		/// <summary>The sheet's own buttons (as_items less as_remove) on at_bar; each does what the frame's button of that name does.</summary>
		public void CreateToolStrip(string as_items, string as_remove, ToolStrip at_bar)
		{
			Controls.Add(at_bar);
			foreach (string ls_item in as_items.Split(',').Distinct())
			{
				if (ls_item == string.Empty || ("," + as_remove + ",").Contains("," + ls_item + ",")) continue;
				ToolStripItem lt_frame = (MdiParent as w_system_main)?.toolStrip.Items[ls_item];
				at_bar.Items.Add(new ToolStripButton(lt_frame?.Tag as string ?? ls_item, null, (s, e) => lt_frame?.PerformClick()) { Name = ls_item });
			}
		}
	}
}
