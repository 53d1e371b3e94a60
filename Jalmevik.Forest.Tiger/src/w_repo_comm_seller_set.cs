/*
 * Runs a seller report whose query-window fields become SQL conditions on frame_dtl. Fields it
 * does not recognise are passed to the base class.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Linq;
using Jalmevik.Forest;





namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///w_repo_comm_seller_set 的摘要说明
    /// </summary>
    internal class w_repo_comm_seller_set : w_basic_zgreport
    {
        public w_repo_comm_seller_set()
        {


        }

        public override void ue_initializtion()
        {

            DSTable = "commodity";  //数据表名

            is_query_window = "dw_repo_comm_seller_set_query";

            // Base initialisation runs after DSTable and the query window name are set, and the
            // DataWindow object is assigned only after it.
            base.ue_initializtion();

            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_comm_seller_set";

        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles backslashes and single quotes so a value stays inside its quoted SQL
            // literal: O'Neil becomes O''Neil.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string condition = string.Empty;
            // Full-width spaces become ordinary spaces before trimming, so a value made only of
            // such spaces counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return condition;

            // Item names match regardless of case. "seller" filters on frame_dtl.manager, and
            // "depart" is a prefix match through sell_data, so "01" also matches "0102".
            switch (ls_item.ToLower())
            {
                case "organ":
                    condition += string.Format(" and frame_dtl.organ ='{0}' ", EscapeSqlValue(ls_value));
                    break;
                case "depart":
                    condition += string.Format(" and frame_dtl.code in(select code from sell_data where depart like '{0}%') ", EscapeSqlValue(ls_value));
                    break;
                case "seller":
                    condition += string.Format(" and frame_dtl.manager='{0}' ", EscapeSqlValue(ls_value));
                    break;
                case "startdate1":
                    condition += string.Format(" and frame_dtl.startdate >='{0}' ", EscapeSqlValue(ls_value));
                    break;
                case "startdate2":
                    condition += string.Format(" and frame_dtl.startdate <='{0}' ", EscapeSqlValue(ls_value));
                    break;
                default:
                    condition = base.AddCondition(ls_item, ls_value);
                    break;
                                 
            }

            return condition;
        }

    }
}
