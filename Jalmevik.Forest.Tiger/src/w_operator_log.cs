/*
 * Lists entries from the operator_log table, filtered by operator code, by text inside the log
 * message and by a time range. AddCondition turns each query field into an ' and ...' SQL
 * fragment, and GetQuickQueryString turns the quick box text into a message search.
 * ModifyDefaultQueryData makes the default range end at the current time.
 */
using System;
using System.Windows.Forms;
using Jalmevik;
using g;
using System.IO.Compression;
namespace Jalmevik.Forest.Tiger
{
    class w_operator_log : w_basic_zgreport
    {
        public w_operator_log()
        {
        }

        public override void ue_initializtion()
        {
            // DSTable and is_query_window are assigned before base.ue_initializtion, so they
            // already hold these values while the base method runs.
            DSTable = "operator_log";
            is_query_window = "dw_operator_log_query";

            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_operator_log";
        }


        //条件设置
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_add = string.Empty;
            string ls_comcode = string.Empty;

            // Full-width spaces become normal spaces before trimming, so a value made only of them
            // counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ");
            ls_value = ls_value.Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_add;

            // Keys are matched case-insensitively. Unknown keys return an empty string and do not
            // fall back to the base class.
            switch (ls_item.ToLower())
            {
                case "operator":
                    ls_add = string.Format(" and operator_log.oprcode= '{0}' ", uf_sqlquote(ls_value));
                    break;
                case "oprinfo":
                    ls_add = string.Format(" and operator_log.oprinfo like '%{0}%' ", uf_sqlquote(ls_value));
                    break;
                case "startdate":
                    // Both bounds are inclusive and are compared with oprtime as quoted text.
                    ls_add = string.Format(" and operator_log.oprtime>='{0}' ", uf_sqlquote(ls_value));
                    break;
                case "enddate":
                    ls_add = string.Format(" and operator_log.oprtime<='{0}' ", uf_sqlquote(ls_value));
                    break;
            }

            return ls_add;
        }

        //条件设置
        public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {


            string ls_return = string.Empty;

            // The message text is always searched. Empty input gives like '%%', which matches
            // every non-null oprinfo.
            ls_return = string.Format(" and operator_log.oprinfo like '%{0}%' ", uf_sqlquote(as_info));
            return ls_return;

        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            // This replaces any end date the base defaults set, so by default the range ends now.
            qs["enddate"] = DateTime.Now; 
        }

        private static string uf_sqlquote(string as_value)
        {
            return as_value == null ? string.Empty : as_value.Replace("'", "''");
        }
    }

}
