/*
 * Turns the accept bill window into a gift stock-in bill by running the base initialization and
 * then overwriting the bill code, title, verify and rollback procedures, title label, header query
 * SQL and detail DataWindow. Edits to sourceid get no handling here or in the base, a depart
 * search condition filters on the header's import column, and requests disable provider control,
 * enable depart control and clear provider and contract. A code entered in a detail row, once the
 * base accepts it, resets that row's cost price to zero.
 */
using System;
using System.Windows.Forms;

using System.Web;
using System.Speech.Synthesis;
using System.ServiceProcess;

using System.Data.Sql;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_presend_acc : w_bill_accept 
    {
        public w_bill_presend_acc()
        {
        }
        public override void ue_initializtion()
        {
            // The base call comes first, so every assignment below replaces the value the base
            // set.
            base.ue_initializtion();

            is_bill_code = "bill_242";
            is_bill_type = "赠品入库单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_presend_acc_verify";
            is_cancel_proc = "up_presend_acc_rollback";
            dw_1.Modify("t_billname.text='赠品入库单'");
            // Both bill names in the inherited header SQL text are replaced, so queries use this
            // bill's name whichever one the base SQL contains.
            dw_1.is_sql = dw_1.is_sql.Replace("商品验收单", "赠品入库单").Replace("通讯类验收单", "赠品入库单");
            dw_2.DataWindowObject = "dw_bill_presend_acc_chi";
        }

        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            switch (e.ColumnName)
            {
                // A sourceid edit is not passed to the base handler.
                case "sourceid":
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_condition = string.Empty;
            string ls_where = string.Empty;

            ls_value = ls_value.Replace("　", " ").Trim();

            if (ls_item == string.Empty || ls_value == string.Empty) return ls_condition; 
            switch (ls_item.ToLower())
            {
                case "depart":
                    // A depart value matches as a prefix of billdata_fath.import, with quotes
                    // doubled, so O'K gives like 'O''K%'.
                    ls_condition = string.Format(" and billdata_fath.import like '{1}%' ", ls_item, ls_value.Replace("'", "''"));
                    break;
                default:
                    ls_condition=base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_condition;
        }

        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            // The base always receives null, so any js passed in is discarded and a new request is
            // built.
            js=base.NewRequestJson(as_type, null);
            js["provider_ctrl"] = "NO";
            js["depart_ctrl"] = "YES";
            js["provider"] = "";
            js["contractid"] = "";
            return js;
        }
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            base.dw_2_ItemChanged(sender, e);
            // A rejected edit stops here, so cost price is reset only after the base accepts the
            // code.
            if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject) return;
            string ls_column;
            ls_column = e.ColumnName;
            switch(ls_column)
            {
                case "code":
                    if (e.Data != string.Empty) dw_2.SetItemDouble(e.RowNumber, "costprice", 0);
                    break;
                default:
                    break;
            }
        }
    }
}
