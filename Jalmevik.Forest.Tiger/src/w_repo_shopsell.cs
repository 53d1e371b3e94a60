/*
 * A report over the "shopsell_fath" table with the top panel hidden, so the grid moves up to the
 * form's edge. AddCondition turns one query field and its value into an SQL "and" fragment. That
 * fragment always begins with a fixed filter on bill_type, even when the field or value is blank.
 * Fields it does not know are passed to the base class.
 */
using System;
using System.Windows.Forms;



namespace Jalmevik.Forest.Tiger
{
    class w_repo_shopsell : w_basic_zgreport
    {
        public w_repo_shopsell()
        {


        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            panel1.Visible = false;

            dw_report.Top = 5;

        }
 
        public override void ue_initializtion()
        {
            // Here the base initialization runs first, and the table, query window and report
            // object are set after it.
            base.ue_initializtion();
            DSTable = "shopsell_fath";
            is_query_window = "dw_repo_shopsell_query";
            dw_report.DataWindowObject = "dw_repo_shopsell";

        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            string cond = string.Empty;
            string ls_sql = string.Empty;

            // A full-width space becomes an ASCII space before trimming, so a value of only
            // full-width spaces counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();
            // Backslashes are doubled and quotes doubled for the SQL string literal: O'Neil
            // becomes O''Neil.
            string ls_sqlvalue = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            

            // Returned even for blank input, so each call adds the bill type filter.
            cond = " and shopsell_fath.bill_type ='联营成本对帐单'";
            if (ls_item == String.Empty || ls_value == String.Empty) return cond;

            switch (ls_item.ToLower())
            {
                case "billid":
                case "id":

                case "organ":
                case "depart":
                case "operator":
                case "verifier":
                case "provider":

                    // The field name, in its original case, becomes the column name and the value
                    // a prefix match: provider "P01" gives shopsell_fath.provider like 'P01%'.
                    cond += String.Format(" and shopsell_fath.{1} like '{0}%' ", ls_sqlvalue, ls_item);
                    break;

                case "startdate":

                    cond += String.Format(" and shopsell_fath.busdate>='{0}' ", ls_sqlvalue);
                    break;

                case "enddate":

                    // Keeps rows before the day after the end date, so all of the end day is
                    // included.
                    cond += String.Format(" and shopsell_fath.busdate<date_add('{0}',interval 1 day)", ls_sqlvalue);
                    break;

                case "code":
                case "name":
                case "sort":

                    // Matches commodities whose code, name or sort contains the value; the
                    // fragment refers to shopsell_chi, so that table must be part of the outer
                    // query.
                    cond += String.Format(" and exists(select 1 from commodity where commodity.{1} like '%{0}%' and commodity.code=shopsell_chi.code) ", ls_sqlvalue, ls_item);
                    break;


                default:
                    // The base receives the original value, not the escaped one.
                    cond += base.AddCondition(ls_item, ls_value);

                    break;
            }

            return cond;

        }

    }
}
