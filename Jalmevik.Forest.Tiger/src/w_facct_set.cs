/*
 * Shows the kd_facct accounting-subject list in one editable report grid, with a warning header,
 * import buttons and a detail-settings panel. Editing is gated by GetReadOnly and the uf_pur "A"
 * check: read-only mode removes the new, add, save and delete menus and skips creating the import
 * buttons. RightMenuClicked works out the clicked caption from a string, a button's Tag or a menu
 * item's text. It then either copies a shared subject list from the configuration host into free
 * rows of the grid, or opens w_facct_ext on the exported rows and writes its result back in one
 * SQL transaction. ue_CheckData in state 1 drops empty rows and fills in blank corpid values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_facct_set : w_basic_zgreport
    {
        public w_facct_set()
        {
            //----------------------
            is_sql_where = "   and 1=1             ";
            // The menu list is appended to, keeping the entries set before it.
            is_MenuItems += ",m_new,m_addtive,m_save,m_delete,m_import,m_savexls,";
        }
        public override void SetFormLayout()
        {
            splitContainer1.Visible = false;
            panel1.Parent = this; panel1.Height = 50; panel1.Dock = DockStyle.Top;
            dw_report.ScrollBars = DataWindowScrollBars.Horizontal;
            dw_report.Visible = true; txtInput.Visible = false;
            // 信息
            label1.Text = "警告:请不要轻易修改会计科目!";  label1.Top = 15;
            if (!GetReadOnly())
            {
           Panel ls_panel = CreateHButtonPanel("导入通用会计科目,从财务软件导入", 5, 0);
            // The button panel is placed 20 pixels right of the warning label.
            panel1.Controls.Add(ls_panel); ls_panel.Left = label1.Right + 20; ls_panel.Text = ""; ls_panel.Top = 10;
            }//if

            QuickBox.Visible = false;
            //--------------
            Panel ls_panel2 = CreateQuickMenuPanel("会计科目详细设置", false, "");
            panel1.Controls.Add(ls_panel2);
            ls_panel2.BringToFront(); ls_panel2.Dock = DockStyle.Right;
        }//SetFormLayout
        public override bool ue_addtive()
        {
            bool lb_ret = false;
            int ll_find;
            string ls_pur = string.Empty;
            // uf_pur with A checks the add right; on failure the returned reason is shown only
            // when it is non-empty.
            lb_ret = uf_pur("A", ref ls_pur);
            if (lb_ret == false)
            {
                if (ls_pur != string.Empty)
                    MessageBox.Show(ls_pur, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (GetReadOnly()) return false;
            lb_ret = base.ue_addtive();
            // The grid is reopened for editing after the base add, then focus moves to the first
            // row whose code is blank, if there is one.
            dw_report.Modify("datawindow.Readonly='no'");
            ll_find = dw_report.FindRow("isnull(code) or code=''", 1, dw_report.RowCount);
            if (ll_find > 0) { dw_report.ScrollToRow(ll_find); dw_report.SetColumn("code"); }//if
            return lb_ret;
        }//ue_addtive
        public override bool ue_showMenu()
        {
            if (GetReadOnly())
                RemoveMenu("m_new,m_addtive,m_save,m_delete");
            return base.ue_showMenu();
        }
        public override void ue_initializtion()
        {
            // Retrieval is limited to rows with a non-empty code, replacing the constructor's
            // placeholder condition.
            is_sql_where = " and kd_facct.code<>''";
            DSTable = "kd_facct";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_facct_set";
            dw_report.is_FindStr = "(isnull(code) or code='')";
            dw_report.is_FirstColumn = "code";
            dw_report.SetRowFocusIndicator(RowFocusIndicator.Picture);
            dw_report.RightMenu = "复制,选择,-,升序,降序,-,查找,导入,打印,-,Excel导出";
        }//ue_initializtion
        public override bool ue_refresh()
        {
            if (!base.ue_refresh()) return false;
            // Each successful refresh makes the grid editable again.
            dw_report.Modify("datawindow.Readonly='no'");
            
            return true;
        }//ue_refresh
        public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            // Any edit enables saving.
            ue_setMenu("m_save", "enabled", "true");
        }//dw_report_ItemChanged
        public override bool ue_import()
        {
            // Import is refused with false whenever CenterID is set.
            if (CenterID != string.Empty)
                return false;
            ue_import(dw_report, "", "");
            return true;
        }
        public override bool ue_save()
        {
            if (!base.ue_save()) return false;
            if(dw_report.RowCount>0)
            dw_report.SetColumn("name");
            return true;
        }//ue_save
        public override bool ue_CheckData(int ai_state)
        {
            string ls_tm = string.Empty;
            if (!base.ue_CheckData(ai_state)) return false;
                //------------------------
            switch (ai_state)
            {
                case 1:
                    // Before the data is accepted in state 1, empty rows are removed and any row
                    // without a company id gets SYS.corpid.
                    dw_report.DeleteEmptyRow();
                    for (int i = 1; i <= dw_report.RowCount; i++)
                    {
                        ls_tm = dw_report.IsItemNull(i, "corpid") ? string.Empty : dw_report.GetItemString(i, "corpid");
                        if (ls_tm == string.Empty) dw_report.SetItemString(i, "corpid", SYS.corpid);
                    }//for
                    break;
            }
            return true;
        }//ue_CheckData

        public override void RightMenuClicked(object sender, EventArgs e)
        {
           
            string ls_menu = string.Empty;
            string ls_cmdb = string.Empty;
            string ls_code = string.Empty;
            int li_find = 0; int li_cnt = 0;
            List<g.xdic> jparams = null;
            //------------------------
            if (sender is string)
            {
                ls_menu = sender as string;
            }
            else
                if (sender is Button)
                {
                    Button lbtn_cmd = sender as Button;
                    ls_menu = lbtn_cmd.Tag.ToString();
                }
                else if (sender is ToolStripMenuItem)
                {
                    ToolStripMenuItem l_ts = sender as ToolStripMenuItem;
                    ls_menu = l_ts.Text;
                }//if

            switch (ls_menu)
            {
                case "导入通用会计科目":
                    ls_cmdb = "select 1 from kd_facct";

                    // Any existing kd_facct row makes this query return a value, so import is
                    // allowed only while the table is empty.
                    if (zg.GetString(ls_cmdb) != string.Empty)
                    {
                        MsgBox.ShowError("系统已录入会计科目,当前不允许导入!");
                        return;
                    }//if
                    // ---------
                    using (HttpConnection hc = new HttpConnection())
                    {
                        u_infobox.setinfo("正在读取通用配置...");
                        // The shared subject list is read as JSON rows from the configuration host
                        // on port 7299.
                        hc.Connect(ServerInfo.ConfigHost, 7299);
                        ls_cmdb = @"select * from unpointx.KD_FACCT";
                        jparams = hc.GetSQLJSon(ls_cmdb) as List<g.xdic>;
                        foreach (g.xdic jitem in jparams)
                        {
                            ls_code = ForestJson.GetItem(jitem, "code");
                            li_find = dw_report.FindRow("code='" + ls_code + "'", 1, dw_report.RowCount);
                            // Codes already present are skipped and blank rows are reused before
                            // new ones are inserted, so a repeated run adds only the missing
                            // subjects.
                            if (li_find > 0) continue;
                            li_find = dw_report.FindRow("isnull(code) or code=''", 1, dw_report.RowCount);
                            if (li_find <= 0) li_find = dw_report.InsertRow(0);
                            foreach (var ji in jitem)
                            {
                                // Only keys that are grid columns are copied; no is parsed as a
                                // number, for example "12" becomes 12.0, while every other key is
                                // stored as text.
                                if (dw_report.DataWindowColumnExists(ji.Key) == false) continue;
                                if (ji.Key.ToLower() == "no")//数值
                                    dw_report.SetItemDouble(li_find, ji.Key, double.Parse(ji.Value.ToString()));
                                else
                                    dw_report.SetItemString(li_find, ji.Key, ji.Value.ToString());
                            }//foreach
                            dw_report.SetItemString(li_find, "corpid", SYS.corpid);
                            li_cnt += 1;
                        }//foreach
                        u_infobox.setinfo("");
                    }//using
                    // Save is enabled only when at least one row was added; the imported rows stay
                    // in the grid until the user saves.
                    if (li_cnt > 0)
                    {
                        ue_setMenu("m_save", "enabled", "true");
                        MsgBox.Show("会计科目导入成功!");
                    }//if
                    return;
                case "会计科目详细设置":
                    // All grid rows go to the dialog through its Tag, and the edited list comes
                    // back the same way.
                    jparams = dw_report.ExportJson(1, dw_report.RowCount);
                    w_facct_ext lw = new w_facct_ext();
                    lw.is_corpid = SYS.corpid;
                    lw.is_LibraryList = is_LibraryList;
                    lw.zg = zg; lw.Tag = jparams;
                    if (lw.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    jparams = lw.Tag as List<g.xdic>;
                    // A cancelled dialog or a missing or empty result leaves the database
                    // untouched.
                    if (jparams == null || jparams.Count <= 0) return;
                    // Update statements for KD_FACCT are built from the returned rows using the
                    // corpid,code and value column lists, and they run as one transaction.
                    ls_cmdb = ForestJson.to_updatesql(jparams, "KD_FACCT", "corpid,code", "value");
                    if (zg.ExecuteSQLTransaction(ls_cmdb) == false)
                    { MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage); }
                    else
                    { MsgBox.Show("数据保存成功!"); }
                    return;
            }//switch
            // Any caption not handled above, including the second import button, goes to the base
            // handler.
            base.RightMenuClicked(sender, e);
        }//RightMenuClicked
    }
}
