/*
 * Defines a customer fee bill window on top of w_basic_bill. The constructor sets the bill code,
 * type, title prefix, detail-grid column settings and the verify and rollback procedure names.
 * ue_initializtion binds the header, detail, footer and tree DataWindow objects over the fee_fath
 * and fee_chi tables. When a detail cell changes, dw_2_ItemChanged checks that the current header
 * has an id and a provider, and fills the row from the drop-down entry matched by code or fee
 * item. It then stamps the key, ordering and parent-id columns before accepting the text and
 * refreshing.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_customer_fee : w_basic_bill
    {
        public w_bill_customer_fee()
        {
            is_bill_code = "bill_165";
            is_bill_type = "客户费用登记单(支出)";
            // Substring(2) drops the first two characters of the store code, so an organ code of
            // "AB01" contributes "01" ahead of the configured message for bill_165.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            //
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "provider";
            this.dw_2.is_FindStr = "(isnull(code) or code='')";
            this.dw_2.is_Primary = "provider";
            //
            is_verify_proc = "up_customer_fee_verify";
            is_cancel_proc = "up_customer_fee_rollback";
        }

        public override void ue_initializtion()
        {
            // Table names and the query window are set before base.ue_initializtion so they are
            // already in place when the base setup runs.
            DSTable     = "fee_fath";
            FathTable   = "fee_fath";
            DetailTable = "fee_chi";
            is_query_window = "dw_bill_customer_fee_query";
            //
            base.ue_initializtion();
            //
            this.dw_1.DataWindowObject = "dw_bill_customer_fee_fath";
            this.dw_2.DataWindowObject = "dw_bill_customer_fee_chi"; 
            this.dw_3.DataWindowObject = "dw_bill_customer_fee_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_customer_fee_fath_tree";
            // ShareData makes the tree and footer grids show the header grid's rows, so they
            // follow header edits without their own retrieve.
            this.dw_1.ShareData(dw_tree);
            this.dw_1.ShareData(dw_3);
            //
            this.dw_1.InsertRow(0);
        }

        /// <summary>
        /// Any Reject return leaves the edited cell unchanged and skips the stamping and refresh at
        /// the end.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            #region
            DataWindowChild child = null;
            int ll_row = 0;
            string ls_billid = string.Empty;
            string ls_item = string.Empty;
            string ls_feecode = string.Empty;
            string ls_unit = string.Empty;
            string ls_code = string.Empty;
            double ld_amount = 0;
            string ls_mark = string.Empty;
            double ld_amount1 = 0;
            double ld_amount2 = 0;
            bool lb_child = true;
            //
            if (this.dw_1.il_CurrentRow < 1)
            {
                // With no current header row there is no bill to attach the detail line to.
                e.Action = ItemChangedAction.Reject;
                return;
            }
            //
            string ls_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            string ls_provider = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            // The header id and the provider must both be filled before detail lines are accepted;
            // each missing value shows a prompt and rejects the edit.
            if (ls_id == string.Empty)
            {
                System.Windows.Forms.MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            if (ls_provider == string.Empty)
            {
                System.Windows.Forms.MessageBox.Show("请先录入供应商!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            //
            switch (e.ColumnName)
            {
                // A typed code is looked up in the drop-down, and that row's item goes into
                // feecode; e.g. "F01" searches code='F01', and no match (FindRow returns 0) or an
                // empty item rejects the edit.
                case "code":
                    child = this.dw_2.GetChild(e.ColumnName);
                    ll_row = child.FindRow(string.Format("code='{0}'", e.Data), 1, child.RowCount);
                    if (ll_row <= 0)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    //
                    ls_item = child.IsItemNull(ll_row, "item") ? string.Empty : child.GetItemString(ll_row, "item");
                    if (ls_item == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    this.dw_2.SetItemString(e.RowNumber, "feecode", ls_item);
                    break;
                // This is the reverse lookup: a chosen fee item finds its row by item and fills
                // code, so the two columns stay paired.
                case "feecode":
                    child = this.dw_2.GetChild(e.ColumnName);
                    ll_row = child.FindRow(string.Format("item='{0}'", e.Data), 1, child.RowCount);
                    if (ll_row <= 0)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    //
                    ls_code = child.IsItemNull(ll_row, "code") ? string.Empty : child.GetItemString(ll_row, "code");
                    if (ls_code == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    this.dw_2.SetItemString(e.RowNumber, "code", ls_code);
                    break;
                case "aaaaaaa":
                    break;
                // Only the code and feecode cases leave lb_child true, so only they copy values
                // from the matched child row below.
                default:
                    lb_child = false;
                    break;
            }
            //
            if (lb_child)
            {
                // Unit, contract_kd, mark, no, counttarget and amount are copied from the matched
                // child row, with nulls becoming empty strings or 0.
                ls_unit = child.IsItemNull(ll_row, "unit") ? string.Empty : child.GetItemString(ll_row, "unit");
                this.dw_2.SetItemString(e.RowNumber, "unit", ls_unit);
                //
                ls_unit = child.IsItemNull(ll_row, "contract_kd") ? string.Empty : child.GetItemString(ll_row, "contract_kd");
                this.dw_2.SetItemString(e.RowNumber, "contract_kd", ls_unit);
                //
                ls_unit = child.IsItemNull(ll_row, "mark") ? string.Empty : child.GetItemString(ll_row, "mark");
                this.dw_2.SetItemString(e.RowNumber, "mark", ls_unit);
                //
                ls_unit = child.IsItemNull(ll_row, "no") ? string.Empty : child.GetItemString(ll_row, "no");
                this.dw_2.SetItemString(e.RowNumber, "no", ls_unit);
                //
                ls_unit = child.IsItemNull(ll_row, "counttarget") ? string.Empty : child.GetItemString(ll_row, "counttarget");
                this.dw_2.SetItemString(e.RowNumber, "counttarget", ls_unit);
                //
                ld_amount = child.IsItemNull(ll_row, "amount") ? 0 : child.GetItemDouble(ll_row, "amount");
                this.dw_2.SetItemDouble(e.RowNumber, "amount", ld_amount);
                //
                ld_amount2 = child.IsItemNull(ll_row, "sum_pay") ? 0 : child.GetItemDouble(ll_row, "sum_pay");
                // The child's sum_pay goes into the detail column sum_paid, and traffic_fee is
                // reset to 0 on every lookup.
                this.dw_2.SetItemDouble(e.RowNumber, "sum_paid", ld_amount2);
                //
                this.dw_2.SetItemDouble(e.RowNumber, "traffic_fee", 0);
            }
            //
            if (dw_2.DataWindowColumnExists("kd"))
            {
                // A blank kd gets a new lowercase GUID, so each detail row has its own key after
                // its first edit; an existing kd is kept.
                ls_billid = this.dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "kd");
                if (ls_billid == string.Empty)
                    this.dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
            }
            //
            if (dw_2.DataWindowColumnExists("TICK"))
            {
                // A missing or non-positive TICK becomes the row number times 100, so row 3 gets
                // 300; a positive value is left alone.
                ld_amount1 = this.dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "TICK");
                if (ld_amount1 <= 0)
                {
                    ld_amount1 = e.RowNumber * 100;
                    this.dw_2.SetItemDouble(e.RowNumber, "TICK", ld_amount1);
                }
            }
            //
            if (dw_2.DataWindowColumnExists("id"))
            {
                // A blank id is filled with the header id, which links the detail row to its bill.
                ls_billid = this.dw_2.IsItemNull(e.RowNumber, "id") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "id");
                if (ls_billid == string.Empty)
                    this.dw_2.SetItemString(e.RowNumber, "id", ls_id);
            }
            //
            this.dw_2.AcceptText();
            // AcceptText commits the edited cell before ue_refresh runs, so the refresh sees the
            // new value.
            ue_refresh();
            #endregion
        }

        public override bool ue_save()
        {
            // Saving adds nothing beyond the base bill save.
            return base.ue_save();
        }
    }
}
