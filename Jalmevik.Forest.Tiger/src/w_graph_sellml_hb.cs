/*
 * Shows sales amount, profit and gross-margin rate for consecutive days, weeks or months as a
 * chart in place of the report grid. Initialisation builds the chart, binds it to the in-memory
 * table mydt and runs a first weekly query. Each query turns the type, period count and filter
 * values into one MySQL statement, refills mydt through ue_ImportChart (which works out the margin
 * column) and rebinds the chart. The lower chart title is held in a field so each query can
 * replace it with the selected organisation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms.DataVisualization.Charting;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using g;
namespace Jalmevik.Forest.Tiger
{
    class w_graph_sellml_hb: w_basic_report
    {
        public Chart chart1;
        /// <summary>
        /// Data source for all three series. Columns are added by name only, so each holds strings;
        /// every query clears and refills the rows.
        /// </summary>
        public DataTable mydt = new DataTable();
        private string is_organ = string.Empty;
        /// <summary>
        /// Kept as a field rather than a local so GetQueryResult can rewrite its text after each
        /// query.
        /// </summary>
        private Title title2 = new Title();
        public w_graph_sellml_hb()
        {
            mydt.Columns.Add("busdate");
            mydt.Columns.Add("sum_sell");
            mydt.Columns.Add("sum_ml");
            mydt.Columns.Add("mlv");
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_graph_sell_hb_query";
            dw_report.Visible = false;
            // Built as "[code]name" from the current organisation, e.g. code 01 and name Main
            // gives "[01]Main"; it is the lower title until a query replaces it.
            is_organ = "[" + ForestJson.GetItemString(OrganInfo, "code") + "]" + ForestJson.GetItemString(OrganInfo, "name");
            chart1 = new Chart();
            (this.chart1).BeginInit();
            // uf_CreateChart needs chart1 to exist and reads is_organ for the lower title, so both
            // steps above must come first.
            uf_CreateChart();
            this.Controls.Add(this.chart1);
            (this.chart1).EndInit();
            uf_Bind_Chart();
            xdic qs = new xdic();
            // Opening view: grouped by week, two weeks back plus the current week up to yesterday.
            ForestJson.SetItem(qs, "type", "周");
            ForestJson.SetItem(qs, "nums", 2);
            ue_query(qs);
        }

        public void uf_Bind_Chart()
        {
            this.chart1.DataSource = mydt;
            // Series are picked by index, which depends on uf_CreateChart adding amount, profit
            // and margin in that order.
            chart1.Series[0].YValueMembers = "sum_sell";
            chart1.Series[1].YValueMembers = "sum_ml";
            chart1.Series[2].YValueMembers = "mlv";
            chart1.Series[0].XValueMember = "busdate";
            // Re-reads mydt, so it has to run again after every import for the chart to show the
            // new rows.
            chart1.DataBind();
        }

        public void uf_CreateChart()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            LegendItem legendItem1 = new LegendItem();
            Series series1 = new Series();
            Series series2 = new Series();
            Series series3 = new Series();
            System.Windows.Forms.DataVisualization.Charting.Title Title1 = new System.Windows.Forms.DataVisualization.Charting.Title();

            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.chart1.BackColor = System.Drawing.Color.Empty;
            this.chart1.BorderlineColor = System.Drawing.Color.Empty;
            chartArea1.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            // Auto-fit is off so the fixed -60 degree angle below is always used for the date
            // labels.
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelStyle.Angle = -60;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            chartArea1.AxisX.TextOrientation = System.Windows.Forms.DataVisualization.Charting.TextOrientation.Horizontal;
            chartArea1.AxisX2.LabelStyle.IsEndLabelVisible = false;
            chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            chartArea1.AxisY2.MinorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.InsideArea;
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            legend1.BackColor = System.Drawing.Color.Green;
            legend1.Name = "Legend1";
            legend1.Title = "图形说明";
            this.chart1.Legends.Add(legend1);
            this.chart1.Location = new System.Drawing.Point(10, 20);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.IsValueShownAsLabel = true;
            series1.Legend = "Legend1";
            series1.Name = "Ser1_金额";
            series1.XValueMember = "busdate";
            series1.YValueMembers = "sum_sell";
            series2.ChartArea = "ChartArea1";
            series2.IsValueShownAsLabel = true;
            // "#VAL" labels each point with its raw value.
            series2.Label = "#VAL";
            series2.Legend = "Legend1";
            series2.Name = "Ser2_利润";
            series2.XValueMember = "busdate";
            series2.YValueMembers = "sum_ml";
            series3.ChartArea = "ChartArea1";
            // The margin is drawn as points instead of the default bars used by the other two
            // series.
            series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Point;
            series3.IsValueShownAsLabel = true;
            // P2 shows the ratio as a percentage with two decimals, e.g. 0.253 becomes 25.30%.
            series3.Label = "#VAL{P2}";
            series3.Legend = "Legend1";
            series3.Name = "Ser3_毛利率";
            series3.XValueMember = "busdate";
            series3.YValueMembers = "mlv";
            this.chart1.Series.Add(series1);
            this.chart1.Series.Add(series2);
            this.chart1.Series.Add(series3);
            // Sized from the sheet's inside as it loads; it follows the sheet's size, which the frame gives it after loading.
            this.chart1.Size = new System.Drawing.Size(ClientSize.Width - 40, ClientSize.Height - 30);
            this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.chart1.TabIndex = 7;
            this.chart1.Text = "chart1";
            Title1.Name = "title";
            Title1.Text = "销售金额利润环比图";
            Title1.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            chart1.Titles.Add(Title1);
            title2.Alignment = ContentAlignment.BottomCenter;
            title2.Name = "title2";
            title2.Text = is_organ;
            title2.DockingOffset = -2;
            chart1.Titles.Add(title2);
        }

        protected override void SetOperatorMenu()
        {
        }
        /// <summary>
        /// Runs GetQueryResult with the given conditions and remembers them in jquery. Any failure
        /// is rethrown as a plain Exception whose message carries the window name, the original
        /// message and its stack trace.
        /// </summary>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool bret = false;
            IsSysEvent = true;
            jquery = qs as xdic; // the query window opens with the last conditions, as in the base
            try
            {
                IsAppEvent = true;
                bret = GetQueryResult(zg1, qs, "");
            }
            catch (Exception e)
            {
                throw new Exception(WindowName + "\r\n" + e.Message + "\r\n" + e.StackTrace);
            }
            return bret;
        }
        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            bool bret = false;
            string type = string.Empty;
            long nums = 0;
            bret = base.CheckQuery(ref as_errmsg, qs);
            if (!bret) return false;
            // A missing type falls back to daily and a missing count to 3, so the check below
            // always has a number.
            type = qs["type"] == null ? "日" : qs.GetString("type");
            nums = qs["nums"] == null ? 3 : qs.GetLong("nums");
            // More than 14 periods is refused; the message goes back through as_errmsg and the
            // query does not run.
            if (nums > 14f)
            {
                as_errmsg = "查询周期数不能超过14!";
                return false;
            }
            return true;
        }

        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            string sql_select = string.Empty;
            string organ = string.Empty;
            string depart = string.Empty;
            string provider = string.Empty;
            string sort = string.Empty;
            int nums = 0;

            xdic aa = as_type as xdic;
            string type = aa.GetString("type");
            // "%" is appended so each value works as a prefix match, and backslashes and single
            // quotes are doubled so the value stays inside its LIKE literal. An empty filter
            // becomes "%", matching every row; "01" becomes "01%".
            organ = (aa.GetString("organ") + "%").Replace("\\", "\\\\").Replace("'", "''");
            depart = (aa.GetString("depart") + "%").Replace("\\", "\\\\").Replace("'", "''");
            provider = (aa.GetString("provider") + "%").Replace("\\", "\\\\").Replace("'", "''");
            sort = (aa.GetString("sort") + "%").Replace("\\", "\\\\").Replace("'", "''");
            // Period count used as {0} in each statement.
            nums = aa.GetInt32("nums");

            switch (type)
            {
                // One row per day from nums days before today through yesterday; today is excluded
                // by busdate<curdate(). With nums 3 that is the three previous days. Only rows
                // whose resume starts with the sales prefix are counted.
                case "日":
                    sql_select = string.Format(
                        @"select DATE_FORMAT(busdate,'%Y-%m-%d') as busdate,sum(sum_price) as sum_sell,
						sum(sum_price -sum_cost) as sum_ml from account
						where busdate>= date_add(curdate(),interval - {0} day) and busdate<curdate()
						and organ like '{1}' and depart like '{2}' and resume like '销售%'
						and provider like '{3}' and sort like '{4}'
						group by busdate
						order by DATE_FORMAT(busdate,'%Y-%m-%d') asc;", nums, organ, depart, provider, sort);
                    break;
                // Starts nums weeks back, then moves to that week's Monday, since MySQL WEEKDAY is
                // 0 on Monday. With nums 2 on a Wednesday this covers two full weeks plus Monday
                // and Tuesday of the current one. Rows are grouped by ISO year-week and labelled
                // "mm.dd--mm.dd" from Monday to Sunday.
                case "周":
                    sql_select = string.Format(
                        @"SELECT
						concat(DATE_FORMAT(date_sub(busdate, INTERVAL WEEKDAY(busdate)  DAY), '%m.%d'), '--',
							DATE_FORMAT(date_sub(busdate, INTERVAL WEEKDAY(busdate) - 6 DAY), '%m.%d')) as busdate,
						sum(sum_price) as sum_sell,sum(sum_price -sum_cost) as sum_ml
						FROM account
						WHERE busdate >= date_add(date_add(curdate(), interval - {0} week),interval - WEEKDAY(curdate()) day) and busdate<curdate()
							and organ like '{1}' and depart like '{2}' and resume like '销售%'
							and provider like '{3}' and sort like '{4}'
						GROUP BY DATE_FORMAT(busdate, '%x%v')
						ORDER BY DATE_FORMAT(busdate, '%x%v') asc;", nums, organ, depart, provider, sort);
                    break;
                // Starts on the first day of the current month, then moves back nums-1 months, so
                // nums 3 gives the two previous months plus the current month up to yesterday, one
                // row per month.
                case "月":
                    sql_select = string.Format(
                        @"SELECT
						DATE_FORMAT(busdate, '%Y.%m' ) as busdate,sum(sum_price) as sum_sell,
						sum(sum_price -sum_cost) as sum_ml from account
					WHERE busdate>=date_sub(date_sub(curdate(),interval day(curdate()) - 1 day),interval {0} -1 month) and busdate<curdate()
						and organ like '{1}' and depart like '{2}' and resume like '销售%'
						and provider like '{3}' and sort like '{4}'
					GROUP BY DATE_FORMAT(busdate, '%Y.%m' )
					ORDER BY DATE_FORMAT(busdate, '%Y.%m' ) asc ;", nums, organ, depart, provider, sort);
                    break;
            }
            List<xdic> dic_value = zg.GetSQLJSon(sql_select) as List<xdic>;
            {
                // Cleared before import so each query replaces the rows instead of adding to them.
                mydt.Clear();
                // organ is exactly "%" only when no organisation filter was given; otherwise the
                // lower title shows the matching "[code]name" from sys_organ with line breaks
                // removed.
                if (organ != "%")
                {
                    organ = zg.GetSQLResult(string.Format("select concat('[',code,']',name) from sys_organ where code like '{0}' ", organ));
                    organ = organ.Replace("\r\n", "").Replace("\n", "");
                    title2.Text = organ;
                }
                else
                    title2.Text = "";
                ue_ImportChart(dic_value);
                uf_Bind_Chart();
            }
            return true;
        }
        /// <summary>
        /// Adds one mydt row per result row, copying date, amount and profit and adding the margin
        /// rate.
        /// </summary>
        public void ue_ImportChart(List<xdic> dic)
        {
            DataRow dr;
            for (int i = 0; i < dic.Count; i++)
            {
                dr = mydt.NewRow();
                dr["busdate"] = dic[i].GetString("busdate");
                dr["sum_sell"] = dic[i].GetString("sum_sell");
                dr["sum_ml"] = dic[i].GetString("sum_ml");
                // Margin rate is profit divided by amount, rounded to three places: profit 250 on
                // amount 1000 gives 0.25, shown as 25.00% by the margin series label.
                dr["mlv"] = Math.Round(double.Parse(dic[i].GetString("sum_ml")) / double.Parse(dic[i].GetString("sum_sell")), 3);
                mydt.Rows.Add(dr);
            }
        }
    }
}
