/*
 * Shows a period-over-period sales chart whose query gives a period type (日, 周 or 月), a number of
 * periods, and optional store and department codes. Initialization binds the query and report
 * objects and runs an opening query for 周 with 2 periods. CheckQuery caps the period count for
 * each type before a query runs, and ModifyQueryData fills missing store and department keys with
 * empty strings. After retrieval, ue_retrieveend looks up the chosen codes and writes their
 * display text into the report header.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using Jalmevik;
using System.Text;
using g;
using System.Windows.Forms.DataVisualization.Charting;
using System.Data;
using System.Data.OleDb;
using System.Drawing.Printing;
using System.Linq.Expressions;
using System.IO.Compression;


namespace Jalmevik.Forest.Tiger
{
    class w_graph_sell_hb : w_basic_zgreport
    {
        public w_graph_sell_hb()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // Only the report area stays in view; the base layout is kept and panel1 is hidden.
            panel1.Visible = false;

           
        }


        public override void ue_initializtion()
        {
            base.ue_initializtion();

            is_query_window = "dw_graph_sell_hb_query";
            dw_report.DataWindowObject = "dw_graph_sell_hb";
            
            // From here dw_main and dw_report refer to the same report control.
            dw_main = dw_report;

            // The opening query has no organ or depart keys, so ModifyQueryData turns them into
            // empty strings.
            xdic stype = new xdic();
            ForestJson.SetItem(stype, "type", "周");
            ForestJson.SetItem(stype, "nums", 2);

            this.ue_query(stype, null, true);
        }

        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            bool lb_ret = false;
            string ls_type = string.Empty;
            long ll_nums = 0;

            // Base validation runs first, and its error message is kept when it fails.
            lb_ret = base.CheckQuery(ref as_errmsg, qs);

            if (!lb_ret) return false;

            // Missing keys default to 日 with 3 periods. The limits are 31 for 日 and 12 for 周 and
            // 月, and any other type passes unchecked. For example, 周 with 13 fails with the
            // 12-week message, while 周 with 12 passes.
            ls_type = qs["type"] == null ? "日" : qs.GetString("type");
            ll_nums = qs["nums"] == null ? 3 : qs.GetLong("nums");
            switch (ls_type)
            {
                case "日":
                    if (ll_nums > 31)
                    {
                        as_errmsg = "日环比不能超过31天!";
                        return false;
                    }
                    break;
                case "周":
                    if (ll_nums > 12)
                    {
                        as_errmsg = "周环比不能超过12周!";
                        return false;
                    }
                    break;
                case "月":
                    if (ll_nums > 12)
                    {
                        as_errmsg = "月环比不能超过12月!";
                        return false;
                    }
                    break;
            }
            return true;
        }

        public override bool ModifyQueryData(xdic obj = null)
        {
            // 门店 and 部门 not given (as in the opening query) take every store and department.
            foreach (string ls_key in new[] { "organ", "depart" })
                if (obj[ls_key] == null) obj[ls_key] = string.Empty;
            return base.ModifyQueryData(obj);
        }

        /// <summary>
        /// 报表布局调整完成后触发,针对不同业态调整布局时使用(避免出错,建议不要使用太复杂的表达式,可以放入波浪线页里的代码中)
        /// </summary>
        /// <param name="as_currentid">主键过滤关键词</param>
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            bool lb_ret = false;
            string ls_jgmc = string.Empty;
            string ls_bmmc = string.Empty;

            // Base retrieval finishes before the header text is set, and its result is returned
            // unchanged whatever happens below.
            lb_ret = base.ue_retrieveend(zgpipe, as_currentid, as_redraw);

            // An empty organ code leaves the header untouched. Otherwise the code is replaced by
            // '[code]name' from sys_organ, with line breaks removed from the query output.
            // Department codes are handled the same way with sys_depart.
            ls_jgmc = jquery.GetString("organ");
            if (ls_jgmc != string.Empty)
            {
                ls_jgmc = zg.GetSQLResult(string.Format("select concat('[',code,']',name) from sys_organ where code='{0}' ", uf_sqlquote(ls_jgmc))).Replace("\r\n", "").Replace("\n", "");
            }

            ls_bmmc = jquery.GetString("depart");
            if (ls_bmmc != string.Empty)
            {
                ls_bmmc = zg.GetSQLResult(string.Format("select concat('[',code,']',name) from sys_depart where code='{0}' ", uf_sqlquote(ls_bmmc))).Replace("\r\n", "").Replace("\n", "");
            }

            // Failures of Modify are swallowed, so the retrieval result is still returned.
            try
            {
                if (ls_jgmc != string.Empty) dw_report.Modify(string.Format("t_organ.text='{0}'", "门店： " + ls_jgmc));
                if (ls_bmmc != string.Empty) dw_report.Modify(string.Format("t_depart.text='{0}'", "部门： " + ls_bmmc));
            }
            catch { }

            return lb_ret;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, and null
        /// becomes an empty string. For example, it's becomes it''s.
        /// </summary>
        private static string uf_sqlquote(string as_value)
        {
            return as_value == null ? string.Empty : as_value.Replace("'", "''");
        }
    }
}
