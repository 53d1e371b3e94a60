// The base of the HTML sheets: a sheet filled by a browser control.
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_html : wpfc_w_sheet
	{
		public g.CefWebBrowser browser = new g.CefWebBrowser { Dock = DockStyle.Fill };

		public w_basic_html()
		{
			Controls.Add(browser);
		}
	}
}
