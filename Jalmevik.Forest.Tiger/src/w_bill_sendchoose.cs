// The bills to mail to their suppliers: Tag's rows ticked in ifchoosed; Tag takes back the ticked rows, grouped by supplier.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_bill_sendchoose : w_basic_choose
	{
		public w_bill_sendchoose()
		{
			Text = "选择发送的单据";
			dwobject = "dw_bill_sendchoose";
			ReturnType = "list";
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (DialogResult == DialogResult.OK) Tag = (Tag as List<xdic>).OrderBy(row => row.GetString("provider")).ToList();
		}
	}
}
