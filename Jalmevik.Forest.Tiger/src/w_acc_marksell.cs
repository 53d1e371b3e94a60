/*
 * Brand-level variant of the w_acc_sell report that starts in the '品牌汇总' mode and offers a radio
 * group with three brand views, placed to the right of QuickBox. After every style pass it pins
 * the mark column and its header to x position 549.
 */
using System.Drawing;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger
{
    public class w_acc_marksell : w_acc_sell
    {

        public w_acc_marksell()
        {
            is_type = "品牌汇总";
            DataWindowClearDate = "NO";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            radio_CheckedChanged("品牌汇总", null);
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox cb = CreateHRedioBox("品牌汇总,品牌商品,品牌明细", "品牌汇总", 10, "");
            panel1.Controls.Add(cb);
            cb.Location = new System.Drawing.Point(QuickBox.Right + 10, (panel1.Height - cb.Height) / 2);
            cb.Text = "查询方式";
        }

        public override void SetControlStyle(object obj, string as_redraw = "YES")
        {
            base.SetControlStyle(obj, as_redraw);
            this.dw_report.Modify("mark.x='549'");
            this.dw_report.Modify("mark_t.x='549'");
        }
        public override string GenerateSQlQuery(g.xdic dic, string ls_sql)
        {
            string sqlstring = string.Empty;
            sqlstring = base.GenerateSQlQuery(dic, ls_sql);
            // Adds a condition to whatever query the base builds, so commodities with a null or
            // empty mark never appear.
            sqlstring = base_function.gf_add_where(sqlstring, " and ifnull(commodity.mark,'')<>''");
            return sqlstring;

        }
    }
}
