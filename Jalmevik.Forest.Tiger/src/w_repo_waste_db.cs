/*
 * Shows a daily sales comparison chart in an embedded browser page instead of a DataWindow. OnLoad
 * opens a local canvas HTML page and builds the chart settings dictionary. The frame-load handler
 * and GetQueryResult both serialize that dictionary to JSON and pass it to the page's createReport
 * script. GetQueryResult checks the date span, sums sales and sales-return amounts per day from
 * the account table with prefix LIKE filters, and stores the rows and a total in the shared
 * dictionary before redrawing.
 */
namespace Jalmevik.Forest.Tiger {
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.Linq;
    using Jalmevik;
    using System.Drawing.Printing;

    /// <summary>
    /// w_repo_waste_db 的摘要说明。
    /// </summary>
    internal class w_repo_waste_db : w_basic_htmlreport {
        /// <summary>
        /// Holds the chart settings shared by OnLoad, the frame-load handler and GetQueryResult. It
        /// is null until OnLoad has run.
        /// </summary>
        private g.xdic dic = null;

        public w_repo_waste_db():base() {
            this.is_MenuItems += ",m_query,m_proview,m_print,m_close";
        }

        #region 方法
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            string path = Jalmevik.NoName.ApplicationPath + "\\html\\canvas.htm";
            path = @"file:///" + path.Replace("\\", "/");
            browser.OpenUrl(path);
            g.xdic title = new g.xdic();
            title["text"] = "商场销售每日对比图";
            dic = new g.xdic();
            dic["width"] = 800;
            dic["height"] = 1800;
            dic["title"] = title;
            dic["barHeigth"] = 25;
            dic["barMargin"] = 20;
            // The item list starts empty, so the render fired when the frame loads draws an empty
            // chart before any query.
            dic["items"] = new List<g.xdic>();

            browser.BrowserFrameLoadEnd += (object s1, EventArgs e1) => {
                string json0 = g.xjson.to_string(dic);
                // Backslashes in the JSON are doubled before the text is embedded in the script
                // call.
                browser.ExecuteScript("createReport(" + json0.Replace("\\", "\\\\") + ")");
            };
        }

        public override bool ue_print() {
            return base.ue_print();
        }

        public override void ue_initializtion() {
            this.is_query_window = "dw_repo_sellnow_query";
            base.ue_initializtion();
        }
        public override bool ue_save() {
            return true;
        }
        public override object GetQueryResult(IForestConnection zg1, object as_type, string as_where = "") {
            string sql = string.Empty;
            g.xdic data = as_type as g.xdic;
            string ls_date1 = string.Empty;
            string ls_date2 = string.Empty;
            int ildays = 0;
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            string ls_sort = string.Empty;
            // Appending % makes each filter a prefix match, and an empty value becomes % and
            // matches every row.
            ls_organ = data.GetString("organ") + "%";
            ls_depart = data.GetString("depart") + "%";
            ls_provider = data.GetString("provider") + "%";
            ls_sort = data.GetString("sort") + "%";
            ls_date1 = data.GetString("busdate1");
            ls_date2 = data.GetString("busdate2");
             DateTime d1 = Convert.ToDateTime(ls_date1);
             DateTime d2 = Convert.ToDateTime(ls_date2);
             // Only whole days are counted. From the 1st to the 31st of a month gives 30 and
             // passes, while one day more gives 31 and is refused. A reversed range gives a
             // negative count and is not refused.
             ildays=(d2-d1).Days;
             // Returning null leaves the chart as it was.
             if (ildays > 30) { MessageBox.Show("查询期间不能超过30天！"); return null; }

             // Only 销售 and 销售退货 rows are summed. The formatted date serves both as the group key
             // and as each bar's text.
             sql = string.Format("select date_format(busdate,'%Y年%m月%d日') as text,sum(sum_price) as value from account where busdate>='{0}' and busdate<='{1}' and resume in('销售','销售退货')\r\n\t\t\t\t\t\tand organ like '{2}' and depart like '{3}' and provider like '{4}' and sort like '{5}' group by date_format(busdate,'%Y年%m月%d日')",
                     EscapeSql(ls_date1), EscapeSql(ls_date2), EscapeSql(ls_organ), EscapeSql(ls_depart), EscapeSql(ls_provider), EscapeSql(ls_sort));

            List<g.xdic> items = zg.GetSQLJSon(sql) as List<g.xdic>;
            dic["items"] = items;
            // The total is formatted with two decimals, so an empty result list shows 0.00.
            dic["total"] = "(合计:" + items.Sum(row => row.GetDecimal("value")).ToString("0.00") + "元)";
            string json0 = g.xjson.to_string(dic);
            this.browser.ExecuteScript("createReport(" + json0.Replace("\\", "\\\\") + ")");
            return null;
        }

        private static string EscapeSql(string value) {
            // Null comes back unchanged. Backslashes are doubled before single quotes, so the
            // quotes added by the second step are not touched by the first.
            if(value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

	#endregion

	}
}
