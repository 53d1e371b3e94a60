/*
 * A chart window that compares two weeks of sales day by day, as sales amount, customer count or
 * average ticket. ue_initializtion builds the chart, binds it to the empty table mydt and queries
 * the current week against itself. GetQueryResult works out both weeks' date labels and runs one
 * SQL statement that returns per-weekday totals for both weeks. ue_ImportChart then fills mydt,
 * adds each average ticket and builds the legend text in ls_ser1 and ls_ser2. uf_Bind_Chart
 * chooses the plotted columns from ls_type. A radio change only rebinds the stored data and runs
 * no new query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;

using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;


namespace Jalmevik.Forest.Tiger
{
    class w_graph_line_week : w_basic_report
    {
        public Chart chart1;
        private ChartArea chartArea1 = new ChartArea();
        private Series series1 = new Series();
        private Series series2 = new Series();
        /// <summary>
        /// Columns ending in _x hold the sales week and those ending in _y the comparison week; the
        /// columns are untyped, so values are stored as strings.
        /// </summary>
        private DataTable mydt = new DataTable();
        private string ls_ser1 = "销售周:";
        private string ls_ser2 = "对比周:";
        /// <summary>
        /// Selects the plotted metric; it must equal one of the radio captions and one of the case
        /// labels in uf_Bind_Chart.
        /// </summary>
        private string ls_type = "客单数";
        /// <summary>
        /// Rows from the last query; a radio change rebinds only when this is non-empty.
        /// </summary>
        private List<g.xdic> result = null;

        public w_graph_line_week()
        {
            mydt.Columns.Add("day");
            mydt.Columns.Add("sell_x");
            mydt.Columns.Add("sell_y");
            mydt.Columns.Add("kds_x");
            mydt.Columns.Add("kds_y");
            mydt.Columns.Add("kdj_x");
            mydt.Columns.Add("kdj_y");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = true;
            QuickBox.Visible = false;
            label1.Visible = false;
            dw_report.Visible = false;
            panel1.Dock = DockStyle.Fill; // the chart's panel takes the sheet at whatever size the frame gives it

            // The three options are the metric values that uf_Bind_Chart switches on; the
            // preselected one matches the initial ls_type.
            GroupBox rbox = CreateHRedioBox("销售额,客单数,客单价", "客单数", 10, "");
            panel1.Controls.Add(rbox);
            rbox.Location = new Point(10, 7);
            rbox.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_graph_line_week_query";
            dw_report.Visible = false;
            // chart1 must exist before uf_CreateChart, which configures it in place.
            chart1 = new Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            uf_CreateChart();
            panel1.Controls.Add(chart1);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            // Binds the still-empty table so the series are wired up before the first query fills
            // it.
            uf_Bind_Chart();

            g.xdic qs = new g.xdic();
            // Week offsets count back from the current week; 0 and 0 compare this week with
            // itself, which takes the single-pass branch in GetQueryResult.
            qs.SetItem("curweek", 0);
            qs.SetItem("dbweek", 0);
            qs.SetItem("type", ls_type);
            this.ue_query(qs, null);
        }
        /// <summary>
        /// 绑定图形
        /// </summary>
        public void uf_Bind_Chart()
        {
            // Rebinds from mydt on every call, so new rows or a new metric appear without
            // rebuilding the chart.
            chart1.DataSource = mydt;

            switch (ls_type)
            {
                case "销售额":
                    chart1.Series[0].YValueMembers = "sell_x";
                    chart1.Series[1].YValueMembers = "sell_y";
                    break;
                case "客单数":
                    chart1.Series[0].YValueMembers = "kds_x";
                    chart1.Series[1].YValueMembers = "kds_y";
                    break;
                case "客单价":
                    chart1.Series[0].YValueMembers = "kdj_x";
                    chart1.Series[1].YValueMembers = "kdj_y";
                    break;
            }
            chart1.Series[0].XValueMember = "day";
            // Series names serve as legend text, which carries each week's period and totals as
            // built in GetQueryResult and ue_ImportChart.
            series1.Name = ls_ser1;
            series2.Name = ls_ser2;

            // Replaces the Y-axis title set in uf_CreateChart with the chosen metric.
            chartArea1.AxisY.Title = ls_type;
            chart1.DataBind();

        }

        /// <summary>
        /// 建立图形
        /// </summary>
        public void uf_CreateChart()
        {
            // Builds one chart area, a legend docked at the top, two spline series with value
            // labels, and two titles; the series names set here are replaced on the first bind.
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
            System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.LegendItem lg1 = new System.Windows.Forms.DataVisualization.Charting.LegendItem();

            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();

            this.chartArea1.AxisX.ArrowStyle = AxisArrowStyle.Triangle;
            this.chartArea1.AxisX.MajorGrid.Enabled = true;
            this.chartArea1.AxisX.MajorGrid.LineColor = Color.Transparent;
            this.chartArea1.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;

            this.chartArea1.AxisY.ArrowStyle = AxisArrowStyle.Triangle;
            this.chartArea1.AxisX.Title = "销售时段";
            this.chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.AxisY.ArrowStyle = AxisArrowStyle.Triangle;
            this.chartArea1.AxisY.Title = "销售金额";
            this.chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(this.chartArea1);

            legend1.Name = "Legend1";
            legend1.Docking = Docking.Top;
            legend1.Alignment = System.Drawing.StringAlignment.Center;
            this.chart1.Legends.Add(legend1);

            this.chart1.Location = new System.Drawing.Point(10, 15);
            this.chart1.Name = "chart1";
            this.series1.ChartArea = "ChartArea1";
            this.series1.ChartType = SeriesChartType.Spline;
            this.series1.IsValueShownAsLabel = true;
            this.series1.BorderWidth = 2;
            this.series1.Legend = "Legend1";
            this.series1.Name = "S1_销售周";
            this.series2.ChartArea = "ChartArea1";
            this.series2.ChartType = SeriesChartType.Spline;
            this.series2.IsValueShownAsLabel = true;
            this.series2.BorderWidth = 2;
            this.series2.Legend = "Legend1";
            this.series2.Name = "S2_对比周";
            this.chart1.Series.Add(this.series1);
            this.chart1.Series.Add(this.series2);
            // Starts slightly smaller than the client area; the anchor below then keeps it
            // resizing with the window.
            this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width - 40, this.ClientSize.Height - 30);
            this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; // follows the sheet's size, which the frame gives it after loading
            this.chart1.TabIndex = 7;
            this.chart1.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "客单销售周对比图";

                        // The second title sits at the bottom as a note under the plot.
                        title2.Alignment = ContentAlignment.BottomCenter;
                        title2.Name = "title2";
                        title2.Text = "数据说明:只包括营业后的销售流水!";
                        title2.DockingOffset = -2;

                        this.chart1.Titles.Add(title1);
                        this.chart1.Titles.Add(title2);

        }

        /// <summary>
        /// Empty override, so whatever the base version adds is not added for this window.
        /// </summary>
        protected override void SetOperatorMenu()
        {
        }


        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string s_type = string.Empty;
            string s = string.Empty;
            string b = string.Empty;
            string t = string.Empty;
            string c = string.Empty;
            string d = string.Empty;
            // Accepts either a metric string or a RadioButton whose Tag holds the metric.
            if (sender is string)
            {
                s_type = sender as string;
            }
            else
            {
                // Switching options raises CheckedChanged for both buttons; the one being
                // unchecked is ignored.
                if (!(sender as RadioButton).Checked) return;
                s_type = (sender as RadioButton).Tag.ToString();
            }


            ls_type = s_type;
            if (result != null && result.Count > 0)
            {
                uf_Bind_Chart();
            }

        }


        /// <summary>
        /// Shows the waiting tip, runs GetQueryResult, and rethrows any failure with the window
        /// name and stack trace attached.
        /// </summary>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool b_ret = false;
            IsSysEvent = true;
            if (iShowtips)
                u_infobox.setinfo("正在连接服务器查询数据，请稍候......");

            try
            {
                IsAppEvent = true;
                b_ret = GetQueryResult(zg1, qs);

            }
            catch (Exception e)
            {
                throw new Exception(WindowName + "\r\n" + e.Message + "\r\n" + e.StackTrace);
            }

            u_infobox.setinfo("");
            return b_ret;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value fits inside a quoted MariaDB literal,
        /// turning O'Brien into O''Brien; null becomes empty.
        /// </summary>
        private static string uf_SqlEscape(string as_value)
        {
            if (as_value == null) return string.Empty;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            string cmd = string.Empty;
            string organ = string.Empty;
            string depart = string.Empty;
            string inputid = string.Empty;
            int cur_week = 0;
            int db_week = 1;
            string cur_period = string.Empty;
            string db_period = string.Empty;
            string sort = string.Empty;
            g.xdic dic = as_type as g.xdic;
            // Appending % makes each filter a prefix LIKE; an empty value becomes '%', which
            // matches everything.
            organ = uf_SqlEscape(dic.GetString("organ")) + '%';
            depart = uf_SqlEscape(dic.GetString("depart")) + '%';
            sort = uf_SqlEscape(dic.GetString("sort")) + '%';
            // int.Parse throws when a week offset is missing or not numeric.
            cur_week = int.Parse(dic.GetString("curweek"));
            db_week = int.Parse(dic.GetString("dbweek"));
            // Labels week N back as Monday--Sunday: subtracting 7*N+WEEKDAY days gives that
            // Monday, and 6 fewer days gives its Sunday. On a Wednesday (WEEKDAY 2) with N=1, that
            // is 9 days back to 3 days back.
            cmd = string.Format("SELECT concat(DATE_FORMAT(date_sub(curdate(), INTERVAL 7*{0}+WEEKDAY(curdate())  DAY), '%m.%d'), '--',\r\n" +
           "DATE_FORMAT(date_sub(curdate(), INTERVAL 7 *{0} + WEEKDAY(curdate()) - 6 DAY), '%m.%d')) as period; ", cur_week);
            cur_period = zg.GetSQLResult(cmd);

            cmd = string.Format("SELECT concat(DATE_FORMAT(date_sub(curdate(), INTERVAL 7*{0}+WEEKDAY(curdate())  DAY), '%m.%d'), '--',\r\n" +
                "DATE_FORMAT(date_sub(curdate(), INTERVAL 7 *{0} + WEEKDAY(curdate()) - 6 DAY), '%m.%d')) as period; ", db_week);
            db_period = zg.GetSQLResult(cmd);

            // For the same week a single pass copies each aggregate into both the x and y columns.
            // Otherwise a UNION ALL of two passes zeroes the other week's columns, and the outer
            // GROUP BY adds them into one row per weekday.
            if (cur_week == db_week)
                cmd = string.Format("select (case busdate when 1 then '星期一' when 2 then '星期二' when 3 then '星期三' when 4 then '星期四' when 5 then '星期五'\r\n" +
                    "when 6 then '星期六' when 0 then '星期天' end) as day,sum(sum_a) as sell_x,sum(sum_b) as sell_y,sum(kds_a) as kds_x,sum(kds_b) as kds_y from(\r\n" +
			"select date_format(selldate,'%w') as busdate,sum(sum_sell) as sum_a,sum(sum_sell) as sum_b,\r\n" +
				"count(distinct posid,receid,receipt) as kds_a,count(distinct posid,receid,receipt) as kds_b\r\n" +
				"from sell_waste_all where selldate>=date_sub(curdate(), INTERVAL 7*{0}+WEEKDAY(curdate()) DAY)\r\n" +
				"and selldate<date_sub(curdate(), INTERVAL 7*{0}+WEEKDAY(curdate()) - 7 DAY)\r\n" +
				"and type in ('单品销售','退货','更正','磨损折扣')\r\n" +
				"and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') \r\n" +
				"and code in(select code from commodity where sort like '{4}%')\r\n" +
				"group by busdate\r\n" +
			") as sell group by day order by (busdate+6)%7;", cur_week, db_week, depart, organ, sort);
            else cmd = string.Format("select (case busdate when 1 then '星期一' when 2 then '星期二' when 3 then '星期三' when 4 then '星期四' when 5 then '星期五'\r\n" +
                    "when 6 then '星期六' when 0 then '星期天' end) as day,sum(sum_a) as sell_x,sum(sum_b) as sell_y,sum(kds_a) as kds_x,sum(kds_b) as kds_y from(\r\n" +
			"select date_format(selldate,'%w') as busdate,sum(sum_sell) as sum_a,0 as sum_b,count(distinct posid,receid,receipt) as kds_a,0 as kds_b\r\n" +
				"from sell_waste_all where selldate>=date_sub(curdate(), INTERVAL 7*{0}+WEEKDAY(curdate()) DAY)\r\n" +
				"and selldate<date_sub(curdate(), INTERVAL 7*{0}+WEEKDAY(curdate()) - 7 DAY)\r\n" +
				"and type in ('单品销售','退货','更正','磨损折扣')\r\n" +
				"and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') \r\n" +
				"and code in(select code from commodity where sort like '{4}%')\r\n" +
				"group by busdate\r\n" +
			"union all\r\n" +
			"select date_format(selldate,'%w') as busdate,0 as sum_a,sum(sum_sell) as sum_b,0 as kds_a,count(distinct posid,receid,receipt) as kds_b\r\n" +
				"from sell_waste_all where selldate>=date_sub(curdate(), INTERVAL 7*{1}+WEEKDAY(curdate()) DAY)\r\n" +
				"and selldate<date_sub(curdate(), INTERVAL 7*{1}+WEEKDAY(curdate()) - 7 DAY)\r\n" +
				"and type in ('单品销售','退货','更正','磨损折扣')\r\n" +
				"and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') \r\n" +
				"and code in(select code from commodity where sort like '{4}%')\r\n" +
				"group by busdate\r\n" +
			") as sell\r\n" +
				"group by day  order by (busdate+6)%7;", cur_week, db_week, depart, organ, sort);
            // Each week spans its Monday up to the next Monday, counting only the four listed
            // transaction types. A customer is a distinct (posid, receid, receipt) triple, and %w
            // numbers Sunday as 0, so ordering by (busdate+6)%7 puts Monday first and Sunday last.
            result = zg.GetSQLJSon(cmd) as List<g.xdic>;
            {
                // The table is cleared and the labels reset to name plus period, so ue_ImportChart
                // appends totals to fresh text.
                mydt.Clear();
                ls_ser1 = "销售周:" + cur_period;
                ls_ser2 = "对比周:" + db_period;
                ue_ImportChart(result);

                uf_Bind_Chart();
            }
            // Always returns true; failures leave by exception instead.
            return true;
        }

        /// <summary>
        /// Turns the query rows into mydt rows, adds each day's average ticket for both weeks, and
        /// appends totals to the two legend labels.
        /// </summary>
        public void ue_ImportChart(List<g.xdic> dic)
        {
            DataRow row;
            decimal sum_sell_x = 0;
            decimal sum_sell_y = 0;
            decimal cur_sell = 0;
            int sell_day1 = 0;
            int sell_day2 = 0;
            int sum_kds1 = 0;
            int sum_kds2 = 0;
            int kds = 0;
            string rjcsj1 = "";
            string rjcsj2 = "";
            for (int i = 0; i < dic.Count; i++)
            {
                row = mydt.NewRow();
                row["day"] = dic[i].GetString("day");
                row["sell_x"] = dic[i].GetString("sell_x");
                row["sell_y"] = dic[i].GetString("sell_y");
                row["kds_x"] = dic[i].GetString("kds_x");
                row["kds_y"] = dic[i].GetString("kds_y");

                cur_sell = decimal.Parse(dic[i].GetString("sell_x"));
                // Days with zero sales are left out of the daily average: sales of 300, 0 and 500
                // give a total of 800 over 2 days, which is 400.
                if (cur_sell != 0)
                {
                    sum_sell_x += cur_sell;
                    sell_day1 += 1;
                }
                kds = int.Parse(dic[i].GetString("kds_x"));
                if (kds != 0)
                {
                    // Average ticket for the day, rounded to 2 places: 1234.5 over 37 customers
                    // gives 33.36; a day with no customers gets 0.
                    row["kdj_x"] = Math.Round(cur_sell / kds, 2);
                    sum_kds1 += kds;
                }
                else
                    row["kdj_x"] = 0;

                cur_sell = decimal.Parse(dic[i].GetString("sell_y"));
                if (cur_sell != 0)
                {
                    sum_sell_y += cur_sell;
                    sell_day2 += 1;
                }
                kds = int.Parse(dic[i].GetString("kds_y"));
                if (kds != 0)
                {
                    row["kdj_y"] = Math.Round(cur_sell / kds, 2);
                    sum_kds2 += kds;
                }
                else
                    row["kdj_y"] = 0;

                mydt.Rows.Add(row);

            }
            if (sell_day1 != 0) rjcsj1 = ",日均销售:" + Math.Round(sum_sell_x / sell_day1, 2).ToString();
            if (sell_day2 != 0) rjcsj2 = ",日均销售:" + Math.Round(sum_sell_y / sell_day2, 2).ToString();
            // Totals are appended to each week's label even when they are 0; the daily average
            // appears only when some day had sales.
            ls_ser1 += ",销售合计:" + sum_sell_x.ToString() + rjcsj1;
            ls_ser2 += ",销售合计:" + sum_sell_y.ToString() + rjcsj2;
            // The overall average ticket is total sales over total customers, not the mean of the
            // daily averages.
            if (sum_kds1 != 0)
                ls_ser1 = ls_ser1 + ",客单数:" + sum_kds1.ToString() + ",客单均价:" + Math.Round(sum_sell_x / sum_kds1, 2).ToString();
            if (sell_day2 != 0) ls_ser2 = ls_ser2 + ",客单数:" + sum_kds2.ToString() + ",客单均价:" + Math.Round(sum_sell_y / sum_kds2, 2).ToString();
        }
    }
}
