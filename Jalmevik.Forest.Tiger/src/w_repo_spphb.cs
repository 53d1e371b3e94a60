/*
 * Sales ranking report built on w_acc_sell. Initialisation hides panel1, moves the grid to the
 * top, picks the 商品排行 mode and sets the title. When the query asks for a positive row count,
 * GenerateSQlQuery adds a descending order by a chosen aggregate plus a limit to the base SQL.
 */
using System.Data;
using System.Windows.Forms;
using System.Text;


using g;
using Jalmevik;


namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 商品销售排行榜
    /// </summary>
    public class w_repo_spphb : w_acc_sell
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public w_repo_spphb()
        {
            is_type = "商品汇总";
            DataWindowClearDate = "NO";
        }

        /// <summary>
        /// 窗口初始化
        /// </summary>
        public override void ue_initializtion()
        {
            //初始化
            base.ue_initializtion();
            this.is_query_window = "dw_repo_spphb_query";
            panel1.Visible = false;
            this.dw_report.Top = 5;
            // Chooses the ranking mode by calling the handler directly, with a string as sender
            // and null event args.
            this.radio_CheckedChanged("商品排行", null);
            this.dw_report.SetRedrawOff();
            this.dw_report.Modify("t_title.text='商品销售排行榜'");
            this.dw_report.SetRedrawOn();
        }

        public override string GenerateSQlQuery(xdic dic, string ls_sql)
        {
            int li_rows = 0;
            ls_sql = base.GenerateSQlQuery(dic, ls_sql);
            // A row count of zero or less leaves the base SQL without ordering or limit.
            li_rows = dic.GetInt32("rows");
            if (li_rows > 0)
            {
                // sortfs picks the ranking aggregate, and any other value, including empty, ranks
                // by sum(sum_price). For example, rows 10 with 毛利 appends order by sum(sum_price -
                // sum_cost) desc limit 10.
                switch (dic.GetString("sortfs"))
                {
                    case "销售成本":
                        ls_sql = ls_sql + " order by sum(sum_cost) desc ";
                        ls_sql = ls_sql + " limit " + li_rows.ToString();
                        break;
                    case "销售数量":
                        ls_sql = ls_sql + " order by sum(amount) desc ";
                        ls_sql = ls_sql + " limit " + li_rows.ToString();
                        break;
                    case "毛利":
                        ls_sql = ls_sql + " order by sum(sum_price - sum_cost) desc ";
                        ls_sql = ls_sql + " limit " + li_rows.ToString();
                        break;
                    default:
                        ls_sql = ls_sql + " order by sum(sum_price) desc ";
                        ls_sql = ls_sql + " limit " + li_rows.ToString();
                        break;
                }
            }
            return ls_sql;
        }
    }
}
