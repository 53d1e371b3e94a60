// The base of the two-tree windows: a report sheet with a tree grid on the left.
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_tree : w_basic_zgreport
	{
		public n_dwobject dw_tree = new n_dwobject { Name = "dw_tree", Dock = DockStyle.Left, Width = 260 };

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			Controls.Add(dw_tree);
		}
	}
}
