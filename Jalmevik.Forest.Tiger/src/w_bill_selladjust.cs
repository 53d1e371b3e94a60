/*
 * Sets up the sales adjustment bill window on top of `w_bill_adjust`. `ue_initializtion` first
 * assigns the bill code, type, title, verify procedure and master/detail table names, then calls
 * the base initialization. After that it binds the DataWindow objects and reshapes the detail
 * grid's columns and headers. `dw_1` shares its data with the tree and footer views, so all three
 * show the same header row. A provider change is checked against its dropdown and also fills the
 * contract id; every other header column goes to the base handler.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_selladjust : w_bill_adjust
    {
        public w_bill_selladjust()
        {
   
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_241";
            is_bill_type = "销售调整单";
            // The title is the organ code from its third character on, plus the first two
            // characters of the configured message for this bill code. `Substring(2)` throws if
            // the organ code has fewer than two characters.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message"), 2);

            is_verify_proc = "up_adjustcost_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";

            // The table, procedure and query-window settings are assigned before the base call, so
            // they already hold these values while it runs.
            base.ue_initializtion();

            this.dw_1.DataWindowObject = "dw_bill_selladjust_fath";
            this.dw_2.DataWindowObject = "dw_bill_adjust_chi";
            this.dw_3.DataWindowObject = "dw_bill_selladjust_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_selladjust_fath_tree";

            // Sharing happens before `InsertRow`, so the blank header row appended next is also
            // seen by the tree and footer views.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);

            this.dw_1.InsertRow(0);

            // Hides the new sale price, new member price, purchase prices and provider in the
            // detail grid. It relabels the remaining headers as member price, original purchase
            // price and new purchase price.
            dw_2.Modify("price_new.visible=0");
            dw_2.Modify("memp_new.visible=0");
            dw_2.Modify("memp_old_t.text='会员价'");
            dw_2.Modify("costprice_t.text='原进价'");
            dw_2.Modify("cost_new_t.text='新进价'");
            dw_2.Modify("bprice_old.visible=0");
            dw_2.Modify("bprice_new.visible=0");
            dw_2.Modify("provider.visible=0");
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int li_rt = 0;
            DataWindowChild ldwc_child;
            List<string> ls_cols = new List<string>();
            string ls_contractid = string.Empty;

            switch (e.ColumnName)
            {
                case "provider":
                    ldwc_child = this.dw_1.GetChild(e.ColumnName);
                    // `FindRow` gives 0 when no dropdown row has this code, so any result of 0 or
                    // below rejects the entered provider.
                    li_rt = ldwc_child.FindRow("code='" + e.Data + "'", 1, ldwc_child.RowCount);
                    if (li_rt <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    ldwc_child = this.dw_1.GetChild("contractid");
                    // Limits the contract dropdown to this provider and organ '0000' and takes the
                    // id of the last matching row. With no match the contract id is set to an
                    // empty string, which clears any earlier contract.
                    ldwc_child.SetFilter("provider='" + e.Data + "' and organ='0000'");
                    ldwc_child.Filter();
                    if (ldwc_child.RowCount > 0) ls_contractid = ldwc_child.GetItemString(ldwc_child.RowCount, "id");
                    this.dw_1.SetItemString(e.RowNumber, "contractid", ls_contractid);
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;

            }

        }

        
    }
}
