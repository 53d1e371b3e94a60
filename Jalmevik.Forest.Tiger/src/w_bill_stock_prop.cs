/*
 * Sets up an entry form for a stock-property bill, built on the adjust bill, that records new
 * stock limits for products at the selected organ. A search-products button panel is added to the
 * layout, the header is wired to share rows with the tree and footer, and each new bill is stamped
 * with the current organ. When a product code is entered in the detail grid, the product's current
 * limits are fetched from sell_data and copied into the row's old and new columns. Every detail
 * edit is rejected until the header has an organ, and header button clicks are ignored when
 * CenterID is set.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Windows.Forms;
	using g;
	using Jalmevik;
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

	internal class w_bill_stock_prop : w_bill_adjust {
		public w_bill_stock_prop()
			: base() {
            // Drops the cancel item from this window's menu.
            this.RemoveMenuItems += ",m_cancel,";
		}
        public override void SetFormLayout() {
            base.SetFormLayout();
            // The "检索商品" button panel is placed at (10, 25) in the lower pane and brought to the
            // front so other controls there do not cover it.
            Panel panel = CreateHButtonPanel("检索商品", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            panel.Location = new System.Drawing.Point(10, 25);
        }
        public override void ue_initializtion() {
            this.is_bill_code = "bill_070";
            this.is_bill_type = "商品常备属性设置单";
            // Substring throws if the organ code is shorter than 2 characters.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_stock_set_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // The verify procedure is set again after the base call, together with the cancel and
            // treasurer procedures, so these are the values in effect once setup ends.
            this.is_verify_proc = "up_stock_set_verify";
            this.is_cancel_proc = "up_stock_set_rollback";
            this.is_treasurer_proc = "up_stock_set_treasurer";
            dw_1.DataWindowObject = "dw_bill_stock_prop_fath";
            dw_2.DataWindowObject = "dw_bill_stock_prop_chi";
            dw_3.DataWindowObject = "dw_bill_stock_prop_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_stock_prop_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);

        }
        public override bool ue_addtive() {
            bool ret = false;
            ret = base.ue_addtive();
            if (ret) {
                // A new bill belongs to the current organ, and moreitem holds that code wrapped in
                // commas, e.g. "S01" becomes ",S01,".
                dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
                dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
            }
            return ret;
        }
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e) {
            int job;
            DataWindowChild l_dwc;
            DataWindowChild l_dwc1;
            List<String> ls_items = new List<String>();
            String ls_child = string.Empty;
            switch (e.ColumnName) {
                case "provider":
                    l_dwc = dw_1.GetChild(e.ColumnName);
                    // An unknown provider code is rejected and the previous value is kept.
                    job = l_dwc.FindRow("code='" + e.Data + "'", 1, l_dwc.RowCount);
                    if (job <= 0) {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    l_dwc1 = dw_1.GetChild("contractid");
                    // The contract dropdown is narrowed to this provider, and the header takes the
                    // id of its last row, or an empty string when the provider has none.
                    l_dwc1.SetFilter("provider='" + e.Data + "'");
                    l_dwc1.Filter();
                    if (l_dwc1.RowCount > 0) ls_child = l_dwc1.GetItemString(l_dwc1.RowCount, "id");
                    dw_1.SetItemString(e.RowNumber,"contractid",ls_child);
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e) {
            String ls_data = string.Empty;
            String ls_sql = string.Empty;
            String ls_code = string.Empty;
            String ls_organ = string.Empty;
            double min_stock = 0;
            double max_stock = 0;
            double coefficient = 0;
            // The organ comes from the header's current row, and any detail edit, whichever column
            // it is, is rejected while the organ is empty.
            ls_organ = dw_1.IsItemNull( dw_1.il_CurrentRow,"organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"organ");
            if( ls_organ == string.Empty) {
                MsgBox.ShowError("请先选择设置门店!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName) {
                case "code":
                    // The base handler processes the code first, and a rejection there stops this
                    // lookup.
                    base.dw_2_ItemChanged(sender,e);
                    if( e.Action == ItemChangedAction.Reject) return;
                    ls_code = dw_2.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_2.GetItemString(e.RowNumber,"code");
                    // Picks one sell_data row for the code, preferring the header's organ, then
                    // ordering by organ and depart; e.g. with rows for S01 and S02 and organ S02,
                    // the S02 row wins.
                    ls_sql = string.Format(@"select min_stock,max_stock,coefficient,mast_stock from sell_data 
							where code='{0}' order by (case when sell_data.organ='{1}' then 0 else 1 end),sell_data.organ,sell_data.depart limit 1", ls_code.Replace("\\", "\\\\").Replace("'", "''"), ls_organ.Replace("'", "''"));
                    List<xdic> childjson = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    if (childjson.Count > 0) {
                        xdic item = childjson[0];
                        min_stock = item.GetDouble("min_stock");
                        max_stock = item.GetDouble("max_stock");
                        coefficient = item.GetDouble("coefficient");
                        // Stores the current minimum, maximum and coefficient as old values and
                        // seeds the new price columns from min_stock and max_stock.
                        dw_2.SetItemDouble(e.RowNumber, "min_stock_old", min_stock);
                        dw_2.SetItemDouble(e.RowNumber, "max_stock_old", max_stock);
                        dw_2.SetItemDouble(e.RowNumber, "coefficient_old", coefficient);
                        dw_2.SetItemDouble(e.RowNumber, "bprice_old", min_stock);
                        dw_2.SetItemDouble(e.RowNumber, "price_new", min_stock);
                        dw_2.SetItemDouble(e.RowNumber, "bprice_new", max_stock);
                        dw_2.SetItemDouble(e.RowNumber, "memp_new", max_stock);
                        // A mast_stock of 1 shows as "是"; any other value shows as "否".
                        dw_2.SetItemString(e.RowNumber, "state", item.GetInt32("mast_stock") == 1 ? "是" : "否");
                    } else {
                        // With no sell_data row, only the four price columns are zeroed; the
                        // old-value and state columns keep what they had.
                        dw_2.SetItemDouble(e.RowNumber, "bprice_old", 0);
                        dw_2.SetItemDouble(e.RowNumber, "bprice_new", 0);
                        dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                        dw_2.SetItemDouble(e.RowNumber, "memp_new", 0);
                    }
                    // Returns rather than breaking, so the base handler is not called again for
                    // this code change.
                    return;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e) {
            // Whenever CenterID is non-empty, header button clicks do nothing at all.
            if (this.CenterID != string.Empty) return;
            base.dw_1_ButtonClicked(sender,e);
        }
	}
}
