
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 折价销售和单据相同，查询窗口也是一样
    /// </summary>
    class w_repo_agio_sell : w_basic_zgreport
    {
        /// <summary>
        /// DataWindowClearDate is set in the constructor so that it is in place before
        /// initialisation.
        /// </summary>
        public w_repo_agio_sell()
        {
            DataWindowClearDate = "NO";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
        }
        public override void ue_initializtion()
        {
            // The query window name is set before base initialisation runs, so it is already in
            // place during the base setup.
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();

            dw_report.LibraryList = this.is_LibraryList;
            dw_report.DataWindowObject = "dw_bill_agio_sell";
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            // Only the field name is compared case-insensitively. The id must match exactly, and
            // backslashes and single quotes are doubled before the value goes into the SQL
            // literal.
            if (ls_item.ToLower() == "id") return string.Format(" and adjust_fath.id='{0}' ", ls_value.Replace("\\", "\\\\").Replace("'", "''"));
            return base.AddCondition(ls_item, ls_value);
        }

    }
 
}
