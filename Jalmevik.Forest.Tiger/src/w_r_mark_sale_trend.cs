/*
 * Builds a month-by-month sales trend whose columns are created at run time. GetQueryResult turns
 * each distinct month in the returned rows into a column definition and rebuilds dw_report with
 * those columns. It then fills one row per mark and item pair, holding that pair's sum_sell for
 * each month and their total in sum_price.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;


namespace Jalmevik.Forest.Tiger
{
    class w_r_mark_sale_trend : w_basic_zgreport
    {
        public w_r_mark_sale_trend()
            : base()
        {
        }

        public override void ue_initializtion()
        {
            this.DSTable = "account";
            this.is_query_window = "dw_acc_sell_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_r_mark_sale_trend";
            dw_report.Location = new System.Drawing.Point(5, 7);
            dw_report.Height += 32;
        }

        public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
        {
            decimal price = 0;
            List<g.xdic> rss = null;
            g.xdic rs = qs as g.xdic;
            List<g.xdic> ls_data = new List<g.xdic>();
            string ls_column_template = "{'type':'column','x1':'50','x2':'300','y1':'50','y2':'300','color':'33554432','x':50,'y':50,'width':'300','height':'80','name':'abc','datatype':'decimail','font.face':'宋体','font.height':9,'fontsize':'9','font.weight':'400','alignment':0,'align':'0','expression':'0','coltype':'column','total':'1','font':'宋体','jc':'0','visible':'1','format':'0.00','express':'0'}";
            // The template is written with single quotes and converted to double quotes so that it
            // parses as JSON.
            ls_column_template = ls_column_template.Replace("'", "\"");
            rss = zg.GetProcJson("up_r_make_sale_trend", rs);
            var month_datas = rss.GroupBy(row => new Tuple<string>(row.GetString("month")));
            foreach (var row in month_datas)
            {
                // Each month parses a fresh copy of the template, so settings made for one column
                // do not carry into the next.
                rs = g.xjson.to_object(ls_column_template) as g.xdic;
                // Dashes become underscores and s is prefixed, so month text m-n yields column
                // sm_n. The same expression is rebuilt below to address that column.
                rs["name"] = "s" + row.Key.Item1.Replace("-", "_");
                rs["width"] = 500;
                rs["datatype"] = "decimal(2)";
                rs["title"] = row.Key.Item1;
                rs["align"] = "R";
                ls_data.Add(rs);
            }

            dw_report.SetRedrawOff();
            // Blanking and then reassigning the object reloads dw_report before
            // CreateDataWindowColumn adds this query's month columns.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = "dw_r_mark_sale_trend";
            this.CreateDataWindowColumn(dw_report, ls_data);
            dw_report.CreateDataWindow(null);
            // 这里是纯构建行列数据
            dw_report.Modify("sum_cost.visible=0");
            // x=10000 places sum_price beyond the generated month columns.
            dw_report.Modify("sum_price.x=10000");
            var mark_datas = rss.GroupBy(row => new Tuple<string,string>(row.GetString("mark"),row.GetString("item")));
            ls_data.Clear();
            dw_report.Reset();
            foreach (var row in mark_datas)
            {
                rs = new g.xdic();
                rs["mark"] = row.Key.Item1;
                rs["item"] = row.Key.Item2;
                price = 0;

                // Iterates the same month groups that produced the columns, so every generated
                // column gets a value in every row.
                foreach (var ggg in month_datas)
                {
                    // Sums sum_sell over every row with this mark, item and month; a month in
                    // which the pair has no rows gives 0. For example, rows of 5 and 7 give 12.
                    rs["s" + ggg.Key.Item1.Replace("-", "_")] = rss.Sum(row2 => ((row2.GetString("mark") == row.Key.Item1) && (row2.GetString("month") == ggg.Key.Item1) && (row2.GetString("item") == row.Key.Item2)) ? row2.GetDecimal("sum_sell") : 0);
                    price += rs.GetDecimal("s" + ggg.Key.Item1.Replace("-", "_"));
                }

                // sum_price is the pair's total across all months.
                rs["sum_price"] = price;

                ls_data.Add(rs);

            }
            dw_report.ImportJson(ls_data);
            dw_report.SetRedrawOn();
            return true;

        }
    }
}
