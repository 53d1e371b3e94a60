/*
 * Runs a sales adjustment bill window derived from w_bill_acc_provider. Initialization runs the
 * base first, then sets bill metadata and DataWindows and tells dw_2 its first and last columns
 * and how to spot a blank detail row. The header button handler reads the code, period, new
 * provider and contract from the current dw_1 row, checks them, and queries matching sales account
 * rows. It then clears blank detail rows, imports each result whose account key is not already in
 * dw_2, and enables saving when anything was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik.Forest.Tiger;
using System.Data.SqlClient;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_adjustsell : w_bill_acc_provider
    {
        public w_bill_adjustsell()
        {


        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
        }
        public override void ue_initializtion()
        {
            // The base runs first here, so every value set below replaces what the base assigned.
            base.ue_initializtion();
            this.is_bill_code = "bill_249";
            this.is_bill_type = "商品销售调整单";
            // Substring(2) throws if organ_code is shorter than 2 characters; a configured message
            // shorter than 2 is taken whole.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_adjustsell_verify";
            this.is_cancel_proc = "";
            this.is_treasurer_proc = "";
            this.DSTable = "shopsell_fath";
            this.FathTable = "shopsell_fath";
            this.DetailTable = "shopsell_chi";
            this.is_query_window = "dw_basic_bill_query";
            this.dw_1.DataWindowObject = "dw_bill_adjustsell_fath";
            this.dw_2.DataWindowObject = "dw_bill_adjustsell_chi";
            this.dw_3.DataWindowObject = "dw_bill_adjustsell_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_adjustsell_fath_tree";
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "code";
            // A detail row counts as empty when its code is null or blank; the handler below uses
            // the same test.
            this.dw_2.is_FindStr = "(isnull(code) or code='')";
        }

        /// <summary>
        /// Null becomes an empty string; backslashes and single quotes are doubled, so O'Ne\l
        /// becomes O''Ne\\l before it is placed inside a quoted SQL literal.
        /// </summary>
        private static string SqlText(string as_value)
        {
            if (as_value == null) return "";
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        //adjust event
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            string ls_shop_id, ls_sql, ls_provider, ls_contractid;
            System.DateTime ld_c1, ld_c2;
            int li_row = dw_1.il_CurrentRow;

            string ls_id = "";
            string ls_accid = "";
            bool v_insert = false;

            // Pushes any pending edit into the buffer before reading; if the edit fails
            // validation, nothing happens.
            if (!dw_1.AcceptText()) return;

            ls_shop_id = dw_1.IsItemNull(li_row, "shop") ? "" : dw_1.GetItemString(li_row, "shop");
            // A null date falls back to the 1990 default, which is earlier than the 2000 cutoff
            // below, so an unset period always ends in the period error.
            ld_c1 = dw_1.IsItemNull(li_row, "startdate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(li_row, "startdate");
            ld_c2 = dw_1.IsItemNull(li_row, "enddate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(li_row, "enddate");
            ls_provider = dw_1.IsItemNull(li_row, "provider") ? "" : dw_1.GetItemString(li_row, "provider");
            ls_contractid = dw_1.IsItemNull(li_row, "contractid") ? "" : dw_1.GetItemString(li_row, "contractid");

            // The shop value is what the query matches against account.code; without it the
            // handler returns silently.
            if (ls_shop_id == "") return;
            ls_id = this.is_billid;

            // Verified bills and bills without an id are left untouched, with no message.
            if (this.ib_verify == true) return;
            if (ls_id == "") return;

            if (ld_c1 < new DateTime(2000, 1, 1) || ld_c2 < new DateTime(2000, 1, 1))
            {
                System.MsgBox.ShowError("请设置设整期间!");
                return;
            }
            // Both values are required; the provider also excludes account rows already booked to
            // that provider.
            if (ls_provider == "" || ls_contractid == "")
            {
                System.MsgBox.ShowError("请设置新供应商及合同号!");
                return;
            }

            // Selects sale and sale-return rows for the code within the inclusive date range,
            // limited to the two listed operating modes or rows with no acceptid. Each row carries
            // the bill id, sum_source as a copy of sum_price, the account's kd as acckd and a
            // fresh uuid as its own kd.
            ls_sql = string.Format(@"select
	account.corpid,
	'{0}' as id,
	account.busdate as selldate,
	account.organ,
	account.depart,
	account.code,
	account.barcode,
	commodity.name,
	commodity.spec,
	commodity.unit,
	commodity.sort,
	account.amount,
	account.sum_cost,
	account.sum_price as sum_source,
	account.sum_price,
	account.tax,
	account.acctype,
	account.jyfs,
	account.acctype as acctype,
	account.provider,
	account.contractid,
	account.kd as acckd,
	account.corpid,
	uuid() as kd,
	100 as tick
from account,commodity
where 
		account.busdate>='{1}' and account.busdate<='{2}' and account.code='{3}'
		and account.code=commodity.code and account.resume in ('销售','销售退货')
		and (account.jyfs in ('联营','租赁') or ifnull(account.acceptid,'')='')
		and account.provider<>'{4}'
	order by account.busdate", SqlText(ls_id), ld_c1.ToString("yyyy-MM-dd"), ld_c2.ToString("yyyy-MM-dd"), SqlText(ls_shop_id), SqlText(ls_provider));

            List<g.xdic> lpd = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

            //delete empty rows;
            dw_2.SetRedrawOff();
            // Each search restarts at row 1, because deleting shifts the rows after it; the loop
            // ends when FindRow finds no match.
            li_row = dw_2.FindRow("isnull(code) or code=''", 1, dw_2.RowCount);
            while (li_row > 0)
            {
                dw_2.DeleteRow(li_row);
                li_row = dw_2.FindRow("isnull(code) or code=''", 1, dw_2.RowCount);
            }

            foreach (g.xdic xd in lpd)
            {
                ls_accid = ForestJson.GetItem(xd, "acckd");
                // Rows without an account key are skipped, and a key already in dw_2 is not
                // imported again, so pressing the button twice adds no duplicates.
                if (ls_accid == "") continue;
                li_row = dw_2.FindRow("acckd='" + ls_accid + "'", 1, dw_2.RowCount);
                if (li_row > 0) continue;

                dw_2.ImportJson(xd);
                v_insert = true;
            }
            // Save is enabled only when at least one row was imported.
            if (v_insert)
            {
                ue_setMenu("m_save", "enabled", "true");
            }

            dw_2.SetRedrawOn();

        }
    }
}
