/*
 * Extends TreeView with a two-level tree keyed by node Name. AddItem adds a root node when the
 * parent key is empty. Otherwise it adds a child under the first root whose Name matches. SetText
 * finds a node by Name among the roots and their direct children and replaces its caption. The
 * data key goes into Name and a string into Tag, so callers address nodes by the key they passed
 * in.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    public class n_treeview:TreeView
    {
        public n_treeview()
        {
            
        }
        /// <summary>
        /// Only top-level nodes are searched as parents, so a child can't receive children here; if
        /// no root matches ls_parent, nothing is added.
        /// </summary>
        public void AddItem(string ls_text, string ls_parent, string ls_data, string ls_tag)
        {
            TreeNode cur = null;
            if (ls_parent != string.Empty)
            {
                foreach (TreeNode node in Nodes)
                {
                    if (node.Name == ls_parent)
                    {
                        cur = null;
                        cur = new TreeNode(ls_text);
                        cur.Name = ls_data;
                        cur.Tag = ls_tag;
                        node.Nodes.Add(cur);
                        break;
                    }
                }
            }
            else
            {
                TreeNode node = null;
                node = new TreeNode(ls_text);
                node.Name = ls_data;
                node.Tag = ls_tag;
                this.Nodes.Add(node);
            }
        }
        public void SetText(string ls_data, string ls_text)
        {
            TreeNode node3 = null;
            bool isfind = false;
            // Each root is checked before its own children and the first match wins; deeper levels
            // are never searched, and an unknown key leaves the tree unchanged.
            foreach (TreeNode node in Nodes)
            {
                if (node.Name == ls_data)
                {
                    node3 = node;
                    break;
                }
                foreach (TreeNode node2 in node.Nodes)
                {
                    if (node2.Name == ls_data)
                    {
                        node3 = node2;
                        isfind = true;
                        break;
                    }
                }
                if (isfind)
                {
                    break;
                }
            }
            if (node3 != null)
                node3.Text = ls_text;
        }
    }
}
