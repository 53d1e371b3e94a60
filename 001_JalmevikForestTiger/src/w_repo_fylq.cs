using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Contract report driven by the contract query window over the commodity table.
    /// </summary>
    class w_repo_fylq : w_basic_zgreport
    {
        public w_repo_fylq()
        {

        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            this.is_query_window = "dw_datum_contract_query";
            dw_report.DataWindowObject = "dw_repo_fylq";
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            if (ls_item.ToLower() == "id") return string.Format(" and commodity.id='{0}' ", ls_value.Replace("\\", "\\\\").Replace("'", "''"));
            return base.AddCondition(ls_item, ls_value);
        }
    }
}
