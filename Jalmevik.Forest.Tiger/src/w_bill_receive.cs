/*
 * Sets up a receiving bill whose detail lines are scanned one barcode at a time. The constructor
 * hooks Enter handling on dw_2. There, a barcode typed into an empty last row takes its item
 * details from the row above, and the cursor moves on to the next line. Changing a line's code
 * clears its barcode. The search condition matches items by code prefix or barcode suffix.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Windows.Forms;
    using Sybase.DataWindow;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

    internal class w_bill_receive : w_bill_accept
    {
        public w_bill_receive()
        {
            this.dw_2.KeyDown += new KeyEventHandler(this.dw_2_KeyDown);
            // Marks the bill type this window works with, set before any key or initialisation
            // handling runs.
            this.is_bill_type = "通讯类验收单";
        }

        public void dw_2_KeyDown(object sender, KeyEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_barcode = string.Empty;
            // Fewer than two rows leaves no earlier line to copy from.
            if (e.KeyCode == Keys.Enter)
            {
                if (this.dw_2.RowCount >= 2)
                {
                    // Enter in the code column does nothing here, so only the last-row barcode
                    // case below acts.
                    if (this.dw_2.is_CurrentColumn.ToLower() == "code")
                    {
                    }
                    else if (this.dw_2.il_CurrentRow == this.dw_2.RowCount)
                    {
                        // Each guard below ends quietly, so Enter copies only when the last row
                        // still has no code, the row above has one, and a barcode was really
                        // typed.
                        if (this.dw_2.is_CurrentColumn != "barcode") return;
                        ls_code = this.dw_2.IsItemNull(this.dw_2.il_CurrentRow, "code") ? string.Empty : this.dw_2.GetItemString(this.dw_2.il_CurrentRow, "code");
                        if (ls_code != string.Empty) return;
                        int li_prev_row = this.dw_2.RowCount - 1;
                        ls_code = this.dw_2.IsItemNull(li_prev_row, "code") ? string.Empty : this.dw_2.GetItemString(li_prev_row, "code");
                        if (ls_code == string.Empty) return;
                        // Commits the text still in the edit box, so the barcode read next is what
                        // the user just typed.
                        if (!this.dw_2.AcceptText()) return;
                        ls_barcode = this.dw_2.IsItemNull(this.dw_2.il_CurrentRow, "barcode") ? string.Empty : this.dw_2.GetItemString(this.dw_2.il_CurrentRow, "barcode");
                        if (ls_barcode == string.Empty) return;
                        // For example, with row 3 holding code X and a barcode typed into row 4,
                        // row 4 gets X's code, name, prices, tax and dates.
                        ls_code = this.dw_2.GetItemString(li_prev_row, "code");
                        this.dw_2.SetItemString(this.dw_2.RowCount, "code", ls_code);
                        string ls_name = this.dw_2.GetItemString(li_prev_row, "name");
                        this.dw_2.SetItemString(this.dw_2.RowCount, "name", ls_name);
                        double ld_value = this.dw_2.IsItemNull(li_prev_row, "costprice") ? 0 : this.dw_2.GetItemDouble(li_prev_row, "costprice");
                        this.dw_2.SetItemDouble(this.dw_2.RowCount, "costprice", ld_value);
                        ld_value = this.dw_2.IsItemNull(li_prev_row, "price") ? 0 : this.dw_2.GetItemDouble(li_prev_row, "price");
                        this.dw_2.SetItemDouble(this.dw_2.RowCount, "price", ld_value);
                        ld_value = this.dw_2.IsItemNull(li_prev_row, "tax") ? 0 : this.dw_2.GetItemDouble(li_prev_row, "tax");
                        this.dw_2.SetItemDouble(this.dw_2.RowCount, "tax", ld_value);
                        // A null date on the source row is written as 1900-01-01 rather than
                        // copied as null.
                        DateTime ldt_date = this.dw_2.IsItemNull(li_prev_row, "makedate") ? DateTime.Parse("1900-01-01") : this.dw_2.GetItemDateTime(li_prev_row, "makedate");
                        this.dw_2.SetItemDateTime(this.dw_2.RowCount, "makedate", ldt_date);
                        ldt_date = this.dw_2.IsItemNull(li_prev_row, "validate") ? DateTime.Parse("1900-01-01") : this.dw_2.GetItemDateTime(li_prev_row, "validate");
                        this.dw_2.SetItemDateTime(this.dw_2.RowCount, "validate", ldt_date);
                        // The new line also gets the current bill id and company id, which the
                        // copied fields do not carry.
                        this.dw_2.SetItemString(this.dw_2.RowCount, "id", this.is_billid);
                        this.dw_2.SetItemString(this.dw_2.RowCount, "corpid", SYS.corpid);
                        // Moves the cursor down and back to the barcode column, ready for the next
                        // scan.
                        base_function.KeyPress("down");
                        this.dw_2.SetColumn("barcode");
                    }
                }
            }
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            // Each scanned line counts as one unit, and tab order skips the amount field.
            this.dw_2.Modify("amount.initial='1'");
            this.dw_2.Modify("barcode.width=550");
            this.dw_2.Modify("amount.TabSequence=0");
            this.is_print_id = "w_bill_accept";
            // The detail key pairs code with barcode, so one item can appear on many lines with
            // different barcodes.
            this.dw_2.PrimaryKeyColumn = "code,barcode";
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_2_ItemChanged(sender, e);
            string ls_column = e.ColumnName;
            if (ls_column != null)
            {
                if (ls_column != "code")
                {
                    return;
                }
                // A barcode from the old item would not belong to the new code, so it is cleared.
                this.dw_2.SetItemNull(e.RowNumber, "barcode");
            }
        }

        public override string AddDetailCondition(string ls_item, string ls_data)
        {
            string ls_condition = string.Empty;
            if (ls_item != null)
            {
                if (ls_item != "code")
                {
                    return ls_condition;
                }
                // Backslashes and single quotes are doubled because the text is pasted into SQL.
                object[] args = new object[] { (ls_data ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") };
                // For example, "123" matches codes starting with 123, line barcodes ending in 123,
                // or any extra barcode ending in 123 in comm_barcode.
                ls_condition = string.Format(" and (billdata_chi.code like '{0}%' or billdata_chi.barcode like '%{0}' or exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code)) ", args);
            }
            return ls_condition;
        }
    }
}
