/*
 * A cost-adjustment bill window for negative stock, built on the stock-out bill base.
 * ue_initializtion points the base at the costadjust header and detail tables and their DataWindow
 * objects. SetFormLayout adds two buttons, and RightMenuClicked handles them: one rebuilds the
 * current bill's detail rows from a stored procedure, the other generates whole bills and loads
 * them. Detail edits keep costprice, cost_new and adjust_price in step. The header's export,
 * provider and date fields are read again for batch requests and query filters.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_adjustacccost : w_bill_stockout
    {
        public w_bill_adjustacccost()
        {

        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // The comma-separated captions match the cases that RightMenuClicked switches on,
            // using the clicked button's Tag.
            Panel pl_script = CreateHButtonPanel("检索销售,自动生成", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(pl_script);
            // BringToFront keeps the new panel above the controls the base layout has already put
            // in Panel2, so it is not hidden at its fixed position.
            pl_script.BringToFront();
            pl_script.Location = new Point(10, 28);
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_bill_code = "bill_126";
            this.is_bill_type = "负库存成本调整单";
            // The title joins organ_code from its third character on with the first two characters
            // of the configured message, so organ_code must have at least two characters.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);


            this.is_verify_proc = "up_adjustacccost_verify";
            this.is_cancel_proc = "";
            this.DSTable = "costadjust_fath";
            this.FathTable = "costadjust_fath";
            this.DetailTable = "costadjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            this.dw_1.DataWindowObject = "dw_bill_adjustacccost_fath";
            this.dw_2.DataWindowObject = "dw_bill_adjustacccost_chi";
            this.dw_3.DataWindowObject = "dw_bill_adjustacccost_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_adjustacccost_fath_tree";
        }
        /// <summary>
        /// Any detail edit is rejected until the header has both an adjusting department (export)
        /// and a provider, so the detail rows always have a header context.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            double ld_cost_old = 0;
            double ld_cost_new = 0;
            double ld_adjust_price = 0;
            string ls_sql = string.Empty;
            string ls_no = string.Empty;
            string ls_organ = string.Empty;
            string ls_provider = string.Empty;
            DateTime ldt_busdate1 = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? DateTime.Parse("1990-01-01") : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
            DateTime ldt_busdate2 = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? DateTime.Parse("1990-01-01") : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
            ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");

            if (ls_organ == string.Empty) {
                MsgBox.Show("请设置调整部门!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            if (ls_provider == string.Empty) {
                MsgBox.Show("请设置供应商!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                // Editing cost_new derives the difference from the stored costprice, and a null
                // costprice counts as 0. For example, costprice 10 and a typed 12 give
                // adjust_price 2. Text that does not parse as a number rejects the edit.
                case "cost_new":
                    ld_cost_old = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
                    if (!double.TryParse(e.Data, out ld_cost_new))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_adjust_price = ld_cost_new - ld_cost_old;
                    break;
                // The reverse of the case above: costprice 10 and a typed adjust_price -1.5 give
                // cost_new 8.5.
                case "adjust_price":
                    ld_cost_old = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
                    if (!double.TryParse(e.Data, out ld_adjust_price))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_cost_new = ld_cost_old + ld_adjust_price;
                    break;
                case "aaaaaaaaxsdddfaa":
                    break;
                // The base handler does the commodity lookup first. Only if it accepts does the
                // row reset amount to 0, take costprice from row 1 of dw_commodity_list and set
                // acceptid to "ALL". The return skips the cost pair update at the end.
                case "code":
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action != ItemChangedAction.Reject)
                    {
                        dw_2.SetItemDouble(e.RowNumber, "amount", 0);
                        dw_2.SetItemDouble(e.RowNumber, "costprice", dw_commodity_list.GetItemDouble(1, "costprice"));
                        dw_2.SetItemString(e.RowNumber, "acceptid", "ALL");
                    }
                    return;
                // acceptid edits are accepted as typed, without the base handler's processing.
                case "acceptid":
                    return;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    return;
            }
            // AcceptText commits the pending edit before both derived columns are written. If it
            // fails, neither column changes, so the pair cannot end up half updated.
            if (!dw_2.AcceptText())
                return;
            dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_cost_new);
            dw_2.SetItemDouble(e.RowNumber, "adjust_price", ld_adjust_price);
        }
        /// <summary>
        /// Any js passed in is replaced by the base result. Only "batch" requests pick up the
        /// header filters, and every request gets both control flags set to "YES".
        /// </summary>
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            string ls_provider = string.Empty;
            string ls_organ = string.Empty;
            js = base.NewRequestJson(as_type);

            if (as_type == "batch")
            {
                ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
                // Null header dates are sent as 1990-01-01, so an open start takes in all earlier
                // dates.
                DateTime ldt_busdate1 = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                DateTime ldt_busdate2 = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                js["provider"] = ls_provider;
                js["startdate"] = ldt_busdate1;
                js["enddate"] = ldt_busdate2;
                // The department filter comes from the header's export column.
                js["depart"] = ls_organ;
            }
            js["provider_ctrl"] = "YES";
            js["depart_ctrl"] = "YES";
            return js;
        }
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal. A null value
            // is returned as null.
            return value == null ? value : value.Replace("'", "''");
        }
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_value = string.Empty;
            string ls_sql = string.Empty;
            string ls_sql_tmp = string.Empty;
            bool lb_ret = false;
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            string ls_sort = string.Empty;
            string ls_code = string.Empty;
            string ls_repay = string.Empty;

            DateTime busdate1 = DateTime.Today;
            DateTime busdate2 = DateTime.Today;
            xdic rt = null;

            // When the sender is not a Button, ls_value stays empty and the default case passes
            // the event to the base.
            if (sender is Button)
            {
                Button cb_sender = sender as Button;
                ls_value = cb_sender.Tag.ToString();
            }

            switch (ls_value)
            {
                case "检索销售":
                    // Needs a saved, unverified bill, and the save has to succeed before the
                    // procedure runs against the stored header.
                    if (is_billid == string.Empty)
                        return;
                    if (ib_verify)
                        return;
                    if (!ue_save())
                        return;

                    ls_sql = string.Format("execute up_bill_sellcost_genarate '{0}','{1}','{2}'", EscapeSql(SYS.corpid), EscapeSql(is_billid), EscapeSql(op_code));
                    if (!zg.ExecuteProc(ls_sql))
                    {
                        return;
                    }
                    // The detail grid's own SQL is narrowed to this bill's id, so the reload
                    // returns only the rows the procedure just wrote.
                    ls_sql = base_function.gf_add_where(dw_2.is_sql, " and costadjust_chi.id='" + EscapeSql(is_billid) + "' ");
                    ls_sql_tmp = zg.GetSQLResult(ls_sql);
                    // Rows are deleted from last to first so the remaining row numbers stay valid
                    // while deleting.
                    for (int i = dw_2.RowCount; i > 0; i--)
                    {
                        dw_2.DeleteRow(i);
                    }
                    // A result of 10 characters or fewer is treated as no data and is not
                    // imported.
                    if (ls_sql_tmp.Length > 10)
                        dw_2.ImportString(ls_sql_tmp, FileSaveAsType.Csv);
                    // Resetting the update status keeps the next save from replaying the deletions
                    // and imported rows as changes, since the rows already match the database.
                    dw_2.ResetUpdateStatus();
                    // An empty grid gets one blank row so the user still has a row to edit.
                    if (dw_2.RowCount == 0)
                        dw_2.InsertRow(0);
                    MsgBox.Show("销售检索成功!");
                    break;
                case "自动生成":

                    lb_ret = ue_save();
                    if (!lb_ret)
                    {
                        MessageBox.Show("单据保存失败！");
                        return;
                    }

                    // A null result means the batch query dialog was cancelled.
                    rt = ue_open_query("dw_sellcost_batchquery", "", null);
                    if (rt == null)
                        return;
                    ls_organ = rt.GetString("organ");
                    ls_depart = rt.GetString("depart");
                    ls_provider = rt.GetString("provider");
                    ls_sort = rt.GetString("sort");
                    ls_code = rt.GetString("code");
                    busdate1 = rt.GetDateTime("busdate1");
                    busdate2 = rt.GetDateTime("busdate2");

                    ls_sql = string.Format("execute up_bill_generate_sellcost '{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}'", EscapeSql(ls_organ), EscapeSql(ls_depart), EscapeSql(ls_provider), EscapeSql(ls_sort), EscapeSql(ls_code)
                        , EscapeSql(op_name), busdate1.ToString("yyyy-MM-dd"), busdate2.ToString("yyyy-MM-dd"));
                    try
                    {
                        // Line breaks are stripped so the procedure's comma-separated list of bill
                        // ids can go straight into an IN clause.
                        ls_repay = zg.GetProcResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("商品校验失败：" + ex.Message);
                        return;
                    }
                    // A reply under 5 characters is taken to mean no bill was generated.
                    if (ls_repay.Length < 5)
                    {
                        MsgBox.Show("无数据生成!");
                    }
                    else
                    {
                        // Each id is wrapped in quotes. For example, "A1,A2" becomes "'A1,A2'" and
                        // then "'A1','A2'". A leading comma is dropped by the first Replace.
                        ls_repay = "'" + ls_repay + "'";
                        ls_repay = ls_repay.Replace("',", "'").Replace(",", "','").Replace("\r\n", "").Replace("\n", "");
                        ls_sql = string.Format(" and costadjust_fath.id in ({0}) ", ls_repay);
                        // Loads only the newly generated bills into the window.
                        ue_query(ls_sql, null, true);
                        MsgBox.Show("数据生成成功!");
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            switch (e.ColumnName)
            {
                case "startdate":
                    DateTime ldt_busdate1;
                    // The first 10 characters of the typed value are parsed as a date and copied
                    // into busdate. Text that does not parse falls back to today. The base handler
                    // runs afterwards for every column.
                    if (!DateTime.TryParse(e.Data.Substring(0, 10), out ldt_busdate1))
                        ldt_busdate1 = DateTime.Today;
                    dw_1.SetItemDateTime(e.RowNumber, "busdate", ldt_busdate1);
                    break;

            }
            base.dw_1_ItemChanged(sender, e);
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            string sql = string.Empty;
            // A blank item or value adds no condition.
            if (ls_item == string.Empty || ls_value == string.Empty)
                return sql;
            switch (ls_item)
            {
                case "busdate1":
                    // busdate1 is compared with enddate and busdate2 with startdate, so the filter
                    // finds bills whose period overlaps the range. For example, a bill spanning
                    // days 5 to 20 matches a query for days 10 to 30, because 20 >= 10 and 5 <=
                    // 30.
                    sql = string.Format(" and costadjust_fath.enddate>='{0}' ", EscapeSql(ls_value));
                    break;
                case "busdate2":
                    sql = string.Format(" and costadjust_fath.startdate<='{0}' ", EscapeSql(ls_value));
                    break;
                default:
                    sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return sql;
        }
    }
}
