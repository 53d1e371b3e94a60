/*
 * Draws a per-hour receipt report as two stacked spline charts: receipts per hour slot on top and
 * average receipt value per slot below. ue_initializtion builds the charts, binds them to two
 * DataTables and runs a default query for today. Each query goes from ue_query to GetQueryResult,
 * which runs one SQL statement, clears both tables, refills them in ue_ImportChart and rebinds in
 * uf_Bind_Chart. The tables, chart parts and three ls_ser strings are shared state: ue_ImportChart
 * writes the strings and uf_Bind_Chart copies them into titles, so import must come before bind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalmevik.Forest;
using System.Data;
using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 客单时段分析
    /// </summary>
    class w_graph_line_kdsd : w_basic_report
    {

        #region Controls
        /// <summary>
        /// Both stay null until ue_initializtion creates them, so uf_CreateChart and uf_Bind_Chart
        /// cannot run before that point.
        /// </summary>
        public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        public System.Windows.Forms.DataVisualization.Charting.Chart chart2;

        #endregion

        #region Variables
        /// <summary>
        /// Kept as a field, unlike title1, because uf_Bind_Chart rewrites its text on every query
        /// with the sales total.
        /// </summary>
        System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
        /// <summary>
        /// Fields so that uf_Bind_Chart can replace the Y-axis titles after each query; the titles
        /// set in uf_CreateChart show only until the first bind.
        /// </summary>
        System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
        System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
        /// <summary>
        /// Backing tables for the two charts; their columns are added without a type, so every
        /// count and price stored in them is held as a string.
        /// </summary>
        System.Data.DataTable mydt1 = new System.Data.DataTable();
        System.Data.DataTable mydt2 = new System.Data.DataTable();
        /// <summary>
        /// Placeholder texts: ue_ImportChart overwrites all three from the query totals, so these
        /// values reach the charts only through the first bind inside ue_initializtion.
        /// </summary>
        string ls_ser1 = "客单数合计：";
        string ls_ser2 = "客单价平均：";
        string ls_ser3 = "销售金额:";
        #endregion


        #region Forest Event
        /// <summary>
        /// 构造方法
        /// </summary>
        public w_graph_line_kdsd()
        {
            // sd is the hour slot from the query, kds the receipt count and kdj the average
            // receipt value; uf_Bind_Chart binds the series by these exact names.
            mydt1.Columns.Add("sd");
            mydt1.Columns.Add("kds");
            mydt2.Columns.Add("sd");
            mydt2.Columns.Add("kdj");
        }

        /// <summary>
        /// formsetlayout
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
        }

        /// <summary>
        /// forminitial
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_repo_kdjfx_query";
            // With dw_report hidden, the charts added below are what the window shows.
            this.dw_report.Visible = false;
            //图表控件
            chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)this.chart1).BeginInit();
            chart2 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)this.chart2).BeginInit();
            // Order matters: both Chart objects must exist before uf_CreateChart adds areas,
            // series and titles to them, and the series must exist before uf_Bind_Chart indexes
            // Series[0].
            uf_CreateChart();
            this.Controls.Add(this.chart1);
            this.Controls.Add(this.chart2);

            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart2)).EndInit();

            // Sets the data members while the tables are still empty; the default query below
            // fills and rebinds them.
            uf_Bind_Chart();
            //默认查询
            xdic dic = new xdic();
            System.DateTime dt = System.DateTime.Now;
            // {0:d} gives the current culture's short date with no time part, so start and end are
            // both today and the SQL end bound stretches to cover the whole day.
            string ls_date = string.Format("{0:d}", dt);
            string ls_date2 = string.Format("{0:d}", dt);
            ForestJson.SetItem(dic, "startdate", ls_date);
            ForestJson.SetItem(dic, "enddate", ls_date2);

            // Runs the first query at once, so the window opens with today's figures.
            ue_query(dic);
        }

        /// <summary>
        /// Query event
        /// </summary>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool lb_ret = false;
            IsSysEvent = true;
            try
            {
                IsAppEvent = true;
                lb_ret = GetQueryResult(zg1, qs, "");
            }
            catch (System.Exception ex)
            {
                // Rewraps any failure with the window name in front; only the message and stack
                // trace survive, as text, since the original is not attached as InnerException.
                throw new System.Exception(WindowName + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return lb_ret;
        }
        #endregion

        #region Forest Function

        /// <summary>
        /// 绑定图表数据
        /// </summary>
        public void uf_Bind_Chart()
        {
            chart1.DataSource = mydt1;
            chart2.DataSource = mydt2;
            // Series[0] is series1 on chart1 and series2 on chart2, the only series uf_CreateChart
            // adds to each; binding before uf_CreateChart would fail on an empty Series
            // collection.
            chart1.Series[0].YValueMembers = "kds";
            chart1.Series[0].XValueMember = "sd";
            chart2.Series[0].YValueMembers = "kdj";
            chart2.Series[0].XValueMember = "sd";

            // ls_ser3 was just rebuilt by ue_ImportChart, so the bottom title starts with the
            // sales label and total, followed by the unit and the split-receipt note.
            title2.Text = ls_ser3 + "元 (备注:跨时段销售的一张小票会拆分成两单)";
            chartArea1.AxisY.Title = ls_ser1;
            chartArea2.AxisY.Title = ls_ser2;
            // Both charts are rebound, so each shows the refilled table.
            chart1.DataBind();
            chart2.DataBind();
        }

        /// <summary>
        /// 创建图标
        /// </summary>
        public void uf_CreateChart()
        {
            System.Windows.Forms.DataVisualization.Charting.Legend legend = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();

            this.chartArea1.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            // Grid lines are enabled but drawn in a transparent colour, so none show.
            this.chartArea1.AxisX.MajorGrid.Enabled = true;
            this.chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            // VariableCount lets the chart choose the X label interval from the space available,
            // so on a narrow chart with many slots not every slot is labelled.
            this.chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisX.Title = "销售时段";
            this.chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            // Replaced by ls_ser1 on every call to uf_Bind_Chart.
            this.chartArea1.AxisY.Title = "客单数";
            this.chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(this.chartArea1);
            legend.Name = "Legend1";
            // The legend exists so series1 can name it, but it is disabled, so no legend box is
            // drawn.
            legend.Enabled = false;
            legend.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Right;
            legend.Alignment = System.Drawing.StringAlignment.Center;
            chart1.Legends.Add(legend);
            this.chart1.Location = new System.Drawing.Point(10, 10);
            this.chart1.Name = "chart1";
            this.series1.ChartArea = "ChartArea1";
            this.series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            this.series1.IsValueShownAsLabel = true;
            this.series1.BorderWidth = 2;
            this.series1.Legend = "Legend1";
            this.series1.Name = "客单数";
            this.series1.Color = System.Drawing.Color.Red;
            this.chart1.Series.Add(this.series1);
            this.chart1.TabIndex = 7;
            this.chart1.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "客单时段金额走势图";
            title1.ToolTip = "用于分析在哪个时段做哪个价位的促销更能提升销售业绩！";
            title2.Alignment = System.Drawing.ContentAlignment.BottomCenter;
            title2.Name = "title2";
            title2.Text = "说明:跨时段销售的一张小票会拆分成两单！";
            title2.DockingOffset = -2;
            this.chart1.Titles.Add(title1);
            this.chart1.Titles.Add(title2);

            System.Windows.Forms.DataVisualization.Charting.Legend legend2 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            this.chartArea2.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea2.AxisX.MajorGrid.Enabled = true;
            this.chartArea2.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            this.chartArea2.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            this.chartArea2.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea2.AxisX.Title = "销售时段";
            this.chartArea2.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea2.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea2.AxisY.Title = "客单价";
            this.chartArea2.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea2.Name = "ChartArea2";
            this.chart2.ChartAreas.Add(this.chartArea2);
            legend2.Name = "Legend2";
            legend2.Enabled = false;
            legend2.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Right;
            legend2.Alignment = System.Drawing.StringAlignment.Center;
            chart2.Legends.Add(legend2);
            this.chart2.Name = "chart2";
            this.series2.ChartArea = "ChartArea2";
            this.series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            this.series2.IsValueShownAsLabel = true;
            this.series2.BorderWidth = 2;
            this.series2.Legend = "Legend2";
            this.series2.Name = "客单价";
            this.chart2.Series.Add(this.series2);
            uf_StackCharts(chart1, chart2); // chart2 10 pixels below chart1
            this.chart2.TabIndex = 8;
            this.chart2.Text = "chart2";
        }

        /// <summary>The two charts follow the sheet's size.</summary>
        protected override void ue_resize()
        {
            base.ue_resize();
            uf_StackCharts(chart1, chart2);
        }

        /// <summary>
        /// Set window operator menu
        /// </summary>
        protected override void SetOperatorMenu()
        {
        }

        #endregion
        #region Sql
        /// <summary>
        /// Query
        /// </summary>
        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            string ls_sql = string.Empty;
            string ls_depart = string.Empty;
            string ls_organ = string.Empty;
            string ls_isretail = string.Empty;
            string ls_enddate = string.Empty;
            string ls_sort = string.Empty;
            // If the argument is not an xdic, xic is null and the first GetString throws; ue_query
            // rewraps that exception.
            xdic xic = as_type as xdic;
            // Appending % turns each filter into a prefix match and an empty value into a lone %,
            // which matches every code; sort gets a second % inside the SQL, which matches the
            // same strings.
            ls_organ = xic.GetString("organ") + "%";
            ls_depart = xic.GetString("depart") + "%";
            ls_sort = xic.GetString("sort") + "%";
            ls_isretail = xic.GetString("startdate");
            // The SQL end bound adds 86400 seconds when the end value has no time part, so an end
            // at midnight reaches the next midnight; otherwise it adds 1 second, so an end of
            // 18:00:00 still includes a sale at exactly 18:00:00.
            ls_enddate = xic.GetString("enddate");
            // Slot sd is the sale's hour plus one: a sale at 13:45 lands in slot 14, and anything
            // before 08:00 is folded into slot 8. Rows from both sales tables are summed per slot
            // and receipt key (posid, receid, receipt), so a receipt with lines at 13:59 and 14:01
            // counts in slots 14 and 15. The outer query gives per slot the total, the distinct
            // receipt count kds and kdj = total / kds rounded to 2 places.
            ls_sql = string.Format(@"select sd,sum(sum_sell) as sell_sum,
count(distinct posid,receid,receipt) as kds,round(sum(sum_sell)/count(distinct posid,receid,receipt),2) as kdj from 
(select (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end) as sd,
		posid,receid,receipt,sum(sum_sell) as sum_sell
	from sell_waste_day where selldate>='{0}' and selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
			and type in ('单品销售','退货','更正','磨损折扣')
			and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
			and code in(select code from commodity where sort like '{4}%')
			group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end),posid,receid,receipt
union all
select (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end) as sd,
		posid,receid,receipt,sum(sum_sell) as sum_sell
	from sell_waste_all where selldate>='{0}' and selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
			and type in ('单品销售','退货','更正','磨损折扣')
			and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
			and code in(select code from commodity where sort like '{4}%')
			group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end),posid,receid,receipt
) as sell
group by sd;", uf_SqlEscape(ls_isretail), uf_SqlEscape(ls_enddate), uf_SqlEscape(ls_depart), uf_SqlEscape(ls_organ), uf_SqlEscape(ls_sort));
            // Each xdic row is keyed by the SQL column aliases, which ue_ImportChart reads as sd,
            // kds, kdj and sell_sum.
            List<xdic> list = zg.GetSQLJSon(ls_sql) as List<xdic>;
            ls_ser3 = "";
            {
                // The same two tables stay bound to the charts, so clearing first stops rows from
                // an earlier query piling up.
                mydt1.Clear();
                mydt2.Clear();
                this.ue_ImportChart(list);
                // Bind runs after import so the titles pick up the totals ue_ImportChart just
                // wrote.
                this.uf_Bind_Chart();
            }
            // Returns true whenever nothing throws, including when the query yields no rows.
            return true;
        }

        /// <summary>
        /// 转义SQL字符串
        /// </summary>
        private static string uf_SqlEscape(string as_value)
        {
            if (as_value == null) return string.Empty;
            // Doubles each backslash and each single quote so the value cannot close its quoted
            // SQL literal; % and _ are left as they are and still act as LIKE wildcards. Null
            // yields an empty string.
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Import
        /// </summary>
        public void ue_ImportChart(List<xdic> dic)
        {
            // Totals over all slots: ccsum adds per-slot receipt counts, so a receipt split over
            // two slots counts twice, and amountsum adds per-slot sales.
            decimal ccsum = 0;
            decimal amountsum = 0;
            for (int i = 0; i < dic.Count; i++)
            {
                DataRow row = mydt1.NewRow();
                row["sd"] = dic[i].GetString("sd");
                row["kds"] = dic[i].GetString("kds");
                mydt1.Rows.Add(row);
                DataRow row2 = mydt2.NewRow();
                row2["sd"] = dic[i].GetString("sd");
                row2["kdj"] = dic[i].GetString("kdj");
                mydt2.Rows.Add(row2);
                // decimal.Parse throws on null or non-numeric text and reads it with the current
                // culture's number format.
                ccsum += decimal.Parse(dic[i].GetString("kds"));
                amountsum += decimal.Parse(dic[i].GetString("sell_sum"));
            }
            ls_ser1 = "客单数(合计:" + ccsum.ToString() + ")";
            // The overall average divides total sales by total receipts rather than averaging kdj:
            // slots with 4 receipts for 60 and 1 receipt for 40 give 100 / 5 = 20.00, not the mean
            // of 15 and 40. An empty result leaves ccsum at 0, which this branch catches before
            // dividing.
            if (ccsum == 0) ls_ser2 = "客单价(均价:0.0)";
            else ls_ser2 = "客单价(均价:" + Math.Round(amountsum / ccsum, 2).ToString() + ")";
            // Rewritten even when there are no rows, in which case the total reads 0.
            ls_ser3 = "销售金额：" + amountsum.ToString();
        }
        #endregion


        
    }
}
