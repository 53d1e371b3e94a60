// The several-rows chooser: the rows of Tag (or its SQL) in the DataWindow dataobject, ticked in SelectColumn; Tag takes back every row (those of findstr when given).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_multiple_choose : w_basic_choose
	{
		public string findstr = string.Empty;
		public string dataobject { get { return dwobject; } set { dwobject = value; } }

		public w_basic_multiple_choose()
		{
			ReturnType = "json";
		}

		protected override void OnLoad(System.EventArgs e)
		{
			if (Tag is IEnumerable<xdic> && !(Tag is List<xdic>)) Tag = (Tag as IEnumerable<xdic>).ToList();
			// Its openers name the object as dataobject beside the rows (list).
			if (Tag is xdic ld_args && ld_args.ContainsKey("dataobject"))
			{
				dataobject = ld_args.GetString("dataobject");
				Tag = ld_args["list"];
			}
			base.OnLoad(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (DialogResult == DialogResult.OK && findstr != string.Empty) Tag = dw_1.ExportJson(1, dw_1.RowCount, findstr, string.Empty);
		}
	}
}
