// The base of the two-tree windows: a source tree and a target tree side by side under the condition panel; a double-click moves a node from one to the other.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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

		public w_basic_tree()
		{
			// A double-click on a node moves it, with the nodes under it, to the other tree.
			TreeSource.NodeMouseDoubleClick += (s, e) => MoveNode(e.Node, TreeTarget);
			TreeTarget.NodeMouseDoubleClick += (s, e) => MoveNode(e.Node, TreeSource);
		}

		/// <summary>Moves an_node under the same parents (found or made by their text) in the other tree; a parent left empty goes, the root stays.</summary>
		public void MoveNode(TreeNode an_node, TreeView atv_target)
		{
			TreeNode ln_parent = an_node.Parent;
			TreeNodeCollection lnc_nodes = atv_target.Nodes;
			Stack<TreeNode> lst_path = new Stack<TreeNode>();
			for (TreeNode ln_up = ln_parent; ln_up != null; ln_up = ln_up.Parent) lst_path.Push(ln_up);
			foreach (TreeNode ln_up in lst_path)
			{
				TreeNode ln_found = lnc_nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == ln_up.Text);
				if (ln_found == null) ln_found = lnc_nodes.Add(ln_up.Text);
				lnc_nodes = ln_found.Nodes;
			}
			if (ln_parent != null && !lnc_nodes.Cast<TreeNode>().Any(n => n.Text == an_node.Text))
			{
				an_node.Remove();
				lnc_nodes.Add(an_node);
			}
			else
				foreach (TreeNode ln_child in an_node.Nodes.Cast<TreeNode>().ToList()) MoveNode(ln_child, atv_target);
			while (ln_parent != null && ln_parent.Parent != null && ln_parent.Nodes.Count == 0)
			{
				TreeNode ln_up = ln_parent.Parent;
				ln_parent.Remove();
				ln_parent = ln_up;
			}
			atv_target.ExpandAll();
		}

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
