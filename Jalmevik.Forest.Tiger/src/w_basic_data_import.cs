// The column order of a text file to import: the caller's column configuration in Tag; the ticked columns, in file order and comma separated, come back in Tag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_data_import : wpfc_w_response
	{
		public bool ab_dataxy = true;
		CheckedListBox lb_columns = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

		public w_basic_data_import()
		{
			Text = "导入列顺序";
			Width = 320;
			Height = 420;
			Button lb_ok = new Button { Text = "确定", Dock = DockStyle.Right };
			Button lb_cancel = new Button { Text = "取消", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
			Panel lp_button = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			lp_button.Controls.Add(lb_ok);
			lp_button.Controls.Add(lb_cancel);
			Controls.Add(lb_columns);
			Controls.Add(lp_button);
			CancelButton = lb_cancel;
			lb_ok.Click += (s, e) =>
			{
				Tag = string.Join(",", lb_columns.CheckedItems.Cast<string>());
				DialogResult = DialogResult.OK;
			};
		}

		/// <summary>The columns of the grid (only the shown ones when ab_dataxy), all ticked.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (xdic row in (Tag as List<xdic>) ?? new List<xdic>())
				if (row.GetString("type") == "column" && (!ab_dataxy || row.GetString("visible") != "0"))
					lb_columns.Items.Add(row.GetString("name"), true);
		}
	}
}
