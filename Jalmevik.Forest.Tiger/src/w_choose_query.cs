// The query-window chooser: Tag brings rows of name and window, and takes back the window of the row chosen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Lists the rows passed in Tag as name/window pairs, lets the user pick one by the OK button
	/// or a double-click, and on an OK close replaces Tag with the chosen window.
	/// </summary>
	public class w_choose_query : wpfc_w_response
	{
		public string is_LibraryList = string.Empty;
		private ListBox lb_list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Key", ValueMember = "Value" };

		public w_choose_query()
		{
			Button lb_ok = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Text = "选择查询窗口";
			AcceptButton = lb_ok;
			lb_list.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; };
			Controls.Add(lb_list);
			Controls.Add(lb_ok);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// A Tag that is not a List<xdic> yields an empty list rather than an error.
			lb_list.DataSource = (Tag as List<xdic> ?? new List<xdic>()).Select(r => new KeyValuePair<string, string>(r.GetString("name"), r.GetString("window"))).ToList();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// With nothing selected, Tag becomes an empty string.
			if (DialogResult == DialogResult.OK) Tag = lb_list.SelectedValue as string ?? string.Empty;
			base.OnFormClosing(e);
		}
	}
}
