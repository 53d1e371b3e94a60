/*
 * Configures the shared bill window for accounting vouchers, binding the header, detail, footer
 * and tree DataWindows to kd_voucher_fath and kd_voucher_chi. When the window's Tag holds a list
 * of g.xdic items, LoadDataWindowData builds one header row and its imported detail lines per
 * item, and RetrieveDetail then filters the in-memory detail grid by voucher id instead of
 * deferring to the base retrieval. Edits to detail lines fill default keys, ordering numbers and
 * the owning voucher id. AddCondition turns query-form fields into SQL fragments over the two
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    public class w_bill_voucher : w_basic_bill
    {
        public w_bill_voucher()
        {        }
        public override void ue_initializtion()
        {
            // The base setup runs first and is then overridden here; is_verify_proc is cleared and
            // later set, so up_voucher_verify is the value that stays.
            base.ue_initializtion();
            is_bill_code = "bill_510";
            is_bill_type = "记帐凭证";
            // The title takes the organ code from its third character on plus the first two
            // characters of the configured message; shorter values contribute what they have.
            is_bill_title = (SYS.organ_code.Length >= 2 ? SYS.organ_code.Substring(2) : string.Empty) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = string.Empty;
            DSTable = "kd_voucher_fath";
            FathTable = "kd_voucher_fath";
            DetailTable = "kd_voucher_chi";
            is_query_window = "dw_bill_voucher_query";
            is_verify_proc = "up_voucher_verify";
            dw_1.DataWindowObject = "dw_bill_voucher_fath";
            dw_2.DataWindowObject = "dw_bill_voucher_chi";
            dw_3.DataWindowObject = "dw_bill_voucher_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_voucher_fath_tree";
            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "cdigest";
            // This find expression matches detail lines whose cdigest is null or blank.
            dw_2.is_FindStr = "(isnull(cdigest) or cdigest='')";
            dw_2.is_Primary = "cdigest";
        }//ue_initializtion
        public override void RetrieveDetail(object obj1)
        {
            // The vouchers handed over in Tag keep all their lines in dw_2 until they are saved together; the current one's lines show.
            bool lb_handed = Tag is List<g.xdic> && dw_2.RowCount + dw_2.FilteredCount > 0;
            // With no handed-over lines the filter is cleared, so a previous voucher's id filter
            // cannot hide the base retrieval; FilteredCount is counted because lines of other
            // vouchers may already be filtered out.
            dw_2.SetFilter(lb_handed ? string.Format("id='{0}'", obj1) : string.Empty);
            dw_2.Filter();
            // is_billid has to follow the shown voucher, because dw_2_ItemChanged stamps it into
            // the id of every edited line.
            if (lb_handed) is_billid = obj1 as string; else base.RetrieveDetail(obj1);
        }
        public override void LoadDataWindowData(object obj1)
        {
            string ls_cmdb;
            int i;
            string ls_find;
            i = 0;
            ls_find = string.Empty;
            ls_cmdb = string.Empty;
            if(Tag is List<g.xdic> == false)
            {
                base.LoadDataWindowData(obj1);
                return;
            }
            List<g.xdic> jlparams = this.Tag as List<g.xdic>;
            // An empty list leaves both grids untouched and skips the refresh.
            if (jlparams.Count == 0) return;
            dw_1.SetRedrawOff();
            dw_2.SetRedrawOff(); dw_2.DeleteEmptyRow();
            foreach (g.xdic jitem in jlparams)//每张单据一个子项
            {
                ls_find = "isnull(id) or id=''";
                // A header row with no id is reused before a new row is appended.
                i = dw_1.FindRow(ls_find, 1, dw_1.RowCount);
                if (i <= 0) i = dw_1.InsertRow(0);
                dw_1.SetItemJson(i, jitem);
                dw_1.SetItemString(i, "corpid", SYS.corpid);
                dw_1.SetItemString(i, "operator", op_name);
                dw_1.SetItemDateTime(i, "recdate", DateTime.Now);
                if (jitem.ContainsKey("busdate")) dw_1.SetItemDate(i, "busdate", jitem.GetDateTime("busdate"));
                else dw_1.SetItemDate(i, "busdate", System.DateTime.Today);
                dw_1.SetItemString(i, "bill_type", is_bill_type);
                dw_1.SetItemString(i, "organ_code", SYS.organ_code);
               
                dw_2.DeleteEmptyRow();
                // Each item's data member is appended to dw_2 and lines of earlier items stay,
                // which is why RetrieveDetail later filters by id.
                dw_2.ImportJson(jitem["data"]);//明细
                // 填写明细id
                for (int k = 1; k <= dw_2.RowCount; k++)
                {
                    // Only lines without a kd get a new GUID and a tick; k counts over every line
                    // in dw_2, so the third line overall gets tick 300 even when it is the first
                    // line of the second voucher.
                    ls_cmdb = dw_2.IsItemNull(k, "kd") ? string.Empty : dw_2.GetItemString(k, "kd");
                    if (ls_cmdb == string.Empty)
                    {
                        ls_cmdb = base_function.GenerateGUID().ToLower();
                        dw_2.SetItemString(k, "kd", ls_cmdb);
                        // tick序号
                        dw_2.SetItemDecimal(k, "tick", k*100);
                    }
                }
            }//foreach
            dw_tree_RowNumberFocusChanged(dw_tree, new RowFocusChangedEventArgs(1));
            dw_2.SetRedrawOn(); dw_1.SetRedrawOn();
            ue_refresh();
        }//LoadDataWindowData
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DataWindowChild ldwc_child = null;
            string ls_find = string.Empty; int li_find = 0; string ls_modify = string.Empty;
            string ls_value = string.Empty;
            int ll_row = 0;
            decimal ldc_nd; string ls_kd;
            ll_row = e.RowNumber;
            if (dw_2.DataWindowColumnExists("nd"))//序号
            {
                ldc_nd = dw_2.IsItemNull(ll_row, "nd") ? 0 : dw_2.GetItemDecimal(ll_row, "nd");//明细序号
                // A missing or non-positive nd becomes row times 100, so row 4 gets 400; the TICK
                // block below applies the same rule.
                if (ldc_nd <= 0) { ldc_nd = ll_row*100; dw_2.SetItemDecimal(ll_row, "nd", ldc_nd); }
            }//if
            if (dw_2.DataWindowColumnExists("kd"))
            {
                ls_kd = dw_2.IsItemNull(ll_row, "kd") ? string.Empty : dw_2.GetItemString(ll_row, "kd");
                if (ls_kd == string.Empty) dw_2.SetItemString(ll_row, "kd", System.Guid.NewGuid().ToString().ToLower());
            }//if
             //-------------------------
            if (dw_2.DataWindowColumnExists("TICK"))
            {
                ldc_nd = dw_2.IsItemNull(ll_row, "TICK") ? 0 : dw_2.GetItemDecimal(ll_row, "TICK");//明细序号
                if (ldc_nd <= 0) {ldc_nd = ll_row * 100; dw_2.SetItemDecimal(ll_row, "TICK", ldc_nd); }
            }//if
            //------------------------
            dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
            // Every edit re-stamps corpid and the current is_billid, tying the line to the voucher
            // being shown.
            dw_2.SetItemString(e.RowNumber, "id", is_billid);
            //-------------------------------
            switch (e.ColumnName)
            {
                case "ccode":
                    ldwc_child = dw_2.GetChild("ccode");
                    ls_find = string.Format("code='{0}'", e.Data);
                    // The entered code must exist among the rows of the ccode dropdown; otherwise
                    // the error is shown and the edit is rejected.
                    li_find = ldwc_child.FindRow(ls_find, 1, ldwc_child.RowCount);
                    if (li_find <= 0)
                    {
                        MsgBox.ShowError("无效的会计科目");
                        e.Action = ItemChangedAction.Reject; return;
                    }//if
                    ls_modify = "fclsname1,";
                    // The matched subject's type, blank when null, is copied into fclsname1.
                    ls_value = ldwc_child.IsItemNull(li_find, "type") ? string.Empty : ldwc_child.GetItemString(li_find, "type");
                    dw_2.SetItemString(e.RowNumber, "fclsname1", ls_value);
                    break;
            }
        }//dw_2_ItemChanged
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            if (ls_value.Trim() == string.Empty)
            {
                // Blank or whitespace-only values add no condition.
                return string.Empty;
            }
            // Backslashes and single quotes are doubled so the value stays inside the quoted
            // literal, for example a'b becomes a''b.
            ls_value = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            //-----------------
            switch (ls_item)
            {
                case "id":
                case "remark":
                case "organ":
                case "operator":
                case "type":
                    // Header fields match by prefix: the value ab gives like 'ab%'.
                    ls_where = string.Format(" and kd_voucher_fath.{0} like '{1}%' ", ls_item, ls_value);
                    break;
                case "billid":
                    // A voucher qualifies when any of its lines with the same id and corpid has a
                    // billid starting with the value.
                    ls_where = string.Format(" and exists(select 1 from kd_voucher_chi where kd_voucher_chi.{0} like '{1}%' and kd_voucher_chi.id=kd_voucher_fath.id and kd_voucher_chi.corpid=kd_voucher_fath.corpid) ", ls_item, ls_value);
                    break;
                case "busdate1":
                case "recdate1":
                    // Dropping the digit gives the column, so busdate1 yields busdate >= value.
                    ls_where = string.Format(" and kd_voucher_fath.{0}>='{1}' ", ls_item.Replace("1", ""), ls_value);
                    break;
                case "busdate2":
                case "recdate2":
                    // The upper bound is the start of the following day, so every time on the
                    // entered end date still matches.
                    ls_where = string.Format(" and kd_voucher_fath.{0}<date_add('{1}',interval 1 day) ", ls_item.Replace("2", ""), ls_value);
                    break;
                default:
                    // Any other field is left to the base query builder.
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }//switch
            return ls_where;
        }

    }
}
