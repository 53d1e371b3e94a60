/*
 * Edits self-run discount promotion bills (adjust_fath/adjust_chi) on top of the price-adjustment
 * bill window. Initialisation points the header, footer and tree windows at one shared data set,
 * and a new bill gets its organ list and a seven-day period. When a detail code is entered,
 * dw_2_ItemChanged resets the new prices and looks up the cheapest active special cost and its
 * provider. When a new price is entered, it checks the price against cost under the "FV" right,
 * then offers to add linked pack or component items at a derived price. For each added item it
 * calls itself with IsAppCall set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 单据单据录入
    /// </summary>
    class w_bill_commagio : w_bill_adjust
    {
        public w_bill_commagio() : base() { }

        /// <summary>
        /// 设置窗口布局，如按钮，菜单，客户化自动设置窗体界面
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            //添加按钮控件、右键菜单项(按钮名称,菜单权限项)
            Panel panel1 = CreateHButtonPanel("检索商品,批量设置", 3, 0);
            splitContainer1.Panel2.Controls.Add(panel1);
            panel1.BringToFront();
            panel1.Location = new System.Drawing.Point(10, 25);
        }

        /// <summary>
        /// 加载窗口后的初始化设置
        /// </summary>
        public override void ue_initializtion()
        {
            //读出单据信息
            is_bill_code = "bill_141";
            is_bill_type = "商品自主打折促销";
            // This throws unless organ_code has at least 2 characters; a shorter bill_141
            // "message" config is taken whole.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            //单据表与单据窗口
            is_verify_proc = "up_agio_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // The menu additions go after the base initialisation, so they extend whatever list it
            // leaves in is_MenuItems.
            is_MenuItems = is_MenuItems + ",m_stop,m_postpone,";
            is_treasurer_proc = "up_agio_treasurer";
            dw_1.DataWindowObject = "dw_bill_commagio_fath";
            dw_2.DataWindowObject = "dw_bill_commagio_chi";
            dw_3.DataWindowObject = "dw_bill_commagio_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_commagio_fath_tree";
            // dw_tree and dw_3 share dw_1's rows, so the header, the tree list and the footer all
            // show the same bill data. The row inserted next appears in all three.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
        }

        public override bool ue_addtive()
        {
            string ls_organ = string.Empty;
            if (base.ue_addtive())
            {
                ls_organ = UserInfo.GetString("organ");
                // Takes the user's organ. If that is empty and the organ record has a centerid, it
                // takes the organ list instead.
                if ((OrganInfo.GetString("centerid") != string.Empty) && (ls_organ == string.Empty))
                    ls_organ = OrganInfo.GetString("OrganList");
                // Wraps the list in commas and collapses doubled ones: "A,B" becomes ",A,B," and
                // ",A" becomes ",A,". An empty list stays empty.
                if (ls_organ != string.Empty) ls_organ = ("," + ls_organ + ",").Replace(",,", ",");
                dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_organ);
                dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", System.DateTime.Today);
                // The promotion period defaults to today through seven days later.
                dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", System.DateTime.Today.AddDays(7));
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查数据
        /// </summary>
        public override bool ue_CheckData(int ai_state)
        {
            int ln_find = 0;
            switch (ai_state)
            {
                case 2:
                    // In state 2, warns if any detail row has MINAMOU_BUY above 0. Cancelling
                    // scrolls to the first such row and fails the check. Other states go to the
                    // base check.
                    ln_find = dw_2.FindRow("MINAMOU_BUY>0", 1, dw_2.RowCount);
                    if (ln_find > 0)
                    {
                        if (MessageBox.Show("单据录入了最低购买，请确定继续？","提示",
                            MessageBoxButtons.OKCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)!=DialogResult.OK)
                        {
                            dw_2.ScrollToRow(ln_find);
                            return false;
                        }
                    }
                    break;
                default:
                    return base.ue_CheckData(ai_state);
            }
            return true;
        }

        /// <summary>
        /// 单身行数据更改事件
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DateTime ldt_start = new DateTime(1900, 1, 1), ldt_end = new DateTime(1900, 1, 1);
            string ls_sql = string.Empty, ls_code = string.Empty, ls_find = string.Empty, ls_provider = string.Empty, ls_value = string.Empty ;
            double ld_price = 0, ld_cost = 0, ld_costmin = 0;
            string ls_braid = string.Empty, ls_message = string.Empty;
            int ln_find = 0;
            bool ib_change = false;

            // Rejects detail edits until a header row exists and the bill has an id.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject; return;
            }
            ls_braid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_braid == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject; return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    base.dw_2_ItemChanged(sender, e);
                    // The base handler fills in the commodity first. If it rejected the code,
                    // nothing below runs, and ue_refresh is skipped too.
                    if (e.Action == ItemChangedAction.Reject) return;
                    //调价品种，调价开始与结束日期
                    ldt_start = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                    // A null startdate becomes 1901 and a null enddate becomes 1900. A missing
                    // enddate with a missing startdate therefore fails the end >= start test and
                    // skips the special-cost lookup.
                    ldt_end = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                    // Rejects the typed text while letting focus move on, so the row keeps the
                    // values written by code here and by the base.
                    e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", ls_braid);
                    dw_2.AcceptText();
                    double ld_memp_save = dw_2.GetItemDouble(e.RowNumber, "price_old");
                    // Clears the new price to 0 and the new member price to null, so each newly
                    // entered code starts without a promotional price.
                    dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                    ld_memp_save = dw_2.GetItemDouble(e.RowNumber, "memp_old");
                    dw_2.SetItemNull(e.RowNumber, "memp_new");
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ldt_end >= ldt_start && ls_code != string.Empty)
                    {
                        // Picks the single lowest positive special cost for this code and the
                        // login organ. It must start within five days from now, not have ended
                        // before today, and have enddate ≥ startdate.
                        ls_sql = string.Format("select provider ,spec_costprice from specicost_info \r\n\t\t\t\t\t\t\twhere startdate<=date_add(now(),interval 5 day) \r\n\t\t\t\t\t\t\t\tand enddate>=date_format(now(),'%Y-%m-%d') \r\n\t\t\t\t\t\t\t\tand enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", SqlText(ls_code), SYS.organ_code);
                        List<g.xdic> rs = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        if (rs.Count > 0)
                        {
                            ls_provider = ForestJson.GetItem(rs[0], "provider");
                            // Provider and cost are written only when a provider is present. When
                            // no row is found, cost_new is cleared.
                            if (ls_provider != string.Empty)
                            {
                                dw_2.SetItemString(e.RowNumber, "provider", ls_provider);
                                ld_cost = ForestJson.GetItemDouble(rs[0], "spec_costprice");
                                dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_cost);
                            }
                        }
                        else
                        {
                            dw_2.SetItemNull(e.RowNumber, "cost_new");
                        }
                    }
                    break;
                case "price_new":
                    // The entered price is rounded to 2 decimals before comparing. Non-numeric
                    // input is rejected.
                    if (!double.TryParse(e.Data, out ld_price))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Rounds to two decimals, so 3.456 compares as 3.46.
                    ld_price = Math.Round(ld_price, 2);
                    if (!dw_2.AcceptText()) return;
                    dw_2.SetItemDouble(e.RowNumber, "memp_new", 0);
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_code == string.Empty) break;
                    ld_costmin = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
                    // If the row's costprice exceeds the new price, the user needs right "FV" and
                    // must confirm. The stock-cost check below runs only when costprice does not
                    // exceed it.
                    if (ld_costmin > ld_price)
                    {
                        if (!uf_pur("FV"))
                        {
                            MsgBox.ShowError("新售价低于商品进价,你无负毛利变价权限!");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        if (MessageBox.Show("新售价低于商品进价,是否继续?", "提示",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }
                    else
                    {
                        // Branch-wide weighted average stock cost. For example, cost 100 on 10
                        // units plus cost 50 on 10 units gives 150 / 20 = 7.5. The HAVING clause
                        // returns nothing when total stock is not positive, and then no check
                        // applies.
                        ls_sql = string.Format("select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart \r\n\t\t\t\t\t\t\twhere cur_stock.code='{0}' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='{1}' having sum(cur_stock.amount)>0 ", SqlText(ls_code), SYS.organ_code);
                        ls_find = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                        if (ls_find != string.Empty && base_function.IsNumber(ls_find))
                        {
                            ld_cost = double.Parse(ls_find);
                            if (ld_cost > ld_price)
                            {
                                if (!uf_pur("FV"))
                                {
                                    MsgBox.ShowError("新售价低于库存成本,你无负毛利变价权限!");
                                    e.Action = ItemChangedAction.Reject;
                                    return;
                                }
                                if (MessageBox.Show("新售价低于库存成本,是否继续?", "提示",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                                {
                                    e.Action = ItemChangedAction.Reject;
                                    return;
                                }
                            }
                        }
                    }
                    ls_sql = string.Format("select nature from commodity where code='{0}'", SqlText(ls_code));
                    ls_provider = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    ls_sql = string.Empty;
                    switch (ls_provider)
                    {
                        case "组装商品":
                            ls_find = "该商品为组装商品,是否同步单盒价格?";
                            // Assembled item: each component listed under this code is priced at
                            // the new price divided by its amount, rounded to one decimal. For
                            // example, 12.00 over 12 gives 1.0.
                            ls_sql = string.Format("select commodity.code as code,Round({1} / commodity_chi.amount,1) as price from commodity,commodity_chi where commodity.code=commodity_chi.code and commodity_chi.id='{0}' and commodity_chi.amount > 0", SqlText(ls_code), ld_price.ToString("0.00"));
                            break;
                        case "单品":
                            ls_find = "该商品存在整件组合资料,是否同步整件价格?";
                            // Single item: each pack in normal state that contains this code is
                            // priced at the new price times the pack amount, rounded to one
                            // decimal. For example, 2.50 × 6 gives 15.0.
                            ls_sql = string.Format("select commodity_chi.id as code,round({1} * commodity_chi.amount,1) as price from commodity_chi where commodity_chi.code='{0}' and commodity_chi.amount>0 and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ", SqlText(ls_code), ld_price.ToString("0.00"));
                            break;
                    }
                    // Skipped while IsAppCall is set, so the rows added below do not start another
                    // round of linked items.
                    if (ls_sql != string.Empty && !IsAppCall)
                    {
                        List<g.xdic> rs = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        foreach (g.xdic vob in rs)
                        {
                            ls_code = ForestJson.GetItem(vob, "code");
                            ls_value = ForestJson.GetItem(vob, "price");
                            if (ls_code == string.Empty) continue;
                            if (!(base_function.IsNumber(ls_value))) continue;
                            ld_price = double.Parse(ls_value);
                            ls_message = string.Format("code='{0}'", ls_code);
                            ln_find = dw_2.FindRow(ls_message, 1, dw_2.RowCount);
                            // Items already on the bill are left as they are.
                            if (ln_find > 0) continue;
                            if (!ib_change)
                            {
                                // Asks only once per edit. Answering No stops adding the remaining
                                // linked items.
                                if (MessageBox.Show(ls_find, "提示",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) break;
                                ib_change = true;
                            }
                            ln_find = dw_2.InsertRow(0);
                            IsAppCall = true;
                            dw_2.SetItemString(ln_find, "code", ls_code);
                            ItemChangedEventArgs e1 = new ItemChangedEventArgs(ln_find, "code", ls_code, 4);
                            // Runs the "code" branch for the new row, which also resets its
                            // prices. price_new and memp_new are therefore set only after this
                            // call returns.
                            dw_2_ItemChanged(sender, e1);
                            IsAppCall = false;
                            dw_2.SetItemDouble(ln_find, "price_new", ld_price);//新变价
                            dw_2.SetItemDouble(ln_find, "memp_new", ld_price);//新会员价
                        }
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Refreshes after every path that did not return early, including the default branch.
            ue_refresh();
        }

        /// <summary>
        /// SQL字符串内的单引号转义
        /// </summary>
        private static string SqlText(string as_value)
        {
            return as_value == null ? as_value : as_value.Replace("'", "''");
        }

        /// <summary>
        /// 窗口个性化代码
        /// </summary>
        public override void ue_DataWindowButtonClicked()
        {
            // Delegates with "organ" as the column the button applies to.
            ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// 设置检索单据时哪些栏位使用下拉列表、日期选择等方式
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            // Maps query field names to the lookup type they use: "type" uses "vip_type" and
            // "moreitem" uses the organ picker. All other names are returned as given.
            switch (as_name)
            {
                case "type": as_name = "vip_type"; break;
                case "moreitem": as_name = "organ"; break;
            }
            return as_name;
        }
    }
}
