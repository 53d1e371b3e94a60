/*
 * Builds the purchase-side SQL filter for operator balance printing: the inherited operator
 * condition is applied first, then an exists clause keeps only balance_fath rows whose provider
 * has jyfs 经销 or 代销.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_balance_print_zy : w_bill_balance_prov
    {
        public w_balance_print_zy()
        {
        }

        public override String AddOperatorPurCondition(String as_sql, String as_operator)
        {
            String ls_sql = string.Empty;
            ls_sql = base.AddOperatorPurCondition(as_sql, as_operator);
            ls_sql = base_function.gf_add_where(ls_sql, " and exists(select 1 from provider where provider.jyfs in ('经销','代销') and provider.code=balance_fath.provider) ");
            return ls_sql;
        }
    }
}
