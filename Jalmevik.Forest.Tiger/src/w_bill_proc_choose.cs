// The bills a batch process runs on: iw_data's lines (tick, bill id, done) shown to tick; Tag takes back the ticked ids joined by commas.
using System;
using System.Linq;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_bill_proc_choose : w_basic_choose
	{
		public string iw_parent = string.Empty;
		public string StyleList = string.Empty;
		public string PrintCode = string.Empty;
		public string is_billid = string.Empty;
		public string iw_data = string.Empty;

		public w_bill_proc_choose()
		{
			Text = "选择票据";
			dwobject = "dw_bill_proc_choose";
		}

		protected override void OnLoad(EventArgs e)
		{
			Tag = iw_data.Split('\n').Where(ls_line => ls_line.Contains("\t")).Select(ls_line => ls_line.Split('\t'))
				.Select(ls_part => new xdic(new object[] { "ifchoosed", ls_part[0], "code", ls_part[1], "state", ls_part[2] })).ToList();
			base.OnLoad(e);
		}
	}
}
