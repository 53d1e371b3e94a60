/*
 * Configures the 商品验收入库通知单 bill on top of w_bill_accept. ue_initializtion swaps in its DataWindow
 * objects and procedure names, and a new bill can only be added when CenterID is empty. The header
 * handlers narrow the organ and import dropdowns, and a change of organ picks the import
 * department. ue_treasurer handles the "cancel" option itself and passes every other option to the
 * base class. For each dw_tree row flagged manager "YES", it writes state -1 to bill_treasurer
 * over an HttpConnection, opened once and built from CenterID's settings, then deletes the bill
 * through zg and removes the tree row.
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
    internal class w_bill_accept_pre : w_bill_accept
    {
        public w_bill_accept_pre()
        {
          
        }

        #region ue_ 函数

        /// <summary>
        /// Base initialization runs first, so every value assigned below overrides what
        /// w_bill_accept set.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();

            is_bill_code = "bill_120";
            is_bill_type = "商品验收入库通知单";
            // The title starts with the organ code minus its first two characters (organ code
            // "0105" contributes "05"), followed by what g.xapi.left returns for the bill_120
            // message.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_accept_pre_verify";
            is_cancel_proc = "up_accept_pre_rollback";
            is_treasurer_proc = "up_accept_pre_treasurer";

            DSTable = "billdata_fath"; FathTable = "billdata_fath"; DetailTable = "billdata_chi";
            is_query_window = "dw_basic_bill_query";

            dw_1.DataWindowObject = "dw_bill_accept_pre_fath";
            dw_2.DataWindowObject = "dw_bill_accept_pre_chi";
            dw_3.DataWindowObject = "dw_bill_accept_pre_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_accept_pre_fath_tree";

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            // This is the filter expression the detail grid uses to find rows whose code is null
            // or blank.
            dw_2.is_FindStr = "(isnull(code) or code='')";
            // Printing reuses the w_bill_accept print id rather than one of its own.
            is_print_id = "w_bill_accept";
        }

        /// <summary>
        /// Adding is refused with an error whenever CenterID is non-empty; only with an empty
        /// CenterID does the base add logic run and decide the result.
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_id = string.Empty;
            if (CenterID != string.Empty)
            {
                System.MsgBox.ShowError("仅总部可以使用此功能!");
                return false;
            }

            if (!base.ue_addtive()) return false;
            return true;
        }
        #endregion

        #region dw_ 函数
        /// <summary>
        /// Does nothing when the current row is out of range, has no id, or the form is verifying
        /// (ib_verify); otherwise it filters the dropdown of the focused column.
        /// </summary>
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string id = string.Empty, organ = "%", organ_code = "%", org_filt = string.Empty;

            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount)
                return;

            id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (id == string.Empty) return;
            if (ib_verify) return;
            // When the header has no organ column, organ stays "%", so the import filter below
            // becomes organ like '%%' and matches every organ.
            if (dw_1.DataWindowColumnExists("organ"))
                organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");

            DataWindowChild ldw_child = null;
            string ls_filter = string.Empty;

            switch (e.ColumnName)
            {
                case "organ":
                    ldw_child = dw_1.GetChild("organ");
                    string ls_filt = string.Empty;
                    // Collects the operator's department entries in state 禁用; when operator_pur is
                    // null, el is null and no exclusion is built.
                    var el = operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
                    if (el != null)
                    {
                        // Quotes and joins the organ codes: A and B give 'A','B' and the filter
                        // (code not in ('A','B')). An empty match list gives ('') and only
                        // excludes an empty code.
                        ls_filt = "'" + string.Join("','", el.Select(row => row.GetString("organ"))) + "'";
                        ls_filter = string.Format(" (code not in ({0})) ", ls_filt);
                    }
                    // The filter is applied here even when empty, which clears any earlier one;
                    // the shared block below applies it again when non-empty.
                    ldw_child.SetFilter(ls_filter);
                    ldw_child.Filter();
                    break;
                case "import":
                    ldw_child = dw_1.GetChild(e.ColumnName);
                    // An empty organ here means the organ column exists but is null on this row,
                    // so a store must be picked before import candidates are offered.
                    if (organ == "")
                    {
                        System.Windows.Forms.MessageBox.Show("必须先选择门店");
                        return;
                    }
                    // Offers departments graded 是 with nature M1, M2, M4, S2 or S4 whose organ
                    // starts with the row's organ.
                    ls_filter = string.Format("grade='是' and nature in ('M1','M2','M4','S2','S4') and (organ like '{1}%')", SYS.organ_code, organ);
                    break;
                default:
                    // Other columns keep the base behaviour; ls_filter stays empty, so nothing
                    // more is applied after it.
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }

            if (ls_filter != string.Empty)
            {
                ldw_child.SetFilter(ls_filter);
                ldw_child.Filter();
            }
        }
        /// <summary>
        /// Changing the organ refilters the import dropdown to that exact organ's eligible
        /// departments and returns without calling the base handler, so base logic never sees organ
        /// changes; every other column goes to the base.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int li_find_row = 0;
            DataWindowChild ldw_temp;
            List<string> ls_imports = new List<string>();
            string ls_check = string.Empty;
            List<g.xdic> ldw_import = new List<g.xdic>();
            string ls_import = string.Empty;
            string ls_export = string.Empty;
            string ls_potor_id = string.Empty;
            string ls_exnm = null;
            string ls_corpid = SYS.organ_code;
            string ls_contractid = string.Empty;
            string ls_modify = string.Empty;
            string ls_personnel = string.Empty;

            switch (e.ColumnName)
            {
                case "organ":
                    ldw_temp = dw_1.GetChild("import");
                    string ls_filp = "organ='" + e.Data + "' and grade='是' and nature in ('M1','M2','M4','S2','S4')";
                    ldw_temp.SetFilter(ls_filp);
                    ldw_temp.Filter();
                    // With exactly one candidate it becomes the import; with none or several the
                    // import is set to null and must be chosen again.
                    if (ldw_temp.RowCount == 1)
                    {
                        dw_1.SetItemString(e.RowNumber, "import", ldw_temp.GetItemString(1, "code"));
                        return;
                    }
                    dw_1.SetItemString(e.RowNumber, "import", null);
                    return;
            }

            base.dw_1_ItemChanged(sender, e);
        }

        #endregion

        //取消票据
        public override bool ue_treasurer(string as_option = "treasurer")
        {
            // Rows of dw_tree are walked by index li_max. A successful cancel deletes the row and
            // leaves li_max unchanged, so the next row slides into that index, while skipped or
            // failed rows advance it. A connection failure, an already booked bill or an empty
            // export stops the whole run with false.
            string ls_id = string.Empty, ls_manager = string.Empty;
            int li_max = 1;
            string ls_message = string.Empty;
            string op = "取消";
            HttpConnection db = null;
            string ls_host = string.Empty, ls_port = string.Empty, ls_sql = string.Empty, ls_info = string.Empty;
            string ls_temp = string.Empty;
            g.xdic lx_import = null;

            // Without an id column in the tree it returns false for every option, before any base
            // call.
            if (!dw_tree.DataWindowColumnExists("id")) return false;
            if (as_option.ToLower() != "cancel") return base.ue_treasurer(as_option);

            try
            {
                // RowCount is read again on each pass because successful rows are deleted inside
                // the loop.
                while (li_max <= dw_tree.RowCount)
                {
                    #region 总部服务器数据

                    //打开总部WFPS系统
                    if (db == null)
                    {
                        // The connection is created on the first row that reaches this point and
                        // reused for all later rows.
                        db = new HttpConnection();
                        ls_host = Program.Options.GetString(CenterID, "Server");
                        // The port defaults to 7295 and is appended only when CenterID has its own
                        // Server setting; the ZBSERVER fallback is used as given.
                        ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                        if (ls_host == string.Empty)
                        {
                            ls_host = Program.GetSystemConfig("ZBSERVER", "message", "");
                        }
                        else
                        {
                            //远程连接
                            ls_host = ls_host + ":" + ls_port;
                        }
                        // The database name is "db" plus the corpid, e.g. corpid 500935 gives
                        // db500935.
                        db.Database = "db" + SYS.corpid;
                        db.Connect(ls_host);
                    }
                    // This is checked on every pass, so a lost connection aborts the remaining
                    // rows with false.
                    if (!db.IsConnected)
                    {
                        System.MsgBox.ShowError("总部服务器连接失败!");
                        return false;
                    }

                    #endregion

                    #region 取得数据
                    ls_id = dw_tree.IsItemNull(li_max, "id") ? string.Empty : dw_tree.GetItemString(li_max, "id");
                    if (ls_id == string.Empty) { li_max++; u_infobox.setinfo(""); continue; }
                    ls_manager = dw_tree.IsItemNull(li_max, "manager") ? string.Empty : dw_tree.GetItemString(li_max, "manager");
                    // Only rows whose manager value is exactly "YES" are cancelled; all others are
                    // skipped.
                    if (ls_manager != "YES") { li_max++; u_infobox.setinfo(""); continue; }
                    // Any account row for this bill id aborts the run; bills cancelled on earlier
                    // rows stay cancelled.
                    ls_sql = string.Format("select 1 from account where billid='{0}'", ls_id);
                    ls_temp = zg.GetString(ls_sql);
                    if (ls_temp != string.Empty)
                    {
                        System.MsgBox.ShowError("票据已记帐,禁止取消!");
                        return false;
                    }
                    // Takes the dw_1 row at the same index as the current tree row.
                    List<g.xdic> ldw = dw_1.ExportJson(li_max, li_max, "", "");
                    if (ldw == null || ldw.Count <= 0) return false;
                    u_infobox.setinfo("正在取消票据" + ls_id + "......");
                    lx_import = ldw[0];
                    // ForestJson.to_sql gets the record with this organ code and state -1 for
                    // bill_treasurer with the "replace" option, limited to the listed columns.
                    lx_import["organ"] = SYS.organ_code;
                    lx_import["state"] = -1;
                    ls_sql = ForestJson.to_sql(lx_import, "bill_treasurer", "replace", "bill_type,organ_code,organ,id,verifier,treasurer,state,hea_trea,ver_date,tre_date,hea_date,remark");
                    //同步到总部票据财审状态、取消
                    if (!db.ExecuteSQLTransaction(ls_sql))
                    {
                        // A failed write over db is logged and the row skipped; the tree row stays
                        // and the bill is not deleted.
                        System.Windows.Forms.MessageBox.Show("票据复核失败:" + zg.ErrorMessage);
                        ls_message = FormTitle + "(" + ls_id + ")" + op + "失败:" + zg.ErrorMessage;
                        CommitOperatoLog(zg, ls_message);
                        li_max++;
                        u_infobox.setinfo("");
                        continue;
                    }
                    // Clears the verifier and then deletes the header in one transaction, both
                    // limited to this bill type.
                    ls_sql = string.Format("update billdata_fath set verifier=null,ver_date=now() where id='{0}' and bill_type='商品验收入库通知单';delete from billdata_fath where id='{0}' and bill_type='商品验收入库通知单';", ls_id);
                    //取消验收通知单
                    if (!zg.ExecuteSQLTransaction(ls_sql))
                    {
                        System.Windows.Forms.MessageBox.Show("票据复核失败:" + zg.ErrorMessage);
                        ls_message = FormTitle + "(" + ls_id + ")" + op + "失败:" + zg.ErrorMessage;
                        CommitOperatoLog(zg, ls_message);
                        li_max++;
                        u_infobox.setinfo("");
                        continue;
                    }
                    //门店票据财审状态刷新
                    ls_message = FormTitle + "(" + ls_id + ")" + op + "成功!";
                    CommitOperatoLog(zg, ls_message);
                    // Deleting without advancing li_max is what moves the loop on; the guard keeps
                    // DeleteRow within range.
                    if (li_max <= dw_tree.RowCount)
                        dw_tree.DeleteRow(li_max);
                    u_infobox.setinfo("");
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop; its message is shown and the method still returns
                // true.
                System.MsgBox.ShowError(e.Message);
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, and resets
                // dw_main's update flags.
                dw_main.ResetUpdateStatus();
            }

            return true;
        }
    }
}
