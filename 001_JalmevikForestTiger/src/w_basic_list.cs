// The base of the list windows: a report sheet whose grid can be edited and saved, beside its list (dw_tree: stores, categories ...).
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_list : w_basic_zgreport
	{
		/// <summary>The drop-down lists of the list are filled once, as a PowerBuilder child retrieves with its parent.</summary>
		public override void SetDataObject(Control c)
		{
			base.SetDataObject(c);
			if (c == this) DataWindowChildLoadInfo(null, dw_report, string.Empty, "local", "NO", "no");
		}

		public w_basic_list()
		{
			dw_tree.RowFocusChanged += (s, e) => dw_tree_RowFocusChanged(s, e);
		}

		/// <summary>The list on the left of the split sheet; the condition panel and the grid on the right.</summary>
		public override void SetFormLayout()
		{
			splitContainer1.Visible = true;
			splitContainer1.SplitterDistance = 220; // the list's width, as the bill sheets' (w_basic_zgdatum); a sheet may set its own after this
			dw_tree.Dock = DockStyle.Fill;
			splitContainer1.Panel1.Controls.Add(dw_tree);
			splitContainer1.Panel2.Controls.Add(dw_report);
			splitContainer1.Panel2.Controls.Add(panel1);
			dw_report.BringToFront(); // the grid fills what the panel leaves, also where a sheet put the panel here first (an Add of a control already here leaves it where it is)
			Controls.Add(splitContainer1);
		}
	}
}
