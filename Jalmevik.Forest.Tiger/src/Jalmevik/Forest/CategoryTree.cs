/*
 * Shows product categories as a tree that fills in lazily. LoadSQL stores the rows, then a
 * background task uses Invoke to run each step on the UI thread: add a root node, add the rows
 * with an empty parent under it, expand the root, and raise SQLLoaded. A child that may have
 * children gets a placeholder child so it shows an expand button. On expand or search, check_child
 * swaps the placeholder for the rows whose parent equals the node's code. A row is removed from
 * _rows once it becomes a node, so _rows holds only rows not yet placed.
 */
using g;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jalmevik.Forest
{
    /// <summary>
    /// 商品分类树
    /// </summary>
    public class CategoryTree : TreeView
    {
        /// <summary>
        /// A node whose only child has this text has not had its children loaded yet.
        /// </summary>
        private const string holdernodetext = "-";
        /// <summary>
        /// Rows not yet turned into nodes. Check_child searches here, so a removed row can never be
        /// added twice.
        /// </summary>
        List<xdic> _rows = new List<xdic>();
        TreeNode _topNode = null;

        /// <summary>
        /// 数据装载完成事件
        /// </summary>
        public event EventHandler SQLLoaded = null;

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            base.OnBeforeExpand(e);
            // Children are filled in before the base expand shows them.
            check_child(e.Node);
        }

        /// <summary>
        /// 加载分类
        /// </summary>
        public void LoadSQL(List<xdic> rows)
        {
            Nodes.Clear();

            Action<bool> begin_update = (begin) =>
            {
                if (begin)
                {
                    BeginUpdate();
                }
                else
                {
                    EndUpdate();
                }
            };

            Action add_top_node = () =>
            {
                var node = new TreeNode()
                {
                    Text = "所有商品",
                    Tag = new NodeTag()
                    {
                        Code = string.Empty,
                        Data = new xdic("code", string.Empty),
                    },
                };
                Nodes.Add(node);
                _topNode = node;
            };

            Action<string, xdic> add_node = (name, data) =>
            {
                var node = new TreeNode()
                {
                    Text = name,
                    Tag = new NodeTag() { Code = data.GetString("code"), Data = data },
                };
                // Every top-level node gets a placeholder whatever its grade, so each shows an
                // expand button even if no row lists it as parent.
                node.Nodes.Add(holdernodetext);
                _topNode.Nodes.Add(node);
            };

            Action expand_first = () =>
            {
                _topNode.Expand();
            };

            Action sql_loaded = () =>
            {
                if (SQLLoaded != null) SQLLoaded(this, EventArgs.Empty);
            };


            _rows.Clear();
            _rows.AddRange(rows);

            // Only the thread-pool task runs here. Each touch of the control or of _rows goes
            // through Invoke, so those steps run on the UI thread one after another.
            Task.Factory.StartNew(() =>
            {
                //不加这句，有时在Invoke时会报错“目标未初始化之类的”的异常
                try
                {
                    this.Invoke(add_top_node);
                }
                catch
                {
                    //用户可能马上关闭了窗体，这时结束
                    return;
                }
                // FindAll returns a new list, so removing rows from _rows in the loop below does
                // not disturb this iteration.
                var nodes = (List<xdic>)this.Invoke(new Func<List<xdic>>(() => _rows.FindAll((row) => row.GetString("parent") == "")));
                //Begin update
                this.Invoke(begin_update, true);
                foreach (var node in nodes)
                {
                    // The label is the code in brackets followed by the name. For example, code
                    // "01" and name "Food" give "[01]Food".
                    this.Invoke(add_node, "[" + node.GetString("code") + "]" + node.GetString("name"), node);
                    this.Invoke(new Action(() => _rows.Remove(node)));
                }
                //End update
                this.Invoke(begin_update, false);
                this.Invoke(expand_first);
                this.Invoke(sql_loaded);
            })
            .ContinueWith(task =>
            {
                // An exception from any Invoke after the first ends the task and is shown here
                // with its message, type and stack trace.
                if (task.Exception != null)
                {
                    var ex = task.Exception.InnerException;
                    MessageBox.Show(ex.Message + "\n" + ex.GetType().ToString() + "\n" + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// 通过商品代码查找项目， 必须是明细， 否则返回false
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool SelectNodeByCode(string code)
        {
            // Before the first load there is no root, so nothing can match.
            if (_topNode == null) return false;
            var node = select(_topNode, code);
            if (node == null) return false;
            this.SelectedNode = node;
            this.Select();
            return true;
        }

        private void check_child(TreeNode node)
        {
            // Only a node whose single child is the placeholder gets filled. A node already
            // filled, or one with no placeholder, is left as it is, so repeated calls do nothing.
            if (node.Nodes.Count != 1) return;
            if (node.Nodes[0].Text != holdernodetext) return;
            var data = node.Tag as NodeTag;
            if (data == null) return;

            node.Nodes.RemoveAt(0);
            var nodes = _rows.FindAll((row) => row.GetString("parent") == data.Code);
            foreach (var row in nodes)
            {
                var n = new TreeNode()
                {
                    Text = "[" + row.GetString("code") + "]" + row.GetString("name"),
                    Tag = new NodeTag() { Code = row.GetString("code"), Data = row },
                };
                // Only rows with grade "否" get a placeholder. Other rows become leaves with no
                // expand button.
                if (row.GetString("grade") == "否")
                {
                    n.Nodes.Add(holdernodetext);
                }
                node.Nodes.Add(n);
                _rows.Remove(row);
            }
        }

        /// <summary>
        /// Searches depth-first and matches on NodeTag.Code. An empty code matches the root. Each
        /// visited node is filled by check_child first, so a code that is not found loads every
        /// expandable branch.
        /// </summary>
        private TreeNode select(TreeNode node, string code)
        {
            if (node == null) return null;
            var data = node.Tag as NodeTag;
            if (data == null) return null;
            if (data.Code == code) return node;
            check_child(node);
            foreach (TreeNode n in node.Nodes)
            {
                var rst = select(n, code);
                if (rst != null) return rst;
            }
            return null;
        }
    }

    /// <summary>
    /// TreeNode.Tag 值
    /// </summary>
    public class NodeTag
    {
        /// <summary>
        /// The category code, compared with each row's "parent" to find children and with the code
        /// SelectNodeByCode is given.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// The row this node was built from.
        /// </summary>
        public xdic Data { get; set; }
    }
}
