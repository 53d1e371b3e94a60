/*
 * Drives a sales-volume discount adjustment bill for "联营" or "租赁" suppliers. A header grid picks
 * the supplier and contract, and a detail grid holds per-item cost changes. A supplier edit is
 * checked against the supplier dropdown and may fill in the contract. Detail edits keep droprate
 * and cost_new in step, whether typed or batch-set. ue_initializtion binds the grids. ue_stop
 * moves a verified bill's end date to before its start, reruns the verify procedure and logs the
 * result. GetMenuConfig returns "true" for the stop menu only while the end date is not before the
 * start.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using Sybase.DataWindow;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    internal class w_bill_dropdisc_sale : w_bill_adjust
    {
        /// <summary>
        /// Registers this window's settings: an auto-review checkbox that defaults to NO, and a
        /// free-text remark. In each value string, options are separated by '/' and each option is
        /// text and value joined by a tab. The "jyfs" entry stores the two operation modes as one
        /// comma-separated string.
        /// </summary>
        public w_bill_dropdisc_sale()
        {
            List<xdic> list = new List<xdic> {
                new xdic { { 
                    "code", "AutoTre" }, { 
                    "title", "单据自动复核" }, { 
                    "type", "checkbox" }, { 
                    "text", "单据自动复核" }, { 
                    "value", "单据自动复核\tYES/单据自动复核\tNO" }, { 
                    "default", "NO" }, { 
                    "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!" }
                 },
                new xdic { { 
                    "code", "remark" }, { 
                    "title", "备注" }, { 
                    "type", "text" }, { 
                    "value", "" }, { 
                    "default", "" }
                 }
            };
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = list;
            (appconfig[ClassName] as xdic)["jyfs"] = "联营,租赁";
        }

        /// <summary>
        /// While CenterID is non-empty, header buttons do nothing; otherwise the base handler runs.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            if (CenterID != string.Empty)
            {
                return;
            }
            base.dw_1_ButtonClicked(sender, e);
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DataWindowChild child = null;
            int ll_row = 0;
            string ls_jyfs = string.Empty;
            string ls_contractid = string.Empty;
            // The base handler runs first and may already reject the edit. Only a change to
            // provider that was not rejected gets the checks below.
            base.dw_1_ItemChanged(sender, e);
            if (e.Action != ItemChangedAction.Reject)
            {
                if (e.ColumnName != "provider")
                {
                    return;
                }
                child = this.dw_1.GetChild("provider");
                // FindRow returns 1 or more on a match, so 0 or less means the typed code is not
                // in the supplier dropdown.
                ll_row = child.FindRow("code='" + e.Data + "'", 1, child.RowCount);
                if (ll_row <= 0)
                {
                    MsgBox.Show("无效的供应商,请检查!");
                    e.Action = ItemChangedAction.Reject;
                }
                else
                {
                    ls_jyfs = child.GetItemString(ll_row, "jyfs");
                    // Only a jyfs of exactly "联营" or "租赁" passes; any other value, including
                    // empty, rejects the edit.
                    if ((ls_jyfs != "联营") && (ls_jyfs != "租赁"))
                    {
                        MsgBox.Show("该供应商非联营供应商,不允许进行本项操作!");
                        e.Action = ItemChangedAction.Reject;
                    }
                    else
                    {
                        child = this.dw_1.GetChild("contractid");
                        // The contract dropdown stays filtered to this supplier's contracts. When
                        // exactly one remains, its id is filled in; with none or several,
                        // contractid is left unchanged.
                        child.SetFilter("provider='" + e.Data + "'");
                        child.Filter();
                        if (child.RowCount == 1)
                        {
                            ls_contractid = child.GetItemString(1, "id");
                            this.dw_1.SetItemString(e.RowNumber, "contractid", ls_contractid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps droprate = cost_new − costprice, with a null costprice counted as 0. Example:
        /// costprice 12.5 and a typed droprate of 1.5 set cost_new to 14.0; typing cost_new 11
        /// instead sets droprate to -1.5. Other columns go to the base handler.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            double ld_costnew = 0.0;
            double ld_costprice = 0.0;
            double ld_droprate = 0.0;
            switch (e.ColumnName)
            {
                case "droprate":
                    ld_costprice = !this.dw_2.IsItemNull(e.RowNumber, "costprice") ? this.dw_2.GetItemDouble(e.RowNumber, "costprice") : 0.0;
                    // Empty or non-numeric input is rejected.
                    if (!double.TryParse(e.Data, out ld_droprate))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_costnew = ld_costprice + ld_droprate;
                    this.dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_costnew);
                    break;

                case "cost_new":
                    if (!double.TryParse(e.Data, out ld_costnew))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_costprice = !this.dw_2.IsItemNull(e.RowNumber, "costprice") ? this.dw_2.GetItemDouble(e.RowNumber, "costprice") : 0.0;
                    ld_droprate = ld_costnew - ld_costprice;
                    this.dw_2.SetItemDouble(e.RowNumber, "droprate", ld_droprate);
                    break;

                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Adds a horizontal panel with the import and batch-set buttons to the detail pane;
        /// BringToFront puts it above the controls the base layout placed there.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel panel = CreateHButtonPanel("引入商品,批量设置", 3, 0);
            splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            panel.Location = new Point(10, 25);
        }

        /// <summary>
        /// After the base fills the commodity row, the item's rate is copied into cost_old,
        /// costprice and cost_new, and agio is set to 100. A new line therefore starts with the new
        /// cost equal to the current one. Nothing is changed when the base returns false.
        /// </summary>
        public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj, bool ab_refresh = true, string as_dropcolumn = "")
        {
            bool lb_return = false;
            double ld_rate = 0.0;
            lb_return = base.SetDataWindowCommodityInfo(dw_target, ai_row, obj, ab_refresh, as_dropcolumn);
            if (lb_return)
            {
                ld_rate = this.dw_2.IsItemNull(ai_row, "rate") ? 0.0 : this.dw_2.GetItemDouble(ai_row, "rate");
                this.dw_2.SetItemDouble(ai_row, "cost_old", ld_rate);
                this.dw_2.SetItemDouble(ai_row, "costprice", ld_rate);
                this.dw_2.SetItemDouble(ai_row, "cost_new", ld_rate);
                this.dw_2.SetItemDouble(ai_row, "agio", 100.0);
            }
            return lb_return;
        }

        /// <summary>
        /// Batch setting accepts only droprate and cost_new; a null or any other column returns
        /// false. The value is written, then the detail handler runs with a built event so the
        /// paired column is recomputed. Here double.Parse throws on non-numeric text, whereas the
        /// interactive path rejects it.
        /// </summary>
        public override bool BatchSetDataWindowData(int ai_row, string as_column, string as_data)
        {
            ItemChangedEventArgs data = new ItemChangedEventArgs(ai_row, as_column, as_data, 0);
            if (as_column == null)
            {
                return false;
            }
            if (as_column != "droprate")
            {
                if (as_column != "cost_new")
                {
                    return false;
                }
            }
            this.dw_2.SetItemDouble(ai_row, as_column, double.Parse(as_data));
            this.dw_2_ItemChanged(this.dw_2, data);
            return true;
        }

        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_128";
            this.is_bill_type = "商品扣率调整单(销量)";
            // Substring(2) throws if the organ code is shorter than 2 characters; a shorter or
            // unset message gives a shorter prefix.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_dropdisc_verify";
            this.is_treasurer_proc = "up_dropdisc_treasurer";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // m_stop and m_postpone are appended after the base call, extending the menu list it
            // set up.
            base.is_MenuItems = base.is_MenuItems + ",m_stop,m_postpone,";
            this.dw_1.DataWindowObject = "dw_bill_dropdisc_sale_fath";
            this.dw_2.DataWindowObject = "dw_bill_dropdisc_sale_chi";
            this.dw_3.DataWindowObject = "dw_bill_dropdisc_sale_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_dropdisc_sale_fath_tree";
            // dw_tree and dw_3 share dw_1's rows, so the tree and footer show the same header
            // data. InsertRow(0) then appends one empty header row.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            this.dw_1.InsertRow(0);
        }

        /// <summary>
        /// Runs only after the base add succeeds. Under a center, moreitem gets the organ code
        /// wrapped in commas, e.g. organ 0101 gives ",0101,". The bill then defaults to start today
        /// and end seven days later.
        /// </summary>
        public override bool ue_addtive()
        {
            if (!base.ue_addtive())
            {
                return false;
            }
            if (this.CenterID != string.Empty)
            {
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
            }
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", DateTime.Today);
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7.0));
            return true;
        }

        /// <summary>
        /// Needs ib_verify, a bill id and a valid current row. Missing columns or null values
        /// default the start to 2000-01-01 and the end to today. If the end is on or after the
        /// start, the end becomes the day before the start, e.g. start D and end D+7 give end D-1.
        /// If the end is already before the start, nothing is updated, the window refreshes and
        /// true is returned.
        /// </summary>
        public override bool ue_stop()
        {
            bool lb_success = true;
            string ls_sql = string.Empty;
            DateTime ldt_startdate = new DateTime(2000, 1, 1);
            DateTime ldt_enddate = DateTime.Today;
            string ls_msg = string.Empty;
            string ls_enddate = DateTime.Today.AddDays(-1.0).ToString("yyyy-MM-dd");
            if (!this.ib_verify)
            {
                return false;
            }
            if (this.is_billid == string.Empty)
            {
                return false;
            }
            if ((this.dw_main.il_CurrentRow <= 0) || (this.dw_main.il_CurrentRow > this.dw_main.RowCount))
            {
                return false;
            }
            if (this.dw_main.DataWindowColumnExists("startdate") && (this.dw_main.il_CurrentRow > 0))
            {
                ldt_startdate = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "startdate") ? DateTime.Parse("2000-01-01") : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "startdate");
            }
            if (this.dw_main.DataWindowColumnExists("enddate") && (this.dw_main.il_CurrentRow > 0))
            {
                ldt_enddate = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "enddate") ? DateTime.Today : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "enddate");
            }
            if (MessageBox.Show("是否确认终止单据?", "询问", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                return false;
            }
            if (ldt_enddate >= ldt_startdate)
            {
                ldt_enddate = ldt_startdate.AddDays(-1.0);
                ls_enddate = ldt_enddate.ToString("yyyy-MM-dd");
                // The header update is its own transaction and runs before the verify procedure.
                // The log entry is written whether or not the procedure succeeds.
                ls_sql = string.Format("update {0} set enddate='{2}' where id='{1}';", this.FathTable, this.is_billid, ls_enddate);
                if (!zg.ExecuteSQLTransaction(ls_sql))
                {
                    MsgBox.ShowError("终止失败:" + zg.ErrorMessage, new object[0]);
                    return false;
                }
                ls_sql = string.Format("execute {0} '{1}','{2}','{3}'", this.is_verify_proc, SYS.corpid, this.is_billid, this.op_name);
                lb_success = zg.ExecuteProc(ls_sql);
                ls_msg = "终止" + this.FormTitle + ":" + this.is_billid + (lb_success ? "成功" : "失败");
                ls_sql = this.GenerateOperatorLogSQL(null, ls_msg);
                zg.ExecuteSQLTransaction(ls_sql);
                MsgBox.Show(ls_msg);
                if (!lb_success)
                {
                    return false;
                }
                // On success, the grid row gets the same end date and is marked NotModified, so a
                // later save does not write it again.
                this.dw_main.SetItemDateTime(this.dw_main.il_CurrentRow, "enddate", DateTime.Parse(ls_enddate));
                this.dw_main.SetRowStatus(this.dw_main.il_CurrentRow, DataBuffer.Primary, RowStatus.NotModified);
            }
            this.ue_refresh();
            return lb_success;
        }

        /// <summary>
        /// Only the enabled state of m_stop is handled here; other menus or properties, or no
        /// current row, go to the base. The result is "true" while end &gt;= start and empty
        /// otherwise. A null start counts as 2000-01-01 and a null end as 1990-01-01, so a null end
        /// gives empty.
        /// </summary>
        public override string GetMenuConfig(string as_menu, string as_item)
        {
            string ls_enabled = string.Empty;
            if ((as_menu != "m_stop") || (as_item != "enabled"))
            {
                return base.GetMenuConfig(as_menu, as_item);
            }
            if (this.dw_main.il_CurrentRow <= 0)
            {
                return base.GetMenuConfig(as_menu, as_item);
            }
            DateTime ldt_startdate = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "startdate") ? new DateTime(2000, 1, 1) : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "startdate");
            DateTime ldt_enddate = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "enddate") ? new DateTime(1990, 1, 1) : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "enddate");
            if (ldt_enddate >= ldt_startdate)
            {
                ls_enabled = "true";
            }
            this.ue_setMenu(as_menu, "enabled", "true");
            return ls_enabled;
        }

        /// <summary>
        /// The passed js is discarded: the base builds a fresh request for as_type, then
        /// provider_ctrl is set to YES.
        /// </summary>
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            js = base.NewRequestJson(as_type, null);
            js["provider_ctrl"] = "YES";
            return js;
        }
    }
}
