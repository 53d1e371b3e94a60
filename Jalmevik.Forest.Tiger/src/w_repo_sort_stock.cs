/*
 * Reuses the stock analysis form with is_type set to "类别", and after base initialization retitles
 * the t_3 header and widens it.
 */
using System.Windows.Forms;



namespace Jalmevik.Forest.Tiger
{
    public class w_repo_sort_stock : w_acc_stock
    {
        /// <summary>
        /// 商品库存分析(类别)
        /// </summary>
        public w_repo_sort_stock()
        {
            is_type = "类别";

        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            dw_report.Modify("t_3.text='商品库存分析(类别)'");
            dw_report.Modify("t_3.width=4013");
        }
    }
}
