/*
 * Runs a bill-entry form for loan registration records on top of w_basic_zgdatum. The constructor
 * sets the bill identity and the verify and rollback procedure names. OnLoad restricts dw_1 to the
 * current company, and ue_initializtion binds the loan card and tree objects. ue_addtive prepares
 * a new row under a server-issued number that it stores as both code and id. dw_1_ItemChanged
 * validates the borrower and the account code and, for an account code, fills the payment method
 * and bank details.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
namespace Jalmevik.Forest.Tiger
{
    class w_bill_loan : w_basic_zgdatum
    {
        public w_bill_loan()
        {
            is_bill_code = "bill_051";
            is_bill_type = "借款登记单";
            // The title is the organ code without its first two characters plus the first two
            // characters of the configured message. An organ code "0301" and a message "XYabc"
            // give "01XY".
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            this.dw_1.is_FindStr = "isnull(id) or id=''";
            this.is_MenuItems += ",m_verify,";
            is_verify_proc = "up_loan_verify";
            is_cancel_proc = "up_loan_rollback";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Appended after base.OnLoad so dw_1 lists only rows of the logged-in corpid.
            this.dw_1.is_sql = base_function.gf_add_where(this.dw_1.is_sql, " and corpid='" + SYS.corpid + "' ");
            this.dw_2.is_FathColumns = "id";
        }
        public override void ue_initializtion()
        {
            // is_query_window is assigned both before and after the base call, so the loan query
            // object is in place whatever the base leaves there.
            this.is_query_window = "dw_bill_loan_query";
            base.ue_initializtion();
            this.dw_1.is_FindStr = "isnull(id) or id=''";
            is_query_window = "dw_bill_loan_query";
            this.dw_1.DataWindowObject = "dw_bill_loan";
            this.dw_1.is_KeyColumn = "id";
            // No bill-type where clause is set here, so the record list is not narrowed by
            // bill_type in this method.
            FathTable = "pay_record";
            this.dw_tree.DataWindowObject = "dw_bill_loanrepay_fath_tree";
            this.dw_1.BringToFront();
        }

        //新增
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;
            if (is_bill_type == string.Empty || is_bill_title == string.Empty || is_bill_code == string.Empty) return false;
            int row = this.dw_1.FindRow("(isnull(id) or id='')", 1, this.dw_1.RowCount);
            // Reuses a row with a null or empty id, or appends a new one when FindRow returns zero
            // or less.
            if (row <= 0) row = this.dw_1.InsertRow(0);
            dw_tree.ScrollToRow(row);
            int cer_oprator_index = row;
            this.dw_1.il_CurrentRow = row;

            this.dw_1.SetItemString(row, "organ_code", SYS.organ_code);//经营场所
            this.dw_1.SetItemString(row, "bill_type", is_bill_type);//单据类型
            // If the server returns an empty number, the add stops with organ_code and bill_type
            // already written; the row keeps a blank id and is picked up by the next add.
            string id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
            if (id == string.Empty)
            {
                MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                return false;
            }
            // The same server bill number fills both code and id, keeping the two columns equal on
            // a new loan bill.
            this.dw_1.SetItemString(row, "code", id);
            this.dw_1.SetItemString(row, "id", id);
            //是第一次新增,单据日期默认为当前日期
            if (this.dw_1.DataWindowColumnExists("operator")) this.dw_1.SetItemString(cer_oprator_index, "operator", op_name.Substring(0, op_name.Length > 10 ? 10 : op_name.Length));
            if (this.dw_1.DataWindowColumnExists("recdate")) this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "recdate", DateTime.Now);
            if (this.dw_1.DataWindowColumnExists("busdate")) this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "busdate", DateTime.Today);
            // Focus starts on provider, which dw_1_ItemChanged validates first.
            this.dw_1.SetColumn("provider");
            //默认为登陆的经营场所
            this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", SYS.organ_code);

            this.ue_refresh();
            this.dw_1.Focus();
            this.dw_1.Focus();
            return true;
        }

        /// <summary>
        /// Handles provider and bank_code; edits to every other column are accepted without checks.
        /// </summary>
        public override void dw_1_ItemChanged(Object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int li_row = 0;
            DataWindowChild dwChild;
            List<string> li_comp_id = new List<string>(); ;
            string ls_payment = string.Empty;
            string ls_pay_bank = string.Empty;
            string ls_pay_account = string.Empty;
            switch (e.ColumnName)
            {
                case "provider":
                    dwChild = this.dw_1.GetChild(e.ColumnName);
                    // provider only has to exist as a code in its dropdown child; a match writes
                    // nothing else to the row.
                    li_row = dwChild.FindRow("code='" + e.Data + "'", 1, dwChild.RowCount);
                    if (li_row <= 0)
                    {
                        MessageBox.Show("无效的借款人编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                case "bank_code":
                    dwChild = this.dw_1.GetChild(e.ColumnName);
                    li_row = dwChild.FindRow("code='" + e.Data + "'", 1, dwChild.RowCount);
                    if (li_row <= 0)
                    {
                        MessageBox.Show("无效的合同号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Payment and both bank fields are cleared before being refilled, so nothing
                    // from a previous account choice survives.
                    this.dw_1.SetItemNull(this.dw_1.il_CurrentRow, "payment");
                    this.dw_1.SetItemNull(this.dw_1.il_CurrentRow, "pay_bank");
                    this.dw_1.SetItemNull(this.dw_1.il_CurrentRow, "pay_account");

                    string ls_bank_code = e.Data;
                    string ls_type = dwChild.GetItemString(li_row, "type");

                    string ls_payment1 = string.Empty;
                    
                    // A cash-account type sets payment to the cash text and leaves the bank fields
                    // null. Any other type sets the transfer text and copies bank and account from
                    // the matched child row. Payment is written in both cases.
                    if(ls_type == "现金帐户" )
                    {
                        ls_payment ="现金";
                    }else{
                        ls_payment ="转帐";
                        this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "pay_bank", dwChild.GetItemString(li_row, "bank"));
                        this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "pay_account", dwChild.GetItemString(li_row, "account"));
                    }
                    this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "payment", ls_payment);

                    break;
            }
        }

    }
}
