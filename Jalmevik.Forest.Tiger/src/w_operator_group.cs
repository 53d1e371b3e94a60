/*
 * Manages operator groups: the left list (dw_1) holds groups and the right list (dw_3) holds
 * operators, whose PUR_GROUP column ties each one to a group. Moving to a group row refilters dw_3
 * to that group's members plus ungrouped operators. The context menu adds operators to the group
 * through a multi-choose dialog, and copies the group's permission rows in operator_pur onto every
 * member. Edits in either list enable 保存 and are written by the inherited save, with dw_3
 * registered as a child window during layout. Deleting a group that still has users asks for
 * confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.IO.Ports;
using System.Net.Sockets;
using Jalmevik;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest.Tiger
{
    class w_operator_group : Jalmevik.Forest.Tiger.w_basic_pur
    {
        public w_operator_group()
        {
            // Registers two per-class settings in the app config: a 启用组权限 checkbox storing YES or
            // NO with NO as default, and a free-text remark.
            List<g.xdic> menu = new List<g.xdic>(){
                new g.xdic{
                    { "code", "receiver_group" },
                    { "title", "启用组权限" },
                    { "type", "checkbox" },
                    { "text", "启用组权限"},
                    { "value", "启用组权限\tYES/启用组权限\tNO" },
                    { "default", "NO" },
                    { "tips", "" }
                },
                new g.xdic{
                    { "code", "remark" },
                    { "title", "备注" },
                    { "type", "text" },
                    { "value", "" },
                    { "default", "" }
                }
            };
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = menu;
        }
        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling backslashes first and then
        /// single quotes, so it's becomes it''s and a\b becomes a\\b; null comes back unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> returnobj = null;
            returnobj = base.CreateMenuList(as_menu);
            g.xdic rowobj;
            // The title is the same text as the RightMenuClicked case that copies group
            // permissions to members.
            rowobj = new g.xdic { { "name", "m_movetoacc" }, { "title", "组权限覆盖操作员权限" } };
            returnobj.Add(rowobj);
            return returnobj;
        }
        protected override void OnLoad(EventArgs e)
        {
            string ls_sql = string.Empty;
            base.OnLoad(e);
            // Fills the operator list from dw_3's own query; redraw stays off during reset and
            // import to avoid repainting per row, and ResetUpdateStatus marks the imported rows
            // unchanged so a later save does not treat them as new.
            ls_sql = dw_3.is_sql;
            List<g.xdic> ds = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            dw_3.SetRedrawOff();
            dw_3.Reset();
            dw_3.ImportJson(ds);
            dw_3.ResetUpdateStatus();
            dw_3.SetRedrawOn();
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The group list and its panels go in the left pane, and the operator list fills the
            // right pane.
            splitContainer1 = new SplitContainer {
                SplitterDistance = 600, Dock = System.Windows.Forms.DockStyle.Fill
            };
            this.Controls.Add(splitContainer1);
            splitContainer1.Panel1.Controls.Add(panel2);
            splitContainer1.Panel1.Controls.Add(panel1);
            splitContainer1.Panel1.Controls.Add(purinfo);
            purinfo.BringToFront();
            splitContainer1.Panel2.Controls.Add(dw_3);
            dw_3.Dock = DockStyle.Fill;
            dw_3.ScrollBars = DataWindowScrollBars.Vertical;
            // Gives dw_3 a right-click 新建 entry; RightMenuClicked inserts a row for it only while
            // dw_3 has focus.
            dw_3.RightMenu = "新建";
            // Registering dw_3 as a child window lets the inherited save include its edits; a
            // change in it enables 保存, as one in the group list does.
            dw_chi.Add(dw_3);
            dw_3.ItemChanged += (s, e) => ue_setMenu("m_save", "enabled", "true");
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "person";
            dw_1.DataWindowObject = "dw_personnel_group_list";
            is_main_dw = "dw_1";
            dw_3.DataWindowObject = "dw_personnel_list";
        }
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            StringBuilder ls_sql = new StringBuilder();
            string ls_code = string.Empty;
            string ls_err_mes = string.Empty;
            string ls_text = e.Data;
            // Empty data returns before any check and without running the base handler.
            if (ls_text == string.Empty)
                return;
            switch (e.ColumnName)
            {
                case "code":
                    // Group codes must start with OP and be exactly six characters: OP0001 passes,
                    // while OP01 or AB0001 are refused and the base handler is skipped.
                    if ((!ls_text.StartsWith("OP")) || (ls_text.Length != 6))
                    {
                        System.MsgBox.ShowError("操作组编号必须以OP开头,并且长度等于6");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
            }
            base.dw_1_ItemChanged(sender, e);

        }
        public override void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_filter = string.Empty;
            string ls_PUR_GROUP = string.Empty;
            base.dw_1_RowFocusChanged(sender, e);
            // With no valid row (RowNumber 0 or less) the group code stays empty, so the filter
            // below keeps only operators without a group.
            if (e.RowNumber > 0)
                ls_PUR_GROUP = dw_1.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_1.GetItemString(e.RowNumber, "code");
            // Shows the focused group's members plus operators whose PUR_GROUP is null or empty,
            // so unassigned operators stay available to add.
            ls_filter = string.Format("PUR_GROUP='{0}' or isnull(PUR_GROUP) or PUR_GROUP=''", ls_PUR_GROUP);
            dw_3.SetRedrawOff();
            dw_3.SetFilter(ls_filter);
            dw_3.Filter();
            dw_3.SetRedrawOn();
        }

        public override bool ue_delete()
        {
            string a_sql = string.Empty;
            string ls_PUR_GROUP = string.Empty;
            string ls_count = string.Empty;
            // Deletes from whichever list has focus; the row is removed from the DataWindow and
            // the deletion is written on the next save.
            if (GotFocusControl == dw_3)
            {
                dw_3.DeleteRow(dw_3.il_CurrentRow);
            }
            else if (GotFocusControl == dw_1)
            {
                ls_PUR_GROUP = dw_1.IsItemNull(dw_1.CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.CurrentRow, "code");
                // The member check runs only for codes of two or more characters and counts
                // personnel of type 用户, with a null type counted as 用户.
                if (ls_PUR_GROUP != string.Empty && ls_PUR_GROUP.Length >= 2)
                {
                    a_sql = string.Format("select count(*) from personnel where ifnull(type,'用户')='用户' and pur_group='{0}';", SqlText(ls_PUR_GROUP));
                    ls_count = zg.GetSQLResult(a_sql).Replace("\r\n", "").Replace("\n", "");
                    // GetSQLResult returns text; once line breaks are stripped, a count of 0
                    // starts with 0, while 3 or 12 does not and triggers the question, whose
                    // default button is No.
                    if (ls_count.StartsWith("0") == false)
                    {
                        // Any answer but Yes cancels the deletion and returns false.
                        if (MessageBox.Show("己经有操作员属于该组,删除后某些操作员可能无法使用，是否继续?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != System.Windows.Forms.DialogResult.Yes)
                            return false;
                    }
                }
                dw_1.DeleteRow(dw_1.il_CurrentRow);
            }
            // Also reached when neither list has focus, so every path that returns true enables
            // 保存.
            ue_setMenu("m_save", "enabled", "true");
            return true;
        }
        public override void RightMenuClicked(object sender, EventArgs e)
        {

            string as_menu = string.Empty;
            string ls_mainkey = string.Empty;
            int ll_mainrow = 0;
            List<g.xdic> readobjs = null;
            string ls_display = string.Empty;
            string ls_receiver_group = string.Empty;
            string ls_receiver_group1 = string.Empty;
            string elist = string.Empty;
            string ls_sql = string.Empty;
            // The menu key comes from a button's Tag or a menu item's Text; any other sender
            // leaves it empty and falls through to the base handler.
            if (sender is System.Windows.Forms.Button)
            {
                System.Windows.Forms.Button mb = sender as System.Windows.Forms.Button;
                as_menu = mb.Tag.ToString();
            }
            else if (sender is System.Windows.Forms.ToolStripMenuItem)
            {
                as_menu = (sender as System.Windows.Forms.ToolStripMenuItem).Text;
            }
            switch (as_menu)
            {
                case "新建":
                    if (GotFocusControl != dw_3)
                        return;
                    dw_3.InsertRow(0);
                    break;
                case "组成员设置":
                    // Needs a focused group row with a non-empty code.
                    if ((dw_1.il_CurrentRow <= 0))
                        return;
                    ls_receiver_group = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");
                    if (ls_receiver_group == string.Empty)
                        return;
                    // Clearing the filter lets the export below see every operator, not only the
                    // current group's; the filter is left cleared afterwards.
                    dw_3.SetFilter("");
                    dw_3.Filter();
                    // Exports rows with a non-null, non-empty code and marks each with ifchoosed 1
                    // when it already belongs to this group, so current members appear checked.
                    readobjs = dw_3.ExportJson(1, dw_3.RowCount, "code<>'' and (not isnull(code)) ", "");
                    foreach (g.xdic dic in readobjs)
                    {
                        if (dic.GetString("PUR_GROUP") == ls_receiver_group)
                        {
                            dic["ifchoosed"] = 1;
                        }
                        else
                        {
                            dic["ifchoosed"] = 0;
                        }
                    }
                    w_basic_multiple_choose w = new w_basic_multiple_choose();
                    w.is_LibraryList = is_LibraryList;
                    w.dataobject = "dw_personnel_list";
                    w.SelectColumn = "ifchoosed";
                    // Rows go to the dialog through Tag, sorted by code; on OK the code reads Tag
                    // back as a List, and anything else there ends the action.
                    w.Tag = (from row in readobjs orderby row.GetString("code") select row);
                    DialogResult result = w.ShowDialog();
                    if (result != System.Windows.Forms.DialogResult.OK)
                        return;
                    List<g.xdic> dics = w.Tag as List<g.xdic>;
                    if (dics == null || dics.Count <= 0)
                        return;
                    string ls_find;
                    string ls_personnel_code;
                    string ls_personnel_PUR_GROUP;
                    foreach (g.xdic dic in dics)
                    {
                        ls_personnel_code = dic.GetString("code");
                        if (ls_personnel_code == string.Empty)
                            continue;
                        // Only checked rows are applied; an unchecked member keeps its PUR_GROUP,
                        // so this dialog adds operators to a group but does not remove them.
                        if (dic.GetInt32("ifchoosed") != 1)
                            continue;
                        ls_find = "code='" + ls_personnel_code + "'";
                        // FindRow gives 0 when no row matches, and the range check skips that
                        // case.
                        ll_mainrow = dw_3.FindRow(ls_find, 1, dw_3.RowCount);
                        if (ll_mainrow <= 0 || ll_mainrow > dw_3.RowCount)
                            continue;
                        ls_personnel_PUR_GROUP = dw_3.IsItemNull(ll_mainrow, "PUR_GROUP") ? string.Empty : dw_3.GetItemString(ll_mainrow, "PUR_GROUP");
                        // Skipping rows already in the group avoids marking unchanged rows as
                        // modified.
                        if (ls_receiver_group == ls_personnel_PUR_GROUP)
                            continue;
                        dw_3.SetItemString(ll_mainrow, "PUR_GROUP", ls_receiver_group);
                    }
                    // Only dw_3 changes here; the group's new members are stored when the user
                    // saves.
                    ue_setMenu("m_save", "enabled", "true");
                    break;
                case "显示所有操作员":
                    dw_3.SetRedrawOff();
                    dw_3.SetFilter(ls_display);
                    dw_3.Filter();
                    dw_3.SetRedrawOn();
                    break;
                case "组权限覆盖操作员权限":
                    ls_receiver_group = dw_1.IsItemNull(dw_1.CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.CurrentRow, "code");
                    if (ls_receiver_group == string.Empty)
                        return;
                    // REPLACE INTO copies each 权限 row the group owns in operator_pur (stored with
                    // the group code as operator) for the current corpid, organ and module name
                    // onto every personnel whose pur_group is this group, except one coded like
                    // the group itself. Rows colliding on a unique key are overwritten, so
                    // members' matching permissions are replaced rather than merged. DISTINCT
                    // removes the duplicates that the join to the group's own rows produces.
                    ls_sql = string.Format(@"replace into operator_pur(appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state)
							select distinct
								operator_pur.appname,
								operator_pur.type,
								operator_pur.corpid,
								operator_pur.organ,
								PERSONNEL.code,
								operator_pur.subapp_id,
								operator_pur.sub_name,
								operator_pur.funct,
								operator_pur.state
							from operator_pur,PERSONNEL left join operator_pur pur_group on pur_group.operator=personnel.pur_group
							where operator_pur.operator='{0}'
								and operator_pur.type='权限'
								and operator_pur.corpid='{1}'
								and operator_pur.organ='{2}'
								and operator_pur.appname='{3}'
								and PERSONNEL.code<>'{0}'
								and PERSONNEL.pur_group='{0}'
								and pur_group.operator='{0}'", SqlText(ls_receiver_group), SYS.corpid, SYS.organ_code, Jalmevik.NoName.ModuleFileName);

                    // Runs as one transaction; on failure the database error is shown and no
                    // success message appears.
                    if (!zg.ExecuteSQLTransaction(ls_sql))
                    {
                        System.MsgBox.ShowError(zg.ErrorMessage);
                        return;
                    }
                    else
                    {
                        System.MsgBox.Show("组权限启用成功!");
                    }
                    break;
                default:
                    // Entries not handled here go to the inherited handler.
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }


    }
}
