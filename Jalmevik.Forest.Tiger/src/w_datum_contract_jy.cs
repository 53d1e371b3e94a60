/*
 * Sets up a contract window on the base w_datum_contract: the constructor sets the provider
 * filter, then ue_initializtion runs the base setup and names bill_037, the verify and rollback
 * procedures, the contract table and the DataWindow objects.
 */
namespace Jalmevik.Forest.Tiger
{
    internal class w_datum_contract_jy : w_datum_contract
    {
        public w_datum_contract_jy()
        {
            // The filter is a SQL condition on jyfs that lets only the two listed values through.
            this.isProviderFilter = "jyfs in ('经销','代销')";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_bill_code = "bill_037";
            this.is_bill_type = "自营供应商合同";
            // The title is the first four characters of the bill_037 config message; a shorter
            // message gives a shorter title.
            this.is_bill_title = g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 4);
            this.is_verify_proc = "up_contract_verify";
            this.is_cancel_proc = "up_contract_rollback";
            this.is_treasurer_proc = string.Empty;
            this.DSTable = "contract";
            this.FathTable = "contract";
            this.DetailTable = "";
            this.is_query_window = "dw_datum_contract_query";
            this.SetDataWindowObject("dw_1", "dw_datum_contract_jy", null);
            this.SetTabPageText("1", "合同管理");
            // This runs after dw_1 gets its object and tab text.
            this.ue_Setdwctrs();
            this.dw_tree.DataWindowObject = "dw_datum_contract_list";
        }
    }
}
