namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Payment-row receipt query using the default range for yesterday.
    /// </summary>
    internal class w_sell_waste_payment : w_basic_zgreport
    {

        public w_sell_waste_payment()
        {
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.DSTable = "sell_waste_payment";
            this.is_query_window = "dw_sell_waste_payment_query";


            this.dw_report.DataWindowObject  = "dw_sell_waste_payment";
        }

        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            // One second before midnight today, so the range covers all of yesterday.
            qs["startdate"] = System.DateTime.Today.AddDays(-1);
            qs["enddate"] = System.DateTime.Today.AddSeconds(-1);
        }

        /// <summary>The end by the payment's time (busdate is its day), so that an end with a time ends at that time.</summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = base.AddCondition(ls_item, ls_value);
            return ls_item.ToLower() == "enddate" ? ls_where.Replace(".busdate<", ".selldate<") : ls_where;
        }
    }
}
