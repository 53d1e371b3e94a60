/*
 * Cash register date adjustment bill window on `w_bill_acc_provider`. A new bill defaults its
 * period to the whole of today. The header button reads daily sales records for the header period
 * and the organ's departments into the detail grid. It first drops detail rows without a `kd` and
 * skips records whose source key is already present. Save is enabled only when at least one row
 * was added.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_selldate : w_bill_acc_provider
    {
        public w_bill_selldate()
        {
            // Find expression that matches detail rows with no `acckd`.
            this.dw_2.is_FindStr = "(isnull(acckd) or acckd='')";
        }

        private static string SqlEscape(string as_value)
        {
            return (as_value ?? string.Empty).Replace("'", "''");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
        }

        public override bool ue_addtive()
        {
            bool lb_rt = false;

            lb_rt = base.ue_addtive();
            if (!lb_rt) return false;

            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // End is today plus one day minus one second, which is 23:59:59 today, so the period
            // covers the whole day.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(1).AddSeconds(-1));
            return lb_rt;
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            is_bill_code = "bill_151";
            is_bill_type = "收银日期调整单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message"), 2);

            is_verify_proc = "up_selldate_verify";
            is_cancel_proc = "up_selldate_rollback";
            is_treasurer_proc = string.Empty;
            DSTable = "shopsell_fath";
            FathTable = "shopsell_fath";
            DetailTable = "shopsell_chi";

            is_query_window = "dw_basic_bill_query";

            this.dw_1.DataWindowObject = "dw_bill_selldate_fath";
            this.dw_2.DataWindowObject = "dw_bill_selldate_chi";
            this.dw_3.DataWindowObject = "dw_bill_adjustsell_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_selldate_fath_tree";
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "code";
        }

        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            string ls_sql = string.Empty;
            string ls_shop = string.Empty;
            DateTime ldt_start = new DateTime(1990, 1, 1);
            DateTime ldt_end = new DateTime(1990, 1, 1);
            int li_rtrow = this.dw_1.il_CurrentRow;
            string ls_id = string.Empty;
            string ls_kd = string.Empty;
            bool lb_rt = false;
            string ls_organ = string.Empty;

            // Commits pending header edits so the values read below are current.
            if (!this.dw_1.AcceptText()) return;
            ls_shop = this.dw_1.IsItemNull(li_rtrow, "shop") ? string.Empty : this.dw_1.GetItemString(li_rtrow, "shop");
            ldt_start = this.dw_1.IsItemNull(li_rtrow, "startdate") ? new DateTime(1990, 1, 1) : this.dw_1.GetItemDateTime(li_rtrow, "startdate");
            ldt_end = this.dw_1.IsItemNull(li_rtrow, "enddate") ? new DateTime(1990, 1, 1) : this.dw_1.GetItemDateTime(li_rtrow, "enddate");
            ls_organ = this.dw_1.IsItemNull(li_rtrow, "organ") ? string.Empty : this.dw_1.GetItemString(li_rtrow, "organ");
            ls_id = is_billid;

            if (ib_verify) return;
            if (ls_id == string.Empty)
                return;
            // Null dates default to 1990-01-01, so a missing start or end also fails this check
            // and shows the period error.
            if (ldt_start < new DateTime(2000, 1, 1) || ldt_end < new DateTime(2000, 1, 1))
            {
                MsgBox.ShowError("请设置设整期间!");
                return;
            }
            // Each source row gets this bill's id, a fresh uuid as `kd`, and its own key as
            // `acckd`. The unit price is `sum_sell / amount`, or null when amount is 0. Dates
            // include the time, so the end of day set at creation stays inclusive.
            ls_sql =
string.Format(@"select
	sell_waste_day.corpid,
	'{0}' as id,
	sell_waste_day.selldate as selldate,
	'' as organ,
	sell_waste_day.depart,
	ifnull(sell_waste_day.code,'') as code,
	sell_waste_day.barcode,
	commodity.name,
	commodity.spec,
	commodity.unit,
	commodity.sort,
	sell_waste_day.amount,
	sell_waste_day.amount * commodity.costprice as sum_cost,
	sell_waste_day.sum_sell as sum_source,
	(case when sell_waste_day.amount<>0 then sell_waste_day.sum_sell / sell_waste_day.amount else null end) as price,
	sell_waste_day.sum_sell as sum_price,
	commodity.incometax as tax,
	'' as jyfs,
	'A' as acctype,
	commodity.provider,
	'' as contractid,
	sell_waste_day.kd as acckd,
	sell_waste_day.type,
	uuid() as kd,
	100 as tick,
	sell_waste_day.receipt as remark
from sell_waste_day left join commodity on sell_waste_day.code=commodity.code
where 
		sell_waste_day.selldate>='{1}' 
		and sell_waste_day.selldate<='{2}' 
		and sell_waste_day.depart in (select code from sys_depart where organ='{3}')
	order by sell_waste_day.selldate", ls_id, ldt_start.ToString("yyyy-MM-dd HH:mm:ss"), ldt_end.ToString("yyyy-MM-dd HH:mm:ss"), SqlEscape(ls_organ));

            List<xdic> lds_1 = zg.GetSQLJSon(ls_sql) as List<xdic>;
            this.dw_2.SetRedrawOff();
            // Removes every detail row with an empty `kd`, searching again from the top after each
            // delete because row numbers shift.
            li_rtrow = dw_2.FindRow("isnull(kd) or kd=''", 1, dw_2.RowCount);
            while (li_rtrow > 0)
            {
                dw_2.DeleteRow(li_rtrow);
                li_rtrow = dw_2.FindRow("isnull(kd) or kd=''", 1, dw_2.RowCount);
            }
            foreach (var item in lds_1)
            {
                ls_kd = ForestJson.GetItem(item, "acckd");
                // Records without a key are skipped. So are records whose `acckd` already exists
                // in `dw_2`, so clicking again adds no duplicates.
                if (ls_kd == string.Empty) continue;
                li_rtrow = dw_2.FindRow("acckd='" + ls_kd + "'", 1, dw_2.RowCount);
                if (li_rtrow > 0)
                {
                    continue;
                }
                dw_2.ImportJson(item);
                lb_rt = true;
            }
            // Save is turned on only if at least one record was imported.
            if (lb_rt)
            {
                ue_setMenu("m_save", "enabled", "true");
            }
            this.dw_2.SetRedrawOn();
        }
    }
}
