/*
 * Runs a bill-entry form for non-operating expense records on top of w_basic_zgdatum, reusing the
 * income query and card DataWindow objects. The constructor reads the configured bill message and
 * sets the title, verify menu and verify and rollback procedures only when that message has at
 * least two characters. OnLoad restricts dw_1 to the current company, and ue_initializtion filters
 * pay_record by this bill type. ue_addtive prepares a new row with a server bill number.
 * dw_1_ItemChanged validates bank_code and balaid and copies the matched bank details.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
namespace Jalmevik.Forest.Tiger
{
    class w_bill_outbusi_out : w_basic_zgdatum
    {
        public w_bill_outbusi_out()
        {
            is_bill_code = "bill_054";
            is_bill_type = "营业外支出登记单";
            string code = Program.GetSystemConfig(is_bill_code, "message", "");
            // For example, an empty or one-character message such as "X" shows a not-configured
            // notice, and the title, find string, verify menu item and procedure names are then
            // left unset.
            if (code == string.Empty || code.Length < 2)
            {
                MessageBox.Show("该菜单票据号尚未配置,请联系恒远技术支持!");
            }
            else
            {
                // Substring(2) on the organ code also throws for an organ code shorter than two
                // characters; the message part has already been checked to be at least two long.
                is_bill_title = SYS.organ_code.Substring(2) + code.Substring(0,2);
                this.dw_1.is_FindStr = "isnull(id) or id=''";
                this.is_MenuItems += ",m_verify,";
                is_verify_proc = "up_outbusy_verify";
                is_cancel_proc = "up_outbusy_rollback";
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Appended after base.OnLoad returns so the list holds only the logged-in corpid's
            // records.
            this.dw_1.is_sql = base_function.gf_add_where(this.dw_1.is_sql, " and corpid='" + SYS.corpid + "' ");
            this.dw_2.is_FathColumns = "id";
        }

        public override void ue_initializtion()
        {
            // The query and card objects are shared with the income form; only the list object
            // differs.
            this.is_query_window = "dw_bill_income_query";
            // Filters pay_record to this form's bill type; it is set before the base
            // initialisation runs.
            is_sql_where = "pay_record.bill_type='" + is_bill_type + "'";
            base.ue_initializtion();
            this.dw_1.is_FindStr = "isnull(id) or id=''";
            DSTable = "PAY_RECORD";
            FathTable = "PAY_RECORD";
            this.dw_1.DataWindowObject = "dw_bill_income_card";
            this.dw_1.is_KeyColumn = "id";
            this.dw_tree.DataWindowObject = "dw_pay_record_list";
            this.dw_1.BringToFront();
        }

        //新增
        public override bool ue_addtive()
        {
            // The add stops early if the base add fails or any of the bill type, title or code is
            // an empty string.
            if (!base.ue_addtive()) return false;
            if (is_bill_type == string.Empty || is_bill_title == string.Empty || is_bill_code == string.Empty) return false;
            // A blank-id row is reused; with none, InsertRow(0) adds a row after the last one.
            int row = this.dw_1.FindRow("(isnull(id) or id='')", 1, this.dw_1.RowCount);
            if (row <= 0) row = this.dw_1.InsertRow(0);
            dw_tree.ScrollToRow(row);
            int cer_oprator_index = row;
            this.dw_1.il_CurrentRow = row;

            this.dw_1.SetItemString(row, "organ_code", SYS.organ_code);//经营场所
            this.dw_1.SetItemString(row, "bill_type", is_bill_type);//单据类型
            // On an empty bill number the add returns false after organ_code and bill_type have
            // already been written to the row.
            string id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
            if (id == string.Empty)
            {
                MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                return false;
            }
            this.dw_1.SetItemString(row, "id", id);
            //是第一次新增,单据日期默认为当前日期
            if (this.dw_1.DataWindowColumnExists("operator")) this.dw_1.SetItemString(cer_oprator_index, "operator", op_name.Substring(0, op_name.Length > 10 ? 10 : op_name.Length));
            if (this.dw_1.DataWindowColumnExists("recdate")) this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "recdate", DateTime.Now);
            if (this.dw_1.DataWindowColumnExists("busdate")) this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "busdate", DateTime.Today);
            // Focus goes to pay_bank on a new expense bill.
            this.dw_1.SetColumn("pay_bank");
            //默认为登陆的经营场所
            this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", SYS.organ_code);

            this.ue_refresh();
            this.dw_1.Focus();
            this.dw_1.Focus();
            return true;
        }

        /// <summary>
        /// Validates bank_code and balaid; other columns change without checks.
        /// </summary>
        public override void dw_1_ItemChanged(Object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int li_row = 0;
            DataWindowChild dwChild;
            List<string> li_comp_id = new List<string>(); ;
            string ls_payment = string.Empty;
            string ls_pay_bank = string.Empty;
            string ls_pay_account = string.Empty;
            string ls_bank_code = string.Empty;
            string ls_type = string.Empty;
            string ls_bank = string.Empty;
            string ls_account = string.Empty;
            switch (e.ColumnName)
            {
                case "bank_code":
                    dwChild = this.dw_1.GetChild(e.ColumnName);
                    // An unmatched code rejects the edit and returns before any field is cleared.
                    li_row = dwChild.FindRow("code='" + e.Data + "'", 1, dwChild.RowCount);
                    if (li_row <= 0)
                    {
                        MessageBox.Show("无效的合同号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // pay_bank and pay_account are cleared and then refilled only for a non-cash
                    // account type.
                    this.dw_1.SetItemNull(this.dw_1.il_CurrentRow, "pay_bank");
                    this.dw_1.SetItemNull(this.dw_1.il_CurrentRow, "pay_account");
                    ls_bank_code = e.Data;
                    ls_type = dwChild.GetItemString(li_row, "type");
                    ls_payment = string.Empty;
                    if (ls_type == "现金帐户")
                    {
                        ls_payment = "现金";
                    }
                    else
                    {
                        this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "pay_bank", dwChild.GetItemString(li_row, "bank"));
                        this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "pay_account", dwChild.GetItemString(li_row, "account"));
                    }
                    break;
                case "balaid":
                    dwChild = this.dw_1.GetChild(e.ColumnName);
                    // balaid works the same way on the bank and account columns; an unmatched code
                    // is rejected.
                    li_row = dwChild.FindRow("code='" + e.Data + "'", 1, dwChild.RowCount);
                    if (li_row > 0)
                    {
                        this.dw_1.SetItemNull(this.dw_1.il_CurrentRow, "bank");
                        this.dw_1.SetItemNull(this.dw_1.il_CurrentRow, "account");
                        ls_bank_code = e.Data;
                        ls_type = dwChild.GetItemString(li_row, "type");
                        if (ls_type == "现金帐户")
                        {
                            ls_payment = "现金";
                        }
                        else
                        {
                            this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "bank", dwChild.GetItemString(li_row, "bank"));
                            this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "account", dwChild.GetItemString(li_row, "account"));
                        }
                    }
                    else
                    {
                        MessageBox.Show("无效的合同号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
            }
        }

        //取消菜单
        public override bool ue_RemoveMenu()
        {
            // Removes the sort and custom menu items from this form.
            RemoveMenu(",m_sort,m_custom,");
            return true;
        }
    }
}
