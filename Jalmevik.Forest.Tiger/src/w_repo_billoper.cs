/*
 * Report window that names its query window and report object, and asks for conditions to be
 * replaced from the query window.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    public class w_repo_billoper : w_basic_zgreport
    {
        public w_repo_billoper()
        {

        }
        public override void ue_initializtion()
        {
            // Set before the base call, so the name is in place while base initialisation runs.
            this.is_query_window = "dw_repo_billoper_query";
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_billoper";
            ReplaceFromQueryWindow = "YES";
        }
        public override string  AddCondition(string ls_item, string ls_value)
        {
            string where = string.Empty;
            string w_value = String.Empty;

            // Full-width spaces become ordinary spaces before trimming, so a value typed with them
            // alone counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return where;

            switch (ls_item.ToLower())
            {
                case "startdate":
                    break;
                case "enddate":
                    break;
            }
            return where;
        }
    }
}
