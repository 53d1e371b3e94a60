/*
 * Draws a two-line spline chart that compares one day's sales with another day's, grouped into
 * hourly buckets. The user can switch the plotted measure between sales amount, receipt count and
 * average receipt value. Initialization builds the chart, binds it to the shared table mydt and
 * runs a first query for today against the previous day. GetQueryResult runs one SQL statement and
 * resets mydt and the series captions; ue_ImportChart then fills mydt and adds totals to the
 * captions, and uf_Bind_Chart rebinds. uf_Bind_Chart picks each series' column pair from ls_type,
 * so a change to ls_type shows only after a rebind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_graph_line_day : w_basic_graph
    {
        /// <summary>
        /// 图表对象
        /// </summary>
        private Chart chart1;
        /// <summary>
        /// 图表区
        /// </summary>
        private ChartArea chartArea1 = new ChartArea();
        /// <summary>
        /// 显示图表标题2
        /// </summary>
        private Title title2 = new Title();
        /// <summary>
        /// s1
        /// </summary>
        private Series series1 = new Series();
        /// <summary>
        /// s2
        /// </summary>
        private Series series2 = new Series();
        /// <summary>
        /// 图表显示名称
        /// </summary>
        private string ls_ser1 = "销售日期:";
        /// <summary>
        /// Caption for the second series; GetQueryResult rebuilds it before every import.
        /// </summary>
        private string ls_ser2 = "对日期:";

        /// <summary>
        /// The _x columns hold the sale day and the _y columns the comparison day, for sales
        /// (sell), receipt counts (kds) and averages (kdj); sd is the hour bucket. These names must
        /// match the SQL aliases and the YValueMembers set in uf_Bind_Chart.
        /// </summary>
        public w_graph_line_day()
        {
            mydt.Columns.Add("sd");
            mydt.Columns.Add("sell_x");
            mydt.Columns.Add("sell_y");
            mydt.Columns.Add("kds_x");
            mydt.Columns.Add("kds_y");
            mydt.Columns.Add("kdj_x");
            mydt.Columns.Add("kdj_y");
            // The starting type is the receipt count, so the first binding plots kds_x and kds_y.
            ls_type = "客单数";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // 不显示报表设置
            this.panel1.Visible = true;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            this.dw_report.Visible = false;
            panel1.Dock = DockStyle.Fill; // the chart's panel takes the sheet at whatever size the frame gives it

            // The three comma-separated options are the same strings as the case labels in
            // uf_Bind_Chart, and the preselected option matches the constructor's ls_type.
            System.Windows.Forms.GroupBox hredio = CreateHRedioBox("销售额,客单数,客单价", "客单数", 10);
            panel1.Controls.Add(hredio);
            hredio.Location = new System.Drawing.Point(10, 7);
            hredio.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.is_query_window = "dw_graph_line_day_query";

            this.dw_report.Visible = false;

            // 可视化图表实例化
            chart1 = new Chart();
            ((System.ComponentModel.ISupportInitialize)(chart1)).BeginInit();
            // 调用图表生成代码
            uf_CreateChart();
            // The chart goes inside panel1 rather than onto the form, because SetFormLayout makes
            // panel1 visible and docks it to fill.
            panel1.Controls.Add(chart1);
            ((System.ComponentModel.ISupportInitialize)(chart1)).EndInit();

            // 绑定数据源
            uf_Bind_Chart();

            xdic sqlparm = new xdic();
            DateTime d1 = DateTime.Now;
            // "{0:d}" uses the current culture's short date pattern. startdate is today and
            // enddate is yesterday; the SQL puts startdate into the _x columns and enddate into
            // the _y columns.
            string ls_date1 = string.Format("{0:d}", d1);
            string ls_date2 = string.Format("{0:d}", d1.AddDays(-1));
            sqlparm.SetItem("startdate", ls_date1);
            sqlparm.SetItem("enddate", ls_date2);
            sqlparm.SetItem("type", ls_type);
            ue_query(sqlparm);
        }

        /// <summary>
        /// Rebinds mydt after every import. If ls_type matches none of the three cases, both series
        /// keep the column pair from the previous binding.
        /// </summary>
        public override void uf_Bind_Chart()
        {
            // 绑定数据集
            this.chart1.DataSource = mydt;

            switch (ls_type)
            {
                case "销售额":
                    this.chart1.Series[0].YValueMembers = "sell_x";
                    this.chart1.Series[1].YValueMembers = "sell_y";
                    break;
                case "客单数":

                    this.chart1.Series[0].YValueMembers = "kds_x";
                    this.chart1.Series[1].YValueMembers = "kds_y";
                    break;
                case "客单价":
                    this.chart1.Series[0].YValueMembers = "kdj_x";
                    this.chart1.Series[1].YValueMembers = "kdj_y";
                    break;
            }
            // series[0] 为横坐标
            this.chart1.Series[0].XValueMember = "sd";

            series1.Name = ls_ser1;
            series2.Name = ls_ser2;
            // Replaces the "销售金额" Y-axis title that uf_CreateChart sets, so the axis names the
            // measure now shown.
            chartArea1.AxisY.Title = ls_type;

            this.chart1.DataBind();
        }

        /// <summary>
        /// Must run before uf_Bind_Chart, because Series[0] and Series[1] exist only after series1
        /// and series2 are added here. The series are fields so later bindings can rename them.
        /// </summary>
        public void uf_CreateChart()
        {
            Legend legend1 = new Legend();
            LegendItem legenditem1 = new LegendItem();
            Title title1 = new Title();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();

            //  图表区
            chartArea1.AxisX.ArrowStyle = AxisArrowStyle.Triangle;
            chartArea1.AxisX.MajorGrid.Enabled = true;
            // With a transparent colour the enabled vertical grid lines take space but do not
            // show.
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisY.ArrowStyle = AxisArrowStyle.Triangle;
            chartArea1.AxisX.Title = "销售时段";
            chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.ArrowStyle = AxisArrowStyle.Triangle;
            chartArea1.AxisY.Title = "销售金额";
            chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.Name = "ChartArea1";
            chart1.ChartAreas.Add(chartArea1);
            // 图例
            legend1.Name = "Legend1";
            legend1.Docking = Docking.Top;
            legend1.Alignment = System.Drawing.StringAlignment.Center;
            chart1.Legends.Add(legend1);

            chart1.Location = new System.Drawing.Point(10, 15);
            chart1.Name = "chart1";

            // Series1
            series1.ChartArea = "ChartArea1";
            series1.ChartType = SeriesChartType.Spline;
            series1.IsValueShownAsLabel = true;
            series1.BorderWidth = 2;
            series1.Legend = "Legend1";
            // Placeholder name; the first uf_Bind_Chart call replaces it with ls_ser1.
            series1.Name = "S1_销售日";
            // Series2
            series2.ChartArea = "ChartArea1";
            series2.ChartType = SeriesChartType.Spline;
            series2.IsValueShownAsLabel = true;
            series2.BorderWidth = 2;
            series2.Legend = "Legend1";
            series2.Name = "S2_对比日";

            chart1.Series.Add(series1);
            chart1.Series.Add(series2);

            // The starting size leaves a margin of 40 by 30 pixels. The four-side anchor then
            // keeps the chart tracking the sheet.
            chart1.Size = new System.Drawing.Size(this.ClientSize.Width - 40, this.ClientSize.Height - 30);
            chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; // follows the sheet's size, which the frame gives it after loading
            chart1.TabIndex = 7;
            chart1.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "客单销售时段对比图";
            // 添加标题2
            title2.Alignment = System.Drawing.ContentAlignment.BottomCenter;
            title2.Name = "title2";
            // Describes how the sd labels are made: each hour is labelled by its end hour, and
            // everything before 8 is labelled 8.
            title2.Text = "数据说明:0-8(8点),8-9(9点)...";
            title2.DockingOffset = -2;

            chart1.Titles.Add(title1);
            chart1.Titles.Add(title2);
        }
        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            string sql = string.Empty;
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            string ls_sort = string.Empty;
            string ls_date1 = string.Empty;
            string ls_date2 = string.Empty;
            xdic typeset = as_type as xdic;
            // Escaping and then adding "%" gives a prefix LIKE pattern. A null or empty organ
            // becomes "%", which matches any non-null code; depart and sort work the same way.
            ls_organ = uf_SqlEscape(typeset.GetString("organ")) + "%";
            ls_depart = uf_SqlEscape(typeset.GetString("depart")) + "%";
            ls_sort = uf_SqlEscape(typeset.GetString("sort")) + "%";
            ls_date1 = uf_SqlEscape(typeset.GetString("startdate"));
            ls_date2 = uf_SqlEscape(typeset.GetString("enddate"));
            // The bucket is 8 for hours before 8 and hour+1 otherwise, so 14:30 goes to 15 and
            // 06:10 to 8. The first two branches total the sale day from sell_waste_day and
            // sell_waste_all into the _a columns. The third takes the comparison day from
            // sell_waste_all only into the _b columns. The outer group by sd merges these into one
            // row per bucket, and each day covers the span from its date up to one day later.
            sql = string.Format(@"select sd,sum(sum_a) as sell_x,sum(sum_b) as sell_y,sum(kds_a) as kds_x,sum(kds_b) as kds_y from 
(select (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end) as sd,
		sum(sum_sell) as sum_a,0 as sum_b,count(distinct posid,receid,receipt) as kds_a,0 as kds_b
	from sell_waste_day where selldate>='{0}' and selldate<date_add('{0}',INTERVAL 1 DAY)
			and type in ('单品销售','退货','更正','磨损折扣')
			and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
			and code in(select code from commodity where sort like '{4}%')
			group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end)
union all
select (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end) as sd,
		sum(sum_sell) as sum_a,0 as sum_b,count(distinct posid,receid,receipt) as kds_a,0 as kds_b
	from sell_waste_all where selldate>='{0}' and selldate<date_add('{0}',INTERVAL 1 DAY)
			and type in ('单品销售','退货','更正','磨损折扣')
			and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
			and code in(select code from commodity where sort like '{4}%')
			group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end)
union all
select (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end) as sd,
		0 as sum_a,sum(sum_sell) as sum_b,0 as kds_a,count(distinct posid,receid,receipt) as kds_b
	from sell_waste_all where selldate>='{1}' and selldate<date_add('{1}',INTERVAL 1 DAY)
			and type in ('单品销售','退货','更正','磨损折扣')
			and depart in(select code from sys_depart where code like '{2}' and organ like '{3}')
			and code in(select code from commodity where sort like '{4}%')
			group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end)
) as sell
group by sd;", ls_date1, ls_date2, ls_depart, ls_organ, ls_sort);
            Lsdic_result = zg.GetSQLJSon(sql) as List<xdic>;
            {
                // 清空数据集
                mydt.Clear();

                // The captions are reset here because ue_ImportChart appends totals to them. A
                // value longer than ten characters keeps only its first ten.
                ls_ser1 = "销售日期:" + (ls_date1.Length > 10 ? ls_date1.Substring(0, 10) : ls_date1);
                ls_ser2 = "对比日期:" + (ls_date2.Length > 10 ? ls_date2.Substring(0, 10) : ls_date2);

                // The import must come before the rebind: uf_Bind_Chart copies the finished
                // captions onto the series and binds the freshly filled rows.
                ue_ImportChart(Lsdic_result);

                uf_Bind_Chart();
            }
            return true;
        }


        /// <summary>
        /// Copies each result row into mydt and works out each bucket's average receipt value to
        /// two decimals, writing 0 when the count is zero. For example, 1234.50 over 30 receipts
        /// gives 41.15. It also adds up the day totals that go into the captions.
        /// </summary>
        public void ue_ImportChart(List<xdic> dic)
        {
            DataRow dr;
            decimal dec1 = 0, dec2 = 0, sum1 = 0, sum2 = 0;
            int kds1 = 0, kds2 = 0, n1 = 0, n2 = 0;
            for (int i = 0; i < dic.Count; i++)
            {
                dr = mydt.NewRow();
                dr["sd"] = dic[i].GetString("sd");
                sum1 = decimal.Parse(dic[i].GetString("sell_x"));
                sum2 = decimal.Parse(dic[i].GetString("sell_y"));
                n1 = int.Parse(dic[i].GetString("kds_x"));
                n2 = int.Parse(dic[i].GetString("kds_y"));
                dr["sell_x"] = dic[i].GetString("sell_x");
                dr["sell_y"] = dic[i].GetString("sell_y");
                dr["kds_x"] = dic[i].GetString("kds_x");
                dr["kds_y"] = dic[i].GetString("kds_y");
                if (n1 == 0) dr["kdj_x"] = 0; else dr["kdj_x"] = Math.Round(sum1 / n1, 2);
                if (n2 == 0) dr["kdj_y"] = 0; else dr["kdj_y"] = Math.Round(sum2 / n2, 2);
                dec1 += sum1;
                dec2 += sum2;
                kds1 += n1;
                kds2 += n2;
                mydt.Rows.Add(dr);
            }
            // The average in the caption is rounded to a whole number with decimal Math.Round,
            // which rounds half to even. For example, 1000 over 3 receipts gives 333, and zero
            // receipts give 0.
            ls_ser1 = ls_ser1 + ",销售合计:" + dec1.ToString() + ",客单均价:" + (kds1 == 0 ? 0 : Math.Round(dec1 / kds1)).ToString();
            ls_ser2 = ls_ser2 + ",销售合计:" + dec2.ToString() + ",客单均价:" + (kds2 == 0 ? 0 : Math.Round(dec2 / kds2)).ToString();
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        /// <param name="as_value">原始值</param>
        /// <returns></returns>
        private static string uf_SqlEscape(string as_value)
        {
            // Null or empty is returned as is. Otherwise each backslash is doubled and each single
            // quote is doubled, so a'b\c becomes a''b\\c.
            if (string.IsNullOrEmpty(as_value)) return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
