/*
 * Edits the rights that operators hold at each store. OnLoad builds a tree from the organ whose
 * centerid is empty and the organs listed under its code. Clicking a node filters the operator
 * list dw_1, and a row change loads that operator's rights into the embedded purinfo form, whose
 * list keeps every operator opened so far. ue_save flattens each entry of that list to its leaf
 * rows and writes them to operator_pur_fd in one transaction, choosing the SQL by WindowName.
 * RightMenuClicked clears passwords and copies or inherits rights between operator/organ pairs. A
 * CenterID longer than one character leaves the window inert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger  
{  
    public class w_operator_fd : w_base_component
    {
        /// <summary>
        /// Hosted inside panel2 by SetFormLayout. Its list holds the operator entries that ue_save
        /// writes, and its dw_pur is the grid of ticks.
        /// </summary>
        public w_basic_purinfo purinfo = null;
        public TreeView treeView1 = new TreeView();
        /// <summary>
        /// Code of the tree node last used as a filter. A second click on the same node is ignored.
        /// </summary>
        private string curcode = string.Empty;
        private string ls_filter = string.Empty;

        public w_operator_fd()
        {
            // When CenterID is longer than one character, nothing below is set up: no images, grid
            // object, handlers or size. An empty or one-character CenterID goes on.
            if (CenterID != string.Empty && CenterID.Length > 1)
            {
                return;
            }
            this.imageList1 = new ImageList();
            // Both images come from the Res folder under the application path. Image.FromFile
            // throws if either file is missing, so construction then fails.
            this.imageList1.Images.Add(Image.FromFile(System.IO.Path.Combine(Jalmevik.NoName.ApplicationPath, "Res", "Forder.png")));
            this.imageList1.Images.Add(Image.FromFile(System.IO.Path.Combine(Jalmevik.NoName.ApplicationPath, "Res", "files.png")));
            this.dw_1.DataWindowObject = "dw_operator_list_fd";
            this.dw_1.is_FindStr = "isnull(code) or code=''";
            this.is_MenuItems = "m_save,m_saveas,m_print,m_close";
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // Index 0 is used for the root organ node and index 1 for branch nodes in OnLoad.
            this.imageList1.Images.SetKeyName(0, "Forder.png");
            this.imageList1.Images.SetKeyName(1, "files.png");
            this.treeView1.Indent = 14;
            this.treeView1.ItemHeight = 24;
            this.treeView1.Name = "treeView1";
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.ShowNodeToolTips = true;
            this.treeView1.ShowRootLines = false;
            this.treeView1.TabIndex = 0;
            this.treeView1.Scrollable = true;
            this.treeView1.Click += new System.EventHandler(this.TreeView1_Click);
            this.treeView1.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeView1_BeforeCollapse);
            this.dw_1.RowFocusChanged += new Sybase.DataWindow.RowFocusChangedEventHandler(this.dw_1_RowFocusChanged);
            // The layout below sizes the list and the rights from the sheet's size, as w_basic_pur's is.
            this.Size = new System.Drawing.Size(1000, 600);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b. Null is returned as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        protected override void OnLoad(EventArgs e)
        {
            // A caller may set purinfo before load. Otherwise one is made here, because the
            // handler below and SetFormLayout both use it.
            if (this.purinfo == null) this.purinfo = new w_basic_purinfo();
            // A tick in the rights enables 保存 again after a save.
            this.purinfo.dw_pur.ItemChanged += (s, ev) => ue_setMenu("m_save", "enabled", "true");
            // The func variant switches the rights grid to the function-rights object. Its library
            // list is set before the object is named.
            if (this.WindowName == "w_operator_fd_func")
            {
                this.purinfo.dw_pur.LibraryList = this.is_LibraryList;
                this.purinfo.dw_pur.DataWindowObject = "dw_operator_pur_func";
            }

            this.dw_main = this.dw_1;
            base.OnLoad(e);
            // With a CenterID longer than one character, the user is told the function is for the
            // head store only, the menu list is emptied, and the tree and list stay empty.
            if (CenterID != string.Empty && CenterID.Length > 1)
            {
                MsgBox.Show("该功能仅总店使用!");
                this.is_MenuItems = "";
                return;
            }
            this.treeView1.HideSelection = false;
            this.treeView1.ItemHeight = 18;
            this.treeView1.ShowRootLines = false;
            string ls_sql = string.Empty;
            string name = string.Empty;
            string code = string.Empty;
            string organ = string.Empty;
  
            TreeNode parentNode = null;
            TreeNode childNode = null;

            // The root is the first organ whose centerid is null or empty. If none is returned,
            // the tree stays empty and dw_1 is not shown or given its focus indicator.
            ls_sql = "select code,name,branch_id from sys_organ where ifnull(centerid,'')=''";
            List<xdic> organ_list = zg.GetSQLJSon(ls_sql) as List<xdic>;
            if (organ_list.Count == 0) return;
            // Node text is "[code]name", e.g. code 01 and name A give "[01]A".
            name = "[" + ForestJson.GetItem(organ_list[0], "code") + "]" + ForestJson.GetItem(organ_list[0], "name");
            code = ForestJson.GetItem(organ_list[0], "code");
            organ = code;
            parentNode = new TreeNode(name);
            parentNode.ImageIndex = 0;
            // TreeView1_Click reads the organ code back from this Tag.
            parentNode.Tag = organ_list[0];
            parentNode.SelectedImageIndex = 0;
            treeView1.Nodes.Add(parentNode);

            // Branches are the organs whose centerid equals the root's code, ordered by code, each
            // added under the root with image 1.
            ls_sql = string.Format("select code,name,branch_id from sys_organ where centerid='{0}' order by code", SqlEscape(code));
            organ_list = zg.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (var item in organ_list)
            {
                name = "[" + ForestJson.GetItem(item, "code") + "]" + ForestJson.GetItem(item, "name");
                code = ForestJson.GetItem(item, "code");
                childNode = new TreeNode(name);
                childNode.ImageIndex = 1;
                childNode.SelectedImageIndex = 1;
                childNode.Tag = item;
                parentNode.Nodes.Add(childNode);
            }
            // Since TreeView1_BeforeCollapse cancels every collapse, the tree stays fully open
            // after this.
            this.treeView1.ExpandAll();

            this.dw_1.Visible = true;
            this.dw_1.SetRowFocusIndicator(Sybase.DataWindow.RowFocusIndicator.Hand);
        }

        public override void LoadDataWindowData(object obj)
        {
            if (CenterID != string.Empty && CenterID.Length > 1) return;
            // The clause " and 1=1 " adds no condition, so the query is not narrowed by any
            // filter. The list is then narrowed by tree clicks and the search box.
            this.ue_query("   and 1=1       ", null, true);
            // The list comes in on its first row without a row change: its rights are shown as a click would.
            this.dw_1_RowFocusChanged(this.dw_1, new Sybase.DataWindow.RowFocusChangedEventArgs(this.dw_1.il_CurrentRow));
        }

        public override void SetFormLayout()
        {
            // Replaces the base tree grid with treeView1: 200 wide on the left at full height.
            // panel1 holds the search box and the list, and panel2 below it hosts purinfo.
            this.dw_tree.Visible = false;
            this.Controls.Add(this.treeView1);
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Width = 200;
            this.treeView1.Height = this.Height;
            this.Controls.Add(this.panel1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(this.treeView1.Right + 5, 0);
            this.panel1.Height = 215;
            this.panel1.Width = this.Width - this.treeView1.Width - 5;
            this.label1.Location = new System.Drawing.Point(this.treeView1.Right + 5, 10);
            this.QuickBox.Location = new System.Drawing.Point(this.label1.Right + 2, 10);
            this.dw_1.Location = new System.Drawing.Point(this.label1.Location.X, this.QuickBox.Bottom + 5);
            this.dw_1.Width = 618;
            // The list fills panel1 under the search box, e.g. with a 20-high box it is 215 - 20 -
            // 15 = 180 high.
            this.dw_1.Height = this.panel1.Height - this.QuickBox.Height - 15;
            this.dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
            this.panel1.Controls.Add(this.dw_1);
            if (this.WindowName == "w_operator_fd_pur")
            {
                System.Windows.Forms.Panel pane2 = null;
                // Only the rights variant gets these three buttons to the right of the list and
                // the extra right-click items. Their labels match the cases in RightMenuClicked,
                // which reads a button's Tag or a menu item's Text.
                pane2 = this.CreateVButtonPanel("清除口令,继承总部权限,继承权限", 5, -1);
                this.panel1.Controls.Add(pane2);
                pane2.Location = new System.Drawing.Point(this.dw_1.Right + 10, this.dw_1.Location.Y);
                
                this.dw_1.RightMoreMenu = "SQL高级检索&-&权限复制";
            }
            this.panel1.BringToFront();
            this.panel2.Visible = true;
            this.panel2.Parent = this;
            this.panel2.Location = new System.Drawing.Point(this.treeView1.Right + 5, this.panel1.Bottom + 10);
            this.panel2.Size = new System.Drawing.Size(this.Width - this.treeView1.Width - 5, this.Height - this.panel1.Height - 10);
            this.panel2.BringToFront();
            this.treeView1.BringToFront();
            // purinfo becomes a borderless child form that fills panel2. It shares this window's
            // connection, which is set from Program.zg for both.
            this.purinfo.TopLevel = false;
            this.purinfo.Parent = this.panel2;
            this.purinfo.FormBorderStyle = FormBorderStyle.None;
            this.purinfo.WindowState = FormWindowState.Maximized;
            this.purinfo.Dock = DockStyle.Fill;
            this.purinfo.BringToFront();
            this.purinfo.zg = this.zg = Program.zg;
            this.purinfo.Show();
            if (WindowName == "w_operator_fd_pur")
            {
                // The function list is loaded through its own is_sql, and its full data is kept as
                // text in purinfo.isFunct.
                this.purinfo.dw_option.LibraryList = is_LibraryList;
                this.purinfo.dw_option.DataWindowObject = "dw_code_funct";
                this.purinfo.dw_option.ImportJson(this.zg.GetSQLJSon(this.purinfo.dw_option.is_sql));
                purinfo.isFunct = this.purinfo.dw_option.Describe("DataWindow.Data");
                this.purinfo.dw_option.SetRedrawOff();
                // The filter 1<>1 matches no row, so the grid starts empty even though its data is
                // loaded. Redraw is off while this happens.
                this.purinfo.dw_option.SetFilter("1<>1");
                this.purinfo.dw_option.Filter();
                this.purinfo.dw_option.SetRedrawOn();
            }
            else
            {
                // Other variants don't use the function list and hide it.
                this.purinfo.dw_option.Visible = false;
            }
            return;            
        }

        private void TreeView1_Click(object sender, EventArgs e)
        {
            MouseEventArgs check = e as MouseEventArgs;
            // The node is found by hit-testing the mouse point of the click. A click away from any
            // node, or on a node with empty text, does nothing.
            TreeViewHitTestInfo treeViewHitTestInfo = this.treeView1.HitTest(check.Location);
            if (treeViewHitTestInfo.Node != null && treeViewHitTestInfo.Node.Text != string.Empty)
            {
                if (treeViewHitTestInfo.Node.Tag is xdic)
                {
                    xdic json = treeViewHitTestInfo.Node.Tag as xdic;
                    string tcode = ForestJson.GetItem( json, "code");
                    // The same node again: the list is not filtered and sorted a second time.
                    if (tcode == this.curcode)
                    {
                        return;
                    }
                    this.dw_1.SetRedrawOff();
                    this.dw_1.ResetUpdateStatus();
                    // The node for SYS.organ_code shows every operator, and any other node keeps
                    // only rows whose organ equals its code. The new filter replaces any filter
                    // set from the search box.
                    if (tcode == SYS.organ_code) this.dw_1.SetFilter("1=1");
                    else
                        this.dw_1.SetFilter("organ='"+tcode+"'");
                    this.dw_1.Filter();
                    this.dw_1.SetSort("code");
                    this.dw_1.Sort();
                    this.dw_1.SetRedrawOn();
                    this.curcode = tcode;
                }
            }
        }
        /// <summary>
        /// Collapsing is always cancelled, so the organ tree stays expanded.
        /// </summary>
        private void TreeView1_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = true;
        }
        public override void dw_1_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_pk = string.Empty;
            string str = string.Empty;
            // Rows are numbered from 1. A row outside 1..RowCount, or an empty list, loads
            // nothing. Otherwise the row's code and organ, with null read as empty, are loaded
            // against operator_pur_fd.
            if (e.RowNumber <= 0 || this.dw_1.RowCount <= 0 || e.RowNumber > this.dw_1.RowCount)
            {
            }
            else
            {
                ls_pk = this.dw_1.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_1.GetItemString(e.RowNumber, "code");
                str = this.dw_1.IsItemNull(e.RowNumber, "organ") ? string.Empty : this.dw_1.GetItemString(e.RowNumber, "organ");
               
                this.purinfo.LoadOperatorPur(ls_pk, str, "operator_pur_fd");
            }
        }
        public override bool ue_save()
        {
            string ls_operator = string.Empty;
            string sql = string.Empty;
            string ls_organ = string.Empty;
            string corpid = SYS.corpid;
            string ls_subapp_id = string.Empty;
            string ls_subapp_name = string.Empty;
            string ls_funct = string.Empty;
            string ls_state = string.Empty;
            string ls_code = string.Empty;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            string ls_category_id = string.Empty;
            string ls_groupid = string.Empty;
            string ls_name = string.Empty;
            // With no current row, nothing is written and false is returned.
            if (this.dw_1.il_CurrentRow <= 0 || this.dw_1.il_CurrentRow > this.dw_1.RowCount)
            {
                return false;
            }
            // The ticks made in the grid go back into the shown operator's entry first.
            this.purinfo.SyncCurrent();
            // No opened operators means nothing to write, and this counts as success with 保存 left
            // as it was.
            if (this.purinfo.list == null)
            {
                return true;
            }
            if (this.purinfo.list.Count == 0) return true;
            // The base and rights variants write rows with REPLACE. The func variant first deletes
            // the operator's 部门, 功能 and 类别 rows. Every statement gathers in builder and runs as
            // one transaction.
            switch (this.WindowName)
            {
                case "w_operator_fd":
                case "w_operator_fd_pur":
                    foreach (var item in purinfo.list)
                    {
                        ls_operator = ForestJson.GetItem(item, "operator");
                        // An entry whose operator or organ is shorter than two characters is
                        // skipped, e.g. organ "1" writes nothing for that operator.
                        if (ls_operator == string.Empty || ls_operator.Length < 2) continue;
                        ls_code = purinfo.Appname;
                        corpid = SYS.corpid;
                        ls_organ = ForestJson.GetItem(item, "organ");
                        if (ls_organ == string.Empty || ls_organ.Length < 2)
                        {
                            continue;
                        }
                        // Only the leaves of the nested "items" tree become rows. Each leaf is
                        // stamped with appname, organ, type 权限, corpid and operator, so every row
                        // carries its full key.
                        List<xdic> list = this.GetLastGradeJson(item, "items");
                        List<xdic> pur_list = list.FindAll(row => row.GetString("state") == "正常" ? true:true);
                        if (pur_list.Count > 0)
                        {
                            for (int i = 0; i < pur_list.Count; i++)
                            {
                                xdic row1 = pur_list[i];
                                row1["appname"] = ls_code;
                                row1["organ"] = ls_organ;
                                row1["type"] = "权限";
                                row1["corpid"] = SYS.corpid;
                                row1["operator"] = ls_operator;
                            }
                            // to_sql is given the table, the mode "replace" and the column list
                            // for the stamped rows. Its text for each operator is added to the
                            // batch.
                            sql = ForestJson.to_sql(pur_list, "operator_pur_fd", "replace", "appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state", "", ";", 0);
                            builder.AppendLine(sql);                            
                        }
                    }
                    break;
                case "w_operator_fd_func":
                    foreach (var item in purinfo.list)
                    {
                        ls_operator = ForestJson.GetItem(item, "operator");
                        if (ls_operator == string.Empty || ls_operator.Length < 2) continue;
                        ls_code = purinfo.Appname;
                        corpid = SYS.corpid;
                        ls_organ = ForestJson.GetItem(item, "organ");
                        if (ls_organ == string.Empty || ls_organ.Length < 2)
                        {
                            // An entry with a short organ is skipped, as in the rights variant.
                            continue;
                        }
                        if (this.WindowName == "w_operator_fd_func")
                        {
                            // All three function types are cleared for this operator and organ
                            // under the app's name before the leaves are written back.
                            sql = string.Format("delete from operator_pur_fd where corpid='{0}' and appname='{3}' and organ='{1}' and operator='{2}' and type in('部门','功能','类别');", SqlEscape(corpid), SqlEscape(ls_organ), SqlEscape(ls_operator), SqlEscape(ls_code));
                        }
                        else
                        {
                            sql = string.Format("update operator_pur_fd set state='正常' where corpid='{0}' and appname='{3}' and organ='{1}' and operator='{2}' and type in('Pecker','Fox','Bear');", SqlEscape(corpid), SqlEscape(ls_organ), SqlEscape(ls_operator),"App_PDA");
                        }
                        builder.AppendLine(sql);
                        List<xdic> list = this.GetLastGradeJson(item, "items");
                        for (int i = 0; i < list.Count; i++)
                        {
                            xdic row1 = list[i];
                            ls_subapp_id = ForestJson.GetItem(row1, "subapp_id");
                            ls_subapp_name = ForestJson.GetItem(row1, "sub_name");
                            ls_funct = ForestJson.GetItem(row1, "funct");
                            ls_state = ForestJson.GetItem(row1, "state");
                            // Leaves in state "正常" are not written, so after the delete above they
                            // have no row. Other leaves are replaced, with their type taken from
                            // app_code.
                            if (ls_state == "正常")
                            {
                            }
                            else
                            {
                                ls_category_id = ForestJson.GetItem(row1, "app_code");
                                sql = string.Format("replace into operator_pur_fd(appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state) values('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}');", SqlEscape(ls_code), SqlEscape(ls_category_id), SqlEscape(corpid), SqlEscape(ls_organ), SqlEscape(ls_operator), SqlEscape(ls_subapp_id), SqlEscape(ls_subapp_name), SqlEscape(ls_funct), SqlEscape(ls_state));
                                // Statements end in ";", so appending without a line break still
                                // keeps them apart.
                                builder.Append(sql);
                            }
                        }
                    }
                    break;
            }        
            try
            {
                // If the transaction returns false or throws, the error is shown, false is
                // returned, and 保存 stays enabled with the change flags kept.
                if (!this.zg.ExecuteSQLTransaction(builder.ToString()))
                {
                    MessageBox.Show("保存失败:" + this.zg.ErrorMessage);
                    return false;
                }
            }
            catch (Exception e)
            {
                MsgBox.Show("保存失败:" + e.Message);
                return false;
            }            

            // After a good save the rights grid's change flags are cleared and 保存 is disabled
            // until the next tick.
            this.purinfo.dw_pur.ResetUpdateStatus();

            ue_setMenu("m_save", "enabled", "false");
            return true;
        }

        public List<xdic> GetLastGradeJson(xdic dic, string as_key)
        {
            List<xdic> list = new List<xdic>();
            // A node whose as_key entry is null counts as a leaf and is returned alone. Otherwise
            // the leaves of each child are gathered in child order, e.g. A with items [B, C],
            // where C has items [D], gives B and D.
            if (dic[as_key] == null) list.Add(dic);
            else
            {
                foreach (var item in dic[as_key] as List<xdic>)
                {
                    List<xdic> list1 = this.GetLastGradeJson(item, as_key);
                    ForestJson.xjsonAdd(list, list1);
                }
            }
            return list;
        }

        /// <summary>
        /// An empty box clears the filter. Otherwise rows are kept whose code starts with the
        /// trimmed text or whose name contains it, e.g. "01" keeps code 0123 and name X01. The
        /// tree's organ filter is replaced, not combined.
        /// </summary>
        public override void QuickBox_EditChanged(object sender, KeyEventArgs e)
        {
            string filter=string.Empty;
            string ls_filter = string.Empty;
            string currMarketType = this.QuickBox.Text.Trim();
            // The emptiness test uses the untrimmed text, so blank spaces pass it and give the
            // pattern '%', which keeps every row with a non-null code.
            if (this.QuickBox.Text == string.Empty)
            {
                filter = "";
            }
            else
            {
                filter = string.Format("(code like '{0}%') or (name like '%{0}%')", currMarketType);
            }
            this.dw_1.SetFilter(filter);
            this.dw_1.Filter();
            IsAppEvent = false;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_button = string.Empty;
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            string ls_organ = string.Empty;
            string ls_h_code = string.Empty;
            string ls_h_organ = string.Empty;
            string ls_organ_code = string.Empty;
            string source = string.Empty;
            xdic fixedParameter = null;
            string ls_target = string.Empty;
            string ls_target_organ = string.Empty;
            string temp_organ = string.Empty;
            int ifchoosed = 0;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            List<xdic> organ_list = null;
            // The action name comes from a button's Tag or a menu item's Text. Any other sender
            // leaves it empty, which falls to the base handler.
            if (sender is Button)
            {
                Button btn = sender as Button;
                ls_button = btn.Tag.ToString();
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem btd = sender as ToolStripMenuItem;
                ls_button = btd.Text;
            }
            // Every action, the base one included, needs a current row with a non-empty code and
            // organ. Otherwise the click is dropped.
            if (this.dw_1.il_CurrentRow < 1 || this.dw_1.il_CurrentRow > this.dw_1.RowCount) return;
            ls_code = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "code") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "code");
            if (ls_code == string.Empty) return;
            ls_organ = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
            if (ls_organ == string.Empty) return;
            switch (ls_button)
            {
                // Only Yes goes on; Cancel is the default button.
                case "清除口令":
                    if (System.Windows.Forms.MessageBox.Show("是否确认清除" + ls_code + "的密?", "提示",
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3) !=
                        DialogResult.Yes)
                        return;
                    // The update filters on code alone, so the password is cleared for that
                    // operator whatever organ the row shows.
                    ls_sql = string.Format("update PERSONNEL set password='' where code='{0}'",SqlEscape(ls_code));
                    try
                    {
                        if (!this.zg.ExecuteSQLTransaction(ls_sql))
                        {                            
                            MsgBox.ShowError("密码清空失败:" + zg.ErrorMessage);
                        }
                        else
                        {
                            MsgBox.Show(ls_code + "密码已经清除成功!");
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgBox.Show("清除口令失败:" + ex.Message);
                        return;
                    }
                    break;
                case "继承总部权限":
                   
                    if (System.Windows.Forms.MessageBox.Show("是否删除" + ls_code +"在门店"+ls_organ+ "的权限,并继承总店该操作员的权限?", "提示",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) !=
                        DialogResult.Yes)
                        return;
                    // In one transaction, the operator's 权限 and 快捷方式 rows at the selected organ
                    // are deleted, and the same types are copied from operator_pur for the organ
                    // SYS.organ_code. The appname used is NoName.ModuleFileName.
                    ls_sql = string.Format("delete from operator_pur_fd where operator='{1}' and appname='{0}' and organ='{2}' and type in('权限','快捷方式');\r\n\t\t\t\t\t\tinsert into operator_pur_fd(appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state)\r\n\t\t\t\t\t\t\tselect appname,type,corpid,'{2}' as organ,'{1}' as operator,subapp_id,sub_name,funct,state\r\n\t\t\t\t\t\t\tfrom operator_pur where appname='{0}' and operator='{1}' and type in('权限','快捷方式') and organ='{3}';\r\n\t\t\t\t\t\t", SqlEscape(Jalmevik.NoName.ModuleFileName), SqlEscape(ls_code), SqlEscape(ls_organ), SqlEscape(SYS.organ_code));
                    if (!this.zg.ExecuteSQLTransaction(ls_sql))
                    {
                            MsgBox.ShowError("继承总部权限失败:" + zg.ErrorMessage);
                    }
                    else
                    {
                        MsgBox.Show("继承总部权限成功！");
                        // The cached entry is removed before reloading, so the rights are read
                        // again and a later 保存 doesn't write the old ones back.
                        xdic dic = purinfo.list.Find(item => item.GetString("operator") == ls_code && item.GetString("organ") == ls_organ);
                        purinfo.list.Remove(dic);
                        this.purinfo.LoadOperatorPur(ls_code, ls_organ, "operator_pur_fd");
                    }
                    break;
                case "权限复制":
                    // Offers every active operator/organ pair except the current one. Each starts
                    // with ifchoosed 0, so only the pairs ticked in the dialog become targets.
                    ls_sql = string.Format("select 0 as ifchoosed,personnel.code,personnel.name,operator_organ.organ\r\n\t\t\t\t\t\t\t\tfrom personnel,operator_organ where personnel.code=operator_organ.code and operator_organ.state='正常'\r\n\t\t\t\t\t\t\tand not(personnel.code='{0}' and operator_organ.organ='{1}')\r\n\t\t\t\t\t\t\torder by personnel.code,operator_organ.organ;", SqlEscape(ls_code), SqlEscape(ls_organ));
                    organ_list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    fixedParameter = new xdic(new object[] { "LibraryList", is_LibraryList, "DataWindowObject", "dw_operator_organ_choose" });
                    fixedParameter["list"] = organ_list;
                    fixedParameter["organ_t"] = "所属分店";
                    fixedParameter["organ_dddw"] = "d_dddw_sys_organ";
                    fixedParameter["ReturnType"] = "json";                    
                    if (ls_code == string.Empty)
                    {
                        MsgBox.ShowError("请选择要复制的操作员");
                        return;
                    }
                    w_basic_choose choose = new w_basic_choose();
                    
                    choose.is_LibraryList = is_LibraryList;
                    choose.ReturnType = "json";
                    choose.is_corpid = SYS.corpid;
                    choose.Text = "选择要被覆盖权限的操作员";
                    choose.Tag = fixedParameter;
                  
                    DialogResult dialogResult = choose.ShowDialog();
                    
                    if (dialogResult != DialogResult.OK)
                                    return;
                                organ_list = choose.Tag as List<xdic>;
                                if (organ_list == null) return;
                                if (organ_list.Count < 1) return;
                                // The dialog returns its rows in Tag. With none ticked, nothing is
                                // asked or written.
                                List<xdic> list = organ_list.FindAll(row => row.GetInt32("ifchoosed") == 1);
                                if (list == null || list.Count <=0 ) return;                        

                    if (System.Windows.Forms.MessageBox.Show("确定以" + ls_code+","+ls_organ +"的权限覆盖所选操作员权限?", "提示",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) !=
                        DialogResult.Yes)
                        return;
                    
                            foreach (var item in list)
                            {
                                ls_h_code = ForestJson.GetItemString(item, "code");
                                ls_h_organ = ForestJson.GetItemString(item, "organ");
                                ifchoosed = item.GetInt32("ifchoosed");
                                if (ls_h_code == string.Empty || ls_h_organ == string.Empty || ifchoosed == 0 ) continue;
                                // For each target, its 权限 and 快捷方式 rows are first set to 禁用, and
                                // then the source's rows of those types are REPLACEd under the
                                // target's operator and organ. Target rows that no source row
                                // replaces stay 禁用.
                                ls_sql = string.Format("update operator_pur_fd set state='禁用' where operator='{1}' and appname='{0}' and organ='{2}' and type in('权限','快捷方式');\r\n\t\t\t\t\t\t\treplace into operator_pur_fd(appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state)\r\n\t\t\t\t\t\t\t\tselect appname,type,corpid,'{2}' as organ,'{1}' as operator,subapp_id,sub_name,funct,state from operator_pur_fd \r\n\t\t\t\t\t\t\t\t\twhere appname='{0}' and operator='{3}' and type in('权限','快捷方式') and organ='{4}';\r\n\t\t\t\t\t\t\t", SqlEscape(Jalmevik.NoName.ModuleFileName), SqlEscape(ls_h_code), SqlEscape(ls_h_organ), SqlEscape(ls_code), SqlEscape(ls_organ));
                                builder.AppendLine(ls_sql);
                            }
                            // A batch under 5 characters means no target produced a statement, so
                            // nothing runs.
                            if (builder.ToString().Length < 5 ) return;
                            if (!this.zg.ExecuteSQLTransaction(builder.ToString()))
                            {
                                MsgBox.ShowError("权限复制失败：" + this.zg.ErrorMessage);
                            }
                            else
                            {
                                MsgBox.Show("权限复制成功！");
                                // The targets' rights are read again when shown, so that 保存 doesn't write their old rights back.
                                foreach (var row in list) purinfo.list.RemoveAll(item => item.GetString("operator") == ForestJson.GetItemString(row, "code") && item.GetString("organ") == ForestJson.GetItemString(row, "organ"));
                            }
                    break;
                // The reverse of 权限复制: one operator/organ pair is picked, and its rights overwrite
                // those of the current row.
                case "继承权限":
                   
                    source = string.Format("select 0 as ifchoosed,personnel.code,personnel.name,operator_organ.organ from personnel,operator_organ \r\n\t\t\t\t\t\twhere personnel.code=operator_organ.code and operator_organ.state='正常'\r\n\t\t\t\t\t\t\tand not(personnel.code='{0}' and operator_organ.organ='{1}')\r\n\t\t\t\t\t\t\torder by personnel.code,operator_organ.organ;", SqlEscape(ls_code), SqlEscape(ls_organ));
                    organ_list = zg.GetSQLJSon(source) as List<xdic>;
                    
                    w_basic_multiple_choose multiple_choose = new w_basic_multiple_choose();
                    multiple_choose.is_LibraryList = this.is_LibraryList;
                    multiple_choose.dataobject = "dw_operator_organ_list";
                    
                    multiple_choose.ReturnType = "single";
                    multiple_choose.Tag = organ_list;
                    if (multiple_choose.ShowDialog() != DialogResult.OK)
                        return;

                    xdic dic_temp = null;
                    // The single-choice dialog may return a list, of which the first row is used,
                    // or a single xdic. Anything else ends the action.
                    if (multiple_choose.Tag is List<xdic>)
                    {
                        dic_temp = (multiple_choose.Tag as List<xdic>).FirstOrDefault();
                    }
                    else
                    {
                        dic_temp = multiple_choose.Tag as xdic;
                    }
                    if (dic_temp == null) return;
                    ls_h_code = dic_temp.GetString("code");
                    ls_h_organ = dic_temp.GetString("organ");
                    if (System.Windows.Forms.MessageBox.Show("确定以" + ls_h_code + "," + ls_h_organ + "的权限覆盖当前操作员权限?", "提示",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) !=
                        DialogResult.Yes)
                        return;

                    // The same disable-then-replace pattern as 权限复制, run in one transaction with
                    // the current row as the target.
                    ls_sql = string.Format("update operator_pur_fd set state='禁用' where operator='{1}' and appname='{0}' and organ='{2}' and type in('权限','快捷方式');", SqlEscape(Jalmevik.NoName.ModuleFileName), SqlEscape(ls_code), SqlEscape(ls_organ));
                    builder.AppendLine(ls_sql);
                    // The insert lists operator before organ, matching the select's '{3}' as
                    // operator and '{4}' as organ.
                    ls_sql = string.Format("replace into operator_pur_fd(appname,type,corpid,operator,organ,subapp_id,sub_name,funct,state)\r\n\t\t\t\t\t\t\t\t\t\t\t\tselect appname,type,corpid,'{3}' as operator,'{4}' as organ,subapp_id,sub_name,funct,state from operator_pur_fd\r\n\t\t\t\t\t\t\t\t\t\t\t\t\twhere appname='{0}' and operator='{1}' and organ='{2}' and type in('权限','快捷方式');", SqlEscape(Jalmevik.NoName.ModuleFileName), SqlEscape(ls_h_code), SqlEscape(ls_h_organ), SqlEscape(ls_code), SqlEscape(ls_organ));
                    builder.AppendLine(ls_sql);
                    if (builder.ToString().Length < 5) return;
                    if (!this.zg.ExecuteSQLTransaction(builder.ToString()))
                    {
                        MsgBox.ShowError("权限继承失败：" + this.zg.ErrorMessage);
                    }
                    else
                    {
                        MsgBox.Show("权限继承成功！");
                        // The current operator's cached entry is dropped and its rights are read
                        // again, for the same reason as after 继承总部权限.
                        xdic dic = purinfo.list.Find(item => item.GetString("operator") == ls_code && item.GetString("organ") == ls_organ);
                        purinfo.list.Remove(dic);
                        this.purinfo.LoadOperatorPur(ls_code, ls_organ, "operator_pur_fd");
                    }
                    break;
                // Any other label, including an empty one, goes to the base handler.
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        public virtual void ue_inherit_pur(string ls_source,string ls_target)
        {            
        }
        public virtual void ue_inherit_group(string ls_source, string ls_target)
        {          
        }
        /// <summary>
        /// Returns false in every case, for this window and both of its subclasses.
        /// </summary>
        public override bool GetReadOnly()
        {
            return false;
        }        
    }
}    
