// The account detail dialog of the chart of accounts: Tag brings the account rows, the value column is edited, Tag takes back the rows whose value changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_facct_ext : w_basic_choose
	{
		private List<xdic> il_origin = new List<xdic>();

		public w_facct_ext()
		{
			dwobject = "dw_facct_ext";
			Text = "会计科目详细设置";
		}

		protected override void OnLoad(EventArgs e)
		{
			il_origin = (Tag as List<xdic> ?? new List<xdic>()).Select(r => new xdic("code", r.GetString("code"), "value", r.GetString("value"))).ToList();
			base.OnLoad(e);
			dw_1.Modify("DataWindow.ReadOnly='no'");
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				dw_1.AcceptText();
				Tag = dw_1.ExportJson(1, dw_1.RowCount).Where(r => !il_origin.Any(o => o.GetString("code") == r.GetString("code") && o.GetString("value") == r.GetString("value")))
					.Select(r => new xdic("corpid", is_corpid, "code", r.GetString("code"), "value", r.GetString("value"))).ToList();
				return;
			}
			base.OnFormClosing(e);
		}
	}
}
