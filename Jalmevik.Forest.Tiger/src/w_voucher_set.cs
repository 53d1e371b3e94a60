/*
 * Edits voucher entry-setting bills: a header grid dw_1, whose data is shared with the tree and
 * footer, and a detail grid dw_2 of account lines, over KD_VOUCHER_SET_FATH and
 * KD_VOUCHER_SET_CHI. ue_initializtion sets table names, procedures and numbering values before
 * the base initialisation, then binds the DataWindow objects. Detail edits fill a new line's key
 * fields and copy account attributes from the code dropdown, and a double-click on source appends
 * a chosen source name. "推荐设置" imports recommended settings from a template server, gives each new
 * header a server bill number and skips bill types already present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_voucher_set:w_basic_zgbill
    {
        public w_voucher_set()
        {
            // A condition that is always true, so this where fragment adds no restriction.
            is_sql_where = "   and 1=1             ";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // RightMenuClicked in this class matches a Button by its Tag, not its Text.
            Panel panel45 = CreateHButtonPanel("推荐设置", 3, 0);
            splitContainer1.Panel2.Controls.Add(panel45);
            panel45.BringToFront();
            panel45.Location = new Point(10, 25);
        }
        public override void ue_initializtion()
        {
            // These values are assigned before base.ue_initializtion() runs; is_treasurer_proc and
            // the DataWindow objects are set after it.
            is_bill_code = "bill_505";
            is_bill_type = "计事项分录分录设置";
            // The bill title joins the organ code from its third character with the first two
            // characters of the bill's configured message. This throws if the organ code has fewer
            // than 2 characters.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_voucher_set_verify";
            is_cancel_proc = "up_voucher_set_rollback";
            DSTable = "KD_VOUCHER_SET_FATH";
            FathTable = "KD_VOUCHER_SET_FATH";
            DetailTable = "KD_VOUCHER_SET_CHI";
            is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();
            is_treasurer_proc = "up_voucher_set_treasurer";
            dw_1.DataWindowObject = "dw_kd_voucher_set_fath";
            dw_2.DataWindowObject = "dw_kd_voucher_set_chi";
            dw_3.DataWindowObject = "dw_kd_voucher_set_fath_foot";
            dw_tree.DataWindowObject = "dw_kd_voucher_set_fath_tree";
            // With shared data, dw_tree and dw_3 show the same rows as dw_1, so rows added or
            // deleted in dw_1 appear in both.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            // Appends one empty header row for a new bill.
            dw_1.InsertRow(0);
        }
        public override bool ue_showMenu()
        {
            // Removes the query entry before the base method builds the menu.
            RemoveMenu("m_query");
            return base.ue_showMenu();
        }

        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            Sybase.DataWindow.DataWindowChild lsChild = null;
            string ls_find = string.Empty;
            int li_find = 0;
            double ldb_no = 0;
            string ls_value = string.Empty;
            string ls_columns = string.Empty;
            string[] arColumns = null;
            string ls_id = string.Empty;
            switch (e.ColumnName)
            {
                case "code":
                    // The entered code must exist in the code dropdown's rows; otherwise the edit
                    // is rejected and nothing else in the row changes.
                    lsChild = dw_2.GetChild("code");
                    ls_find = string.Format("code='{0}'", e.Data);
                    li_find = lsChild.FindRow(ls_find, 1, lsChild.RowCount);
                    if (li_find <= 0)
                    {
                        MsgBox.ShowError("无效的会计科目");
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    ldb_no = dw_2.IsItemNull(e.RowNumber, "no") ? 0 : dw_2.GetItemDouble(e.RowNumber, "no");
                    if (ldb_no <= 0)
                    {
                        // A line without a positive no gets max(no)+1 over all rows: existing
                        // maxima of 3 give 4, and an empty result gives 1.
                        ls_value = dw_2.Describe("evaluate('max(no for all)',1)");
                        if (ls_value == string.Empty) ldb_no = 1; else ldb_no = int.Parse(ls_value) + 1;
                        dw_2.SetItemDouble(e.RowNumber, "no", ldb_no);
                    }
                    ls_value = dw_2.IsItemNull(e.RowNumber, "id") ? string.Empty : dw_2.GetItemString(e.RowNumber, "id");
                    // A line with no id yet is new: it gets a lowercase GUID as kd, tick = row ×
                    // 100 (row 3 gives 300), the current bill id and corpid.
                    if (ls_value == string.Empty)
                    {
                        dw_2.SetItemString(e.RowNumber, "kd", base_function.GenerateGUID().ToLower());
                        dw_2.SetItemDouble(e.RowNumber, "tick", e.RowNumber * 100);
                        dw_2.SetItemString(e.RowNumber, "id", is_billid);
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    }
                    // Copies name, fdc, sort and notes from the matching dropdown row, with nulls
                    // written as empty strings.
                    ls_columns = "name,fdc,sort,notes";
                    arColumns = ls_columns.Split(',');
                    foreach (string item in arColumns)
                    {
                        ls_value = lsChild.IsItemNull(li_find, item) ? string.Empty : lsChild.GetItemString(li_find, item);
                        dw_2.SetItemString(e.RowNumber, item, ls_value);
                    }
                    break;
                case "no":
                    // Editing no on a new line fills the same key fields as editing code.
                    if (!dw_2.IsItemNull(e.RowNumber, "id")) ls_id = dw_2.GetItemString(e.RowNumber, "id"); else ls_id = string.Empty;
                    ls_value = ls_id;
                    if (ls_value == string.Empty)
                    {
                        dw_2.SetItemString(e.RowNumber, "kd", base_function.GenerateGUID().ToLower());
                        dw_2.SetItemDouble(e.RowNumber, "tick", e.RowNumber * 100);
                        dw_2.SetItemString(e.RowNumber, "id", is_billid);
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }

            // Reached after every change except a rejected code, which returns above.
            ue_setMenu("m_save", "enabled", "true");
        }

        public override void dw_2_DoubleClick(object sender, EventArgs e)
        {
            string ls_style = string.Empty;
            string ls_value = string.Empty;
            string ls_dir = string.Empty;
            string ls_file = string.Empty;

            // The object under the mouse is taken from dw_2, the grid the event belongs to.
            Sybase.DataWindow.ObjectAtPointer pointer = dw_2.ObjectUnderMouse;
            string ls_text = pointer.Gob.Name;
            // Acts when the clicked object is named source or source is the current column.
            if (ls_text.ToLower() == "source" || dw_2.is_CurrentColumn == "source")
            {
                // No picking on a verified bill, a read-only grid, or when source has a tab order
                // outside 1–999.
                if (ib_verify) return;
                ls_style = dw_2.Describe("DataWindow.Readonly").ToLower();
                if (ls_style == "yes") return;

                ls_value = dw_2.Describe("source.tabsequence");
                if (!ls_value.IsNumber()) return;
                int li_retir = 0;
                try
                {
                    li_retir = int.Parse(ls_value);
                }
                catch
                {
                    return;
                }
                if (li_retir <= 0 || li_retir > 999) return;
                // The source chooser receives the FS rows of code_sys as one result string.
                ls_style = "select class,code,name from code_sys where class='FS'";
                ls_value = zg.GetSQLResult(ls_style);
                dw_2.OnDoubleClickClipboard = false;
                w_facct_source_choose wresult = new w_facct_source_choose();
                wresult.is_LibraryList = is_LibraryList;
                wresult.as_data = ls_value;
                DialogResult result = wresult.ShowDialog();
                if (result != DialogResult.OK) return;

                var item = wresult.Tag as xdic;
                if (item == null) return;

                ls_value = dw_2.IsItemNull(dw_2.il_CurrentRow, "source") ? string.Empty : dw_2.GetItemString(dw_2.il_CurrentRow, "source");
                // The chosen name is appended after a space: "A" plus "B" gives "A B", and an
                // empty source gives " B".
                ls_value = ls_value.Trim() + " " + ForestJson.GetItem(item, "name");
                dw_2.SetItemString(dw_2.il_CurrentRow, "source", ls_value);

            }
            else
            {
                // Clipboard behaviour on double-click is off for source and back on for any other
                // column.
                dw_2.OnDoubleClickClipboard = true;
            }
            return;
        }
        public override void dw_2_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
        {
            Sybase.DataWindow.DataWindowChild lsChild = null;
            switch (e.ColumnName)
            {
                // Entering code clears any filter on the dropdown, so every account is listed.
                case "code":
                    lsChild = dw_2.GetChild("code");
                    lsChild.SetFilter("");
                    lsChild.Filter();
                    break;
                default:
                    base.dw_2_ItemFocusChanged(sender, e);
                    break;
            }

        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_menutext = string.Empty;
            string ls_id = string.Empty;
            string ls_sql = string.Empty;
            string ls_url = string.Empty;
            string ls_filter = string.Empty;
            int li_find = 0;

            // A Button supplies its Tag; a string sender is the command itself; any other sender
            // gives an empty string and goes to the base handler.
            if (sender is Button)
            {
                Button tstrip2 = sender as Button;
                ls_menutext = tstrip2.Tag.ToString();
            }
            else if (sender is string)
            {
                ls_menutext = sender as string;
            }
            switch (ls_menutext)
            {
                case "推荐设置":
                    if (MessageBox.Show("系统将用推荐设置设置会计分录,是否继续?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;
                    MsgBox.Show("注意:推荐配置会计科目也要使用通用模板!");
                    HttpConnection http = new HttpConnection();
                    // Connects to the template host on port 7299 before any row is touched;
                    // failure ends the command with no changes.
                    if (!http.Connect(ServerInfo.TemplateHost, 7299))
                    {
                        MsgBox.ShowError("模板服务器暂时无法连接,请稍后再试!");
                        return;
                    }
                    u_infobox.setinfo("正正读取信息......");

                    // Deletes header rows with no id first, searching from row 1 again after each
                    // delete because the rows below shift up.
                    ls_filter = "isnull(id) or id=''";
                    li_find = dw_1.FindRow(ls_filter, 1, dw_1.RowCount);
                    while (li_find > 0)
                    {
                        dw_1.DeleteRow(li_find);
                        li_find = dw_1.FindRow(ls_filter, 1, dw_1.RowCount);
                    }
                    // Template headers: only verified ones, each with busdate set to the server's
                    // current date at midnight.
                    ls_sql = "select cast(date_format(now(),'%Y-%m-%d') as datetime) as busdate,id,billtype,jyfs,remark,type,acctype,bill_type from kd_voucher_set_fath where ifnull(verifier,'')<>'' order by id";
                    List<xdic> lsfather1 = http.GetSQLJSon(ls_sql) as List<xdic>;
                    ls_sql = "select id,no,code,fdc,source,type,type1,type2,sort,notes from kd_voucher_set_chi";
                    List<xdic> lschi1 = http.GetSQLJSon(ls_sql) as List<xdic>;
                    foreach (xdic row in lsfather1)
                    {
                        ls_id = ForestJson.GetItem(row, "id");
                        if (ls_id == string.Empty)
                        {
                            continue;
                        }
                        // A template header whose id equals the billtype of a header already in
                        // dw_1 is marked "禁用" and left out of the import.
                        ls_filter = string.Format("billtype='{0}'", ls_id);
                        li_find = dw_1.FindRow(ls_filter, 1, dw_1.RowCount);
                        if (li_find > 0)
                        {
                            row["state"] = "禁用";
                            continue;
                        }

                        // Each imported header gets a new bill number from the server; an empty
                        // number ends the command with nothing imported, while the rows deleted
                        // above stay deleted.
                        ls_url = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
                        if (ls_url == string.Empty) { MsgBox.ShowError("生成票据号失败!"); return; }
                        row["id"] = ls_url;
                        // Detail lines are matched on the template's old id, which was kept in
                        // ls_id before the header's id was replaced.
                        var fathchi = lschi1.FindAll(row1 => row1.GetString("id") == ls_id);
                        foreach (var dor in fathchi)
                        {
                            // li_find comes from the failed FindRow above and keeps counting
                            // across headers, so from 0 the ticks run 100, 200, 300 over all
                            // imported lines.
                            li_find++;
                            dor["kd"] = base_function.GenerateGUID().ToLower();
                            dor["id"] = ls_url;
                            dor["tick"] = li_find * 100;
                            dor["corpid"] = SYS.corpid;
                            dor["state"] = "正常";
                        }
                    }
                    dw_1.SetRedrawOff();
                    dw_2.SetRedrawOff();
                    dw_2.DeleteEmptyRow(string.Empty);
                    // Only lines marked "正常" are imported, that is, lines moved to a newly
                    // numbered header; empty detail rows are removed first.
                    dw_2.ImportJson(lschi1.FindAll(row => row.GetString("state")=="正常"));
                    dw_1.ImportJson(lsfather1.FindAll(row => row.GetString("state") != "禁用"));
                    dw_2.SetRedrawOn();
                    if (dw_1.RowCount > 0) dw_1.ScrollToRow(1);
                    dw_1.SetRedrawOn();
                    // Nothing is stored yet; the import only enables save so the user can check
                    // and save it.
                    ue_setMenu("m_save", "enabled", "true");
                    u_infobox.setinfo("");
                    MsgBox.Show("推荐配置已导入成功,请核对!");
                    break;
                default:
                    base.RightMenuClicked(sender,e);
                    break;

            }
        }

    }


}
