/*
 * A settlement report that hides the top panel and moves the report to the top of the form.
 * `AddCondition` filters `balance_fath` directly or through subqueries on `balance_chi`,
 * `pay_record` and `provider`. After each refresh the delete menu is enabled. Double-clicking a
 * row runs the same action as the "显示票据" context-menu item.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.ServiceProcess;

namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_balance : w_basic_zgreport
    {
        public w_repo_balance()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = false;
            this.dw_report.Top = 5; ;
        }

        public override void ue_initializtion()
        {
            DSTable = "balance_fath";
            is_query_window = "dw_repo_balance_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_balance";
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_wherestr = string.Empty;
            string ls_wherestr_str = string.Empty;
            string ls_tempwhere = string.Empty;
            // An empty value returns three spaces instead of an empty string. The value is not
            // trimmed here, so a value of only spaces still builds a condition.
            if (ls_value.ToString() == string.Empty) return "   ";
            string ls_sqlvalue = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            // Unlike the other reports, the item name is matched with its exact casing.
            switch (ls_item)
            {
                case "billid":
                    // Matches a settlement when any of its child lines has a voucher containing
                    // the value.
                    ls_wherestr = string.Format(" and balance_fath.id in (select id from balance_chi where balance_chi.voucher like '%{0}%') ", ls_sqlvalue);
                    break;
                case "paydate1":
                case "paydate2":
                    ls_tempwhere = " and exists(select 1 from pay_record where pay_record.busdate{1}='{0}' and pay_record.balaid=balance_fath.id) ";
                    // `paydate1` becomes `busdate>'value'` and `paydate2` becomes
                    // `busdate<'value'`. Both bounds are strict, so a payment dated exactly at the
                    // value is excluded.
                    ls_wherestr = string.Format(ls_tempwhere, ls_sqlvalue, ls_item == "paydate1" ? ">" : "<");
                    break;
                case "paystatu":
                    ls_tempwhere = " and {0} exists(select 1 from pay_record where pay_record.balaid=balance_fath.id) ";
                    // Only the exact value "未付款" selects settlements with no payment record. Any
                    // other value selects those with at least one.
                    ls_wherestr = string.Format(ls_tempwhere, ls_value == "未付款" ? "not" : "");
                    break;
                case "jyfs":
                    ls_wherestr = string.Format(" and balance_fath.provider in(select code from provider where jyfs like '{0}%') ", ls_sqlvalue);
                    break;
                case "organ":
                    // A comma list like "01,02" becomes "01','02" so it expands into several IN
                    // items; values without a comma are taken as one code.
                    if (ls_value.Contains(",")) ls_sqlvalue = ls_sqlvalue.Replace(",", "','");
                    ls_wherestr = string.Format(" and balance_fath.organ in('{0}') ", ls_sqlvalue);
                    break;
                default:
                    ls_wherestr = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_wherestr;
        }

        public override bool ue_refresh()
        {
            base.ue_refresh();
            // Runs after every refresh and returns true whatever the base refresh returned.
            ue_setMenu("m_delete", "enabled", "true");
            return true;
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            RightMenuClicked("显示票据", e);
        }

    }
}
