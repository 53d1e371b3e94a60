/*
 * Edits one operator's permission rows in operator_pur, one category at a time. Each entry of
 * dicMain becomes a clickable label, and clicking it fills two trees from SQL queries chosen by
 * the category's type: "部门" gives departments grouped by organ, and "功能" gives function codes
 * under one "所有功能" root. The left tree lists codes that have a row for the operator and the right
 * tree codes that have none. The ">" and "<" buttons move nodes between the trees through
 * toggleSelect, which marks the sheet changed. Label_Click first writes the displayed trees back
 * into the dictionary of the category shown before, so edits survive switching, and
 * GenarateUpdateSQL turns those cached left trees into delete-and-insert statements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_operator_pur : wpfc_w_sheet
    {
        //容器
        Panel panel1;//口口口:顶层容器200
        /// <summary>
        /// panelMain.Tag also records which category is displayed. It holds a Label or a g.xdic, is
        /// set at the end of Label_Click, and is read back there and in GenarateUpdateSQL.
        /// </summary>
        Panel panelMain;//口口口:操作员权限设置:顶层-主容器:Control/底部-复选框
        Panel panelTitle;//主容器:树形菜单:大类
        Panel panelLeft;//主容器:左侧树
        Panel panelCenter;//主容器:功能按键
        Panel panelRight;//主容器:右侧树
        Panel panel6;//主容器:右侧容器(滚动条)

        
        //列表
        public System.Windows.Forms.TreeView TreeLeft = new System.Windows.Forms.TreeView();
        public System.Windows.Forms.TreeView TreeRight = new System.Windows.Forms.TreeView();
        private System.Windows.Forms.Panel ButtonPanel;
        private System.Windows.Forms.Button butAdd;
        private System.Windows.Forms.Button butAddall;
        private System.Windows.Forms.Button butRemove;
        private System.Windows.Forms.Button butRemoveall;

        /// <summary>
        /// Expected to be a List&lt;g.xdic&gt; of categories, each read for "name", "code" and
        /// "type" and later given cached "TreeLeft" and "TreeRight" lists. Any other value produces
        /// no category labels.
        /// </summary>
        public object dicMain = null;
        //格物变量
        public string as_operator = string.Empty;
        /// <summary>
        /// Set to true by toggleSelect whenever a node moves between the trees.
        /// </summary>
        public bool IbChanged = false;

        public w_basic_operator_pur()
        {
            InitializeComponent();

            //界面控件事件注册
            butAdd.Click += new EventHandler(this.butAdd_Click);
            butRemove.Click += new EventHandler(this.butRemove_Click);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            label1.Visible = false;
            //载入左侧按钮
            if (dicMain != null && dicMain is List<g.xdic>)
            {
                List<g.xdic> lsd = dicMain as List<g.xdic>;
                if (lsd.Count > 0)
                {
                    // Walks backwards because WinForms stacks later-added top-docked controls
                    // above earlier ones, so entry 0 ends up highest and the labels read in
                    // dicMain order.
                    for (int li = lsd.Count - 1; li >= 0; li--)
                    {
                        g.xdic d = lsd[li];
                        Label l = new Label();
                        l.Dock = System.Windows.Forms.DockStyle.Top;
                        l.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                        ((byte)(134)));
                        l.Location = new System.Drawing.Point(5, 5);
                        l.Name = "label1";
                        l.AutoSize = false;
                        this.label1.TextAlign = ContentAlignment.MiddleCenter;
                        l.Padding = new System.Windows.Forms.Padding(5);
                        l.Size = new System.Drawing.Size(148, 30);
                        l.TabIndex = 0;
                        l.Text = ForestJson.GetItem(d, "name");
                        // The label's Tag holds the category dictionary itself, so trees that
                        // Label_Click caches into it are found again on the next click.
                        l.Tag = d;
                        l.Click += new EventHandler(Label_Click);
                        panelTitle.Controls.Add(l);
                        //载入初始树形菜单
                        if (li == 0)
                        {
                            // Shows the first category at load time, which also makes this label
                            // the current one in panelMain.Tag.
                            Label_Click(l, null);
                        }
                    }
                }
            }

            //载入左侧主树
            TreeLeft.Visible = true;
            this.Controls.Add(TreeLeft);
            // Setting Parent moves the tree from the form into panelLeft, where Fill docking sizes
            // it to the panel.
            TreeLeft.Parent = this.panelLeft;
            TreeLeft.Dock = DockStyle.Fill;

            //载入右侧主树
            TreeRight.Visible = true;
            this.Controls.Add(TreeRight);
            TreeRight.Parent = this.panelRight;
            TreeRight.Dock = DockStyle.Fill;


        }
        /// <summary>
        /// 载入树形
        /// </summary>
        public virtual void LoadOperatorPurInfo()
        {


            List<g.xdic> lsd = dicMain as List<g.xdic>;
            if (lsd.Count > 0)
            {
                Label_Click(lsd[0], null);

            }




        }
        /// <summary>
        /// 获取一个元素的信息，填充值TreeView
        /// </summary>

        private void Label_Click(object sender, EventArgs e)
        {
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            object lobj = null;
            string ls_type = string.Empty;
            g.xdic ldic = null;
            string ls_operator = string.Empty;
            ls_operator = as_operator;
            string ls_new = string.Empty;
            //保存前项
            g.xdic ldicold = null;
            // The first step runs only if a category is currently shown: it snapshots both trees
            // into that category's dictionary through GetTreeDic, so switching away does not lose
            // moved nodes. With a null sender, as GenarateUpdateSQL passes, only this snapshot
            // runs and the current category stays selected.
            if (panelMain.Tag != null)
            {
                if (panelMain.Tag is Label)
                {
                    ldicold = (panelMain.Tag as Label).Tag as g.xdic;
                }
                else if (panelMain.Tag is g.xdic)
                {
                    ldicold = panelMain.Tag as g.xdic;
                }
            }
            if (ldicold != null)
            {
                ls_new = g.xjson.to_string(ldicold);
                List<g.xdic> lsdleft = new List<g.xdic>();
                foreach (TreeNode node in TreeLeft.Nodes)
                {
                    g.xdic childd = GetTreeDic(node);
                    if (childd == null) { continue; }
                    lsdleft.Add(GetTreeDic(node));
                }
                ldicold["TreeLeft"] = lsdleft;
                List<g.xdic> lsdright = new List<g.xdic>();
                foreach (TreeNode node in TreeRight.Nodes)
                {
                    g.xdic childd = GetTreeDic(node);
                    if (childd == null) { continue; }
                    lsdright.Add(childd);
                }
                ldicold["TreeRight"] = lsdright;

                // When the current category was recorded as a Label, its Tag is reassigned; when
                // it was a bare dictionary, the writes above already updated it in place.
                if (panelMain.Tag is Label)
                {
                    (panelMain.Tag as Label).Tag = ldicold;
                }


            }

            ldic = null;
            if (sender != null && sender is Label)
            {
                ldic = (sender as Label).Tag as g.xdic;
            }
            else if (sender != null && sender is g.xdic)
            {
                ldic = sender as g.xdic;
            }
            if (ldic != null)
            {
                // A List<g.xdic> here means the category was shown before, so the saved and
                // possibly edited tree is reused. Anything else triggers a fresh query for this
                // operator, and the result is cached under the same key.
                lobj = ldic["TreeLeft"];
                if (lobj is List<g.xdic>)
                { }
                else
                {
                    ls_code = ForestJson.GetItem(ldic, "code");
                    ls_type = ForestJson.GetItem(ldic, "type");
                    lobj = GetLeftTree(ls_type, ls_operator);
                    ldic["TreeLeft"] = lobj;
                }
                // Cleared first so nodes of the previously shown category do not remain alongside
                // the new ones.
                TreeLeft.Nodes.Clear();
                List<TreeNode> lstn = CreateTreeNode(lobj);
                foreach (TreeNode n in lstn)
                {
                    TreeLeft.Nodes.Add(n);
                }
                TreeLeft.ExpandAll();

                lobj = ldic["TreeRight"];
                if (lobj is List<g.xdic>)
                { }
                else
                {
                    ls_code = ForestJson.GetItem(ldic, "code");
                    ls_type = ForestJson.GetItem(ldic, "type");
                    lobj = GetRightTree(ls_type, ls_operator);
                    ldic["TreeRight"] = lobj;
                }
                TreeRight.Nodes.Clear();
                lstn = CreateTreeNode(lobj);
                foreach (TreeNode n in lstn)
                {
                    TreeRight.Nodes.Add(n);
                }
                TreeRight.ExpandAll();


                // Recorded last, so the snapshot step in the next call knows which category these
                // trees belong to.
                if (sender is Label)
                {
                    panelMain.Tag = sender as Label;
                }
                else if (sender is g.xdic)
                {
                    panelMain.Tag = sender;
                }
            }
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        private static string SqlText(string as_value)
        {
            // Makes a value fit inside a single-quoted SQL literal by doubling backslashes and
            // single quotes: a'b becomes a''b and a\b becomes a\\b. Null becomes an empty string.
            // Every value formatted into the queries below passes through it.
            if (as_value == null)
                return string.Empty;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Returns the codes that already have operator_pur rows for the operator. For "部门", each
        /// active organ with such departments is a root, and its matching departments go under
        /// "child", which is omitted when empty. For "功能", matching codes go under one root "所有功能"
        /// with code "", added only if at least one code matches. Any other type returns null.
        /// </summary>
        public List<g.xdic> GetLeftTree(string as_type,string as_operator)
        {
            string ls_sql = string.Empty;
            List<g.xdic> lsd = null;
            List<g.xdic> lschild = null;
            g.xdic ldici = null;
            switch (as_type)
            {
                case "部门":
                    ls_sql = string.Format(@"select code,concat('[',code,']',name) as name from sys_organ where state='正常' 
					and code in (select sys_depart.organ from sys_depart,operator_pur where sys_depart.state='正常' and operator_pur.operator='{0}' and operator_pur.type='部门' and operator_pur.subapp_id=sys_depart.code )
					order by code", SqlText(as_operator));
                    lsd = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    foreach (g.xdic d in lsd)
                    {
                        ls_sql = string.Format(@"select sys_depart.code,concat('[',sys_depart.code,']',sys_depart.name) as name from sys_depart,operator_pur
					where sys_depart.organ='{0}' and operator_pur.type='部门' and operator_pur.operator='{1}' and operator_pur.subapp_id=sys_depart.code", SqlText(ForestJson.GetItem(d, "code")), SqlText(as_operator));
                        lschild = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        if (lschild.Count > 0)
                            d["child"] = lschild;
                    }
                    break;
                case "功能":
                    lsd = new List<g.xdic>();
                    // The PUB row's name is read as a comma list. Wrapping both sides in commas
                    // makes a code match only as a whole item: with name 'A,B', ',A,B,' is like
                    // '%,A,%' but not like '%,AB,%'.
                    ls_sql = string.Format(@"select code_sys.code,code_sys.name from code_sys,operator_pur where operator_pur.operator='{0}' and operator_pur.type='功能' and operator_pur.subapp_id=code_sys.code
						and code_sys.code<>'PUB' and exists(select 1 from code_sys c1 where c1.class='02' and c1.code='PUB' and concat(',',c1.name,',') like concat('%,',code_sys.code,',%') )", SqlText(as_operator));
                    lschild = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    if (lschild.Count > 0)
                    {
                        ldici = new g.xdic();
                        ldici["code"] = "";
                        ldici["name"] = "所有功能";
                        ldici["child"] = lschild;
                        lsd.Add(ldici);
                    }
                    break;
                default:
                    break;
            }
            return lsd;
        }

        /// <summary>
        /// Returns the codes without operator_pur rows for the operator, shaped like GetLeftTree's
        /// result. An organ qualifies if it holds a department not marked '禁用' for the operator, so
        /// an organ can appear with no "child". The "功能" root is added even when no codes remain.
        /// </summary>
        public List<g.xdic> GetRightTree(string as_type, string as_operator)
        {
            string ls_sql = string.Empty;
            List<g.xdic> lsd = null;
            g.xdic ldici = null;
            List<g.xdic> lschild = null;
            switch (as_type)
            {
                case "部门":
                    ls_sql = string.Format(@"select code,concat('[',code,']',name) as name from sys_organ where state='正常' 
						and code in (select sys_depart.organ from sys_depart where code not in (select subapp_id from operator_pur where type='部门' and operator_pur.operator='{0}' and operator_pur.state='禁用' ))
						order by code", SqlText(as_operator));
                    lsd = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    foreach (g.xdic d in lsd)
                    {
                        // Children must be active departments with no operator_pur row of type
                        // '部门' for the operator in any state.
                        ls_sql = string.Format(@"select sys_depart.code,concat('[',sys_depart.code,']',sys_depart.name) as name from sys_depart 
					where organ='{0}' and state='正常' 
						and not exists(select 1 from operator_pur where operator_pur.operator='{1}' and operator_pur.type='部门' and operator_pur.subapp_id=sys_depart.code) ",
                                SqlText(ForestJson.GetItem(d, "code")), SqlText(as_operator));
                        lschild = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        if (lschild.Count > 0)
                            d["child"] = lschild;
                    }
                    break;
                case "功能":
                    lsd = new List<g.xdic>();
                    ldici = new g.xdic();
                    ldici["code"] = "";
                    ldici["name"] = "所有功能";
                    ls_sql = string.Format(@"select code,name from code_sys where class='02' and code<>'PUB' and exists(select 1 from code_sys c1 where c1.class='02' and c1.code='PUB' and concat(',',c1.name,',') like concat('%,',code_sys.code,',%') )
						and not exists(select 1 from operator_pur where operator_pur.operator='{0}' and operator_pur.type='功能' and operator_pur.subapp_id=code_sys.code)", SqlText(as_operator));
                    lschild = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    if (lschild.Count > 0)
                        ldici["child"] = lschild;
                    lsd.Add(ldici);
                    break;
                default:
                    break;
            }
            return lsd;
        }






        /// <summary>
        /// 移除
        /// </summary>
        protected void butRemove_Click(object sender, EventArgs e)
        {
           
            // Moves the selected right-tree node to the left tree; without a selection it does
            // nothing.
            if ( TreeRight.SelectedNode == null)
                return;
            toggleSelect(TreeRight.SelectedNode, TreeLeft, "禁用");
        }

        /// <summary>
        /// 添加
        /// </summary>
        protected void butAdd_Click(object sender, EventArgs e)
        {
            // Moves the selected left-tree node to the right tree; without a selection it does
            // nothing.
            if (TreeLeft.SelectedNode == null)
                return;
            toggleSelect(TreeLeft.SelectedNode, TreeRight, "正常");
        }

        /// <summary>
        /// 交换操作员树节点效果
        /// </summary>

        private void toggleSelect(TreeNode node, TreeView other, string as_state)
        {
            //将权限添加到另一侧
            //保证父级的权限也加上去
            TreeNode parent = node.Parent;
            // Nodes are matched across the trees by their dictionary's "code", not by object. A
            // root merges into the other tree's root with the same code, or moves whole if there
            // is none. A child goes under the other side's same-code parent, which is created when
            // missing. Both "功能" roots have code "", so they always pair up.
            if (parent == null)
            {
                TreeNode otherNode = null;
                foreach (TreeNode otherParent in other.Nodes)
                {
                    if (ForestJson.GetItem(otherParent.Tag as g.xdic, "code") != ForestJson.GetItem(node.Tag as g.xdic, "code"))
                        continue;
                    otherNode = otherParent;
                    break;
                }
                if (otherNode != null)
                {//父树已经到位
                    // Always takes index 0 because each Remove shifts the remaining children down;
                    // the loop ends once the node is empty, and the empty root is then dropped.
                    while (node.Nodes.Count > 0)
                    {
                        TreeNode child = node.Nodes[0];
                        node.Nodes.Remove(child);
                        otherNode.Nodes.Add(child);
                    }
                    node.Remove();
                }
                else
                {
                    node.Remove();
                    other.Nodes.Add(node);
                }
                
            }
            else
            {//是第三级的时候，如果父不在，父也要或过来
                TreeNode otherParent = null;
                foreach (TreeNode otherP in other.Nodes)
                {
                    if (ForestJson.GetItem(otherP.Tag as g.xdic, "code") != ForestJson.GetItem(parent.Tag as g.xdic, "code"))
                        continue;
                    otherParent = otherP;
                    break;
                }
                if (otherParent == null)
                {
                    otherParent = new TreeNode();
                    otherParent.Text = parent.Text;
                    // The new parent shares the Tag dictionary of the old one, so the code lookups
                    // above match it on later moves.
                    otherParent.Tag = parent.Tag;
                    other.Nodes.Add(otherParent);
                }
                node.Remove();
                otherParent.Nodes.Add(node);
                // An emptied parent is removed, so no childless organ or root is left behind on
                // the source side.
                if (parent.Nodes.Count == 0)
                    parent.Remove();
                other.ExpandAll();
            }

            // Flags unsaved edits and enables the host's "m_save" menu item. The cast requires the
            // parent form to be a wpfc_w_sheet.
            this.IbChanged = true;
            (this.ParentForm as wpfc_w_sheet).ue_setMenu("m_save", "enabled", "true");



        }
        /// <summary>
        /// Builds, without executing, the SQL that rewrites the operator's rows for each category
        /// whose trees were cached. It first snapshots the displayed trees. Then, for each
        /// category, it turns the left tree into a comma list of leaf codes and emits a delete of
        /// the operator's rows of that type, followed by an insert of one '禁用' row per listed code.
        /// Categories whose "TreeLeft" is not a list are skipped, so their rows stay untouched.
        /// </summary>
        public virtual string GenarateUpdateSQL()
        {
            string ls_sql = string.Empty;
            string ls_type = string.Empty, ls_code = string.Empty;
            //获取树中选中的为禁用的项生成选中的sql
            string ls_filter = string.Empty;
            g.xdic ldic = null;
            string ls_app = Jalmevik.NoName.ModuleFileName;
            StringBuilder lsb = new StringBuilder();
            //下面的方法触发重新保存左侧的操作员权限
            Label_Click(null, null);
            ldic = panelMain.Tag as g.xdic;
            if (panelMain.Tag is Label)
                ldic = (panelMain.Tag as Label).Tag as g.xdic;
            if (ldic == null)
                return string.Empty;
            // Every category shown so far keeps its trees in its own dictionary, so each one is written.
            List<g.xdic> lsdall = dicMain as List<g.xdic>;
            // If the current dictionary is not one of dicMain's entries, only that dictionary is
            // written.
            if (lsdall == null || !lsdall.Contains(ldic))
                lsdall = new List<g.xdic> { ldic };
            foreach (g.xdic ldicall in lsdall)
            {
            ldic = ldicall;
            ls_filter = string.Empty;
            ls_sql = string.Empty;
            List<g.xdic> left = ldic["TreeLeft"] as List<g.xdic>;
            List<g.xdic> right = ldic["TreeRight"] as List<g.xdic>;
            if (left == null && right == null)
                lsb.ToString();
            ls_type = ForestJson.GetItem(ldic, "type");
            ls_code = ForestJson.GetItem(ldic, "code");
            List<g.xdic> lsd = null;
            switch (ls_type)
            {
                case "功能":
                    lsd = left;
                    break;
                case "部门":
                    lsd = left;
                    break;
                default:
                    break;
            }
            // Types other than "功能" and "部门" have no statement and are skipped.
            if (lsd == null)
                continue;
            // Roots without "child" contribute their own code; roots with children contribute only
            // their children's codes. Example: root 01 with children 0101 and 0102 gives
            // "0101,0102,". The trailing comma is harmless because ',0101,0102,,' still matches
            // each code.
            foreach (g.xdic d in lsd)
            {
                ls_code = ForestJson.GetItem(d, "code");
                List<g.xdic> lschild = d["child"] as List<g.xdic>;
                if (lschild == null)
                {
                    ls_filter += ls_code + ",";
                }
                else
                {
                    foreach (g.xdic c in lschild)
                    {
                        ls_code = ForestJson.GetItem(c, "code");
                        ls_filter += ls_code + ",";
                    }
                }
            }
            switch (ls_type)
            {
                case "部门":
                    // The delete clears every row of this type for the operator, appname and
                    // corpid before reinserting. With an empty filter, the pattern ',,' matches no
                    // code, so the operator is left with no rows of this type. Inserted rows carry
                    // SYS.organ_code as organ.
                    ls_sql = string.Format(@"delete from operator_pur where appname='{0}' and type='{1}' and corpid='{2}' and operator='{3}';
insert into operator_pur(appname, type, corpid, organ,operator, subapp_id, sub_name, state)
	select '{0}', '{1}', '{2}', '{4}', '{3}', sys_depart.code, sys_depart.name, '禁用' from sys_depart
		where ',{5},' like concat('%,', sys_depart.code, ',%') ; ",
                        SqlText(ls_app), SqlText(ls_type), SqlText(SYS.corpid), SqlText(as_operator), SqlText(SYS.organ_code), SqlText(ls_filter));
                    break;
                case "功能":
                    // Same shape for functions, but only class '02' codes listed in the PUB row
                    // are inserted, so a code outside that list is not written even if it appears
                    // in the filter.
                    ls_sql = string.Format(@"delete from operator_pur where appname='{0}' and type='{1}' and corpid='{2}' and operator='{3}';
insert into operator_pur(appname, type, corpid, organ,operator, subapp_id, sub_name, state)
	select '{0}', '{1}', '{2}', '{4}', '{3}', code_sys.code, code_sys.name, '禁用' from code_sys 
		where class='02'  and exists(select 1 from code_sys c1 where c1.class='02' and c1.code='PUB' and concat(',',c1.name,',') like concat('%,',code_sys.code,',%')) 
				and ',{5},' like concat('%,', code_sys.code, ',%') ; ",
                        SqlText(ls_app), SqlText(ls_type), SqlText(SYS.corpid), SqlText(as_operator), SqlText(SYS.organ_code), SqlText(ls_filter));
                    break;
                default:
                    break;
            }
            // The statements of every category are returned as one string for the caller to run.
            lsb.Append(ls_sql);
            }
            return lsb.ToString();
        }
    }
}
