/*
 * Shows a 3D stacked column chart of weekly sales: each week's column stacks seven weekday
 * amounts, and the week total is printed above it. Initialization builds the chart, binds it to
 * mydt and runs a first query over two past weeks. ue_query hands off to GetQueryResult, which
 * sums the account table per week into one column per weekday. GetQueryResult then looks up the
 * organ caption for the bottom title, refills mydt through ue_ImportChart and rebinds. An eighth
 * transparent series carries a lift height and the total, so that its label sits above each stack.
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
    class w_graph_sell_ztb : w_basic_report
    {
        /// <summary>
        /// 数据模型对象
        /// </summary>
        public DataTable mydt = new DataTable();
        /// <summary>
        /// 柱形图对象
        /// </summary>
        public Chart chart1;

        /// <summary>
        /// A "[code]name" caption built at initialization. It shows in the bottom title until a
        /// query replaces it.
        /// </summary>
        private string is_organ = string.Empty;

        private Title title2 = new Title();

        public w_graph_sell_ztb()
        {
            // busdate holds the week's range label, sum_1 to sum_7 hold Monday to Sunday, and
            // height and sum_hz feed the total series.
            mydt.Columns.Add("busdate");
            mydt.Columns.Add("sum_1");
            mydt.Columns.Add("sum_2");
            mydt.Columns.Add("sum_3");
            mydt.Columns.Add("sum_4");
            mydt.Columns.Add("sum_5");
            mydt.Columns.Add("sum_6");
            mydt.Columns.Add("sum_7");
            mydt.Columns.Add("height");
            mydt.Columns.Add("sum_hz");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // 不显示报表设置
            this.panel1.Visible = false;
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.is_query_window = "dw_graph_sell_ztb_query";

            this.dw_report.Visible = false;

            // This must come before uf_CreateChart, which copies is_organ into title2.
            is_organ = "[" + this.OrganInfo.GetItemString("code") + "]" + this.OrganInfo.GetItemString("name");

            // 可视化图表实例化
            chart1 = new Chart();
            ((System.ComponentModel.ISupportInitialize)(chart1)).BeginInit();
            // 调用图表生成代码
            uf_CreateChart();
            // The chart goes onto the form itself, because SetFormLayout hides panel1.
            this.Controls.Add(chart1);
            ((System.ComponentModel.ISupportInitialize)(chart1)).EndInit();

            // 绑定数据源
            uf_Bind_Chart();

            xdic sqlparm = new xdic();
            // With nums 2, the first query covers the two previous weeks plus the current week up
            // to yesterday.
            sqlparm.SetItem("nums", 2);
            ue_query(sqlparm);
        }

        /// <summary>
        /// The series indexes follow the order in which uf_CreateChart adds the series: 0 to 6 are
        /// the weekdays and 7 is the total.
        /// </summary>
        public void uf_Bind_Chart()
        {
            // 绑定数据集
            this.chart1.DataSource = mydt;

            this.chart1.Series[0].YValueMembers = "sum_1";
            this.chart1.Series[1].YValueMembers = "sum_2";
            this.chart1.Series[2].YValueMembers = "sum_3";
            this.chart1.Series[3].YValueMembers = "sum_4";
            this.chart1.Series[4].YValueMembers = "sum_5";
            this.chart1.Series[5].YValueMembers = "sum_6";
            this.chart1.Series[6].YValueMembers = "sum_7";
            // Series 8 takes two Y values per point. The first (height) sets the column height and
            // the second (sum_hz) is what its #VALY2 label prints.
            this.chart1.Series[7].YValueMembers = "height,sum_hz";

            // series[0] 为横坐标
            this.chart1.Series[0].XValueMember = "busdate";
            this.chart1.DataBind();
        }

        public void uf_CreateChart()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series series1 = new Series();
            Series series2 = new Series();
            Series series3 = new Series();
            Series series4 = new Series();
            Series series5 = new Series();
            Series series6 = new Series();
            Series series7 = new Series();
            Series series8 = new Series();
            Title title1 = new Title();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();

            // 图表区
            chartArea1.Area3DStyle.Enable3D = true;
            // Point depth and rotation give the stacked columns their 3D look.
            chartArea1.Area3DStyle.PointDepth = 50;
            chartArea1.Area3DStyle.Rotation = 10;
            chartArea1.AxisX.ArrowStyle = AxisArrowStyle.Triangle;
            chartArea1.AxisX.IsLabelAutoFit = false;
            // The -60 angle is kept fixed, since auto-fit is off, so the long week-range labels
            // stay readable.
            chartArea1.AxisX.LabelStyle.Angle = -60;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            chartArea1.AxisX.Title = "销售周期";
            chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.ArrowStyle = AxisArrowStyle.Triangle;
            chartArea1.AxisY.Title = "销售金额";
            chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.Name = "ChartArea1";
            chart1.ChartAreas.Add(chartArea1);
            // 图例
            legend1.Name = "Legend1";

            legend1.Title = "图形说明";
            chart1.Legends.Add(legend1);
            chart1.Location = new System.Drawing.Point(10, 15);
            chart1.Name = "chart1";

            // Series1
            series1.ChartArea = "ChartArea1";
            series1.ChartType = SeriesChartType.StackedColumn;
            series1.IsValueShownAsLabel = true;
            series1.Legend = "Legend1";
            series1.Name = "周一";
            // Series2
            series2.ChartArea = "ChartArea1";
            series2.ChartType = SeriesChartType.StackedColumn;
            series2.IsValueShownAsLabel = true;
            series2.Legend = "Legend1";
            series2.Name = "周二";
            // Series3
            series3.ChartArea = "ChartArea1";
            series3.ChartType = SeriesChartType.StackedColumn;
            series3.IsValueShownAsLabel = true;
            series3.Legend = "Legend1";
            series3.Name = "周三";
            // Series4
            series4.ChartArea = "ChartArea1";
            series4.ChartType = SeriesChartType.StackedColumn;
            series4.IsValueShownAsLabel = true;
            series4.Legend = "Legend1";
            series4.Name = "周四";
            // Series5
            series5.ChartArea = "ChartArea1";
            series5.ChartType = SeriesChartType.StackedColumn;
            series5.IsValueShownAsLabel = true;
            series5.Legend = "Legend1";
            series5.Name = "周五";
            // Series6
            series6.ChartArea = "ChartArea1";
            series6.ChartType = SeriesChartType.StackedColumn;
            series6.IsValueShownAsLabel = true;
            series6.Legend = "Legend1";
            series6.Name = "周六";
            // Series7
            series7.ChartArea = "ChartArea1";
            series7.ChartType = SeriesChartType.StackedColumn;
            series7.IsValueShownAsLabel = true;
            series7.Legend = "Legend1";
            series7.Name = "周日";
            // Series8
            series8.ChartArea = "ChartArea1";
            series8.ChartType = SeriesChartType.StackedColumn;
            // The total column is transparent and left out of the legend, so only its label shows
            // above each stack. The leading spaces in the label shift the text sideways.
            series8.Color = System.Drawing.Color.Transparent;
            series8.IsValueShownAsLabel = true;
            series8.IsVisibleInLegend = false;
            series8.Label = "     #VALY2";
            series8.LabelForeColor = System.Drawing.Color.Yellow;
            series8.Legend = "Legend1";
            series8.Name = "总金额";
            series8.YValuesPerPoint = 2;

            chart1.Series.Add(series1);
            chart1.Series.Add(series2);
            chart1.Series.Add(series3);
            chart1.Series.Add(series4);
            chart1.Series.Add(series5);
            chart1.Series.Add(series6);
            chart1.Series.Add(series7);
            chart1.Series.Add(series8);
            // The starting size leaves a margin of 40 by 30 pixels, and the four-side anchor then
            // tracks the form.
            chart1.Size = new System.Drawing.Size(this.ClientSize.Width - 40, this.ClientSize.Height - 30);
            chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; // follows the sheet's size, which the frame gives it after loading
            chart1.TabIndex = 7;
            chart1.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "周销售同比图";
            chart1.Titles.Add(title1);
            // 添加标题2
            title2.Alignment = System.Drawing.ContentAlignment.BottomCenter;
            title2.Name = "title2";
            // The bottom title starts with is_organ, which GetQueryResult later overwrites or
            // clears.
            title2.Text = is_organ;
            title2.DockingOffset = -2;
            chart1.Titles.Add(title2);
        }

        /// <summary>
        /// 设置主菜单
        /// </summary>
        protected override void SetOperatorMenu()
        {
            // 重写基类，不显示菜单
        }
        /// <summary>
        /// 数据查询
        /// </summary>
        /// <param name="qs">查询条件</param>
        /// <param name="zg1">服务器连接</param>
        /// <param name="ab_redraw">是否重绘窗体</param>
        /// <returns></returns>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool lb_return = false;
            this.IsSysEvent = true;
            jquery = qs as g.xdic; // the query window opens with the last conditions, as in the base
            try
            {
                this.IsAppEvent = true;
                lb_return = GetQueryResult(zg1, qs);

            }
            catch (Exception ex)
            {
                throw new Exception(WindowName + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return lb_return;
        }
        /// <summary>
        /// 检测查询条件
        /// </summary>
        /// <param name="as_errmsg"></param>
        /// <param name="qs"></param>
        /// <returns></returns>
        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            // The base check runs first. A missing nums counts as 3, and a value above 14 is
            // rejected with an error message.
            bool lb_ret = false;
            string ls_value = string.Empty;
            long ll_day = 0;
            lb_ret = base.CheckQuery(ref as_errmsg, qs);
            if (!lb_ret) return false;
            ll_day = (qs["nums"] == null ? 3 : qs.GetLong("nums"));
            if (ll_day > 14)
            {
                as_errmsg = "查询周期数不能超过9 !!";
                return false;
            }
            return true;
        }

        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            string sql = string.Empty;
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            string ls_sort = string.Empty;
            string ls_type = string.Empty;
            Int32 ll_num = 0;
            xdic typeset = as_type as xdic;
            ls_type = typeset.GetString("type");
            ls_organ = uf_SqlEscape(typeset.GetString("organ")) + "%";
            ls_depart = uf_SqlEscape(typeset.GetString("depart")) + "%";
            ls_provider = uf_SqlEscape(typeset.GetString("provider")) + "%";
            ls_sort = uf_SqlEscape(typeset.GetString("sort")) + "%";
            // nums is the number of whole past weeks the SQL reaches back from the current week.
            ll_num = typeset.GetInt32("nums");

            // Monday is day 0 for WEEKDAY, so the label runs from Monday's date to Sunday's. %w
            // numbers Sunday as 0, which is why 0 maps to the Sunday column. The start is the
            // Monday nums weeks before the current week, and the end stops before today. On a
            // Wednesday with nums 2, that is two full weeks plus Monday and Tuesday. Weeks are
            // grouped and sorted by Monday-first year-week (%x%v), oldest first.
            sql = string.Format(@"SELECT	concat(DATE_FORMAT(date_sub(busdate, INTERVAL WEEKDAY(busdate)  DAY), '%m.%d'), '--',
							DATE_FORMAT(date_sub(busdate, INTERVAL WEEKDAY(busdate) - 6 DAY), '%m.%d')) as period,
						sum(case date_format(busdate,'%w') when 1 then sum_price else 0 end) as '星期一',
						sum(case date_format(busdate,'%w') when 2 then sum_price else 0 end) as '星期二',
						sum(case date_format(busdate,'%w') when 3 then sum_price else 0 end) as '星期三',
						sum(case date_format(busdate,'%w') when 4 then sum_price else 0 end) as '星期四',
						sum(case date_format(busdate,'%w') when 5 then sum_price else 0 end) as '星期五',
						sum(case date_format(busdate,'%w') when 6 then sum_price else 0 end) as '星期六',
						sum(case date_format(busdate,'%w') when 0 then sum_price else 0 end) as '星期天',
						sum(sum_price) as sum_hz
						FROM account
						WHERE busdate >= date_add(date_add(curdate(), interval - {0} week),interval - WEEKDAY(curdate()) day) and busdate<curdate()
							and organ like '{1}' and depart like '{2}'
							 and resume like '销售%'
							and provider like '{3}' and sort like '{4}'
						GROUP BY  DATE_FORMAT(busdate, '%x%v')
						ORDER BY DATE_FORMAT(busdate, '%x%v') asc;"
                                    , ll_num, ls_organ, ls_depart, ls_provider, ls_sort);
            var result = zg.GetSQLJSon(sql) as List<xdic>;
            {
                // 清空数据集
                mydt.Clear();

                // ls_organ equals "%" only when the organ filter was null or empty. The lookup
                // reuses the same LIKE pattern and strips line breaks so the caption stays on one
                // line.
                if (ls_organ != "%")
                {
                    ls_organ = zg.GetSQLResult(string.Format("select concat('[',code,']',name) from sys_organ where code like '{0}' ", ls_organ)).Replace("\r\n", "").Replace("\n", "");
                    this.title2.Text = ls_organ;
                }
                else
                {
                    this.title2.Text = "";
                }
                ue_ImportChart(result);

                uf_Bind_Chart();
            }
            return true;
        }

        /// <summary>
        /// Each result row becomes one chart row. height is the total divided by 7, plus 200, so a
        /// total of 7000 gives 1200. double.Parse throws if sum_hz is not a number.
        /// </summary>
        public void ue_ImportChart(List<xdic> dic)
        {
            DataRow dr;
            for (int i = 0; i < dic.Count; i++)
            {
                dr = mydt.NewRow();
                dr["busdate"] = dic[i].GetString("period");
                dr["sum_1"] = dic[i].GetString("星期一");
                dr["sum_2"] = dic[i].GetString("星期二");
                dr["sum_3"] = dic[i].GetString("星期三");
                dr["sum_4"] = dic[i].GetString("星期四");
                dr["sum_5"] = dic[i].GetString("星期五");
                dr["sum_6"] = dic[i].GetString("星期六");
                dr["sum_7"] = dic[i].GetString("星期天");
                dr["height"] = (double.Parse(dic[i].GetString("sum_hz")) / 7 + 200).ToString();
                dr["sum_hz"] = dic[i].GetString("sum_hz");
                mydt.Rows.Add(dr);
            }
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        /// <param name="as_value">原始值</param>
        /// <returns></returns>
        private static string uf_SqlEscape(string as_value)
        {
            // Null or empty is returned as is. Otherwise each backslash and each single quote is
            // doubled before the value goes into a quoted SQL literal.
            if (string.IsNullOrEmpty(as_value)) return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
