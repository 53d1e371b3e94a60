/*
 * Edits an online-store product setting bill. When a detail line's code changes, it is prefilled
 * with this organ's month-to-date summed sales amount and the latest online price and member price
 * from earlier bills of the same type. Detail edits need a header with a non-empty id and refresh
 * the window afterwards. Window settings decide whether the new price columns are reachable by tab
 * and whether new lines start with status '0'. The window also adds an online-store menu entry
 * and, through SetExtFunc, a callback that appends two rows to the nature dropdown.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using Sybase.DataWindow;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    internal class w_bill_eshopcomm : w_bill_adjust
    {

        /// <summary>
        /// Registers the price mode (sync offline prices or independent online pricing, default
        /// independent), the specials mode (default runs specials) and a remark. Options use the
        /// text-tab-value format, separated by '/'.
        /// </summary>
        public w_bill_eshopcomm()
        {
            List<xdic> list = new List<xdic> {
                new xdic { { 
                    "code", "eShopPriceMode" }, { 
                    "title", "网上商城价格模式" }, { 
                    "type", "listbox" }, { 
                    "value", "同步线下价格模式\t同步线下价格模式/线上商品独立定价\t线上商品独立定价" }, { 
                    "default", "线上商品独立定价" }, { 
                    "tips", "" }
                 },
                new xdic { { 
                    "code", "eShopSpecMode" }, { 
                    "title", "网上商城默认特价" }, { 
                    "type", "listbox" }, { 
                    "value", "网上商城执行特价\t网上商城执行特价/网上商城不执行特价\t网上商城不执行特价" }, { 
                    "default", "网上商城执行特价" }, { 
                    "tips", "" }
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
        }

        /// <summary>
        /// While CenterID is non-empty, header buttons do nothing.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            if (CenterID != string.Empty)
            {
                return;
            }
            base.dw_1_ButtonClicked(sender, e);
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_id;
            string ls_code;
            string ls_amount;
            // With no current header row the edit is rejected silently. A header without an id
            // prompts the user to create the bill first, then rejects.
            if (this.dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
            }
            else
            {
                string ls_sql;
                ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
                if (ls_id == string.Empty)
                {
                    MessageBox.Show("请先新增票据!");
                    e.Action = ItemChangedAction.Reject;
                }
                else
                {
                    switch (e.ColumnName)
                    {
                        case "code":
                            // The base handler resolves the code first; if it rejects, the method
                            // returns before any prefill or refresh. memp_new and cost_new are
                            // cleared so values from a previous product do not remain. An empty
                            // code stops here.
                            base.dw_2_ItemChanged(sender, e);
                            if (e.Action != ItemChangedAction.Reject)
                            {
                                ls_code = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
                                this.dw_2.SetItemNull(e.RowNumber, "memp_new");
                                this.dw_2.SetItemNull(e.RowNumber, "cost_new");
                                if (ls_code == string.Empty)
                                {
                                    return;
                                }
                                // Sums account amounts for this code and organ from the first day
                                // of the current month up to now, counting only 销售 and 销售退货
                                // entries. A null or non-numeric result leaves amount unchanged.
                                ls_sql = string.Format("select sum(amount) from account where code='{0}' and busdate>=date_format(now(),'%Y-%m-01') and busdate<now() and organ='{1}' and resume in ('销售','销售退货')", SqlText(ls_code), SqlText(SYS.organ_code));
                                ls_amount = zg.GetString(ls_sql);
                                if (base_function.IsNumber(ls_amount))
                                {
                                    this.dw_2.SetItemDecimal(e.RowNumber, "amount", decimal.Parse(ls_amount));
                                }
                                // Takes the newest salefq_info row, by highest nd, for this code
                                // from earlier online-store setting bills. A positive price sets
                                // both bprice_old and price_new, and a positive memprice sets
                                // memp_new. Zero, negative or no row leaves these as they are, so
                                // memp_new stays null.
                                ls_sql = string.Format("select price,memprice from salefq_info where code='{0}' and bill_type='网上商城商品设置' order by nd desc limit 1", SqlText(ls_code));
                                xdic priceRow = (zg.GetSQLJSon(ls_sql) as List<xdic>).FirstOrDefault<xdic>();
                                if (priceRow != null)
                                {
                                    if (priceRow.GetDecimal("price") > 0.0M)
                                    {
                                        this.dw_2.SetItemDecimal(e.RowNumber, "bprice_old", priceRow.GetDecimal("price"));
                                        this.dw_2.SetItemDecimal(e.RowNumber, "price_new", priceRow.GetDecimal("price"));
                                    }
                                    if (priceRow.GetDecimal("memprice") > 0.0M)
                                    {
                                        this.dw_2.SetItemDecimal(e.RowNumber, "memp_new", priceRow.GetDecimal("memprice"));
                                    }
                                }
                                break;
                            }
                            return;

                        default:
                            base.dw_2_ItemChanged(sender, e);
                            break;
                    }
                    // Reached after a successful code edit or after the base handles any other
                    // column.
                    this.ue_refresh();
                }
            }
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling backslashes and single
        /// quotes, e.g. x'y becomes x''y and a\b becomes a\\b. Null is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel panel = CreateHButtonPanel("引入商品,批量设置", 3, 0);
            splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            panel.Location = new Point(10, 25);
        }

        public override void ue_initializtion()
        {
            string ls_mode = string.Empty;
            this.is_bill_code = "bill_054";
            this.is_bill_type = "网上商城商品设置";
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_eshopcomm_verify";
            this.is_treasurer_proc = "up_eshopcomm_treasurer";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            base.is_MenuItems = base.is_MenuItems + ",m_stop,";
            this.dw_1.DataWindowObject = "dw_bill_eshopcomm_fath";
            this.dw_2.DataWindowObject = "dw_bill_eshopcomm_chi";
            this.dw_3.DataWindowObject = "dw_bill_eshopcomm_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_eshopcomm_fath_tree";
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            this.dw_1.InsertRow(0);
            ls_mode = this.GetWindowConfig("", "eShopPriceMode", "message", "");
            // Any price mode other than independent online pricing, including an unset one, sets
            // tab order 0 on price_new and memp_new, so the cursor skips them.
            if ((ls_mode != "线上商品独立定价") || (ls_mode == "同步线下价格模式"))
            {
                this.dw_2.Modify("price_new.tabsequence=0");
                this.dw_2.Modify("memp_new.tabsequence=0");
            }
            ls_mode = this.GetWindowConfig("", "eshopspecmode", "message", "");
            // When specials are switched off, new detail rows start with status '0'.
            if (ls_mode == "网上商城不执行特价")
            {
                this.dw_2.Modify("status.initial='0'");
            }
        }

        /// <summary>
        /// Appends the m_eshopset item to the list the base builds for this menu.
        /// </summary>
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> list = null;
            list = base.CreateMenuList(as_menu);
            xdic item = new xdic {
                { 
                    "name", "m_eshopset" }, { 
                    "title", "网上商城设置" }
             };
            list.Add(item);
            return list;
        }

        /// <summary>
        /// Callback registered by SetExtFunc. The sender is an object array whose first element is
        /// the target DataWindow. If it has a nature dropdown, two rows are appended, each with the
        /// same text in code and name. Returns null in every case.
        /// </summary>
        private object oFunc(object sender, object obj1)
        {
            DataWindowChild child;
            int li_row;
            n_dwobject dw;
            object[] objArray = sender as object[];
            dw = objArray[0] as n_dwobject;
            if (dw == null)
            {
                return null;
            }
            if ((child = dw.GetChild("nature")) != null)
            {
                li_row = child.InsertRow(0);
                child.SetItemString(li_row, "code", "未上架商品");
                child.SetItemString(li_row, "name", "未上架商品");
                li_row = child.InsertRow(0);
                child.SetItemString(li_row, "code", "已下架商品");
                child.SetItemString(li_row, "name", "已下架商品");
            }
            return null;
        }

        public override void SetExtFunc(object sender, object obj)
        {
            (sender as wpfc_w_master).oFunc = new Func<object, object, object>(this.oFunc);
        }

        /// <summary>
        /// Dispatches on the clicked item's text. A sender that is not a ToolStripMenuItem gives
        /// empty text, and any text not listed goes to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_menu = string.Empty;
            if (sender is ToolStripMenuItem)
            {
                ls_menu = (sender as ToolStripMenuItem).Text;
            }
            switch (ls_menu)
            {
                case "网上商城设置x":
                    break;

                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
