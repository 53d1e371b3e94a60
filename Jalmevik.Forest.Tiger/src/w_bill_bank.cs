/*
 * Runs the bank account change bill as a single-card window whose rows are filtered to the current
 * company. The constructor fixes the bill code, type, title, blank-row test and verify/rollback
 * procedure names, and initialization binds the DataWindow objects. New bills reuse or insert a
 * blank row, get their id from the server and stamp the default fields. Item changes check the
 * bank_code and balaid dropdown values and copy bank and account details, and AddCondition turns
 * the business-date query fields into SQL fragments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_bank : w_basic_zgdatum
    {
        public w_bill_bank()
        {
            // bill_050 serves both as the code passed to GetServerBillid and as the configuration
            // key read for the title's message.
            is_bill_code = "bill_050";
            is_bill_type = "帐户变更单";
            // The title is the organ code from its third character on, plus the first two
            // characters of the configured message. The first Substring call throws if the organ
            // code is shorter than 2 characters; a shorter message contributes what it has.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            // An unsaved row is one whose id is null or empty; ue_initializtion sets this again
            // after its base call.
            dw_1.is_FindStr = "isnull(id) or id=''";
            // The leading and trailing commas keep m_verify delimited inside the comma-separated
            // menu list.
            is_MenuItems += ",m_verify,";
            is_verify_proc = "up_bank_verify";
            is_cancel_proc = "up_bank_rollback";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Adds a corpid restriction to whatever is_sql holds after base.OnLoad, so only the
            // current company's records are retrieved.
            dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, " and corpid='" + SYS.corpid + "' ");
            dw_2.is_FathColumns = "id";
        }

        public override void ue_initializtion()
        {
            // Assigned before the base call so the query window name is already set when base
            // initialization runs.
            is_query_window = "dw_bill_bank_query";
            base.ue_initializtion();
            dw_1.is_FindStr = "isnull(id) or id=''";
            dw_1.DataWindowObject = "dw_bill_bank_card";
            dw_1.is_KeyColumn = "id";
            // pay_record is the header table that AddCondition's busdate filters qualify their
            // column with.
            FathTable = "pay_record";
            dw_tree.DataWindowObject = "dw_bill_bank_card_list";
            dw_1.BringToFront();
        }

        public override bool ue_addtive()
        {
            int ll_row = 0;
            int ll_rows = 0;
            if (!base.ue_addtive()) return false;
            // All three bill identifiers must be non-empty, or no row is prepared.
            if (is_bill_type == string.Empty || is_bill_title == string.Empty || is_bill_code == string.Empty) return false;
            // An existing blank row is reused, so repeated adds leave one unsaved row; otherwise
            // InsertRow(0) appends a row and returns its number.
            ll_rows = dw_1.FindRow("(isnull(id) or id='')", 1, dw_1.RowCount);
            if (ll_rows <= 0) ll_rows = dw_1.InsertRow(0);
            dw_tree.ScrollToRow(ll_rows);
            ll_row = ll_rows;
            dw_1.il_CurrentRow = ll_rows;
            dw_1.SetItemString(ll_rows, "organ_code", SYS.organ_code);
            dw_1.SetItemString(ll_rows, "bill_type", is_bill_type);
            // If no id comes back, the method returns false and leaves the row without an id, so
            // the next add finds and reuses it.
            string ls_id = zg.GetServerBillid(SYS.corpid,is_bill_code , is_bill_title);
            if (ls_id == string.Empty)
            {
                MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                return false;
            }
            dw_1.SetItemString(ll_rows, "id", ls_id);
            // The operator name is cut to at most 10 characters: a 14-character name keeps its
            // first 10, a 6-character name stays whole.
            if (dw_1.DataWindowColumnExists("operator")) dw_1.SetItemString(ll_row, "operator", op_name.Substring(0, op_name.Length > 10 ? 10 : op_name.Length));
            if (dw_1.DataWindowColumnExists("recdate")) dw_1.SetItemDateTime(dw_1.il_CurrentRow, "recdate", DateTime.Now);
            if (dw_1.DataWindowColumnExists("busdate")) dw_1.SetItemDateTime(dw_1.il_CurrentRow, "busdate", DateTime.Today);
            dw_1.SetColumn("bank_code");
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            ue_refresh();
            dw_1.Focus();
            dw_1.Focus();
            return true;
        }

        /// <summary>
        /// Only bank_code and balaid are handled. Each value must match a code in its own dropdown,
        /// or the edit is rejected and the old value kept. bank_code fills pay_bank and pay_account
        /// and returns; balaid falls through to fill bank and account.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int ll_rows = 0;
            DataWindowChild dww_child;
            List<string> ls_values = new List<string>();
            string ls_account = string.Empty, ls_bank_code = string.Empty, ls_corpid = string.Empty, ls_bank_sub = string.Empty;
            string ls_type = string.Empty, ls_aim = string.Empty;
            switch (e.ColumnName)
            {
                case "bank_code":
                    dww_child = dw_1.GetChild(e.ColumnName);
                    ll_rows = dww_child.FindRow("code='" + e.Data + "'", 1, dww_child.RowCount);
                    if (!(ll_rows > 0))
                    {
                        MessageBox.Show("无效的合同号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Clearing first means a cash-type account leaves these columns null, while
                    // any other type overwrites them with the dropdown row's values.
                    dw_1.SetItemNull(dw_1.il_CurrentRow, "pay_bank");
                    dw_1.SetItemNull(dw_1.il_CurrentRow, "pay_account");
                    ls_account = e.Data;
                    ls_type = dww_child.GetItemString(ll_rows, "type");
                    ls_aim = string.Empty;
                    if (ls_type == "现金帐户")
                    {
                        ls_aim = "现金";
                    }
                    else
                    {
                        dw_1.SetItemString(dw_1.il_CurrentRow, "pay_bank", dww_child.GetItemString(ll_rows, "bank"));
                        dw_1.SetItemString(dw_1.il_CurrentRow, "pay_account", dww_child.GetItemString(ll_rows, "account"));
                    }
                    // Returning here keeps the shared bank and account block below for balaid
                    // only.
                    return;
                case "balaid":
                    dww_child = dw_1.GetChild(e.ColumnName);
                    ll_rows = dww_child.FindRow("code='" + e.Data + "'",  1, dww_child.RowCount);
                    if (ll_rows <= 0)
                    {
                        MessageBox.Show("无效的合同号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                default:
                    return;
            }
            dw_1.SetItemNull(dw_1.il_CurrentRow, "bank");
            dw_1.SetItemNull(dw_1.il_CurrentRow, "account");
            ls_account = e.Data;
            ls_type = dww_child.GetItemString(ll_rows, "type");
            if (ls_type == "现金帐户")
            {
                ls_aim = "现金";
            }
            else
            {
                // Null dropdown values are written as empty strings, so a matched non-cash row
                // with no bank leaves bank empty rather than null.
                dw_1.SetItemString(dw_1.il_CurrentRow, "bank", dww_child.IsItemNull(ll_rows, "bank") ? string.Empty : dww_child.GetItemString(ll_rows, "bank"));
                dw_1.SetItemString(dw_1.il_CurrentRow, "account", dww_child.IsItemNull(ll_rows, "account") ? string.Empty : dww_child.GetItemString(ll_rows, "account"));
            }
        }

        public override bool ue_RemoveMenu()
        {
            RemoveMenu(",m_sort,m_custom,");
            return true;
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_folder = string.Empty;
            string ls_filter = string.Empty;
            // Full-width spaces become normal spaces before trimming; an empty item or value
            // yields an empty fragment.
            ls_value = ls_value.Replace("　", " ").Trim(); ;
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_folder;
            switch (ls_item.ToLower())
            {
                case "busdate1":
                    // busdate1 is an inclusive lower bound, with single quotes doubled.
                    ls_folder = string.Format(" and PAY_RECORD.busdate>='{0}' ", ls_value.Replace("'", "''")); break;
                case "busdate2":
                    string sql = " and PAY_RECORD.busdate<'{0}' ";
                    // The end date is parsed, moved forward one day and compared with <, so
                    // records at any time on the end day are included. DateTime.Parse throws on
                    // text it cannot read.
                    DateTime d = DateTime.Parse(ls_value);
                    d = d.AddDays(1);
                    ls_folder = string.Format(sql, d.ToString("yyyy-MM-dd")); break;
                default:
                    ls_folder = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_folder;
        }
    }
}
