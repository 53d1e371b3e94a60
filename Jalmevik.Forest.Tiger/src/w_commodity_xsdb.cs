/*
 * Report window that runs the stored procedure up_repo_commodity_xsdb, with the account table as
 * DSTable and dw_commodity_xsdb_query as its query window.
 */
using System;
 using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_commodity_xsdb : w_basic_excelreport
    {
        public w_commodity_xsdb()
        {
            string sqlselect = string.Empty;

            is_sql = "execute up_repo_commodity_xsdb";
        }

        public override void ue_initializtion()
        {
            // DSTable and the query window are assigned after the base initialization rather than
            // before it.
            base.ue_initializtion();
            DSTable = "account";
            is_query_window = "dw_commodity_xsdb_query";
        }


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            var ls = new List<g.xdic>() { new g.xdic { { "code", "20" }, { "amount", 1.00M } }, new g.xdic { { "code", "30" }, { "amount", 2.00M } } };

            var xb = new g.xdic();

            xb["amount"] = ls.Sum(row => row.GetDecimal("amount"));
            

        }
        

    }

}
