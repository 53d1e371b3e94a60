// The amount-source chooser of the voucher templates: the code_sys rows of as_data (tab text class, code, name); Tag takes back the chosen row.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_facct_source_choose : w_basic_choose
	{
		public string as_data = string.Empty;

		public w_facct_source_choose()
		{
			dwobject = "dw_facct_source_choose";
			ReturnType = "list";
			Text = "选择金额来源";
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			dw_1.Reset();
			dw_1.ImportString(as_data);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (DialogResult == DialogResult.OK) Tag = (Tag as List<xdic>)?.FirstOrDefault();
		}
	}
}
