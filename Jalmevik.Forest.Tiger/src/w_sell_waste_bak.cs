/*
 * Reuses the daily cashier log report against the SELL_WASTE_BAK table and defaults the range to
 * the whole of yesterday.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_sell_waste_bak : w_sell_waste_day
    {
        public w_sell_waste_bak()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            // SELL_WASTE_BAK is aliased as SELL_WASTE_DAY so column references in the rest of the
            // inherited SQL still resolve. The match ignores case.
            dw_report.is_sql = System.Text.RegularExpressions.Regex.Replace(dw_report.is_sql,
                "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_BAK SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
             
             dw_report.Modify("t_title.text='历史收银员日志查询'");
        }


        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            qs["startdate"] = System.DateTime.Today.AddDays(-1);
            // Ending one second before today's midnight makes 23:59:59 yesterday the last moment
            // included.
            qs["enddate"] = System.DateTime.Today.AddSeconds(-1);
        }
    }
}
