/*
 * Sales cost adjustment bill window built on `w_bill_stockout`. The constructor registers two
 * application options (daily generation, remark) and the allowed operating modes.
 * `ue_initializtion` runs the base first, then overrides bill metadata and DataWindow objects. Two
 * added buttons drive bill filling. "检索销售" saves, runs a procedure that fills this bill's lines,
 * then reloads `dw_2` from SQL. "自动生成" saves, asks for query parameters, runs a generation
 * procedure that returns bill ids, and queries those bills. Detail edits keep `cost_new` and
 * `adjust_price` consistent with `costprice`. Query date fields become an overlap test on the bill
 * period.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;
using System.Collections.Generic;
using System.Data;

namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_sellcost_adjust : w_bill_stockout
    {
        public w_bill_sellcost_adjust()
        {
            (appconfig[ClassName] as xdic)["ApplicationConfig"]
                = new List<xdic>() { 
                    new xdic(new object[]{
                        "code","GenerateEveryDay",
                        "title","每天生成单据",
                        "type","checkbox",
                        "text","每天生成销售成本调整单",
                        "value","每天生成销售成本调整单\tYES/每天生成销售成本调整单\tNO",
                        "default","NO",
                        "tips","勾选后,每天生成销售成本调整单，不勾选，在活动结束后统一生成（推荐统一生成）!"
                    }),
                    new xdic(new object[]{
                        "code","remark",
                        "title","备注",
                        "type","text",
                        "value","",
                        "default",""
                    })
                };
            (appconfig[ClassName] as xdic)["jyfs"] = "经销,代销";
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal; for example a'b
        /// becomes a''b, and null becomes an empty string.
        /// </summary>
        private static string SqlEscape(string as_value)
        {
            return (as_value ?? string.Empty).Replace("'", "''");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            Panel panel_cover;
            // `RightMenuClicked` dispatches on the `Tag` of the clicked button, compared against
            // these same two captions.
            panel_cover = CreateHButtonPanel("检索销售,自动生成", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(panel_cover);
            panel_cover.BringToFront();
            // The panel sits at (10, 28) inside `Panel2`, and `BringToFront` keeps it above
            // controls added earlier.
            panel_cover.Location = new Point(10, 28);
        }

        public override void ue_initializtion()
        {
            // Here the base initialization runs first, so the assignments below are the final
            // values after it.
            base.ue_initializtion();
            is_bill_code = "bill_004";
            is_bill_type = "销售成本调整单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message"), 2);

            is_verify_proc = "up_sellcost_adjust_verify";
            is_cancel_proc = "up_sellcost_adjust_rollback";
            DSTable = "costadjust_fath";
            FathTable = "costadjust_fath";
            DetailTable = "costadjust_chi";

            is_query_window = "dw_basic_bill_query";

            this.dw_1.DataWindowObject = "dw_bill_sellcost_adjust_fath";
            this.dw_2.DataWindowObject = "dw_bill_sellcost_adjust_chi";
            this.dw_3.DataWindowObject = "dw_bill_sellcost_adjust_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_sellcost_adjust_fath_tree";
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            double ld_cp = 0;
            double ld_cost_new = 0;
            double ld_adjust_price = 0;
            string ls_acceptid = string.Empty;
            string ls_export = string.Empty;
            string ls_provider = string.Empty;
            DateTime ldt_startdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? DateTime.Parse("1990-01-01") : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
            DateTime ldt_enddate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? DateTime.Parse("1990-01-01") : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");

            // Both department (`export`) and provider must be set on the current header row. Until
            // then every detail edit is rejected, including code entry.
            ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            if (ls_export == string.Empty)
            {
                MsgBox.Show("请设置调整部门!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            if (ls_provider == string.Empty)
            {
                MsgBox.Show("请设置供应商!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                // New cost and adjustment are kept consistent: adjust = new - cost, e.g. cost
                // 8.50, new 9.00 gives 0.50; an empty or non-numeric entry is rejected.
                case "cost_new":
                    // A null original cost counts as 0.
                    ld_cp = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice");
                    if (!Double.TryParse(e.Data, out ld_cost_new)) { e.Action = ItemChangedAction.Reject; return; }
                    ld_adjust_price = ld_cost_new - ld_cp;
                    goto case "aaaaaaaaxsdddfaa";
                case "adjust_price":
                    // The reverse direction of the rule: with a null `costprice` (taken as 0) and
                    // an adjustment of 1.2, `cost_new` becomes 1.2.
                    ld_cp = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice");
                    if (!Double.TryParse(e.Data, out ld_adjust_price)) { e.Action = ItemChangedAction.Reject; return; }
                    ld_cost_new = ld_cp + ld_adjust_price;
                    goto case "aaaaaaaaxsdddfaa";
                case "aaaaaaaaxsdddfaa":
                    // Commits the pending edit first; if that fails, neither column is written.
                    // Otherwise both columns are rewritten, including the one just edited, with
                    // the parsed value.
                    if (!this.dw_2.AcceptText()) break;
                    this.dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_cost_new);
                    this.dw_2.SetItemDouble(e.RowNumber, "adjust_price", ld_adjust_price);
                    break;
                // The base handler does the commodity lookup. If it accepts the code, the line
                // gets amount 0, `costprice` from row 1 of `dw_commodity_list`, and `acceptid`
                // "ALL".
                case "code":
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action != ItemChangedAction.Reject)
                    {
                        this.dw_2.SetItemDouble(e.RowNumber, "amount", 0);
                        this.dw_2.SetItemDouble(e.RowNumber, "costprice", this.dw_commodity_list.GetItemDouble(1, "costprice"));
                        this.dw_2.SetItemString(e.RowNumber, "acceptid", "ALL");
                    }
                    break;
                // `acceptid` edits are accepted as typed, without going to the base handler.
                case "acceptid":
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// The passed `js` is replaced by the base result. For "batch" requests the current
        /// header's provider, period and department (`export` column) are added, with null dates
        /// sent as 1990-01-01. Every request gets `provider_ctrl` and `depart_ctrl` set to "YES".
        /// </summary>
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            string ls_provider = string.Empty;
            string ls_export = string.Empty;
            js = base.NewRequestJson(as_type, null);
            if (as_type == "batch")
            {
                ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
                DateTime ldt_startdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                DateTime ldt_enddate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                js["provider"] = ls_provider;
                js["startdate"] = ldt_startdate;
                js["enddate"] = ldt_enddate;
                js["depart"] = ls_export;

            }

            js["provider_ctrl"] = "YES";
            js["depart_ctrl"] = "YES";


            return js;
        }

        public override void RightMenuClicked(object sender, System.EventArgs e)
        {

            string ls_objname = string.Empty;
            string ls_procname = string.Empty;
            string ls_result = string.Empty;

            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            string ls_sort = string.Empty;
            string ls_code = string.Empty;
            bool lb_rt = false;

            DateTime ldt_start = DateTime.Today;
            DateTime ldt_end = DateTime.Today;

            System.Windows.Forms.Button lb_obj;

            // Only button clicks set a name. Any other sender leaves it empty and falls to the
            // base handler.
            if (sender is System.Windows.Forms.Button)
            {
                lb_obj = sender as System.Windows.Forms.Button;
                ls_objname = lb_obj.Tag.ToString();
            }

            #region//系统预制

            switch (ls_objname)
            {
                case "检索销售":
                    // Retrieval needs an existing bill id, an unverified bill and a successful
                    // save, in that order.
                    if (is_billid == string.Empty) return;
                    if (ib_verify) return;
                    if (!this.ue_save()) return;

                    // Arguments are corp id, bill id and operator code.
                    ls_procname =
                        string.Format(
                            "execute up_bill_sellcost_genarate '{0}','{1}','{2}'",
                            SYS.corpid,
                            this.is_billid,
                            this.op_code
                        );
                    if (!zg.ExecuteProc(ls_procname))
                    {
                        return;
                    }

                    // Reuses the detail DataWindow's own SQL with an extra filter on this bill's
                    // id, so it reloads what the procedure wrote.
                    ls_procname =
                        base_function.gf_add_where(
                            this.dw_2.is_sql,
                            " and costadjust_chi.id='" + this.is_billid + "' "
                        );

                    ls_result = zg.GetSQLResult(ls_procname);

                    // Deletes from the last row down so the remaining row numbers do not shift
                    // while deleting.
                    for (int li_deleterow = this.dw_2.RowCount; li_deleterow > 0; li_deleterow--)
                    {
                        this.dw_2.DeleteRow(li_deleterow);
                    }

                    // A result of 10 characters or fewer is treated as no rows.
                    // `ResetUpdateStatus` keeps the imported rows and deletions from counting as
                    // unsaved changes, and an empty grid gets one blank row.
                    if (ls_result.Length > 10) this.dw_2.ImportString(ls_result, FileSaveAsType.Text);
                    this.dw_2.ResetUpdateStatus();
                    if (this.dw_2.RowCount == 0) this.dw_2.InsertRow(0);

                    MsgBox.Show("销售检索成功!");

                    break;
                case "自动生成":
                    // Generation needs a successful save first; otherwise the save-failure message
                    // is shown.
                    lb_rt = this.ue_save();
                    if (lb_rt)
                    {
                        //1.打开查询窗口
                        xdic xd_values = ue_open_query("dw_sellcost_batchquery", "", null);
                        // Null means the query dialog was cancelled.
                        if (xd_values == null)
                            return;
                        ls_organ = xd_values.GetString("organ");
                        ls_depart = xd_values.GetString("depart");
                        ls_provider = xd_values.GetString("provider");
                        ls_sort = xd_values.GetString("sort");
                        ls_code = xd_values.GetString("code");
                        ldt_start = xd_values.GetDateTime("busdate1");
                        ldt_end = xd_values.GetDateTime("busdate2");

                        //2.smo
                        ls_procname =
                        string.Format(@"execute up_bill_generate_sellcost '{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}'",
                            SqlEscape(ls_organ), SqlEscape(ls_depart), SqlEscape(ls_provider), SqlEscape(ls_sort), SqlEscape(ls_code), SqlEscape(op_name), ldt_start.ToString("yyyy-MM-dd"), ldt_end.ToString("yyyy-MM-dd"));
                        try
                        {
                            ls_result = zg.GetProcResult(ls_procname).Replace("\r\n", "").Replace("\n", "");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("商品校验失败：" + ex.Message);
                            return;
                        }

                        //3.打开窗口
                        if (ls_result.Length < 5)
                        {
                            MsgBox.Show("无数据生成!");
                        }
                        else
                        {
                            // Turns the comma-separated id list into an SQL IN list; for example
                            // A1,A2 becomes 'A1','A2', and a leading comma is dropped by the first
                            // replace.
                            ls_result = "'" + ls_result + "'";
                            ls_result = ls_result.Replace("',", "'").Replace(",", "','").Replace("\r\n", "").Replace("\n", "");
                            ls_procname = string.Format(" and costadjust_fath.id in ({0}) ", ls_result);
                            // Loads the generated bills into the window using this id condition.
                            ue_query(ls_procname, null, true);
                            MsgBox.Show("数据生成成功!");
                        }
                    }
                    else
                    {
                        MessageBox.Show("单据保存失败！");
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }

            #endregion
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            switch (e.ColumnName)
            {
                case "startdate":
                    DateTime d_busdate;
                    // A value with a time part is cut to its first ten characters before parsing.
                    // If parsing fails, `busdate` becomes today. The base handler always runs
                    // afterwards for every column.
                    string ls_date = e.Data ?? string.Empty;
                    if (!DateTime.TryParse(ls_date.Length > 10 ? ls_date.Substring(0, 10) : ls_date, out d_busdate)) d_busdate = DateTime.Today;
                    dw_1.SetItemDateTime(e.RowNumber, "busdate", d_busdate);
                    break;
            }

            base.dw_1_ItemChanged(sender, e);
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_condition = string.Empty;

            // An empty item name or value adds no condition.
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_condition;
            switch (ls_item)
            {
                // Together with busdate2 this selects bills whose start–end period overlaps the
                // queried range: each bill must end on or after the range start and begin on or
                // before the range end.
                case "busdate1":
                    ls_condition = string.Format(" and costadjust_fath.enddate>='{0}' ", SqlEscape(ls_value));
                    break;
                case "busdate2":
                    ls_condition = string.Format(" and costadjust_fath.startdate<='{0}' ", SqlEscape(ls_value));
                    break;
                default:
                    ls_condition = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_condition;

        }

        
    }
}
