// The tree helpers of w_basic_operator_pur: rows {code,name,child} to tree nodes and back.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_operator_pur
    {
        public List<TreeNode> CreateTreeNode(object ao_rows)
        {
            List<TreeNode> lstn = new List<TreeNode>();
            if (!(ao_rows is List<g.xdic>)) return lstn;
            foreach (g.xdic d in ao_rows as List<g.xdic>)
            {
                TreeNode n = new TreeNode(ForestJson.GetItem(d, "name")) { Tag = d };
                n.Nodes.AddRange(CreateTreeNode(d["child"]).ToArray());
                lstn.Add(n);
            }
            return lstn;
        }

        // A node's row as it stands in the tree now: its children are the nodes under it.
        public g.xdic GetTreeDic(TreeNode node)
        {
            g.xdic d = node.Tag as g.xdic;
            if (d == null) return null;
            g.xdic ldic = new g.xdic("code", d["code"], "name", d["name"]);
            if (node.Nodes.Count > 0) ldic["child"] = node.Nodes.Cast<TreeNode>().Select(GetTreeDic).Where(c => c != null).ToList();
            return ldic;
        }
    }
}
