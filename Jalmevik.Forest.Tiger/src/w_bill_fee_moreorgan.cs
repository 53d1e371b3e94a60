/*
 * Defines a multi-store fee bill window built on w_bill_acc_provider. It uses the same fee_fath
 * and fee_chi tables as the customer fee window, but its own DataWindow objects and procedure
 * names, and a query limited to its bill type. After loading, the header's organ drop-down gets an
 * extra empty-code entry at the top. A new bill defaults to SYS.organ_code and puts the cursor on
 * provider. Detail edits fill a row from the fee drop-down the same way the customer fee window
 * does. Entering the detail grid, or moving to its code or feecode column, filters those
 * drop-downs by the header's type, contract and store, and AddCondition turns query fields into
 * SQL fragments.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;


namespace Jalmevik.Forest.Tiger
{
    class w_bill_fee_moreorgan : w_bill_acc_provider
    {
        private object __sLocker = null; 
        public w_bill_fee_moreorgan()
        {
            is_bill_code = "bill_175";
            is_bill_type = "厂商费用登记单(多门店)";
            // A store code of two characters or fewer adds nothing, and a configured message
            // shorter than two characters is used whole.
            is_bill_title = (SYS.organ_code.Length > 2 ? SYS.organ_code.Substring(2) : string.Empty) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            //
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "code";
            this.dw_2.is_FindStr = "(isnull(code) or code='')";
            // Here the detail grid starts at code and uses feecode as its primary column.
            this.dw_2.is_Primary = "feecode";
            //
            is_verify_proc = "up_fee_prov_verify";
            is_cancel_proc = "up_fee_prov_rollback";
            // Hooking GotFocus means entering the grid applies the same drop-down filtering as a
            // focus change inside it.
            this.dw_2.GotFocus += new EventHandler(this.dw_2_GotFocus);
        }

        public override void ue_initializtion()
        {
            DSTable     = "fee_fath";
            FathTable   = "fee_fath";
            DetailTable = "fee_chi";
            is_query_window = "dw_bill_fee_prov_query";
            // Queries only return headers whose bill_type equals this window's bill type string;
            // this is set before the base call, along with the table names.
            is_sql_where = "fee_fath.bill_type='" + is_bill_type + "'";
            //
            //
            base.ue_initializtion();
            //
            this.dw_1.DataWindowObject = "dw_bill_fee_prov_fath";
            this.dw_2.DataWindowObject = "dw_bill_fee_more_chi"; 
            this.dw_3.DataWindowObject = "dw_bill_fee_prov_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_fee_prov_fath_tree";
            this.dw_1.ShareData(dw_tree);
            this.dw_1.ShareData(dw_3);
            //
            this.dw_1.InsertRow(0);
        }
        /**
         * 界面初始化完成后，插入全部门店选项
         */
        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first, so the organ drop-down already holds its rows;
            // InsertRow(1) then puts the extra empty-code entry ahead of them.
            base.OnLoad(e);
            DataWindowChild child_organ = this.dw_1.GetChild("organ");
            child_organ.InsertRow(1);
            child_organ.SetItemString(1, "code", "");
            child_organ.SetItemString(1, "name", "全部门店");
        }

        public override bool ue_addtive()
        {
            // If the base add fails, nothing is set; otherwise the new header takes SYS.organ_code
            // as its organ and the cursor moves to provider.
            if (false == base.ue_addtive())
            {
                return false;
            }
            //
            this.dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            this.dw_1.SetColumn("provider");
            return true;
        }

        /// <summary>
        /// Follows the same steps as the customer fee window: header checks, lookup by code or
        /// feecode, copying of child values, then kd, TICK and id stamping before AcceptText and
        /// refresh.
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
                e.Action = ItemChangedAction.Reject;
                return;
            }
            //
            string ls_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            string ls_provider = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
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
                case "code":
                    child = this.dw_2.GetChild(e.ColumnName);
                    // FindRow returning 0 means no drop-down row carries the typed code, so the
                    // value is refused rather than left unpaired.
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
                default:
                    lb_child = false;
                    break;
            }
            //
            if (lb_child)
            {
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
                this.dw_2.SetItemDouble(e.RowNumber, "sum_paid", ld_amount2);
                //
                this.dw_2.SetItemDouble(e.RowNumber, "traffic_fee", 0);
            }
            //
            if (dw_2.DataWindowColumnExists("kd"))
            {
                ls_billid = this.dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "kd");
                if (ls_billid == string.Empty)
                    this.dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
            }
            //
            if (dw_2.DataWindowColumnExists("TICK"))
            {
                ld_amount1 = this.dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "TICK");
                if (ld_amount1 <= 0)
                {
                    // For example, the fifth detail row gets a TICK of 500 when its value is empty
                    // or zero.
                    ld_amount1 = e.RowNumber * 100;
                    this.dw_2.SetItemDouble(e.RowNumber, "TICK", ld_amount1);
                }
            }
            //
            if (dw_2.DataWindowColumnExists("id"))
            {
                ls_billid = this.dw_2.IsItemNull(e.RowNumber, "id") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "id");
                if (ls_billid == string.Empty)
                    this.dw_2.SetItemString(e.RowNumber, "id", ls_id);
            }
            //
            this.dw_2.AcceptText();
            ue_refresh();
            #endregion
        }

        private void dw_2_GotFocus(object sender, EventArgs e)
        {
            #region

            // Builds a focus-change event for the current detail row and column, so entering the
            // grid reruns the filtering for whichever column is current.
            ItemFocusChangedEventArgs item = new ItemFocusChangedEventArgs(dw_2.il_CurrentRow, dw_2.is_CurrentColumn, 1);
            this.dw_2_ItemFocusChanged(sender, item);

            #endregion
        }

        /// <summary>
        /// Narrows the code or feecode drop-down to entries that fit the current header, so only
        /// matching fees can be picked.
        /// </summary>
        public override void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string ls_provider = string.Empty, ls_contractid = string.Empty, ls_organ = string.Empty, ls_fathertype = string.Empty, ls_filter = string.Empty;
            int ll_row = 0;
            DataWindowChild child = null;

            // The filters stay as they are when there is no header or detail row, or when
            // ib_verify is true.
            if (this.dw_1.RowCount <= 0)
                return;

            if (this.dw_1.il_CurrentRow <= 0)
                return;

            if (this.ib_verify == true)
                return;

            if (this.dw_2.RowCount <= 0)
                return;

            if (this.dw_2.il_CurrentRow <= 0)
                return;

            switch (e.ColumnName)
            {
                case "feecode":
                case "code":

                    ll_row = this.dw_1.il_CurrentRow;
                    ls_provider = this.dw_1.IsItemNull(ll_row, "provider") ? string.Empty : this.dw_1.GetItemString(ll_row, "provider");
                    ls_contractid = this.dw_1.IsItemNull(ll_row, "contractid") ? string.Empty : this.dw_1.GetItemString(ll_row, "contractid");
                    ls_organ = this.dw_1.IsItemNull(ll_row, "organ") ? string.Empty : this.dw_1.GetItemString(ll_row, "organ");
                    // A null header type is treated as the first listed type, so that type's
                    // filter applies.
                    ls_fathertype = this.dw_1.IsItemNull(ll_row, "type") ? "临时费用" : this.dw_1.GetItemString(ll_row, "type");

                    // Without both a provider and a contract id it returns before clearing, so any
                    // earlier filter stays in place.
                    if (ls_provider == string.Empty || ls_contractid == string.Empty)
                        return;

                    child = this.dw_2.GetChild(e.ColumnName);
                    // Clearing first means each focus starts from the full list, not from one
                    // narrowed by an earlier type.
                    child.SetFilter(string.Empty);
                    child.Filter();

                    // Any type other than the two listed leaves the drop-down unfiltered after the
                    // clear above.
                    switch (ls_fathertype)
                    {
                        // Keeps child rows whose id is empty or null and whose item and code are
                        // both non-empty.
                        case "临时费用":
                            ls_filter = " (id='' or isnull(id)) and item<>'' and (not isnull(item)) and code<>'' and (not isnull(code)) ";
                            child.SetFilter(ls_filter);
                            child.Filter();
                            break;
                        // Keeps rows whose id equals the header contractid and whose organ equals
                        // the header organ, with enddate not before startdate; contract "C1" at
                        // store "01" shows only C1 rows for 01.
                        case "合同费用":
                            ls_filter = string.Format(" id='{0}' and organ='{1}' and enddate>=startdate and item<>'' and (not isnull(item)) and code<>'' and (not isnull(code)) ", ls_contractid, ls_organ);
                            child.SetFilter(ls_filter);
                            child.Filter();
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns an SQL fragment beginning with " and " for one query field, or an empty string
        /// when the field name or value is blank.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql = string.Empty;
            string ls_where = string.Empty;

            // Full-width spaces become ordinary spaces before trimming, so a value made only of
            // full-width spaces counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();

            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_sql;

            // Doubling single quotes keeps the value inside its SQL string literal, so ab'c
            // becomes ab''c.
            string ls_safe = ls_value.Replace("'", "''");

            switch (ls_item.ToLower())
            {
                // Provider matches by prefix with LIKE, so "A1" gives provider like 'A1%'.
                case "provider":
                    ls_sql = string.Format(" and fee_fath.provider like '{0}%' ", ls_safe);
                    break;
                // Feecode matches headers that have at least one detail line whose feecode starts
                // with the value.
                case "feecode": 
                    ls_sql = string.Format(" and fee_fath.id in (select id from fee_chi where fee_chi.feecode like '{0}%') ", ls_safe);
                    break;
                // Organ and type are compared exactly.
                case "organ":
                    ls_sql = string.Format(" and fee_fath.organ='{0}' ", ls_safe);
                    break;
                case "type":
                    ls_sql = string.Format(" and fee_fath.type='{0}' ", ls_safe);
                    break;
                // Other fields go to the base AddCondition with the trimmed value, not the
                // quote-doubled one.
                default:
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }

            return ls_sql;
        }

    }
}
