// The base of the two-tree windows: a source tree and a target tree side by side under the condition panel.
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_tree : w_basic_zgreport
	{
		public string TreeTitle = string.Empty;
		public TreeView TreeSource = new TreeView { Dock = DockStyle.Fill };
		public TreeView TreeTarget = new TreeView { Dock = DockStyle.Fill };
		public GroupBox TSource = new GroupBox { Text = "待选", Location = new Point(10, 60), Size = new Size(300, 420) };
		public GroupBox TTarget = new GroupBox { Text = "已选", Location = new Point(330, 60), Size = new Size(300, 420) };

		public override void SetFormLayout()
		{
			Controls.Add(panel1);
			TSource.Controls.Add(TreeSource);
			TTarget.Controls.Add(TreeTarget);
			Controls.Add(TSource);
			Controls.Add(TTarget);
		}
	}
}
