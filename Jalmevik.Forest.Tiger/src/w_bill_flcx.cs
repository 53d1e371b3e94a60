/*
 * Configures the rebate-promotion bill on the adjust-bill window, using adjust_fath, adjust_chi
 * and up_flcx_verify, with a title built from the store code and a configured message. A new bill
 * is valid from today for 1080 days and, under a center, carries the store code in moreitem.
 * Entering a line's code lets the base handler resolve the goods. The line is then priced from the
 * best pop_info promotion, and provider and cost come from the cheapest current specicost_info
 * row. Check state 2 asks before accepting lines whose minimum purchase is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

using g;    //引用公共函数

namespace Jalmevik.Forest.Tiger
{
    class w_bill_flcx : w_bill_adjust
    {
        public w_bill_flcx()//构造函数
        {
        }

        /// <summary>
        /// Names are set before base.ue_initializtion and the DataWindow objects after it. dw_tree
        /// and dw_3 share dw_1's buffer, so the appended empty row shows in all three.
        /// </summary>
        public override void ue_initializtion()
        {
            is_bill_code = "bill_059";
            is_bill_type = "商品返利促销单";
            // Title is the store code without its first two characters plus the first two
            // characters of the configured message; Substring throws if the store code is too
            // short, and a shorter message is taken whole.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_flcx_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_flcx_fath";
            dw_2.DataWindowObject = "dw_bill_flcx_chi";
            dw_3.DataWindowObject = "dw_bill_flcx_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_flcx_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
        }

        //新增时数据项初始化
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;
            // Under a center, the store code is wrapped in commas; for example, S01 gives ,S01,.
            if (CenterID != string.Empty)
                dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");

            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // The bill runs 1080 days from today, just under three years.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(1080));
            
            return true;
        }

        //返利促销检查最低购买
        public override bool ue_CheckData(int ai_state)
        {
            int li_find = 0;    //查找行
            // Only state 2 is checked here; other states go to the base check. If the user does
            // not confirm, the grid scrolls to the first line with amount 0 and the check fails.
            switch (ai_state)
            {
                case 2:
                    li_find = dw_2.FindRow("amount=0", 1, dw_2.RowCount);
                    if (li_find > 0)
                    {
                        if (MessageBox.Show("单据未录入了最低购买，请确定继续？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
                        {
                            dw_2.ScrollToRow(li_find);
                            return false;
                        }
                    }
                    break;
                default:
                    return base.ue_CheckData(ai_state);
            }
            return true;
        }

        //商品,取成本价等
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DateTime ldt_start = new DateTime(1900, 1, 1);
            DateTime ldt_end = new DateTime(1900, 1, 1);
            string ls_forgroup1 = string.Empty, ls_forgroup2 = string.Empty;
            string ls_sql = string.Empty;
            string ls_provider = string.Empty;
            double ld_forgroup1 = 0;
            string ls_temp = string.Empty;
            string ls_code = string.Empty;
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    // The base resolves the goods first; if it rejects the code, nothing else is
                    // filled.
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action == ItemChangedAction.Reject) return;
                    // A null end date defaults to earlier than a null start's default, so with
                    // both null the provider lookup below is skipped.
                    ldt_start = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                    ldt_end = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                    // The typed entry is rejected but focus may leave the cell; the values below
                    // are written directly with SetItem and AcceptText.
                    e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", ls_id);
                    dw_2.AcceptText();
                    double ld_price = dw_2.GetItemDouble(e.RowNumber, "price_old");
                    ld_price = dw_2.GetItemDouble(e.RowNumber, "memp_old");
                    // ld_price now holds the old member price, which also becomes price_new when
                    // no promotion is found.
                    dw_2.SetItemDouble(e.RowNumber, "memp_new", ld_price);
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    // One promotion is taken for the code. Rows already started sort before future
                    // ones, and then the lowest special price wins.
                    ls_sql = string.Format("select spec_price,minamou_buy from pop_info where code='{0}' and bill_type='商品返利促销' and enddate>=startdate\r\n\t\t\t\t\t\torder by (case when startdate<=date_format(now(),'%Y-%m-%d') then 0 else 1 end),spec_price asc limit 1; ", EscapeSqlText(ls_code));
                    ls_provider = zg.GetSQLResult(ls_sql);
                    // Only a non-empty result that IsNumber accepts is used. Cell 1 becomes
                    // price_new. Cell 2, with line breaks removed, becomes amount, the value
                    // ue_CheckData tests for 0.
                    if (ls_provider != string.Empty && base_function.IsNumber(ls_provider))
                    {
                        ls_temp = base_function.GetCellFromString(ls_provider, 1, 1);
                        dw_2.SetItemDouble(e.RowNumber, "price_new", Double.Parse(ls_temp));
                        ls_temp = base_function.GetCellFromString(ls_provider, 1, 2).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
                        dw_2.SetItemDouble(e.RowNumber, "amount", Double.Parse(ls_temp));
                    }
                    else
                    {
                        dw_2.SetItemDouble(e.RowNumber, "price_new", ld_price);
                    }
                    //没有录入ERP供应商的,寻找最有供应商
                    if (ldt_end >= ldt_start && ls_code!=string.Empty)
                    {
                        // Runs only when the end is not before the start and a code exists. It
                        // picks this store's cheapest positive special cost among rows starting
                        // within five days and ending today or later.
                        ls_sql = string.Format("select provider ,spec_costprice from specicost_info \r\n\t\t\t\t\t\t\twhere startdate<=date_add(now(),interval 5 day) \r\n\t\t\t\t\t\t\t\tand enddate>=date_format(now(),'%Y-%m-%d') \r\n\t\t\t\t\t\t\t\tand enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", EscapeSqlText(ls_code), EscapeSqlText(SYS.organ_code));
                        List<g.xdic> items = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        if (items.Count>0)
                        {
                            ls_provider = ForestJson.GetItem(items[0], "provider");
                            // An empty provider leaves provider and cost_new unchanged.
                            if (ls_provider != string.Empty)
                            {
                                dw_2.SetItemString(e.RowNumber, "provider", ls_provider);
                                ld_forgroup1 = ForestJson.GetItemDouble(items[0], "spec_costprice");
                                dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_forgroup1);
                            }
                        }
                    }

                    break;
                case "memp_new":
                    // Empty or non-numeric input is rejected.
                    if (!Double.TryParse(e.Data, out ld_price))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    dw_2.SetItemDouble(e.RowNumber, "bprice_new", ld_price);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            ue_refresh();
        }

        public override void ue_DataWindowButtonClicked()
        {
            base.ue_DataWindowButtonClicked("organ");
        }

        //field 为当前点击列的名称，可以通过对此参数的判断获取不同的基础资料数据，并返回
        //例如：客户类型，有时需要通过供应商获取，有时需要通过职员获取，可以通过此参数进行判断获取相应的基础资料数据。
        public override string GetButtonClickType(string as_name)
        {
            // type and vip_type both map to vip_type, and moreitem maps to organ. Any other column
            // name is returned unchanged.
            string ls_name = as_name;
            switch (ls_name)
            {
                case "type":
                case "vip_type":
                    ls_name = "vip_type";
                    break;
                case "moreitem":
                    ls_name = "organ";
                    break;
            }
            return ls_name;
        }

        /// <summary>
        /// Doubles backslashes and single quotes for a quoted SQL literal; null becomes an empty
        /// string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
