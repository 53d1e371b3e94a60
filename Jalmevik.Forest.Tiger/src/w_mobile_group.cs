/*
 * Manages operator groups for the Ant app through two DataWindows. dw_1 lists the groups, and dw_3
 * lists personnel filtered to the focused group's members plus everyone with no group. The
 * member-setting menu opens a multiple-choose dialog and writes the chosen group code into each
 * ticked operator's PUR_GROUP. Those edits stay in dw_3 until the save menu, which this code
 * enables, is used. A separate menu copies each group's pur_grade onto its members' receiver_pur
 * rows directly in the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_mobile_group:w_basic_pur
    {
        /// <summary>
        /// Replaces ApplicationConfig with one receiver_group checkbox, defaulting to NO, and a
        /// free-text remark.
        /// </summary>
        public w_mobile_group()
        {
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = new List<xdic>()
            {
                new xdic(new Object[]{
                    "code","receiver_group",
                    "title","启用组权限",
                    "type","checkbox",
                    "text","启用组权限","value","启用组权限\tYES/启用组权限\tNO","default","NO",
                    "tips",""
                }),new xdic(new Object[]{"code","remark","title","备注","type","text","value","","default",""})
            };
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a group code can sit inside a single-quoted SQL
        /// literal. Null gives an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> listmenu = null;
            listmenu = base.CreateMenuList(as_menu);
            // The title is the exact text that RightMenuClicked switches on to run the rights
            // overwrite.
            xdic item = new xdic(new Object[] { "name", "m_movetoacc", "title", "组权限覆盖操作员权限" });
            listmenu.Add(item);
            return listmenu;
        }

        protected override void OnLoad(EventArgs e)
        {
            string ls_sql = string.Empty;
            base.OnLoad(e);

            // Reloads dw_3 from its own is_sql after the base load. ResetUpdateStatus then clears
            // row status so the imported rows are not treated as pending changes on the next save.
            ls_sql = dw_3.is_sql;
            List<xdic> data = zg.GetSQLJSon(ls_sql) as List<xdic>;
            dw_3.SetRedrawOff();
            dw_3.Reset();
            dw_3.ImportJson(data);
            dw_3.ResetUpdateStatus();
            dw_3.SetRedrawOn();
        }


        public override void SetFormLayout()
        {
            string ls_menu = string.Empty;
            ls_menu = "Ant";
            purinfo.Appname = ls_menu;
                 base.SetFormLayout();

            // dw_3 is moved into Panel2 and the group list and controls into Panel1. purinfo is
            // brought to the front of Panel1's z-order.
            splitContainer1 = new SplitContainer();
            splitContainer1.SplitterDistance = 600;

            splitContainer1.Dock = DockStyle.Fill;
            this.Controls.Add(splitContainer1);

            splitContainer1.Panel1.Controls.Add(panel2);
            splitContainer1.Panel1.Controls.Add(panel1);
            splitContainer1.Panel1.Controls.Add(purinfo);
            purinfo.BringToFront();
            
            splitContainer1.Panel2.Controls.Add(dw_3);
            dw_3.Dock = DockStyle.Fill;
            dw_3.ScrollBars = (DataWindowScrollBars)4;

            // These labels are the case texts that RightMenuClicked switches on: 新建 (new) for dw_3
            // and 组成员设置 (group member settings) for dw_1.
            dw_3.RightMenu = "新建";
            dw_1.RightMenu = "组成员设置";
            this.dw_chi.Add(this.dw_3);
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "person";
            dw_1.DataWindowObject = "dw_mobile_group_list";
            this.is_main_dw = "dw_1";
            dw_3.DataWindowObject = "dw_personnel_list";
        }

        public override void dw_1_ItemChanged(Object sender, ItemChangedEventArgs e)
        {
            StringBuilder ss = new StringBuilder();

            string ls_type = string.Empty;
            string ls_value = string.Empty;

            string ls_text = e.Data;

            // An empty edit returns early, so base.dw_1_ItemChanged is not called for it.
            if (ls_text == string.Empty) return;

            switch (e.ColumnName)
            {
                case "code":
                    // A group code must start with uppercase OP and be exactly six characters
                    // long. OP0001 passes, while OP01 and op0001 are rejected, and the rejected
                    // edit also skips the base handler.
                    if (ls_text.StartsWith("OP")==false||ls_text.Length!=6)
                    {
                        MsgBox.ShowError("收银组编号必须以OP开头,并且长度等于6");
                        e.Action = ItemChangedAction.Reject;

                        return;
                    }
                    break;
            }

            base.dw_1_ItemChanged(sender, e);
        }

        public override void dw_1_RowFocusChanged(Object sender, RowFocusChangedEventArgs e)
        {
            string ls_filter = string.Empty;
            string ls_key = string.Empty;
            base.dw_1_RowFocusChanged(sender, e);

            // With no focused row the key stays empty, so the filter shows only operators that
            // have no group.
            if (e.RowNumber > 0)
                ls_key = dw_1.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_1.GetItemString(e.RowNumber, "code");

            // Operators with no group stay visible next to the group's members, so they can be
            // ticked into the group. Rows of other groups are hidden.
            ls_filter = string.Format("PUR_GROUP='{0}' or isnull(PUR_GROUP) or PUR_GROUP=''", ls_key);

            dw_3.SetRedrawOff();
            dw_3.SetFilter(ls_filter);
            dw_3.Filter();
            dw_3.SetRedrawOn();
        }

        public override bool ue_delete()
        {
            string ls_sql = string.Empty;
            string ls_key = string.Empty;
            string ls_recordcount=string.Empty;
            

            // Rows are only removed from the DataWindows here. Either way, the save menu is
            // enabled afterwards, even if neither DataWindow has focus.
            if (GotFocusControl == dw_3)
            {
                dw_3.DeleteRow(dw_3.il_CurrentRow);
            }
            else if (GotFocusControl == dw_1)
            {
                ls_key = dw_1.IsItemNull(dw_1.CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.CurrentRow, "code");
                if (ls_key!=string.Empty&&ls_key.Length>=2)
                {

                    // Counts personnel of type 用户 (user) in the group. A null type counts as 用户
                    // because of the ifnull.
                    ls_sql = string.Format(@"select count(*) from personnel where ifnull(type,'用户')='用户' and pur_group='{0}';", SqlText(ls_key)); 
                    // Line breaks are stripped from the count text, and any result not starting
                    // with 0 means the group has members, which triggers the confirmation.
                    ls_recordcount=zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_recordcount.StartsWith("0")==false)
                    {
                        // The default button is No, so pressing Enter keeps the group, and any
                        // answer but Yes cancels the delete.
                        if (MessageBox.Show("己经有操作员属于该组,删除后某些操作员可能无法使用，是否继续?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        {
                            return false;
                        }
                    }
                }
                dw_1.DeleteRow(dw_1.il_CurrentRow);
            }

            ue_setMenu("m_save", "enabled", "true");
            return true;
        }

        public override void RightMenuClicked(Object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            string ls_key = string.Empty;
            string ls_operator = string.Empty;
            int li_findrow = 0;

            List<xdic> ll_rs = null;
            string ls_group = string.Empty;
            string ls_pgroup = string.Empty;

            string ls_sql = string.Empty;

            // A button passes its Tag as the command, while a menu item passes its Text.
            if (sender is Button)
            {
                Button btn = sender as Button;
                ls_text = btn.Tag.ToString();
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem tsmireceipt = sender as ToolStripMenuItem;
                ls_text = tsmireceipt.Text;
            }

            switch (ls_text)
            {
                case "新建":
                    if (GotFocusControl != dw_3) return;
                    // In the DataWindow API, InsertRow(0) appends after the last row. The insert
                    // only happens while dw_3 has focus.
                    dw_3.InsertRow(0);
                    break;

                case "组成员设置":
                    if (dw_1.il_CurrentRow <= 0) return;

                    ls_key = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");

                    if (ls_key == string.Empty) return;

                    // The filter is cleared first so the export covers every operator, not only
                    // the rows the current group filter shows. The filter stays cleared after this
                    // case.
                    dw_3.SetFilter("");
                    dw_3.Filter();

                    // Rows with an empty or null code are left out. Each exported row is
                    // pre-ticked in ifchoosed when it already belongs to the focused group.
                    ll_rs = dw_3.ExportJson(1, dw_3.RowCount, "code<>'' and (not isnull(code)) ", "");
                    foreach (xdic rows in ll_rs)
                    {
                        if (rows.GetString("PUR_GROUP") == ls_key)
                        {
                            rows["ifchoosed"] = 1;
                        }
                        else
                        {
                            rows["ifchoosed"] = 0;
                        }
                    }

                    var ll_list = new w_basic_multiple_choose();
                    ll_list.is_LibraryList = is_LibraryList;
                    ll_list.dataobject = "dw_personnel_list";
                    ll_list.SelectColumn = "ifchoosed";
                    // The dialog receives the rows sorted by code through its Tag. Its result is
                    // read back from Tag as a List<xdic>, and a null, non-list or empty result
                    // ends the handler.
                    ll_list.Tag = ll_rs.OrderBy(row=>row.GetString("code"));

                    var dr=ll_list.ShowDialog();
                    if (dr != DialogResult.OK) return;

                    var items=ll_list.Tag as List<xdic>;
                    if(items==null||items.Count==0) return;
                    foreach (xdic row in items)
                    {
                        ls_operator = row.GetString("code");

                        if (ls_operator == string.Empty) continue;

                        // Only ticked rows are applied, so an operator unticked in the dialog
                        // keeps its current PUR_GROUP.
                        if (row.GetInt32("ifchoosed") != 1) continue;



                        // The code is matched against all dw_3 rows. A missing code, or a row
                        // number outside 1..RowCount, is skipped.
                        li_findrow = dw_3.FindRow("code='" + ls_operator + "'", 1, dw_3.RowCount);

                        if (li_findrow <= 0) continue;
                        if (li_findrow > dw_3.RowCount) continue;

                        ls_pgroup = dw_3.IsItemNull(li_findrow, "PUR_GROUP") ? string.Empty : dw_3.GetItemString(li_findrow, "PUR_GROUP");
                        if (ls_key != ls_pgroup) dw_3.SetItemString(li_findrow, "PUR_GROUP", ls_key);
                    }

                    ue_setMenu("m_save", "enabled", "true");
                    break;
                case "显示所有操作员":
                    dw_3.SetRedrawOff();
                    // ls_operator is still empty in this case, so this clears the filter and shows
                    // every operator.
                    dw_3.SetFilter(ls_operator);
                    dw_3.Filter();
                    dw_3.SetRedrawOn();
                    break;

                 // For every personnel row that has a receiver_pur row and whose type is not 收银组
                 // (cashier group), REPLACE INTO rewrites that row with the pur_grade of the
                 // receiver_pur row whose code equals the person's pur_group, clears remark and
                 // stamps now(). If there is no group or the group has no receiver_pur row, ifnull
                 // keeps the person's own grade. A person with a null type fails the <> test and
                 // is left alone.
                 case "组权限覆盖操作员权限":
                    // Each member's cashier rights (receiver_pur) take those of the group that 组成员设置 put it in.
                    ls_sql = string.Format(@"replace into receiver_pur(corpid,code,pur_grade,remark,moditime)
select
	personnel.corpid,
	personnel.code,
	ifnull(receiver_group.pur_grade,receiver_pur.pur_grade) as pur_grade,
	'',
	now()
from receiver_pur,personnel left join receiver_pur receiver_group on receiver_group.code=personnel.pur_group
where personnel.code=receiver_pur.code
	and personnel.type<>'收银组'
	");
                    if (!zg.ExecuteSQLTransaction(ls_sql))
                    {
                        MsgBox.ShowError("组权限启用失败:" + zg.ErrorMessage);
                        return;
                    }
                    MsgBox.Show("组权限启用成功!");
                    break;

                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

    }
}
