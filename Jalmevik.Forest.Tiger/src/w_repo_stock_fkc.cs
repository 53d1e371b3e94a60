/*
 * Negative-stock report: the inherited stock report, limited to cur_stock rows whose amount is
 * below zero.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{ 
    //负库存统计报表
    class w_repo_stock_fkc : w_repo_acc_stock
    {
        public string is_sortfs = string.Empty;
        public w_repo_stock_fkc()
        {
            is_sql_where = " and cur_stock.amount < 0 ";
            is_sortfs = " sum_cost A ";
        }
    }
}
