/*
 * Reports commodity costs per provider and lets the user choose a main provider for each
 * commodity, then writes that provider, cost and rate back to the commodity table. AddCondition
 * turns organ, depart and provider query fields into SQL, and AddOtherCondition appends is_where,
 * which chk1_CheckedChanged fills when the checkbox added in SetFormLayout is ticked.
 * Double-clicking the date_2 column copies the clicked row's provider into main_provider on every
 * row with the same code. ue_save then turns each modified row whose provider equals main_provider
 * into an UPDATE statement, and runs all the statements in one transaction.
 */
using System.Windows.Forms;
using System;
using System.Text;
using System.Drawing;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_commodity_cost : w_basic_zgreport
    {
        /// <summary>
        /// Extra SQL filter that AddOtherCondition appends to every query; it holds the
        /// multi-provider condition while the checkbox is ticked and is empty otherwise.
        /// </summary>
        public String is_where = String.Empty;

        public w_repo_commodity_cost()
        {
            // Menu item names are delimited by commas, with a leading and a trailing comma.
            is_MenuItems = ",m_save,m_delete,m_saveas,m_savexls,m_sort,m_custom,m_filter,m_query,m_print,m_close,m_advance_query,";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox ctr = CreateHCheckBox("仅显示多供应商商品", "", 5);
            panel1.Controls.Add(ctr);
            // Places the box 40 pixels right of the quick search box, vertically centred in panel1
            // and lifted 2 pixels.
            ctr.Location = new Point(QuickBox.Right + 40, (panel1.Height - ctr.Height) / 2 - 2);
            ctr.Text = "";
            // Calls the handler once with the inner checkbox so that is_where matches the
            // checkbox's starting state before any query runs; the null EventArgs is not read by
            // the handler.
            chk1_CheckedChanged(ctr.Controls[0], null);
        }

        public override void ue_initializtion()
        {
            this.DSTable = "commodity";
            this.is_query_window = "dw_datum_commodity_query";
            base.ue_initializtion();
            // The table and query window are set before base.ue_initializtion runs; the library
            // list and the DataWindow object are assigned after it returns.
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_provider_price";
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            String ls_sql = String.Empty;
            String ls_temp = String.Empty;
            // Full-width spaces become ASCII spaces before trimming, so a value made only of
            // full-width spaces counts as empty and adds no condition.
            ls_value = (ls_value.Replace("　", " ")).Trim();
            if (ls_item == String.Empty || ls_value == String.Empty) return ls_sql;
            // Doubles backslashes and single quotes so the value can sit inside a quoted SQL
            // literal; for example O'Hara becomes O''Hara.
            ls_temp = ls_value.Replace("\\", "\\\\").Replace("'", "''");

            switch (ls_item.ToLower())
            {
                case "organ":
                    // Prefix match on both the sell_data membership and COMM_LASTCOST.organ, so
                    // the value 01 also matches organ 0101.
                    ls_sql = ls_sql + $" and commodity.code in (select code from sell_data where organ like '{ls_temp}%') and COMM_LASTCOST.organ like '{ls_temp}%'";
                    break;
                case "depart":
                    ls_sql = ls_sql + $" and commodity.code in (select code from sell_data where depart like '{ls_temp}%') and COMM_LASTCOST.depart like '{ls_temp}%'";
                    break;
                case "provider":
                    ls_sql = ls_sql + $" and provider_price.provider like '{ls_temp}%' ";
                    break;
                default:
                    // Any other item goes to the base class with the unescaped, trimmed value.
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_sql;
        }

        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            String ls_temp = String.Empty;
            // A sender that is not a CheckBox leaves is_where unchanged.
            if (!(sender is CheckBox)) return;

            // Keeps commodities with more than one provider_price row that has an empty organ, a
            // normal state, and an id listed in contract_organ for the organ stored in
            // SYSTEM_CONFIG under code MS.
            ls_temp = " AND EXISTS(select 1 from provider_price p1 where p1.code=commodity.code and p1.organ='' and p1.state='正常' AND id IN"
                + "(SELECT id FROM contract_organ WHERE organ=(SELECT MESSAGE FROM SYSTEM_CONFIG WHERE CODE='MS') AND state='正常') group by p1.code having count(*)>1)";

            // When CenterID is set, the row must also have a normal sell_data record for the
            // current organ SYS.organ_code.
            if (CenterID != null)
                ls_temp += $" AND EXISTS(select 1 from sell_data where provider_price.code=sell_data.code and sell_data.organ='{SYS.organ_code}' and sell_data.state='正常')";

            // The new filter takes effect on the next query, through AddOtherCondition.
            is_where = (sender as CheckBox).Checked ? ls_temp : string.Empty;
        }

        public override string AddOtherCondition(g.xdic dic)
        {
            string ls_sql = string.Empty;
            ls_sql = base.AddOtherCondition(dic);
            // is_where begins with " AND", so it joins directly onto the base conditions.
            ls_sql += is_where;
            return ls_sql;
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string ls_code = string.Empty, ls_provider = string.Empty;
            int ll_row = 0;

            // Only a double-click on the date_2 column acts; any other column does nothing.
            if (dw_report.CurrentObject != "date_2") return;
            ls_code = (dw_report.IsItemNull(dw_report.il_CurrentRow, "code") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "code"));
            ls_provider = (dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider"));
            // A row without a code or a provider changes nothing and skips the refresh.
            if (ls_code == string.Empty || ls_provider == string.Empty) return;

            // ll_row is 0 here, so the search starts at row 1. For example, if code A has rows for
            // providers P1, P2 and P3 and the P2 row is double-clicked, all three rows get
            // main_provider P2, and ue_save then picks only the P2 row.
            ll_row = dw_report.FindRow("code='" + ls_code + "'", ll_row + 1, dw_report.RowCount);
            while (ll_row > 0 && ll_row <= dw_report.RowCount)
            {
                dw_report.SetItemString(ll_row, "main_provider", ls_provider);
                // Stops at the last row, because searching again from RowCount + 1 would start
                // past the end.
                if (ll_row == dw_report.RowCount) break;
                ll_row = dw_report.FindRow("code='" + ls_code + "'", ll_row + 1, dw_report.RowCount);
            }

            ue_refresh();
        }

        public override bool ue_save()
        {
            string ls_code = string.Empty, ls_provider = string.Empty, ls_modifyfind = string.Empty, ls_sqlerr = string.Empty, ls_sql = string.Empty;
            int ll_row = 0;
            decimal ldc_costprice = 0, ldc_rate = 0;

            StringBuilder sb = new StringBuilder();

            // Matches only edited rows whose own provider is the chosen main provider, which gives
            // one row per code chosen by a double-click.
            ls_modifyfind = "isRowModified() and provider=main_provider";
            ll_row = dw_report.FindRow(ls_modifyfind, ll_row + 1, dw_report.RowCount);
            while (ll_row > 0 && ll_row <= dw_report.RowCount)
            {
                ls_code = (dw_report.IsItemNull(ll_row, "code") ? string.Empty : dw_report.GetItemString(ll_row, "code"));
                ls_provider = (dw_report.IsItemNull(ll_row, "provider") ? string.Empty : dw_report.GetItemString(ll_row, "provider"));
                // A null cost or rate is saved as 0.
                ldc_costprice = (dw_report.IsItemNull(ll_row, "costprice") ? 0 : dw_report.GetItemDecimal(ll_row, "costprice"));
                ldc_rate = (dw_report.IsItemNull(ll_row, "rate") ? 0 : dw_report.GetItemDecimal(ll_row, "rate"));

                // Rows without a code or a provider are skipped, but the search still advances
                // with the same check for the last row.
                if (ls_code == string.Empty || ls_provider == string.Empty)
                {
                    if (ll_row == dw_report.RowCount) break;
                    ll_row = dw_report.FindRow(ls_modifyfind, ll_row + 1, dw_report.RowCount);
                    continue;
                }

                ls_code = ls_code.Replace("\\", "\\\\").Replace("'", "''");
                ls_provider = ls_provider.Replace("\\", "\\\\").Replace("'", "''");
                // One UPDATE per chosen row, keyed by commodity code; the statements are collected
                // and run together later.
                ls_sql = $"update commodity set provider='{ls_provider}',costprice={ldc_costprice},rate={ldc_rate} where code='{ls_code}';";
                sb.AppendLine(ls_sql);

                if (ll_row == dw_report.RowCount) break;
                ll_row = dw_report.FindRow(ls_modifyfind, ll_row + 1, dw_report.RowCount);

            }

            // Every generated statement is longer than 10 characters, so this test only skips the
            // transaction when no row was picked.
            if (sb.Length > 10)
            {
                // On failure the error is shown and the rows keep their modified status; on
                // success ResetUpdateStatus clears it, so the same rows are not saved again.
                if (!zg.ExecuteSQLTransaction(sb.ToString())) System.MsgBox.ShowError(zg.ErrorMessage);
                else dw_report.ResetUpdateStatus();
            }

            ue_refresh();

            // Returns true whether or not the transaction succeeded; a failure shows only in the
            // error box.
            return true;
        }
    }
}
