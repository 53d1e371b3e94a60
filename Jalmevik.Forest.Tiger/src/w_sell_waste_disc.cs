/*
 * Reuses the daily cashier log report for the SELL_WASTE_DISC table, with its own DataWindow,
 * titles and a seven-day default range.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_sell_waste_disc : w_sell_waste_day
    {
        public w_sell_waste_disc()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.DSTable = "sell_waste_disc";
            dw_report.DataWindowObject = "dw_sell_waste_disc";

            // The rewrite runs after the DataWindow is switched, and the result goes into both the
            // form's and the report's is_sql. The alias keeps SELL_WASTE_DAY column references
            // valid.
            is_sql = dw_report.is_sql = System.Text.RegularExpressions.Regex.Replace(dw_report.is_sql,
                "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_DISC SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
             
             dw_report.Modify("t_title.text='商品满省促销统计'");
             dw_report.Modify("discount_t.text='满省金额'");
        }


        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            // The default range starts seven days back, and its end is today's date with no time
            // part.
            qs["startdate"] = System.DateTime.Today.AddDays(-7);
            qs["enddate"] = System.DateTime.Today;
        }

    }
}
