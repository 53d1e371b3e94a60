/*
 * Shows stock batches from cur_stock in a report that can be edited, and saves changed priorities
 * back to the database. AddCondition turns each query-window item into an SQL fragment for the
 * query. Date items give no fragment, and ModifyDefaultQueryData also drops the default start and
 * end dates, so no date limit applies to stock. ue_refresh makes the report editable after every
 * successful load. ue_save then gathers each modified row into one update statement plus one
 * shared multi-row insert into operator_log, and runs both as a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_stock_priority : w_basic_zgreport
    {
        public w_repo_stock_priority() : base()
        {
            // The menu list is comma-delimited, and the surrounding commas keep m_save a separate
            // entry.
            this.is_MenuItems += ",m_save,";
        }

        /// <summary>
        /// Escapes backslashes and doubles single quotes so a value can sit inside '...' in SQL
        /// text; for example O'Neil becomes O''Neil. A null value is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// DSTable and the query window are set before the base initialization runs, and the
        /// report's library list and DataWindow object are set after it.
        /// </summary>
        public override void ue_initializtion()
        {
            base.DSTable = "cur_stock";
            this.is_query_window = "dw_acc_stock_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_stock_priority";
        }

        public override String AddCondition(String ls_item, String ls_value)
        {
            string ls_ret = string.Empty;
            string ls_filter = string.Empty;
            // The full-width space is turned into an ordinary space before trimming, so a value
            // made only of such spaces becomes empty and yields no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_ret;
            switch (ls_item.ToLower())
            {
                // Both items match the batch id by prefix; for example, value 123 gives " and
                // cur_stock.acceptid like '123%' ".
                case "billid":
                case "id":
                    ls_ret = string.Format(" and cur_stock.acceptid like '{0}%' ", SqlText(ls_value));
                    break;
                case "organ":
                    // Matches exactly on the organ and keeps stock whose department belongs to
                    // that organ in sys_depart.
                    ls_ret = string.Format(" and cur_stock.depart in (select code from sys_depart where organ='{0}') ", SqlText(ls_value));
                    break;
                case "provider":
                case "depart":
                    // The item name itself becomes the column name, so provider or depart is
                    // compared by prefix.
                    ls_ret = string.Format(" and cur_stock.{0} like '{1}%' ", ls_item, SqlText(ls_value));
                    break;
                case "busdate1":
                case "busdate2":
                case "recdate1":
                case "recdate2":
                case "startdate":
                case "enddate":
                    // Date items return an empty string, so the stock list is never limited by
                    // date.
                    break;
                default:
                    ls_ret = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_ret;
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs.Remove("startdate");
            qs.Remove("enddate");
        }

        public override bool ue_save()
        {
            string ls_sql = string.Empty, sql_ = string.Empty;
            string ls_code = string.Empty; string ls_depart = string.Empty; string ls_kd = string.Empty; string ls_busid = string.Empty;
            string oprMach = base_function.GetLocalComputerName();
            string ls_log = string.Empty;
            decimal d_old = 0M, d_new = 0M;
            StringBuilder sb = new StringBuilder();
            StringBuilder sb_sql = new StringBuilder();
            for (int i = 1; i <= this.dw_report.RowCount; i++)
            {
                // Only rows in the primary buffer with status DataModified are saved; rows with
                // any other status are skipped.
                if (this.dw_report.GetRowStatus(i, Sybase.DataWindow.DataBuffer.Primary) != Sybase.DataWindow.RowStatus.DataModified) continue;
                ls_kd = this.dw_report.IsItemNull(i, "kd") ? string.Empty : this.dw_report.GetItemString(i, "kd");
                // kd is the key of the update, so a row without it is skipped.
                if (ls_kd == string.Empty) continue;
                ls_code = this.dw_report.IsItemNull(i, "code") ? string.Empty : this.dw_report.GetItemString(i, "code");
                ls_depart = this.dw_report.IsItemNull(i, "depart") ? string.Empty : this.dw_report.GetItemString(i, "depart");
                ls_busid = this.dw_report.IsItemNull(i, "acceptid") ? string.Empty : this.dw_report.GetItemString(i, "acceptid");
                // Rows missing code, depart or acceptid are also skipped, even though the update
                // uses only kd, because these values go into the log text.
                if (ls_code == string.Empty || ls_depart == string.Empty || ls_busid == string.Empty) continue;
                // A null old or new priority is treated as 0, both in the log and in the update.
                d_old = this.dw_report.IsItemNull(i, "priority") ? 0 : this.dw_report.GetItemDecimal(i, "priority");
                d_new = this.dw_report.IsItemNull(i, "priority_new") ? 0 : this.dw_report.GetItemDecimal(i, "priority_new");
                ls_log = string.Format("修改商品优先权，部门{0},编号{1},批次{2},原优先权{3},新优先权{4},KD={5}", ls_depart, ls_code, ls_busid, d_old, d_new, ls_kd);
                // The placeholders are swapped on purpose: {1} is the new priority and {0} is the
                // kd key.
                sb_sql.AppendFormat("update cur_stock set priority={1} where kd='{0}';", SqlText(ls_kd), d_new);

                // Each logged change becomes one values tuple ending in a comma. now() is
                // evaluated by the database, so the log time is server time.
                ls_sql = string.Format("('{0}',now(),'{1}','{2}','{3}','{4}'),", SYS.corpid, SqlText(op_code), SqlText(op_name), SqlText(oprMach), SqlText(ls_log));
                sb.Append(ls_sql);
            }
            // Any update statement is longer than 5 characters, so a shorter buffer means no row
            // qualified. The save then counts as done: flags are reset and the menu item is
            // disabled.
            if (sb_sql.Length < 5)
            {
                this.dw_report.ResetUpdateStatus();
                this.ue_setMenu("m_save", "enabled", "false");
                return true;//没有执行记录
            }
            ls_sql = sb.ToString();
            // Drops the trailing comma. sb is never empty here because each row that adds an
            // update also adds a log tuple.
            ls_sql = ls_sql.Substring(0, ls_sql.Length - 1);
            ls_sql = "insert into operator_log(corpid,oprtime,oprcode,oprname,workstation,oprinfo) values" + ls_sql;
            // The log insert follows the updates in the same transaction text, so either the
            // priorities and their log are written together or neither is.
            sb_sql.Append(ls_sql);
            if (!zg.ExecuteSQLTransaction(sb_sql.ToString()))
            {
                MsgBox.ShowError("库存优先权修改失败：" + zg.ErrorMessage);
                // On failure the row statuses are left as they were, so the same changes are
                // picked up by the next save.
                return false;
            }
            else
            {
                MsgBox.Show("库存优先权修改成功！");
                this.dw_report.ResetUpdateStatus();
                this.ue_setMenu("m_save", "enabled", "false");
                return true;
            }
        }


        /// <summary>
        /// A failed base refresh returns false without touching the report. Otherwise the report is
        /// switched to editable, with redraw turned off around Modify.
        /// </summary>
        public override bool ue_refresh()
        {
            if (!base.ue_refresh()) return false;
            this.dw_report.SetRedrawOff();
            dw_report.Modify("DataWindow.ReadOnly='no'");
            this.dw_report.SetRedrawOn();
            return true;
        }
    }
}
