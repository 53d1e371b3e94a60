// The bills and styles a print runs on: iw_data's lines (tick, bill id, printed) to tick and bill_style's styles to tick; Tag takes back the ticked ids, StyleList the ticked styles; 预览 closes with Retry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_bill_print_choose : w_basic_choose
	{
		public string iw_parent = string.Empty;
		public string StyleList = string.Empty;
		public string PrintCode = string.Empty;
		public string is_billid = string.Empty;
		public string iw_data = string.Empty;
		public List<str_bill_print> bill_style = new List<str_bill_print>();
		public bool IsPreview = false;
		public PrintingSettings PrintingSettings = null;
		public CheckedListBox lc_style = new CheckedListBox { Dock = DockStyle.Right, Width = 160, CheckOnClick = true };

		public w_bill_print_choose()
		{
			Text = "选择打印票据";
			dwobject = "dw_bill_print_choose";
			ReturnType = "list";
			Controls.Add(lc_style);
			Controls.Add(new Button { Text = "预览", DialogResult = DialogResult.Retry, Dock = DockStyle.Bottom });
		}

		/// <summary>The styles of StyleList start ticked (none: the first).</summary>
		protected override void OnLoad(EventArgs e)
		{
			Tag = iw_data.Split('\n').Where(ls_line => ls_line.Contains("\t")).Select(ls_line => ls_line.TrimEnd('\r').Split('\t'))
				.Select(ls_part => new xdic(new object[] { "ifchoosed", ls_part[0], "id", ls_part[1], "degree", ls_part[2] })).ToList();
			base.OnLoad(e);
			foreach (str_bill_print ls_style in bill_style) lc_style.Items.Add(ls_style.name, ("," + StyleList + ",").Contains("," + ls_style.name + ","));
			if (lc_style.CheckedItems.Count == 0 && lc_style.Items.Count > 0) lc_style.SetItemChecked(0, true);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			bool lb_preview = DialogResult == DialogResult.Retry;
			if (lb_preview) DialogResult = DialogResult.OK;
			base.OnFormClosing(e);
			if (DialogResult != DialogResult.OK) return;
			StyleList = string.Join(",", lc_style.CheckedItems.Cast<string>());
			Tag = ChosenBills(Tag as List<xdic>);
			if (lb_preview) DialogResult = DialogResult.Retry;
		}

		/// <summary>The ticked bills as the caller takes them back: their ids joined by commas.</summary>
		protected virtual object ChosenBills(List<xdic> rows)
		{
			return string.Join(",", rows.Select(row => row.GetString("id")));
		}
	}
}
