// The picker of one or several rows (commodities, stock batches) of a list the caller fills: rows in Tag or as text in as_dwdata; the chosen row (xdic) or rows (List<xdic>) come back in Tag.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
	public class w_commodity_choose : wpfc_w_response
	{
		public n_dwobject dw_1 = new n_dwobject { Name = "dw_1", Dock = DockStyle.Fill };
		public string as_dwdata = string.Empty;
		public bool MultipleChoose = false;

		public w_commodity_choose()
		{
			Text = "选择";
			Width = 700;
			Height = 420;
			Button lb_ok = new Button { Text = "确定", Dock = DockStyle.Right };
			Button lb_cancel = new Button { Text = "取消", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
			Panel lp_button = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			lp_button.Controls.Add(lb_ok);
			lp_button.Controls.Add(lb_cancel);
			Controls.Add(dw_1);
			Controls.Add(lp_button);
			CancelButton = lb_cancel;
			lb_ok.Click += (s, e) => Choose();
			dw_1.DoubleClick += (s, e) => { if (!MultipleChoose) Choose(); };
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			dw_1.Reset();
			if (Tag is List<xdic>) dw_1.ImportJson(Tag);
			else if (as_dwdata != string.Empty) dw_1.ImportString(as_dwdata, FileSaveAsType.Text);
			if (dw_1.RowCount > 0) dw_1.ScrollToRow(1);
		}

		/// <summary>The selected rows (or the current one) go back in Tag.</summary>
		void Choose()
		{
			List<xdic> list = new List<xdic>();
			for (int li_row = 1; li_row <= dw_1.RowCount; li_row++)
				if (dw_1.IsSelected(li_row)) list.AddRange(dw_1.ExportJson(li_row, li_row));
			if (list.Count == 0 && dw_1.il_CurrentRow > 0) list.AddRange(dw_1.ExportJson(dw_1.il_CurrentRow, dw_1.il_CurrentRow));
			if (list.Count == 0) return;
			Tag = MultipleChoose ? list : list[0];
			DialogResult = DialogResult.OK;
		}
	}
}
