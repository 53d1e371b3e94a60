/*
 * Draws each hour slot's share of receipts and share of sales as two percentage lines on a top
 * chart, with the average receipt value per slot on a bottom chart. ue_initializtion builds and
 * binds the charts, then queries today; each query goes from ue_query to GetQueryResult, which
 * runs the SQL, clears mydt1 and mydt2, fills them in ue_ImportChart and rebinds in uf_Bind_Chart.
 * ue_ImportChart makes two passes, totals first and shares second, since each share divides by the
 * totals. The ls_ser strings it writes become the axis and bottom titles at bind time.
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
    /// 客单时段占比走势图
    /// </summary>
    class w_graph_line_kdsdzb : w_basic_report
    {

        #region Controls
        /// <summary>
        /// Null until ue_initializtion creates them; every chart method below dereferences them.
        /// </summary>
        public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        public System.Windows.Forms.DataVisualization.Charting.Chart chart2;
        #endregion

        #region Variables
        System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
        System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
        System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
        /// <summary>
        /// series1 and series2 both go on chart1 and series3 on chart2, so series3 is chart2's
        /// Series[0] in uf_Bind_Chart.
        /// </summary>
        System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();
        System.Data.DataTable mydt1 = new System.Data.DataTable();
        System.Data.DataTable mydt2 = new System.Data.DataTable();
        /// <summary>
        /// Shown only until the first import replaces them; a query whose totals are zero returns
        /// before ls_ser1 and ls_ser2 are rewritten, so the earlier titles stay.
        /// </summary>
        string ls_ser1 = "客单金额占比(合计：)";
        string ls_ser2 = "客单价(平均：)";
        string ls_ser3 = "销售金额:";
        #endregion

        
        #region Forest Event

        /// <summary>
        /// 构造方法
        /// </summary>
        public w_graph_line_kdsdzb()
        {
            // kdb and sellb hold each slot's share of receipts and of sales as fractions of 1;
            // like every column here they are untyped, so the numbers are stored as strings.
            mydt1.Columns.Add("sd");
            mydt1.Columns.Add("kdb");
            mydt1.Columns.Add("sellb");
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
            // The charts added below replace dw_report as what the window shows.
            this.dw_report.Visible = false;
            //图表控件
            chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)this.chart1).BeginInit();
            chart2 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)this.chart2).BeginInit();
            // Both Chart objects must exist before uf_CreateChart fills them, and the series it
            // adds must exist before uf_Bind_Chart indexes them.
            uf_CreateChart();
            this.Controls.Add(this.chart1);
            this.Controls.Add(this.chart2);

            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart2)).EndInit();

            // Maps series to columns while the tables are still empty; the default query rebinds
            // with data.
            uf_Bind_Chart();
            //默认查询
            xdic dic = new xdic();
            System.DateTime dt = System.DateTime.Now;
            // A short date with no time part, so the SQL end bound of one extra day covers all of
            // today.
            string ls_date = string.Format("{0:d}", dt);
            string ls_date2 = string.Format("{0:d}", dt);
            ForestJson.SetItem(dic, "startdate", ls_date);
            ForestJson.SetItem(dic, "enddate", ls_date2);

            // The window opens already showing today's figures.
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
                // Adds the window name to the failure text; the original exception object is not
                // kept as InnerException.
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
            // The charts are bound to the fields mydt1 and mydt2, which are cleared and refilled
            // in place and never replaced. Both charts are rebound explicitly here, so each
            // picks up the new rows.
            chart1.DataSource = mydt1;
            chart2.DataSource = mydt2;
            // Series[0] and Series[1] follow the order of the Add calls in uf_CreateChart, so
            // swapping those calls would swap which line shows receipts and which shows sales.
            chart1.Series[0].YValueMembers = "kdb";
            chart1.Series[0].XValueMember = "sd";
            chart1.Series[1].YValueMembers = "sellb";
            chart1.Series[1].XValueMember = "sd";
            chart2.Series[0].YValueMembers = "kdj";
            chart2.Series[0].XValueMember = "sd";

            // ls_ser3 ends with the receipt count, which this suffix follows; after a query with
            // zero totals ls_ser3 is empty, so the title keeps only the suffix and note.
            title2.Text = ls_ser3 + "人次 (备注:跨时段销售的一张小票会拆分成两单)";
            chartArea1.AxisY.Title = ls_ser1;
            chartArea2.AxisY.Title = ls_ser2;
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
            this.chartArea1.AxisX.MajorGrid.Enabled = true;
            this.chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            this.chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisX.Title = "销售时段";
            this.chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisY.Title = "客单数";
            this.chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // The axis shows the fractions as whole percentages, so 0.25 appears as 25%.
            this.chartArea1.AxisY.LabelStyle.Format = "0%";
            this.chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(this.chartArea1);
            legend.Name = "Legend1";
            // Left enabled, unlike a single-series chart, so the two lines on chart1 are told
            // apart by name and colour.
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
            this.series1.Name = "客单数占比";
            this.series1.Color = System.Drawing.Color.Green;
            // #VAL{P} prints each point's fraction as a percentage, so a kdb of 0.429 is labelled
            // as about 42.9%.
            this.series1.Label = "#VAL{P}";
            this.series2.ChartArea = "ChartArea1";
            this.series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            this.series2.IsValueShownAsLabel = true;
            this.series2.BorderWidth = 2;
            this.series2.Legend = "Legend1";
            this.series2.Name = "销售额占比";
            this.series2.Color = System.Drawing.Color.Red;
            this.series2.Label = "#VAL{P}";
            this.chart1.Series.Add(this.series1);
            this.chart1.Series.Add(this.series2);
            this.chart1.TabIndex = 7;
            this.chart1.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "客单时段占比走势图";
            title1.ToolTip = "用于分析客单与销售的对应关系,可分析出在哪个时段做哪个价位的促销更能提升销售业绩！";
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
            legend2.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Right;
            legend2.Alignment = System.Drawing.StringAlignment.Center;
            chart2.Legends.Add(legend2);
            this.chart2.Name = "chart2";
            this.series3.ChartArea = "ChartArea2";
            this.series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            this.series3.IsValueShownAsLabel = true;
            this.series3.BorderWidth = 2;
            this.series3.Legend = "Legend2";
            this.series3.Name = "客  单  价  ";
            this.chart2.Series.Add(this.series3);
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
            // A non-xdic argument leaves xic null and the next line throws, which ue_query
            // rewraps.
            xdic xic = as_type as xdic;
            // The appended % makes each filter a prefix match, and an empty filter a lone % that
            // matches every code.
            ls_organ = xic.GetString("organ") + "%";
            ls_depart = xic.GetString("depart") + "%";
            ls_sort = xic.GetString("sort") + "%";
            ls_isretail = xic.GetString("startdate");
            // The SQL end bound adds INTERVAL 1 DAY: an end with no time covers that whole day,
            // while an end of 18:00 reaches 18:00 on the following day.
            ls_enddate = xic.GetString("enddate");
            // A sale's slot is its hour plus one, with every hour before 8 folded into slot 8, so
            // 09:30 goes to slot 10. Each receipt (posid, receid, receipt) is summed once per slot
            // across both sales tables; the outer query yields per slot the sales total, the
            // distinct receipt count kds and kdj rounded to 2 places.
            ls_sql = string.Format(@"select sd,sum(sum_sell) as sell_sum,
count(distinct posid,receid,receipt) as kds,round(sum(sum_sell)/count(distinct posid,receid,receipt),2) as kdj from 
(select (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end) as sd,
		posid,receid,receipt,sum(sum_sell) as sum_sell
	from sell_waste_day where selldate>='{0}' and selldate<date_add('{1}',INTERVAL 1 DAY)
			and type in ('单品销售','退货','更正','磨损折扣')
			and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
			and code in(select code from commodity where sort like '{4}%')
			group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end),posid,receid,receipt
union all
select (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end) as sd,
		posid,receid,receipt,sum(sum_sell) as sum_sell
	from sell_waste_all where selldate>='{0}' and selldate<date_add('{1}',INTERVAL 1 DAY)
			and type in ('单品销售','退货','更正','磨损折扣')
			and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
			and code in(select code from commodity where sort like '{4}%')
			group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end),posid,receid,receipt
) as sell
group by sd;", uf_SqlEscape(ls_isretail), uf_SqlEscape(ls_enddate), uf_SqlEscape(ls_depart), uf_SqlEscape(ls_organ), uf_SqlEscape(ls_sort));
            // Rows are keyed by the SQL aliases sd, sell_sum, kds and kdj, which ue_ImportChart
            // reads.
            List<xdic> list = zg.GetSQLJSon(ls_sql) as List<xdic>;
            // Cleared before import; if ue_ImportChart returns early on zero totals, it is still
            // empty when bound.
            ls_ser3 = "";
            {
                // Clearing in place keeps the bound tables from accumulating earlier queries'
                // rows.
                mydt1.Clear();
                mydt2.Clear();
                this.ue_ImportChart(list);
                // Runs after import so the new ls_ser texts reach the titles.
                this.uf_Bind_Chart();
            }
            // True even when no rows came back.
            return true;
        }

        /// <summary>
        /// 转义SQL字符串
        /// </summary>
        private static string uf_SqlEscape(string as_value)
        {
            if (as_value == null) return string.Empty;
            // Doubling backslashes and single quotes keeps each value inside its quoted SQL
            // literal; % and _ still act as wildcards. Null yields an empty string.
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Import
        /// </summary>
        public void ue_ImportChart(List<xdic> dic)
        {
            // The first pass only sums, because each share in the second pass divides by these
            // totals.
            decimal ccsum = 0;
            decimal amountsum = 0;
            for (int i = 0; i < dic.Count; i++)
            {
                ccsum += decimal.Parse(dic[i].GetString("kds"));
                amountsum += decimal.Parse(dic[i].GetString("sell_sum"));
            }
            // With no rows, zero receipts or zero sales, the method leaves before any division by
            // zero; the tables stay empty and the charts bind to nothing.
            if (ccsum == 0 || amountsum == 0) return;
            for (int i = 0; i < dic.Count; i++)
            {
                
                DataRow row = mydt1.NewRow();
                row["sd"] = dic[i].GetString("sd");
                // Share of receipts rounded to 3 places: 3 receipts out of 7 give 0.429. int.Parse
                // throws if kds is not integer text.
                row["kdb"] = Math.Round(int.Parse(dic[i].GetString("kds")) / ccsum, 3);
                // Share of sales rounded to 3 places: 60 out of 160 gives 0.375.
                row["sellb"] = Math.Round(decimal.Parse(dic[i].GetString("sell_sum")) / amountsum, 3);
                mydt1.Rows.Add(row);
                DataRow row2 = mydt2.NewRow();
                row2["sd"] = dic[i].GetString("sd");
                row2["kdj"] = dic[i].GetString("kdj");
                mydt2.Rows.Add(row2);
            }
            // A fixed axis title; the totals go into ls_ser3 instead.
            ls_ser1 = "客单数/金额占比%";
            // After the early return ccsum is nonzero, so the average is total sales over total
            // receipts, e.g. 160 / 7 = 22.86.
            if (ccsum == 0) ls_ser2 = "客单价(均价:0.0)";
            else ls_ser2 = "客单价(均价:" + Math.Round(amountsum / ccsum, 2).ToString() + ")";
            // Carries both totals for the bottom title; uf_Bind_Chart adds the unit after the
            // receipt count.
            ls_ser3 = "销售总额:" + amountsum.ToString() + "元,客单总数:" + ccsum.ToString();
        }
        #endregion


       
    }
}
