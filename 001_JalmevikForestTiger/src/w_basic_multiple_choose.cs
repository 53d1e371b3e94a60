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
			base.OnLoad(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (DialogResult == DialogResult.OK && findstr != string.Empty) Tag = dw_1.ExportJson(1, dw_1.RowCount, findstr, string.Empty);
		}
	}
}
