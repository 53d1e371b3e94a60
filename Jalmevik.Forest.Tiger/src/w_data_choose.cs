// The one-row chooser: the rows of as_dwdata (tab text) or of Tag's rows in as_dwobject; Tag takes back the chosen row ("json") or its code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_data_choose : wpfc_w_response
	{
		public n_dwobject dw_1 = new n_dwobject { Name = "dw_1", Dock = DockStyle.Fill };
		public string as_dwobject = string.Empty;
		public string as_dwdata = string.Empty;
		public string as_retType = string.Empty;

		public w_data_choose()
		{
			Text = "选择";
			FormBorderStyle = FormBorderStyle.Sizable;
			Size = new Size(600, 400);
			Controls.Add(dw_1);
			AddOkCancelButtons();
			dw_1.DoubleClick += (s, e) => { if (dw_1.il_CurrentRow > 0) DialogResult = DialogResult.OK; };
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			dw_1.LibraryList = is_LibraryList;
			dw_1.DataWindowObject = as_dwobject;
			if (as_dwdata != string.Empty) dw_1.ImportString(as_dwdata);
			else if (Tag is List<xdic>) dw_1.ImportJson(Tag);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			int li_row = dw_1.il_CurrentRow;
			if (DialogResult == DialogResult.OK && li_row > 0)
				Tag = as_retType == "json" ? dw_1.ExportJson(li_row, li_row)[0] : dw_1.GetItemString(li_row, "code");
			base.OnFormClosing(e);
		}
	}
}
