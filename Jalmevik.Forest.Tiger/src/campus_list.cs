/*
 * Maintains the campus_list table through an editable grid. Rows can be loaded from an Excel file
 * through an extra menu entry, edited in place, and saved back in one transaction. The import path
 * maps spreadsheet headers to columns with GetExcelImportConfig, stamps each row with the current
 * corpid and a default state, and reloads the grid; ue_refresh then unlocks the grid for editing.
 * Saving first disables every stored row and then writes the grid's rows that have a card_face, so
 * any stored row not written back stays '禁用'.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using MessageBox = System.MsgBox;
using System.Collections.Generic;

namespace Jalmevik.Forest.Tiger
{
    class campus_list : w_basic_zgreport
    {
        public campus_list()
        {
            // Appends the new and save items to the list the base class built, keeping the
            // comma-delimited form on both ends.
            this.is_MenuItems += ",m_new,m_save,";
            // A neutral where clause that filters nothing.
            this.is_sql_where = "   and 1=1             ";
        }

        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> ls = null;
            ls = base.CreateMenuList(as_menu);
            // RightMenuClicked switches on the menu item's Text, and its import case label is this
            // same title, so the two strings must stay equal.
            g.xdic dic = new g.xdic(new object[] { "name", "m_movetoacc", "title", "Excel导入" });
            ls.Add(dic);
            return ls;
        }


        public override void ue_initializtion()
        {
            // DSTable is set before the base initialization runs, while the DataWindow library and
            // object are bound only after it.
            this.DSTable = "campus_list";
            base.ue_initializtion();


            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_campus_list";
        }

        public override bool ue_refresh()
        {
            bool r = base.ue_refresh();
            dw_report.SetRedrawOff();
            // After the base refresh, read-only mode is lifted so rows can be edited in place;
            // redraw is suspended around the change.
            dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_report.SetRedrawOn();
            return r;
        }

        public override bool ue_save()
        {
            string sql = string.Empty;
            System.Text.StringBuilder sbsql = new System.Text.StringBuilder();

            List<g.xdic> ls = null;
            // Exports rows 1 through RowCount that pass the filter, so rows with a null or empty
            // card_face are left out of the save.
            ls = dw_report.ExportJson(1, dw_report.RowCount, "card_face<>'' and (not isnull(card_face))", "");
            
            // Rows missing either corpid or state get the current SYS.corpid, and state defaults
            // to '正常' only when it is empty; a row missing only state still has its corpid
            // replaced.
            List<g.xdic> rsr = ls.FindAll(row => row.GetString("corpid") == string.Empty || row.GetString("state") == string.Empty);
            
            foreach (var grs in rsr)
            {
                grs["corpid"] = SYS.corpid;
                grs["state"] = grs.GetString("state") == string.Empty ? "正常" : grs["state"];
            }
          
            // Every stored row is disabled first, and the statements built next rewrite the rows
            // held in the grid, so the grid decides which entries come back.
            sql = "update campus_list set state='禁用';";
            sbsql.AppendLine(sql);

            sql = ForestJson.to_sql(ls, "campus_list", "replace", "corpid,card_face,name,mobile,state,remark", "", ";", 0);
            sbsql.AppendLine(sql);

            // Both statements run as one transaction; on failure the error text is shown and the
            // grid keeps its modified status.
            if (!zg.ExecuteSQLTransaction(sbsql.ToString()))
            {
                MessageBox.ShowError(zg.ErrorMessage);
                return false;
            }
            else
            {
                // Clearing the update status and disabling save marks the grid as matching the
                // database.
                dw_report.ResetUpdateStatus();
                ue_setMenu("m_save", "enabled", "false");
                return true;
            }
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {

            string tag = string.Empty;

            List<g.xdic> validrs = null;

            string filter = string.Empty;
            string filename = string.Empty;

            // A sender that is not a menu item leaves tag empty, which falls through to the base
            // handler.
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem mi = sender as ToolStripMenuItem;
                tag = mi.Text;
            }

            switch (tag)
            {
                case "Excel导入":
                    System.Windows.Forms.OpenFileDialog dlg = new OpenFileDialog();

                    // The file dialog starts in Program.CurrentDirectory when it is set and
                    // exists, otherwise on the desktop.
                    if (Program.CurrentDirectory == string.Empty || !System.IO.Directory.Exists(Program.CurrentDirectory))
                    {
                        dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                    }
                    else
                    {
                        dlg.InitialDirectory = Program.CurrentDirectory;
                    }

                    if (ImportFilter == string.Empty)
                        filter = "Excel文件)|*.xls;*.xlsx";
                    else
                        filter = this.ImportFilter;

                    dlg.Filter = filter;

                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;

                    filename = dlg.FileName;

                    g.xdic instr = GetExcelImportConfig();

                    validrs = ConvertExcelToJson(null, filename, instr, null);

                    // Only a null state is replaced here; an empty string survives until ue_save
                    // fills it.
                    foreach (var gr in validrs)
                    {
                        gr["corpid"] = SYS.corpid;
                        gr["state"] = gr["state"] ?? "正常";
                    }

                    dw_report.SetRedrawOff();
                    // The grid is cleared before importing, so the spreadsheet replaces what was
                    // shown rather than adding to it.
                    dw_report.Reset();

                    dw_report.ImportJson(validrs);

                    dw_report.SetRedrawOn();

                    ue_refresh();
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }

        }

        public override g.xdic GetExcelImportConfig(n_dwobject dwo = null)
        {
            // Keys are the accepted spreadsheet headers and values are the grid columns they fill;
            // several headers share one column, for example both 手机 and 会员手机 fill mobile.
            g.xdic retnimport = new g.xdic(new object[] {
                "id",       "card_face",
                "card_face", "card_face",
                "卡号",     "card_face",
                "姓名",     "name",
                "会员姓名", "name",
                "手机号",   "mobile",
                "手机",     "mobile",
                "手机号码", "mobile",
                "会员手机", "mobile" });
            return retnimport;
        }
    }
}
