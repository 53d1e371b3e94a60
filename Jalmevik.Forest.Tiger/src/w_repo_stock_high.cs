/*
 * Stock report on cur_stock. At construction it stores an execute statement for up_repo_stock_high
 * in is_sql_where, filled with the corporation, organ and operator codes.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_stock_high : w_basic_zgreport
    {
        public w_repo_stock_high()
        {
            // Only corpid, organ_code and op_code are substituted; every other procedure argument
            // is a fixed literal.
            is_sql_where = string.Format("execute up_repo_stock_high '{0}', '{1}','%','%','%','%','%','%','%','','{2}','金额',0,null,null,null,null", SYS.corpid, SYS.organ_code, op_code);
        }

        public override void ue_initializtion()
        {
            DSTable = "cur_stock";
            is_query_window = "dw_repo_stock_high_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_stock_high";
        }
    }
}
