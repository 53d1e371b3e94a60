/*
 * Runs a purchase-cost adjustment bill (bill_044) with its header in adjust_fath and detail rows
 * in adjust_chi, and a derived window for joint-operation rate adjustment. Three paths look up the
 * header provider's operation mode: header row focus, a provider edit and detail focus. Each
 * stores the mode in is_jyfs and relabels the detail cost columns as rates or supply prices, and
 * SetDataWindowCommodityInfo later reads is_jyfs to seed costs from the item's rate. Detail price
 * and cost edits check permissions against purchase and stock cost, then may add linked pack or
 * single items by calling dw_2_ItemChanged again with IsAppCall set. A 成本调整 action turns recently
 * verified bills into cost-adjustment bills through a procedure and opens them in another window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Many branches below compare ClassName with window names such as w_bill_adjustrate or
    /// w_bill_adjustcomm, so one class body serves several windows, including the subclass at the
    /// end of this file.
    /// </summary>
    class w_bill_jjtz : w_bill_datum_provider
    {
        /// <summary>
        /// Operation mode of the current header's provider. It is empty when RowFocusChanged finds
        /// no provider, and 经销 when detail focus finds none. Only the exact value 联营 changes cost
        /// seeding.
        /// </summary>
        public string is_jyfs = string.Empty;

        /// <summary>
        /// Subscribes to dw_2 focus so the column labels follow the provider on every entry into
        /// the detail. The constructor then replaces this window's ApplicationConfig with five
        /// settings.
        /// </summary>
        public w_bill_jjtz()
        {
            this.dw_2.GotFocus += dw_2_GotFocus;

            var cs = new List<g.xdic>();
            // Each setting is a flat key/value list. For checkbox and listbox entries, value holds
            // label and stored value separated by a tab, and options are separated by '/'. The
            // stored YES or 默认主供应商 is what the lookups below compare against.
            cs.Add(new g.xdic("code", "AutoTre", "title", "单据自动复核", "type", "checkbox",
                "text", "单据自动复核",
                "value", "单据自动复核\tYES/单据自动复核\tNO",
                "default", "NO",
                "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!"));
            // Read in ue_initializtion under the window name w_bill_adjustcost or
            // w_bill_adjustrate. Any value other than YES locks the header organ column.
            cs.Add(new g.xdic("code", "fd_costprice", "title", "门店独立进价管理", "type", "checkbox",
                 "text", "门店独立进价/扣率管理",
                 "value", "门店独立/扣率进价管理\tYES/门店独立进价/扣率管理\tNO",
                "default", "NO",
                "tips", "门店独立进价/扣率管理!"));
            // Read in ue_addtive. The 默认主供应商 choice fills provider and contract with the 主供应商
            // placeholder, which NewRequestJson then treats as not needing provider control.
            cs.Add(new g.xdic("code", "DefaultProvider", "title", "供应商自动设置", "type", "listbox",
                "value", "不设置供应商\t不设置供应商/默认主供应商\t默认主供应商/",
               "default", "不设置供应商",
               "tips", "设置为主供应商,调进价时,不用输入供应商,调整商品主供应商的进价!")
               );
            // Read in RightMenuClicked. YES makes each generated cost-adjustment bill run through
            // up_costadjust_verify before the window opens.
            cs.Add(new g.xdic("code", "Costadjust_ver", "title", "成本调整单审核", "type", "checkbox",
                 "text", "成本调整单自动审核",
                 "value", "成本调整单自动审核\tYES/成本调整单自动审核\tNO",
                 "default", "NO",
                 "tips", "生成的成本调整单自动审核!"));
            cs.Add(new g.xdic("code",
                "remark", "title", "备注", "type", "text", "value",
                "",
                "default", ""));
            // The as-cast gives null when the entry is not an xdic, and the assignment below would
            // then throw.
            g.xdic dic = this.appconfig[this.ClassName] as g.xdic;

            dic["ApplicationConfig"] = cs;
        }

        public override void SetFormLayout()
        {
            string ls_name = string.Empty;

            base.SetFormLayout();

            // The three listed windows get a 成本调整 button, the text RightMenuClicked handles. Every
            // other class name gets 批量设置 in its place.
            switch (this.ClassName)
            {
                case "w_bill_specicost":
                case "w_bill_adjustcost":
                case "w_bill_adjustcomm":
                    ls_name = "引入商品,成本调整";
                    break;
                default:
                    ls_name = "引入商品,批量设置";
                    break;
            }

            Panel hp_copy = this.CreateHButtonPanel(ls_name, 3, 0);
            this.splitContainer1.Panel2.Controls.Add(hp_copy);

            // Brought to front so the panel stays above the controls already in Panel2 before it
            // is moved to its fixed position.
            hp_copy.BringToFront();
            hp_copy.Location = new System.Drawing.Point(20, 10);
        }

        /// <summary>
        /// The base initialisation runs first here, so the bill code, procedures, tables and
        /// DataWindow objects assigned after it take effect over anything the base set.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.is_bill_code = "bill_044";
            this.is_bill_type = "进价调整单";
            // The title is the organ code from its third character on, plus the first two
            // characters of the bill's configured message. Substring throws when organ_code is
            // shorter than two characters.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_adjustcost_verify";
            // This bill has no cancel procedure and no treasurer procedure. w_bill_adjustrate sets
            // a treasurer procedure after calling this method.
            this.is_cancel_proc = string.Empty;
            this.is_treasurer_proc = string.Empty;
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";

            this.dw_1.DataWindowObject = "dw_bill_adjustcost_fath";
            this.dw_2.DataWindowObject = "dw_bill_adjustcost_chi";
            this.dw_3.DataWindowObject = "dw_bill_adjustcost_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_adjustcost_fath_tree";

            // Detail navigation spans code to remark. is_FindStr is a DataWindow expression that
            // matches detail rows with a null or empty code.
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "code";
            dw_2.is_FindStr = "(isnull(code) or code='')";
            // Without store-specific cost management the organ column is made read-only by tab
            // order 32766; the adjust-rate window reads its own setting.
            if (this.GetWindowConfig("w_bill_adjustcost", "fd_costprice", "message", "") != "YES"
                && this.ClassName != "w_bill_adjustrate")
                this.dw_1.Modify("organ.tabsequence=32766");
            // The two conditions exclude each other by ClassName, so at most one of the two Modify
            // calls runs.
            if (this.GetWindowConfig("w_bill_adjustrate", "fd_costprice", "message", "") != "YES"
                && this.ClassName == "w_bill_adjustrate")
                this.dw_1.Modify("organ.tabsequence=32766");
        }

        /// <summary>
        /// Applies the header defaults to dw_1's current row after the base add, and returns the
        /// base result unchanged.
        /// </summary>
        public override bool ue_addtive()
        {
            bool rtn = false;
            int rc = 0;

            string ls_exp = string.Empty;

            rtn = base.ue_addtive();

            // With a center id set, new cost or rate bills are fixed to the current branch as a
            // branch purchase price.
            if (this.CenterID != string.Empty && (this.ClassName == "w_bill_adjustcost" || this.ClassName == "w_bill_adjustrate"))
            {
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", SYS.organ_code);
                // moreitem keeps the store list wrapped in commas. For organ A1 it becomes ",A1,".
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "type", "分店进价");
            }

            // This lookup reads the current window's own DefaultProvider setting.
            if (this.GetWindowConfig("DefaultProvider", "message", "") == "默认主供应商")
            {
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "provider", "主供应商");
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "contractid", "主供应商");
            }

            // The all-providers entry is added to both provider and contract dropdowns only once,
            // checked on the provider list.
            ls_exp = "code='所有供应商'";

            // The entry is inserted only into the dropdown child buffers. Once the provider list
            // has it, neither list gets a second one.
            Sybase.DataWindow.DataWindowChild dw_child = this.dw_1.GetChild("provider");
            rc = dw_child.FindRow(ls_exp, 1, dw_child.RowCount);
            if (rc <= 0)
            {
                rc = dw_child.InsertRow(0);
                dw_child.SetItemString(rc, "code", "所有供应商");
                dw_child.SetItemString(rc, "name", "所有供应商");

                dw_child = this.dw_1.GetChild("contractid");
                // The contract dropdown entry has its id, balance and provider columns all set to
                // the same text, so it can pair with the provider entry.
                rc = dw_child.InsertRow(0);
                dw_child.SetItemString(rc, "id", "所有供应商");
                dw_child.SetItemString(rc, "balance", "所有供应商");
                dw_child.SetItemString(rc, "provider", "所有供应商");
            }
            return rtn;
        }

        public override void dw_1_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_provider = string.Empty;
            string ls_jyfs = string.Empty;
            string ls_sql = string.Empty;
            string ls_dw_describe = string.Empty;

            // The base handler runs first. Row 0 means no header row has focus, and the labels are
            // then left alone.
            base.dw_1_RowFocusChanged(sender, e);

            if (e.RowNumber == 0) return;

            if (this.dw_1.RowCount > 0)
            {
                // The provider is read from the row that just gained focus, not from
                // il_CurrentRow.
                ls_provider = this.dw_1.IsItemNull(e.RowNumber, "provider") ? string.Empty : this.dw_1.GetItemString(e.RowNumber, "provider");
            }

            if (ls_provider != string.Empty)
            {
                // Quotes in the provider code are doubled for the SQL literal. Line breaks are
                // stripped from the result so the exact comparison with 联营 can match.
                ls_jyfs = zg.GetSQLResult(string.Format("select jyfs from provider where code='{0}'", ls_provider.Replace("'", "''"))).Replace("\r\n", "").Replace("\n", "");
            }

            // The current label is read first so the two Modify calls are skipped when the wording
            // is already right, which avoids needless redraws.
            ls_dw_describe = this.dw_2.Describe("costprice_t.text");
            this.dw_2.SetRedrawOff();
            this.is_jyfs = ls_jyfs;
            // Joint-operation providers, and always the rate window, show the cost columns as
            // rates; others show supply prices. is_jyfs is also used when commodity info loads.
            if (ls_jyfs == "联营" || this.ClassName == "w_bill_adjustrate")
            {
                if (ls_dw_describe != "原扣率")
                {
                    this.dw_2.Modify("costprice_t.text='原扣率'");
                    this.dw_2.Modify("cost_new_t.text='新扣率'");
                }
            }
            else
            {
                if (ls_dw_describe != "原供价")
                {
                    this.dw_2.Modify("costprice_t.text='原供价'");
                    this.dw_2.Modify("cost_new_t.text='新供价'");
                }
            }
            this.dw_2.SetRedrawOn();

        }

        /// <summary>
        /// After the base accepts the edit, a provider change relabels the detail from the provider
        /// dropdown's own jyfs column rather than from a query. A provider not found in the
        /// dropdown leaves is_jyfs and the labels unchanged.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            String ls_provider = string.Empty;
            Int32 rc = 0;
            String ls_exp = string.Empty;
            String ls_jyfs = string.Empty;
            string ls_dw_describe = string.Empty;

            base.dw_1_ItemChanged(sender, e);

            if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject) return;

            Sybase.DataWindow.DataWindowChild dw_child;

            switch (e.ColumnName)
            {
                case "provider":
                    ls_provider = e.Data;

                    dw_child = this.dw_1.GetChild("provider");
                    // FindRow returns a positive row only when the typed code exists in the loaded
                    // provider dropdown.
                    rc = dw_child.FindRow("code='" + ls_provider + "'", 1, dw_child.RowCount);
                    // The all-providers entry carries no jyfs, so headers are left as they are.
                    if (rc > 0 && ls_provider != "所有供应商")
                    {
                        ls_jyfs = dw_child.GetItemString(rc, "jyfs");
                        ls_dw_describe = this.dw_2.Describe("costprice_t.text");
                        this.dw_2.SetRedrawOff();
                        this.is_jyfs = ls_jyfs;
                        if (ls_jyfs == "联营" || this.ClassName == "w_bill_adjustrate")
                        {
                            if (ls_dw_describe != "原扣率")
                            {
                                this.dw_2.Modify("costprice_t.text='原扣率'");
                                this.dw_2.Modify("cost_new_t.text='新扣率'");
                            }
                        }
                        else
                        {
                            if (ls_dw_describe != "原供价")
                            {
                                this.dw_2.Modify("costprice_t.text='原供价'");
                                this.dw_2.Modify("cost_new_t.text='新供价'");
                            }
                        }
                        this.dw_2.SetRedrawOn();
                    }
                    break;
            }

        }

        /// <summary>
        /// Repeats the provider lookup each time dw_2 gains focus, using dw_1's current row. This
        /// keeps is_jyfs and the labels in step with the header even when no header event ran. With
        /// no header rows the default 经销 applies.
        /// </summary>
        private void dw_2_GotFocus(Object sender, System.EventArgs e)
        {
            string ls_provider = string.Empty;
            // Defaults to 经销 so an empty provider shows supply-price headers.
            string ls_jyfs = "经销";
            string ls_dw_describe = string.Empty;

            if (this.dw_1.RowCount > 0)
            {
                ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
            }
            if (ls_provider != string.Empty)
            {
                ls_jyfs = zg.GetSQLResult(string.Format("select jyfs from provider where code='{0}'", ls_provider.Replace("'", "''"))).Replace("\r\n", "").Replace("\n", "");
            }

            ls_dw_describe = this.dw_2.Describe("costprice_t.text");
            this.dw_2.SetRedrawOff();
            this.is_jyfs = ls_jyfs;
            if (ls_jyfs == "联营" || this.ClassName == "w_bill_adjustrate")
            {
                if (ls_dw_describe != "原扣率")
                {
                    this.dw_2.Modify("costprice_t.text='原扣率'");
                    this.dw_2.Modify("cost_new_t.text='新扣率'");
                }
            }
            else
            {
                if (ls_dw_describe != "原供价")
                {
                    this.dw_2.Modify("costprice_t.text='原供价'");
                    this.dw_2.Modify("cost_new_t.text='新供价'");
                }
            }
            this.dw_2.SetRedrawOn();

        }

        /// <summary>
        /// Calls the base with an empty as_dropcolumn whatever the caller passed. The rate seeding
        /// below writes to dw_2 at ai_row and only runs when the base reports success.
        /// </summary>
        public override bool SetDataWindowCommodityInfo(n_dwobject dw_target,
         Int32 ai_row, n_dwobject dw_source, Int32 ai_current_row, Boolean ab_refresh = true, string as_dropcolumn = "")
        {
            bool r = false;
            double lr_cost_old = 0;
            r = base.SetDataWindowCommodityInfo(dw_target, ai_row, dw_source, ai_current_row, ab_refresh, "");

            if (r)
            {
                // For joint-operation providers old, current and new cost are all seeded from the
                // item's rate, so the detail starts from the present rate.
                if (this.is_jyfs == "联营")
                {
                    // A null rate counts as 0, so such an item starts with old, current and new
                    // cost all at 0.
                    lr_cost_old = this.dw_2.IsItemNull(ai_row, "rate") ? 0 : this.dw_2.GetItemDouble(ai_row, "rate");
                    this.dw_2.SetItemDouble(ai_row, "cost_old", lr_cost_old);
                    this.dw_2.SetItemDouble(ai_row, "costprice", lr_cost_old);
                    this.dw_2.SetItemDouble(ai_row, "cost_new", lr_cost_old);
                }
            }
            return r;
        }

        /// <summary>
        /// The js argument is not used: the base builds a fresh request. provider_ctrl is set to
        /// YES for any provider other than 主供应商, an empty provider included.
        /// </summary>
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            string ls_provider = string.Empty;

            js = base.NewRequestJson(as_type, null);
            ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
            // Provider control is requested unless the header uses the main-provider placeholder.
            if (ls_provider != "主供应商")
            {
                js["provider_ctrl"] = "YES";
            }
            return js;
        }

        /// <summary>
        /// Handles price_new and cost_new here and passes every other column, code included, to the
        /// base. Every path that does not return early ends in ue_refresh, including the nested
        /// calls made for linked items.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_type = string.Empty;
            string ls_sql = string.Empty;
            string ls_message = string.Empty;
            string ls_exp = string.Empty;
            Double ld_price;
            Decimal ldec_cost;
            String ls_ymd = string.Empty;
            Int32 rc = -1;
            bool lb_continue = false;
            Double ll_costprice;
            Double ll_plu = 0;

            // Detail edits are refused until a header row exists and has been given an id.
            if (this.dw_1.il_CurrentRow < 1)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }
            string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
            string ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                case "price_new":
                    // The entered price is read from e.Data before AcceptText, because the buffer
                    // still holds the old value until the edit is accepted; a failed accept leaves
                    // the row unchanged and skips every check below.
                    if (!Double.TryParse(e.Data, out ld_price))
                    {
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    // The price is rounded before any comparison, so 9.996 is checked as 10.00.
                    ld_price = Math.Round(ld_price, 2);
                    if (!this.dw_2.AcceptText()) return; //重要
                    // memp_new gets the rounded price, while price_new keeps the value accepted
                    // from the edit.
                    this.dw_2.SetItemDouble(e.RowNumber, "memp_new", Math.Round(ld_price, 2));

                    ls_code = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_code == string.Empty) { break; }
                    // A null purchase cost counts as 0. For a non-negative price that goes to the
                    // stock-cost branch instead of the below-cost branch.
                    ll_costprice = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice");

                    // When the IsPLU column is absent, ll_plu stays 0 and the below-cost
                    // confirmation is always asked.
                    if (dw_2.DataWindowColumnExists("IsPLU"))
                        ll_plu = this.dw_2.IsItemNull(e.RowNumber, "IsPLU") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "IsPLU");

                    // Selling below purchase cost needs the FV permission; without it the edit is
                    // rejected before any prompt.
                    if (ll_costprice > ld_price)
                    {
                        if (!base.uf_pur("FV"))
                        {
                            System.MsgBox.ShowError("新售价小于商品进价,你无负毛利变价权限!");
                            e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                            return;
                        }

                        // Rows flagged IsPLU skip the confirmation, though the FV permission is
                        // still required.
                        if (ll_plu == 0)
                        {
                            if (MessageBox.Show("新售价小于商品进价,是否继续?", "提示",
                                               MessageBoxButtons.YesNo,
                                               MessageBoxIcon.Question,
                                               MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                            {
                                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // The stock-cost check only runs when the price is not below purchase
                        // cost; the average is total cost over total amount across this branch's
                        // departments, and HAVING drops the row when stock is zero or negative so
                        // no division by zero occurs.
                        ls_sql = string.Format(@"select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart 
							where cur_stock.code='{0}' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='{1}' having sum(cur_stock.amount)>0 ", ls_code.Replace("'", "''"), SYS.organ_code);
                        // The average comes back as text, flattened to one line before it is
                        // tested as a number.
                        ls_message = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                        // An empty or non-numeric result means no positive stock, and the
                        // below-stock-cost check is skipped.
                        if (ls_message != string.Empty && base_function.IsNumber(ls_message))
                        {
                            // The stock average replaces the purchase cost. For example, total
                            // cost 30.00 over 4 units gives 7.50, so a new price of 7.00 needs FV
                            // and a Yes. Unlike the purchase-cost branch, IsPLU rows are asked
                            // too.
                            ll_costprice = Double.Parse(ls_message);

                            if (ll_costprice > ld_price)
                            {
                                if (!base.uf_pur("FV"))
                                {
                                    System.MsgBox.ShowError("新售价低于库存成本,你无负毛利变价权限!");
                                    e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                                    return;
                                }


                                if (MessageBox.Show("新售价低于库存成本,是否继续?", "提示",
                                                    MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Question,
                                                    MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                                {
                                    e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                                    return;
                                }
                            }
                        }
                    }
                    #region 自动赋值新零售价
                    // The commodity nature picks the linked-item query. Any nature other than the
                    // two listed leaves ls_sql empty, and no syncing happens.
                    ls_sql = string.Format("select nature from commodity where code='{0}'", ls_code.Replace("'", "''"));
                    ls_type = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    ls_sql = string.Empty;
                    switch (ls_type)
                    {
                        case "组装商品":
                            ls_message = "该商品为组装商品,是否同步单盒价格?";
                            // For a pack the single-item price is the pack price divided by the
                            // pack amount, e.g. 12.00 / 6 = 2.00; rows with zero amount are
                            // excluded to avoid division by zero.
                            ls_sql = String.Format(@"select commodity.code as code,Round({1} / commodity_chi.amount,2) as price from commodity,commodity_chi where commodity.code=commodity_chi.code 
							and commodity_chi.id='{0}' and commodity_chi.amount > 0", ls_code.Replace("'", "''"), ld_price.ToString("0.00"));break;
                        case "单品":
                            ls_message = "该商品存在整件组合资料,是否同步整件价格?";
                            // For a single item each pack price is the unit price times the pack
                            // amount, e.g. 2.00 * 6 = 12.00; only packs in normal state are
                            // offered.
                            ls_sql = String.Format(@"select commodity_chi.id as code,round({1} * commodity_chi.amount,2) as price from commodity_chi where commodity_chi.code='{0}' and commodity_chi.amount>0 
							and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ", ls_code.Replace("'", "''"), ld_price.ToString("0.00")); break;
                    }

                    // Linked items are offered only when a query was chosen and this edit is not
                    // itself a nested IsAppCall pass.
                    if (ls_sql != string.Empty && !this.IsAppCall)
                    {
                        List<g.xdic> rows = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        foreach (g.xdic r in rows)
                        {
                            // ls_code now holds the linked item's code. The edited row's code is
                            // not needed after the query.
                            ls_code = ForestJson.GetItem(r, "code");
                            string ls_price = ForestJson.GetItem(r, "price");
                            if (ls_code == string.Empty) continue;

                            // A linked item whose computed price is not numeric is skipped.
                            if (!base_function.IsNumber(ls_price)) continue;
                            ld_price = double.Parse(ls_price);

                            ls_exp = string.Format("code='{0}'", ls_code);
                            rc = this.dw_2.FindRow(ls_exp, 1, this.dw_2.RowCount);
                            // A linked item already on the bill is left untouched, so an existing
                            // manual value is never overwritten and no duplicate row is added.
                            if (rc > 0) continue;
                            else
                            {
                                // The confirmation is asked once per edit; after Yes every further
                                // missing linked item is added silently, and No stops the loop
                                // without adding any.
                                if (!lb_continue)
                                {
                                    if (MessageBox.Show(ls_message, "提示",
                                                      MessageBoxButtons.YesNo,
                                                      MessageBoxIcon.Question,
                                                      MessageBoxDefaultButton.Button1) != DialogResult.Yes) break;
                                    else
                                        lb_continue = true;
                                }

                                // InsertRow(0) appends a row at the end and returns its number,
                                // which every write below uses.
                                rc = this.dw_2.InsertRow(0);
                                // IsAppCall is set around the recursive call so that the nested
                                // code change does not start another round of linked-item syncing;
                                // it must be cleared before price_new is written so later user
                                // edits sync again.
                                this.IsAppCall = true;
                                this.dw_2.SetItemString(rc, "code", ls_code);
                                // The event args describe an edit of the code column on the new
                                // row with the linked code as data, matching a user entry.
                                Sybase.DataWindow.ItemChangedEventArgs js = new Sybase.DataWindow.ItemChangedEventArgs(rc,
                                    "code", ls_code, 4);
                                // The inserted row is filled through the same ItemChanged path
                                // with the code column, so commodity data is loaded before the
                                // synced price overwrites price_new and memp_new.
                                this.dw_2_ItemChanged(sender, js);
                                this.IsAppCall = false;
                                this.dw_2.SetItemDouble(rc, "price_new", ld_price);
                                this.dw_2.SetItemDouble(rc, "memp_new", ld_price);
                            }
                        }
                    }
                    #endregion
                    break;
                case "cost_new":
                    // Text that does not parse as a decimal is rejected before AcceptText, so the
                    // buffer keeps its old value.
                    if (!Decimal.TryParse(e.Data, out ldec_cost))
                    {
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    ldec_cost = Math.Round(ldec_cost, 2);
                    // As with price_new, the new cost comes from e.Data and is rounded to 2
                    // places, while linked costs below are derived at 4 places.
                    if (!this.dw_2.AcceptText()) return; //重要

                    ls_code = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_code == string.Empty) break;

                    #region 自动组装商品进价
                    ls_sql = string.Format("select nature from commodity where code='{0}'", ls_code.Replace("'", "''"));
                    // The nature is read here with GetString. The same two natures pick the
                    // linked-cost query.
                    ls_type = zg.GetString(ls_sql);

                    ls_sql = string.Empty;
                    switch (ls_type)
                    {
                        case "组装商品":
                            ls_message = "该商品为组装商品,是否同步单盒价格?";
                            // Cost shares are kept to 4 decimals, e.g. a pack cost of 10.0000 over
                            // 3 items gives 3.3333 each.
                            ls_sql = String.Format(@"select commodity.code as code,Round({1} / commodity_chi.amount,4) as cost_new from commodity,commodity_chi where commodity.code=commodity_chi.code 
							and commodity_chi.id='{0}' and commodity_chi.amount > 0", ls_code.Replace("'", "''"), ldec_cost.ToString("0.0000")); break;
                        case "单品":
                            ls_message = "该商品存在整件组合资料,是否同步整件价格?";
                            ls_sql = String.Format(@"select commodity_chi.id as code,round({1} * commodity_chi.amount,4) as cost_new from commodity_chi where commodity_chi.code='{0}' and commodity_chi.amount>0
							and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ",
                             ls_code.Replace("'", "''"), ldec_cost.ToString("0.0000")); break;

                    }

                    // lb_continue starts false on each call, and a call enters only one column
                    // branch, so each edit asks at most once.
                    if (ls_sql != string.Empty && !this.IsAppCall)
                    {
                        List<g.xdic> rows = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        foreach (g.xdic r in rows)
                        {
                            // Rows are read through the xdic accessors here, and cost_new is taken
                            // as a decimal directly, without the numeric check used for prices.
                            ls_code = r.GetString("code");
                            if (ls_code == string.Empty) continue;

                            ldec_cost = r.GetDecimal("cost_new");
                            ls_exp = string.Format("code='{0}'", ls_code);
                            rc = this.dw_2.FindRow(ls_exp, 1, this.dw_2.RowCount);
                            if (rc > 0) continue;
                            else
                            {
                                if (!lb_continue)
                                {
                                    if (MessageBox.Show(ls_message, "提示",
                                                   MessageBoxButtons.YesNo,
                                                   MessageBoxIcon.Question,
                                                   MessageBoxDefaultButton.Button1) != DialogResult.Yes) break;
                                    else
                                        lb_continue = true;

                                }

                                rc = this.dw_2.InsertRow(0);
                                // Same guard as for price: the nested ItemChanged for the inserted
                                // code must not cascade into further linked rows.
                                this.IsAppCall = true;
                                this.dw_2.SetItemString(rc, "code", ls_code);
                                Sybase.DataWindow.ItemChangedEventArgs js = new Sybase.DataWindow.ItemChangedEventArgs(rc, "code", ls_code, 4);
                                this.dw_2_ItemChanged(sender, js);
                                this.IsAppCall = false;
                                // Only cost_new is written on linked rows. Their other values stay
                                // as the nested code load left them.
                                this.dw_2.SetItemDecimal(rc, "cost_new", ldec_cost);
                            }
                        }
                    }

                    #endregion

                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            this.ue_refresh();
        }

        public override bool ue_CheckData(Int32 ai_state)
        {
            bool lb_return = false;
            int rc = 0;
            string ls_exp = string.Empty;
            // The base checks run first, and a failure returns false at once. States other than 2
            // return the base result.
            lb_return = base.ue_CheckData(ai_state);
            if (!lb_return) return false;
            switch (ai_state)
            {
                case 2:
                    {
                        // On state 2 any row raising the cost above its old value needs the ADU
                        // permission, otherwise the whole check fails.
                        ls_exp = "cost_new>costprice";
                        // FindRow stops at the first matching row, so one row with costprice 5.00
                        // and cost_new 5.20 is enough to require ADU.
                        rc = this.dw_2.FindRow(ls_exp, 1, this.dw_2.RowCount);
                        if (rc > 0)
                        {
                            if (!uf_pur("ADU"))
                            {
                                System.MsgBox.ShowError("无进价调高权限!");
                                return false;
                            }
                        }
                    }
                    break;
            }
            return lb_return;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            string ls_code = string.Empty;
            List<g.xdic> rows = null;

            string ls_exp = string.Empty;
            string ls_where = string.Empty;
            string ls_id = string.Empty;

            // The action name comes from a string sender or from a Button's text, so the button
            // panel and direct calls share this handler. Any other sender leaves the text empty
            // and goes to the base.
            if (sender is string)
            {
                ls_text = sender as string;
            }
            else if (sender is Button)
            {
                ls_text = (sender as Button).Text;
            }

            switch (ls_text)
            {
                case "成本调整":
                    // dw_temp borrows the tree's DataWindow object, and its syntax becomes the row
                    // layout shown in the multiple-choice dialog.
                    this.dw_temp.DataWindowObject = this.dw_tree.DataWindowObject;
                    dw_temp.Modify("spfw.x=170");//添加生成的标记列
                    ls_exp = this.dw_temp.Describe("DataWindow.Syntax");

                    // Only header rows already retrieved into dw_1 can be candidates.
                    rows = dw_1.ExportJson();
                    //7天内已复核的票据
                    var t_rows = rows.FindAll(row =>
                    {
                        // Only bills verified within the last 7 days are offered; spfw must be YES
                        // except in the commission-rate window, where every verified bill is
                        // listed.
                        return row.GetString("verifier") != string.Empty
                        && row.GetDateTime("ver_date") >= DateTime.Today.AddDays(-7)
                        && (row.GetString("spfw") == "YES" || this.ClassName == "w_bill_adjustcomm");
                    });

                    // An empty candidate list ends the action without any message.
                    if (t_rows == null || t_rows.Count <= 0) return;

                    w_basic_multiple_choose lw_choose = new w_basic_multiple_choose();
                    lw_choose.is_LibraryList = this.is_LibraryList;
                    lw_choose.dataobject = ls_exp;
                    // The dialog receives the candidate rows in Tag and hands back the chosen rows
                    // through Tag.
                    lw_choose.Tag = t_rows;
                    DialogResult lr_dr = lw_choose.ShowDialog();
                    if (lr_dr != DialogResult.OK) return;
                    rows = lw_choose.Tag as List<g.xdic>;
                    if (rows == null || rows.Count <= 0) return;
                    // After the dialog only rows still marked spfw YES are sent, joined with '#'
                    // as the procedure's id list.
                    t_rows = rows.FindAll(row => row.GetString("spfw") == "YES");
                    // Chosen ids A1 and A2 become "A1#A2". If nothing chosen has spfw YES, the
                    // list is empty but is still sent.
                    ls_id = string.Join("#", t_rows.Select(row => row.GetString("id")));

                    ls_where = String.Format("execute up_bill_generate_costadjust '','','','{0}','','SYSTEM'", ls_id.Replace("'", "''"));

                    try
                    {
                        // The procedure returns the generated bill ids as text. An exception shows
                        // its message and stops before any bill is opened.
                        ls_id = zg.GetProcResult(ls_where).Replace("\r\n", "").Replace("\n", "");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("商品校验失败：" + ex.Message);
                        return;
                    }

                    // A result shorter than 5 characters is treated as no bill generated.
                    if (ls_id.Length < 5)
                    {
                        System.MsgBox.ShowWarning("无数据生成!");
                        return;
                    }
                    else
                    {
                        ls_id = "'" + ls_id + "'";
                        // The returned comma list is turned into quoted SQL literals, e.g. a,b
                        // becomes 'a','b', usable both in the IN clause and as verify arguments.
                        ls_id = ls_id.Replace("',", "'").Replace(",", "','").Replace("\r\n", "").Replace("\n", "");
                        if (this.GetWindowConfig("Costadjust_ver", "message", "") == "YES")
                        {
                            // Automatic verification runs once per generated bill, before the
                            // cost-adjustment window opens on the same ids.
                            var ids = ls_id.Split(',').Where(row => row != string.Empty);
                            foreach (var _row in ids)
                            {
                                // The arguments are the corp id, the quoted bill id and the
                                // operator name, and the call runs once per id.
                                ls_where = string.Format("execute up_costadjust_verify '{0}',{1},'{2}'", SYS.corpid, _row, this.op_name);
                                zg.ExecuteProc(ls_where);
                            }
                        }

                        // The same quoted list limits the opened cost-adjustment window to the
                        // bills just generated. It opens after the success message.
                        ls_where = String.Format(" and costadjust_fath.id in ({0}) ", ls_id);
                        System.MsgBox.Show("数据生成成功!");
                        this.OpenChildWindow("w_bill_costadjust", "M", "", ls_where, null, true);
                    }
                    break;
                default: base.RightMenuClicked(sender, e); break;
            }
        }

        /// <summary>
        /// Any cfg passed by the caller is replaced, so every call checks the same nature list.
        /// </summary>
        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            // Only these natures are accepted on a price-adjustment bill.
            cfg = new g.xdic("nature", "单品,联营号,联营单品,散货,组装商品,散货进货码,产成品,生鲜成品,捆绑商品,服装商品");
            return base.VerifyCommodityInfo(rs, cfg, as_change);
        }
    }

    /// <summary>
    /// Reuses the whole cost-adjustment form. The base's ClassName checks give it rate wording, its
    /// own fd_costprice lookup and the branch defaults on new bills.
    /// </summary>
    class w_bill_adjustrate : w_bill_jjtz
    {
        public w_bill_adjustrate()
        {
            g.xdic dic = this.appconfig[this.ClassName] as g.xdic;
            // Adds a jyfs entry listing 联营 and 租赁, the same two modes the header query filter uses
            // below.
            dic["jyfs"] = "联营,租赁";
        }

        public override void ue_initializtion()
        {
            string ls_where = string.Empty;
            base.ue_initializtion();
            // A rate-specific verify procedure replaces up_adjustcost_verify, and a treasurer
            // procedure is set where the base leaves none.
            this.is_verify_proc = "up_adjustrate_verify";
            this.is_treasurer_proc = "up_adjustcost_treasurer";
            // The rate window lists only bills whose provider is joint-operation or leasing.
            ls_where = " and exists(select 1 from provider where provider.jyfs in ('联营','租赁') and provider.code=adjust_fath.provider) ";
            // Appended after the base initialisation, so the condition extends whatever
            // dw_1.is_sql holds at that point.
            dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, ls_where);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Headers are forced to rate wording after load, since this window always adjusts
            // rates.
            dw_2.Modify("costprice_t.text='原扣率'");
            dw_2.Modify("cost_new_t.text='新扣率'");
            // The header's bill name text is also changed so the printed and shown title names a
            // rate adjustment.
            dw_1.Modify("t_billname.text='联营商品扣率调整单'");
        }
    }
}
