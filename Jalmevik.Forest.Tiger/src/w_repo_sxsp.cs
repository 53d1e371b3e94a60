/*
 * Builds a report over cur_stock that hides the query panel and moves the DataWindow to the top of
 * the form. Its AddCondition matches organ against sell_data by substring, turns busdate1 and
 * busdate2 into blank text, and leaves every other field to the base class.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_sxsp : w_basic_zgreport
    {
        public w_repo_sxsp()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
            // The report moves up into the space freed by the hidden panel.
            dw_report.Top = 5;
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "cur_stock";
            // Uses the query window named dw_repo_cbsp_query rather than one named after this
            // report.
            is_query_window = "dw_repo_cbsp_query";
            dw_report.DataWindowObject = "dw_repo_sxsp";
        }        

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql = string.Empty;
            string one_all = string.Empty;

            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_sql;

            switch (ls_item.ToLower())
            {
                case "organ":
                    ls_sql = string.Format(" and sell_data.organ like '%{0}%' ", ls_value.Replace("\\", "\\\\").Replace("'", "''"));
                    break;
                case "busdate1":
                case "busdate2":
                    // The date keys yield only blanks, so no date condition is added and the base
                    // handling for them is bypassed.
                    ls_sql="          ";
                    break;
                default :
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_sql;
        }



    }

}
