#region GENERATE VARIABLE
//-------------------------------
//dcm_tot
//dd_date
//dd_date_end
//dw_1
//dw_2
//dw_3
//dw_chi
//dw_fath
//dw_fath_foot
//dw_file
//dw_image
//dw_main
//dw_tab
//dw_tree
//em_amount_tot
//em_coupon_tot
//em_deposit
//em_discount_tot
//em_gift_tot
//em_goodscount_tot
//em_orderamount
//em_original_tot
//em_original_tot1
//em_select_amount
//em_select_goodscount
//em_select_tot
//em_tot_agio
//em_total_amount
//em_total_tot
//ole_scan
//splitContainer1
//splitContainer2
//splitContainer3
//tab_sum
//tabpage_detail
//tabpage_image
//tabpage_main
//-------------------------------
#endregion

#region NAME SPACE
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;




#endregion

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_bill_thk.
	/// </summary>
	internal class w_bill_thk : w_bill_adjust
	{
		/// <summary>
		/// Replaces the "ApplicationConfig" list under this class's appconfig entry with two
		/// settings: an "AutoTre" auto-review checkbox that defaults to NO, and a free-text
		/// "remark" field. The entry for ClassName must already exist as an xdic, or the indexer is
		/// called on null.
		/// </summary>
		public w_bill_thk()
		{
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = new List<xdic>{
					new xdic{{"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},{"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}},
					new xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}}};
		}
        /// <summary>
        /// Identity fields such as bill code, procedures and tables are set before
        /// base.ue_initializtion so the base can use them. The treasurer procedure, menu items and
        /// DataWindow objects are set after it, so they override anything the base assigns.
        /// </summary>
        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_248";
            this.is_bill_type = "会员提货设置";
            // The title is the organ code from its third character on, followed by the first two
            // characters of the configured bill message. For example, organ "0105" and message
            // "AB…" give "05AB". Substring throws if the organ code is shorter than 2.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_thk_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_bill_thk_query";

            base.ue_initializtion();

            this.is_treasurer_proc = "up_thk_treasurer";
            // Both items are wrapped in commas so the menu list stays comma-delimited whatever the
            // base left at its end.
            this.is_MenuItems += ",m_stop,m_postpone,";

            this.dw_1.DataWindowObject = "dw_bill_thk_fath";
            this.dw_2.DataWindowObject = "dw_bill_thk_chi";
            // Makes item_target the first column of the detail grid; dw_2_ItemChanged treats that
            // column as the product entry field.
            this.dw_2.is_FirstColumn = "item_target";
            this.dw_3.DataWindowObject = "dw_bill_thk_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_thk_fath_tree";
        }

        /// <summary>
        /// Runs only after the base has added the new bill row. It then stamps that row with the
        /// organ list and a validity window from today to seven days later, so a bill made on the
        /// 10th runs to the 17th.
        /// </summary>
        public override bool ue_addtive()
        {
            if (!base.ue_addtive())
                return false;
            // A null CenterID also passes this test, because only the empty string is excluded.
            // The value is written as ",organ," so that it matches the comma-wrapped list format.
            if (this.CenterID != string.Empty)
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", DateTime.Today);
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));

			return true;
        }

        /// <summary>
        /// Edits to item_target resolve one or more products. The first fills the edited row and
        /// each further product appends a row. Edits to "code" are ignored, and every other column
        /// goes to the base handler.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_result = string.Empty;
            bool lb_result = false;
            string ls_show_tips = string.Empty;
            xdic ljo = null;
            List<xdic> llo_data = null;
            string ls_ref = string.Empty;
            string ls_nature = string.Empty;
            string ls_costrate = string.Empty;
            int ll_rownum = e.RowNumber;
            Object lo_result = null;
            string ls_corpid = string.Empty;

            switch (e.ColumnName)
            {

                case "item_target":
                    // In app-event mode the product comes from the first row of dw_commodity_list,
                    // not from a lookup. If that list is empty, llo_data stays null and the edit
                    // is rejected below with a warning.
                    if (IsAppEvent)
                    {
                        if (dw_commodity_list.RowCount > 0)
                            llo_data = dw_commodity_list.ExportJson(1, 1, "", "");
                        break;
                    }
                    // GetCommodityList returns a "cancel" xdic when the user backs out, and the
                    // edit is then rejected silently. Only a List<xdic> result is used; any other
                    // result leaves llo_data null.
                    lo_result = GetCommodityList(e.Data, ljo, true);
                    if (lo_result is xdic && (lo_result as xdic).GetString("code") == "cancel")
                    {
                        e.Action = ItemChangedAction.Reject;
                        return ;
                    }
                    else if (lo_result is List<xdic>)
                        llo_data = lo_result as List<xdic>;
                    break;
                case "code":
                    return;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    return;
            }
            // With no product list the edit is rejected and a WarningException is thrown. It
            // carries ljo's Errmsg when present, otherwise the default invalid-product message.
            if (llo_data == null)
            {
                ls_result = ljo?.GetString("Errmsg");
                if (string.IsNullOrEmpty(ls_result))
                    ls_result = "无效的商品编号";
                e.Action = ItemChangedAction.Reject;
                throw new WarningException(ls_result);
            }
            // One request object is reused for every product. Only code, barcode and nature are
            // overwritten on each pass.
            ljo = NewRequestJson("", ljo);
            foreach (xdic ljo_Comm in llo_data)
            {
                ljo["code"] = ljo_Comm["code"];
                ljo["barcode"] = ljo_Comm["main_barcode"];
                ljo["nature"] = ljo_Comm["nature"];
                // The catalogue cost price and rate are kept under comm_ keys before the server
                // result is merged in. They survive even if that merge replaces costprice or rate.
                ljo_Comm["comm_costprice"] = ljo_Comm["costprice"];
                ljo_Comm["comm_rate"] = ljo_Comm["rate"];

                    string ls_info = zg.GetCommodityInfo(ljo);
                    // A lookup that did not complete throws its error when no alert was shown.
                    // When an alert was already shown, it just rejects the edit.
                    if (zg.IsCompleted != 1)
                    {
                        if (!zg.IsShowAlert)
                            throw new Exception(zg.ErrorMessage);
                        e.Action = ItemChangedAction.Reject;
                        return;
                        }
                xdic ljo_Result = xjson.to_object(ls_info) as xdic;

                // barcode is dropped from the lookup result, so the merge below cannot overwrite
                // the product record's barcode.
                ljo_Result.Remove("barcode");
                foreach (System.Collections.Generic.KeyValuePair<string, object> kv in ljo_Result)
                {
                    ljo_Comm[kv.Key] = kv.Value;
                }

                if (!VerifyCommodityInfo(ljo_Comm, null, null))
                {
                    e.Action = ItemChangedAction.Reject;
                    return;
                }

                // A product with an empty code is skipped without touching any row, and ls_ref
                // stays unchanged, so the next product can still use the edited row.
                ls_code = ljo_Comm.GetString("code");
                if (ls_code == string.Empty)
                    continue;
                // Extra info may come back as a single xdic, an object[] or an IList<object>. Only
                // the first element's keys are merged into the product.
                Object lo = GetCommodityInfoEx(zg, ljo_Comm);
                if (lo != null)
                {
                    object[] ld_Data = null;
                    if (lo is xdic)
                        ld_Data = new object[] { lo as xdic };
                    else if (lo is object[])
                        ld_Data = lo as object[];
                    else if (lo is IList<object>)
                        ld_Data = (lo as IList<object>).ToArray();
                    if (ld_Data != null && ld_Data.Length != 0)
                    {
                        foreach (KeyValuePair<string, object> kv in ld_Data[0] as xdic)
                        {
                            ljo_Comm[kv.Key] = kv.Value;
                        }
                    }
                }
                // The first product uses the edited row, and each later product appends a new row.
                // ls_ref is still empty only while the first product is being handled.
                if (ls_ref != string.Empty)
                    ll_rownum = dw_2.InsertRow(0);
                // This check runs before anything is written to the row. A failure rejects the
                // edit, but rows already filled for earlier products in this loop stay in place.
                lb_result = DataWindowCheckBeforeChanged(dw_2, ll_rownum, e.ColumnName, ls_code, ref ls_result);
                if (!lb_result)
                {
                    e.Action = ItemChangedAction.Reject;
                    return;
                }
                dw_2.SetItemString(ll_rownum, "item_target", ls_code);
                e.Action = ItemChangedAction.Apply;
                // ls_ref grows by ",code,item_target," for each product and is passed to
                // SetDataWindowCommodityInfo. Once non-empty, it also marks that the first product
                // has been placed.
                ls_ref = ls_ref + ",code,item_target,";
                lb_result = SetDataWindowCommodityInfo(dw_2, ll_rownum, ljo_Comm, false, ls_ref);
                if (!lb_result)
                {
                    e.Action = ItemChangedAction.Reject;
                    return;
                }
                // Only the dw_2 entry of dw_chi is updated. When a key column is configured, the
                // row gets the header's key value and an amount equal to the number of calendar
                // months spanned, inclusive. For example, 15 Jan to 2 Mar gives 0*12+2 = 2, so
                // amount is 3. If both dates are null the defaults give -12, so amount is -11.
                foreach (n_dwobject idw_item in dw_chi)
                {
                    if (idw_item.Name == "dw_2")
                    {
                        if (idw_item.DataWindowObjectExists("corpid"))
                            idw_item.SetItemString(ll_rownum, "corpid", SYS.corpid);
                        if (is_keycolumn != string.Empty && dw_main.DataWindowObjectExists(is_keycolumn))
                        {
                            string ls_columnkey = dw_main.IsItemNull(dw_main.il_CurrentRow, is_keycolumn) ? string.Empty : dw_main.GetItemString(dw_main.il_CurrentRow, is_keycolumn);
                            idw_item.SetItemString(ll_rownum, is_keycolumn, ls_columnkey);
                            DateTime ldtm_stdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                            DateTime ldtm_eddate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                            int ldm_m = (ldtm_eddate.Year - ldtm_stdate.Year) * 12 + (ldtm_eddate.Month - ldtm_stdate.Month);
                            idw_item.SetItemDecimal(ll_rownum, "amount", ldm_m + 1);
                        }
                        break;
                    }
                }
            }
            // Rows were appended only when ll_rownum has moved past the edited row. In that case
            // the grid scrolls to the row just before the last one inserted.
            if (ll_rownum >= e.RowNumber + 1)
                dw_2.ScrollToRow(ll_rownum - 1);
        }

    }
}
