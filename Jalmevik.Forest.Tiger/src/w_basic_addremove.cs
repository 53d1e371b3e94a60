// Adds the ticked items (stores) to, or removes them from, one column (sTarget: codes joined by commas) of every row of Tag; Tag takes back the rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_addremove : w_basic_choose
	{
		public List<xdic> items = null;
		public string sTarget = string.Empty;
		private CheckedListBox lb_items = new CheckedListBox { Dock = DockStyle.Right, Width = 220, CheckOnClick = true };

		public string DataWindowObject
		{
			get { return dwobject; }
			set { dwobject = value; }
		}

		public w_basic_addremove()
		{
			Text = "批量添加/删除";
			ReturnType = "all";
			Controls.Add(lb_items);
			FlowLayoutPanel lp_button = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
			foreach (string ls_text in new[] { "添加", "删除" })
			{
				Button lb_button = new Button { Text = ls_text };
				lb_button.Click += (s, e) => Apply(ls_text == "添加");
				lp_button.Controls.Add(lb_button);
			}
			Controls.Add(lp_button);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (xdic item in items) lb_items.Items.Add(item.GetString("code") + " " + item.GetString("name"));
		}

		/// <summary>The ticked items' codes put into (or taken out of) sTarget of every row.</summary>
		private void Apply(bool ab_add)
		{
			List<string> ls_chosen = lb_items.CheckedItems.Cast<string>().Select(ls_item => ls_item.Split(' ')[0]).ToList();
			for (int li_row = 1; li_row <= dw_1.RowCount; li_row++)
			{
				List<string> ls_codes = (dw_1.IsItemNull(li_row, sTarget) ? string.Empty : dw_1.GetItemString(li_row, sTarget)).Split(',').Where(c => c != string.Empty).ToList();
				ls_codes = ab_add ? ls_codes.Union(ls_chosen).ToList() : ls_codes.Except(ls_chosen).ToList();
				dw_1.SetItem(li_row, sTarget, string.Join(",", ls_codes));
			}
		}
	}
}
