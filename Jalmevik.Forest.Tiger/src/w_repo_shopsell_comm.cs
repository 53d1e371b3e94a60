/*
 * A single-item sales report over the "account" table, which keeps its dates between loads.
 * AddCondition maps each query field to an SQL "and" fragment on account columns. Blank input
 * yields an empty string. Unknown fields go to the base class.
 */
using System;

using System.Windows.Forms;



namespace Jalmevik.Forest.Tiger
{
    class w_repo_shopsell_comm : w_basic_zgreport
    {
        public w_repo_shopsell_comm()
        {
            DataWindowClearDate = "NO";
        }

        
        public override void ue_initializtion()
        {
            // Table and query window are set before the base initialization; the library and
            // report object after it.
            DSTable = "account";
            is_query_window = "dw_acc_sell_query";

            base.ue_initializtion();
            
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_shopsell_comm";


        }
        /// <summary>
        /// 店内商品单品销售统计
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string lsp_cond = string.Empty;
            string ls_sql = string.Empty;

            ls_value = ls_value.Replace("　", " ").Trim();
            string ls_sqlvalue = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            
            // Unlike the joint-venture report, blank input adds no filter at all.
            if (ls_item == String.Empty || ls_value == String.Empty) return lsp_cond;

            switch (ls_item.ToLower())
            {
                case "billid":
                case "id":
                    // Both bill number keys filter acceptid by prefix.
                    lsp_cond = String.Format(" and account.acceptid like '{0}%' ", ls_sqlvalue);
                    break;

                case "organ":

                    // An organ filters by the departments that sys_depart lists under it.
                    lsp_cond = String.Format(" and account.depart in (select code from sys_depart where organ='{0}') ", ls_sqlvalue);
                    break;
                     

                case "provider":
                    // A value with a comma anywhere is treated as a list: "P1,P2" becomes
                    // ',P1,P2,' like concat('%,',account.provider,',%'), which matches provider P2
                    // exactly. Otherwise it is a prefix match.
                    if (ls_value.StartsWith(",") || ls_value.IndexOf(",") > 0)
                    {
                        lsp_cond = String.Format(" and '{1}' like concat('%,',account.{0},',%') ", ls_item, "," + ls_sqlvalue + ",");
                    }
                    else {
                        lsp_cond = String.Format(" and account.{0} like '{1}%' ", ls_item, ls_sqlvalue);
                    }
                    break;
                     
                case "depart":

                    lsp_cond = String.Format(" and account.{0} like '{1}%' ", ls_item, ls_sqlvalue);
                    break;

                case "startdate":

                    lsp_cond = String.Format(" and account.busdate>='{0}' ", ls_sqlvalue);
                    break;

                case "enddate":

                    string cond = " and account.busdate<'{0}' ";
                    // The unescaped value is parsed and throws if it is not a date; one day is
                    // added and the time dropped, so the whole end day is kept, and a month's last
                    // day rolls over to the next month's first.
                    DateTime startday = DateTime.Parse(ls_value);
                    startday = startday.AddDays(1);
                    lsp_cond = String.Format(cond, startday.ToString("yyyy-MM-dd"));
                    break;

                default:
                    lsp_cond = base.AddCondition(ls_item,ls_value);

                    break;
            }

            return lsp_cond;

        }

    }
}
