/*
 * Draws a 3D pie of sum_sell or sum_ml (price minus cost) over a date range, split by top-level
 * comm_sort entry, sys_depart or sys_organ. ue_initializtion builds the chart, binds the empty
 * inherited table and queries yesterday with the first grouping. GetQueryResult picks one of three
 * SQL statements by the item field, refills mydt through ue_ImportChart and rebinds through
 * uf_Bind_Chart. ue_ImportChart leaves the row count in ld_count and both totals in ls_totala and
 * ls_totalb, which uf_Bind_Chart reads for label placement and the bottom title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.Data;

namespace Jalmevik.Forest.Tiger
{
    class w_graph_sell_sorttb : w_basic_graph
    {
        public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
        private System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
        /// <summary>
        /// Suffix of title1. After each query it is replaced with a text that names the grouping.
        /// </summary>
        public string ls_title = "销售占比图(大类/部门/机构)";
        public string ls_totala = "";
        public string ls_totalb = "";
        /// <summary>
        /// Slice count from the last import. Above 5, the labels move outside the pie.
        /// </summary>
        int ld_count = 0;
        /// <summary>
        /// Kept from the last query so ue_ImportChart can put the date range into the totals text.
        /// </summary>
        string ls_startdate = string.Empty, ls_enddate = string.Empty;
        public w_graph_sell_sorttb()
        {
            mydt.Columns.Add("sort");
            mydt.Columns.Add("sum_sell");
            mydt.Columns.Add("sum_ml");
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = true;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            this.dw_report.Visible = false;
            this.panel1.Dock = DockStyle.Fill; // the chart's panel takes the sheet at whatever size the frame gives it
            GroupBox localCollectBox = this.CreateHRedioBox("金额,毛利", "金额", 10, "");
            this.panel1.Controls.Add(localCollectBox);
            localCollectBox.Location = new System.Drawing.Point(10, 7);
            localCollectBox.Text = "查询方式";
            // Matches the default option passed to CreateHRedioBox just above, so the first bind
            // plots sum_sell.
            this.ls_type = "金额";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_graph_sell_sorttb_query";
            this.dw_report.Visible = false;

            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            // Must run before uf_Bind_Chart, which reads Series[0] and the series named Series1.
            uf_CreateChart();
            this.panel1.Controls.Add(this.chart1);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();

            uf_Bind_Chart();

            g.xdic ld_query = new g.xdic();
            DateTime today = DateTime.Now;
            // {0:d} is the current culture's short date, so the text's length and order depend on
            // the machine. ue_ImportChart falls back to fixed wording when the text is shorter
            // than ten characters.
            string d1 = String.Format("{0:d}", today.AddDays(-1));
            string d2 = String.Format("{0:d}", today.AddDays(-1));
            ForestJson.SetItem(ld_query, "startdate", d1);
            ForestJson.SetItem(ld_query, "enddate", d2);
            ForestJson.SetItem(ld_query, "item", "大类");
            this.ue_query(ld_query);
        }
        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // Whenever the query window shows the item field, its default is forced to the first
            // grouping, the same one GetQueryResult falls back to when item is empty.
            if (this.dw_query.DataWindowObjectExists("item") && this.dw_query.GetProperty("item.visible") == "1")
                qs["item"] = "大类";
        }
        public override void uf_Bind_Chart()
        {
            this.chart1.DataSource = this.mydt;
            // Any ls_type other than the first radio option plots sum_ml and shows its total.
            if (ls_type == "金额")
            {
                this.chart1.Series[0].YValueMembers = "sum_sell";
                this.title2.Text = ls_totala;
            }
            else
            {
                this.chart1.Series[0].YValueMembers = "sum_ml";
                this.title2.Text = ls_totalb;
            }
            this.chart1.Series[0].XValueMember = "sort";
            this.title1.Text = ls_type + ls_title;
            // With more than five slices, labels go outside the pie with black connecting lines.
            // Both are custom properties of the pie series, looked up by the name uf_CreateChart
            // gives it.
            if (ld_count > 5)
            {
                this.chart1.Series["Series1"]["PieLineColor"] = "Black";
                this.chart1.Series["Series1"]["PieLabelStyle"] = "Outside";
            }
            this.chart1.DataBind();
        }
        public void uf_CreateChart()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.SuspendLayout();

            chartArea1.Area3DStyle.Enable3D = true;
            chartArea1.Area3DStyle.IsClustered = true;
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);

            legend1.Enabled = false;
            legend1.Name = "Legend1";
            this.chart1.Legends.Add(legend1);

            this.chart1.Location = new System.Drawing.Point(10, 15);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;
            series1.IsValueShownAsLabel = true;
            // #VALX and #VAL are chart label keywords for the X value, here the [code]name text,
            // and the Y value.
            series1.Label = "#VALX: #VAL";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            series1.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.String;
            this.chart1.Series.Add(series1);
            // The initial size leaves 40 pixels of width and 30 of height, measured from
            // ClientSize when this runs.
            this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width - 40, this.ClientSize.Height - 30);
            this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; // follows the sheet's size, which the frame gives it after loading
            this.chart1.TabIndex = 0;
            this.chart1.Text = "chart1";
            this.title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.title1.ForeColor = Color.Blue;
            this.title1.Name = "title1";
            this.title1.Text = ls_title;
            this.chart1.Titles.Add(this.title1);
            // title2
            this.title2.Alignment = System.Drawing.ContentAlignment.BottomCenter;
            this.title2.Name = "title2";
            this.title2.Text = ls_totala;
            this.chart1.Titles.Add(this.title2);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Same escaping as the line chart: backslashes and single quotes are doubled, and null
        /// passes through.
        /// </summary>
        private static string uf_sqltext(string as_value)
        {
            if (as_value == null) return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }
        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            string ls_sql = string.Empty;
            string ls_organ = string.Empty;
            string ls_item = string.Empty;

            g.xdic qs = as_type as g.xdic;
            ls_organ = qs.GetString("organ") + "%";
            ls_item = qs.GetString("item");
            if (ls_item == "" || ls_item == null || ls_item.Length < 1) ls_item = "大类";

            // Stored in fields, unlike organ and item, because ue_ImportChart reads them to label
            // the totals.
            ls_startdate = qs.GetString("startdate");
            ls_enddate = qs.GetString("enddate");
            switch (ls_item)
            { 
                case "大类":
                    // Rolls each account row up to its top-level sort. The inner query keeps
                    // comm_sort codes that no shorter code prefixes, and the join matches
                    // account.sort by that prefix. With sorts 01, 0101 and 02, only 01 and 02 are
                    // kept, and an account in 0101 counts under 01. Both dates are inclusive.
                    ls_sql = string.Format(@"select sortx.code,sortx.name,sum(account.sum_price) as sum_sell, sum(account.sum_price -account.sum_cost) as sum_ml
							from account inner join
							(select code,name from comm_sort cs where exists(
								select count(code) from comm_sort where length(code)<length(cs.code) and cs.code like concat(comm_sort.code,'%')
								having count(code)=0)) sortx
							on account.sort like concat(sortx.code,'%')
							where account.busdate>='{0}' and account.busdate<='{1}' and organ like '{2}'
								and account.resume like '销售%'
								group by sortx.code,sortx.name;"
                    , uf_sqltext(ls_startdate), uf_sqltext(ls_enddate), uf_sqltext(ls_organ));
                    break;
                case "部门":
                    // Department and organization groupings join on exact codes, so account rows
                    // whose code is absent from the lookup table drop out of the inner join.
                    ls_sql = string.Format(@"select sortx.code,sortx.name,sum(account.sum_price) as sum_sell,sum(account.sum_price -account.sum_cost) as sum_ml
							from account inner join
								(select code,name from sys_depart) sortx 
							on account.depart=sortx.code
							where account.busdate>='{0}' and account.busdate<='{1}' and organ like '{2}'
								and account.resume like '销售%'
								group by sortx.code,sortx.name;"
                    , uf_sqltext(ls_startdate), uf_sqltext(ls_enddate), uf_sqltext(ls_organ));
                     break;
                case "机构":
                     ls_sql = string.Format(@"select sortx.code,sortx.name,sum(account.sum_price) as sum_sell,sum(account.sum_price -account.sum_cost) as sum_ml
							from account inner join
								(select code,name from sys_organ) sortx 
							on account.organ=sortx.code
							where account.busdate>='{0}' and account.busdate<='{1}' and organ like '{2}'
								and account.resume like '销售%'
								group by sortx.code,sortx.name;"
                        , uf_sqltext(ls_startdate), uf_sqltext(ls_enddate), uf_sqltext(ls_organ));
                     break;
            }
            Lsdic_result = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            {
                this.mydt.Clear();
                // Reset here so the title names the grouping that was actually queried.
                ls_title = "占比图(" + ls_item + ")";
                // ue_ImportChart reads Lsdic_result.Count, so the cast above must yield a non-null
                // list.
                ue_ImportChart(this.Lsdic_result);
                uf_Bind_Chart();
            }

            return true;
        }
        public void ue_ImportChart(List<g.xdic> dic)
        {
            DataRow ldr_new;
            decimal ld_sell = 0;
            decimal ld_ml = 0;
            string ls_date1 = "";
            string ls_date2 = "";
            for (int i = 0; i < dic.Count; i++)
            {
                ldr_new = this.mydt.NewRow();
                // The slice label combines code and name as [code]name, which the #VALX keyword
                // displays.
                ldr_new["sort"] = "[" + dic[i].GetString("code") + "]" + dic[i].GetString("name");
                ldr_new["sum_sell"] = dic[i].GetString("sum_sell");
                ldr_new["sum_ml"] = dic[i].GetString("sum_ml");
                // decimal.Parse uses the current culture and throws on text it cannot read.
                ld_sell += decimal.Parse(dic[i].GetString("sum_sell"));
                ld_ml += decimal.Parse(dic[i].GetString("sum_ml"));
                this.mydt.Rows.Add(ldr_new);
            }
            ld_count = dic.Count;
            // An empty or short start date gets the fixed wording used for the default one-day
            // query.
            if (this.ls_startdate == string.Empty || this.ls_startdate.Length < 10)
            {
                this.ls_totala = "金额合计(昨日)：" + ld_sell.ToString();
                this.ls_totalb = "毛利合计(昨日)：" + ld_ml.ToString();
            }
            else 
            {
                    // Keeps the first ten characters, then the last five of those, so a yyyy-MM-dd
                    // value gives MM-dd and the year is dropped.
                    ls_date1 = g.xapi.left(ls_startdate, 10);
                    ls_date1 = g.xapi.right(ls_date1, 5);
                    ls_date2 = g.xapi.left(ls_enddate, 10);
                    ls_date2 = g.xapi.right(ls_date2, 5);
                    this.ls_totala = "金额合计(" + ls_date1 + "至" + ls_date2 + ")：" + ld_sell.ToString();
                    this.ls_totalb = "毛利合计(" + ls_date1 + "至" + ls_date2 + ")：" + ld_ml.ToString();
            }
        }
    }
}
