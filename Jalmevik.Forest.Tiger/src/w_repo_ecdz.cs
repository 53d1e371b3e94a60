/*
 * Queries second-discount promotions in pop_info. It is derived from w_repo_tjxx and adds its own
 * seven-way status radio group.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Linq;
using Jalmevik.Forest;





namespace Jalmevik.Forest.Tiger
{
    ///<summary>
    ///商品二次打折查询
    ///</summary>
    internal class w_repo_ecdz : w_repo_tjxx
    {
        public w_repo_ecdz()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            
            GroupBox gbox = CreateHRedioBox("待处理,正在执行,今日开始,今日结束,明日开始,明日结束,全部特价", "正在执行", 6, "");
            panel1.Controls.Add(gbox);
            gbox.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (this.panel1.Height - gbox.Height) / 2);
            gbox.Text = "查询方式";
        }

        public override void LoadDataWindowData(object obj1)
        {
            string ls_sql = string.Empty;
            // Replaces the base load with a first query for entries that have not yet ended and
            // whose department belongs to the current branch.
            ls_sql = string.Format(" and enddate>=date_format(now(),'%Y-%m-%d')  \r\n\t\t\t\tand exists(select 1 from sys_depart where sys_depart.branch_id='{0}' and sys_depart.code=pop_info.depart) ", SYS.organ_code);
            this.ue_query(ls_sql, null, true);
        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_sql = string.Empty;
            string where2 = string.Empty;

            // Only this bill-type restriction is added; the base condition and as_operator play no
            // part, because the base method is not called.
            where2 = string.Format(" and pop_info.bill_type in ('商品二次打折') ");
            ls_sql = base_function.gf_add_where(as_sql, where2);

            return ls_sql;
        }


    }
}
