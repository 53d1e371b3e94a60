/*
 * Charts each day's total sales against the sales inside a time-of-day window, hiding the report
 * DataWindow and showing a two-series chart instead. Initialisation builds the chart, binds it to
 * the in-memory table mydt, and queries the last two days from 00:00 to the current time. Each
 * query first passes CheckQuery, which also stores the dates, and a range of at most nine days.
 * GetQueryResult then sums both waste tables per day, refills mydt and rebinds the chart. The
 * hover handler and the second title also read from mydt and ls_title.
 */
using System;
using System.Data;
using Microsoft.VisualBasic;
using System.Text;
using g;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// 时段销售对比图
	/// </summary>
	class w_graph_waste_sdrtb : w_basic_report
    {
        /// <summary>
        /// Created in ue_initializtion before uf_CreateChart and uf_Bind_Chart, both of which use
        /// it.
        /// </summary>
        private Chart chart1;
        /// <summary>
        /// Kept as a field so uf_Bind_Chart can replace its text with ls_title after each query.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
        /// <summary>
        /// Columns added by name only, so they are all string columns. busdate and week are the x
        /// values; sell_sum and sell_sd are the y values of series 0 and series 1.
        /// </summary>
        private DataTable mydt=new DataTable();

        /// <summary>
        /// Rebuilt by GetQueryResult to show the time window, then copied into title2 on binding.
        /// </summary>
        private String ls_title="销售时段";

        /// <summary>
        /// Dates and times of the current query. CheckQuery sets the dates and GetQueryResult sets
        /// the times; the SQL reads all four.
        /// </summary>
        private String ls_startdate=string.Empty;
        private String ls_enddate=string.Empty;
        private String ls_starttime=string.Empty;
        private String ls_endtime=string.Empty;

        public w_graph_waste_sdrtb()
        {
            mydt.Columns.Add("busdate");
            mydt.Columns.Add("sell_sd");
            mydt.Columns.Add("sell_sum");
            mydt.Columns.Add("week");
        }

        

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = false;
        }
        
		public override void ue_initializtion()
		{
			base.ue_initializtion();
            this.is_query_window = "dw_graph_waste_sdrtb_query";

            // The chart is configured between BeginInit and EndInit and added to the form. It is
            // then bound to the still-empty mydt before the first query fills it.
            dw_report.Visible = false;

            this.chart1 = new Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            uf_CreateChart();
            this.Controls.Add(chart1);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            uf_Bind_Chart();

            g.xdic qs = new g.xdic();
            DateTime ldt_today = DateTime.Now;
            // {0:d} gives the short date pattern of the current culture. CheckQuery parses it
            // back, and the SQL compares it as text with selldate.
            ls_startdate = string.Format("{0:d}", ldt_today.AddDays(-2));//前天
            ls_enddate = string.Format("{0:d}", ldt_today.AddDays(-1));//昨天
            ls_starttime = "00:00";
            ls_endtime = ldt_today.ToString("HH:mm");

            ForestJson.SetItem(qs, "startdate", ls_startdate);
            ForestJson.SetItem(qs, "enddate", ls_enddate);
            ForestJson.SetItem(qs, "starttime", ls_starttime);
            ForestJson.SetItem(qs, "endtime", ls_endtime);
            // These defaults cover a two-day range, within the nine-day limit that ue_query checks
            // before any SQL runs.
            ue_query(qs, null, true);
		}

        public void uf_Bind_Chart()
        {

            // DataBind copies mydt's current rows into the series points, so it must run again
            // whenever mydt is refilled.
            chart1.DataSource = mydt;
            //设定数据中y的值
            chart1.Series[0].YValueMembers = "sell_sum";
            chart1.Series[1].YValueMembers = "sell_sd";
            //设定x,y轴的文本
            chart1.Series[0].XValueMember = "busdate";
            chart1.Series[1].XValueMember = "week";
            // Pushes the title built in GetQueryResult onto the second chart title.
            this.title2.Text = this.ls_title;
            //绑定
            chart1.DataBind();
        }

        /// <summary>
        /// 创建控件Chart
        /// </summary>
        public void uf_CreateChart()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.LegendItem legenditem1 = new System.Windows.Forms.DataVisualization.Charting.LegendItem();
            System.Windows.Forms.DataVisualization.Charting.Series chart_Series = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();

            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();

            chartArea1.Area3DStyle.Enable3D = true;
            chartArea1.Area3DStyle.PointDepth = 50;
            chartArea1.Area3DStyle.Rotation = 10;

            chartArea1.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            chartArea1.AxisX.IsLabelAutoFit = false;
            // Date labels are drawn at -60 degrees with auto-fit off, so long date texts are not
            // shrunk or wrapped.
            chartArea1.AxisX.LabelStyle.Angle = -60;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            chartArea1.AxisX.Title = "销售日期";
            chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            chartArea1.AxisY.Title = "销售金额";
            chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            legend1.BackColor = System.Drawing.Color.Green;
            legend1.Name = "Legend1";
            legend1.Title = "数据说明";
  

            this.chart1.Legends.Add(legend1);
            this.chart1.Location = new System.Drawing.Point(10, 15);
            this.chart1.Name = "chart1";
            chart_Series.ChartArea = "ChartArea1";
            chart_Series.Color = System.Drawing.Color.Silver;
            chart_Series.IsValueShownAsLabel = true;
            chart_Series.Legend = "Legend1";
            chart_Series.Name = "S1_当日销售";//查询文本
            chart_Series.XValueMember = "busdate";//x轴值
            chart_Series.YValueMembers = "sell_sum";//y轴值

            series2.ChartArea = "ChartArea1";
            series2.IsValueShownAsLabel = true;
            series2.Legend = "Legend1";
            series2.Name = "S2_当前时段";
            chart_Series.XValueMember = "week";//x轴值
            series2.YValueMembers = "sell_sd";//y轴值
            // #VALX shows the point's x value. chart_MouseHover later replaces this tooltip with
            // the week name.
            series2.ToolTip = "#VALX";

            this.chart1.Series.Add(chart_Series);
            this.chart1.Series.Add(series2);
            // Sized from the sheet's inside as it loads; it follows the sheet's size, which the frame gives it after loading.
            this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width-40, this.ClientSize.Height-30);
            this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.chart1.TabIndex = 7;
            this.chart1.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "时段销售对比图";

            this.title2.Alignment = System.Drawing.ContentAlignment.BottomCenter; 
            this.title2.Name = "title2";
            this.title2.Text = "销售时段！";
            this.title2.DockingOffset = -2;

            this.chart1.Titles.Add(title1);
            this.chart1.Titles.Add(title2);

            // Tooltips are refreshed on hover, so they always follow the rows loaded last.
            this.chart1.MouseHover += new EventHandler(this.chart_MouseHover);
        }

        //鼠标悬浮chart控件
        private void chart_MouseHover(object sender, System.EventArgs e)
        {
            // Runs only when both series exist and mydt has rows. Point j of series 1 gets the
            // week of mydt row j, which requires the series to have no more points than mydt has
            // rows.
            if (this.chart1.Series.Count >= 2 && this.mydt.Rows.Count > 0)
            {
                DataRow row;
                string str = string.Empty;
                for (int j = 0; j < this.chart1.Series[1].Points.Count; j++)
                {
                    int nRow = j;
                    row = this.mydt.Rows[nRow];
                    str = row["week"].ToString();
                    this.chart1.Series[1].Points[j].ToolTip = row["week"].ToString();
                }
            }

        }

        //菜单事件
        protected override void SetOperatorMenu()
        {

        }
        #region ue_query(xdic as_type,IForestConnection zg , Boolean ab_redraw) >>统一的检索入口~
        /// <summary>
        /// 统一的检索入口
        /// </summary>
        /// <param name="qs"></param>
        /// <param name="zg1"></param>
        /// <param name="ab_redraw"></param>
        public override Boolean ue_query(object qs, IForestConnection zg1 = null, Boolean ab_redraw = true)
        {
            // A failed check stops the query. Its message is shown only when it is longer than two
            // characters.
            Boolean lb_ret = false;
            string ls_errmsg = string.Empty;
            if (!CheckQuery(ref ls_errmsg, qs as g.xdic))
            {
                
                if (ls_errmsg != string.Empty && ls_errmsg.Length > 2)
                    System.Windows.Forms.MessageBox.Show(ls_errmsg);

                return false;
            }

            // Both event flags are set before fetching. Any exception is rethrown as a new one
            // carrying the window name, message and stack trace as text.
            this.IsSysEvent = true;
            try
            {
                this.IsAppEvent = true;
                lb_ret = GetQueryResult(zg1, qs);

            }
            catch (Exception er)
            {
                throw new Exception(this.WindowName + "\r\n" + er.Message + "\r\n" + er.StackTrace);
            }

            return lb_ret;
        }
        #endregion
        /// <summary>
        /// 预加载画面需要显示数据的控件
        /// </summary>
        /// <param name="qs"></param>
        /// <returns></returns>
        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            // When the query window shows an endtime field, its default becomes the current time,
            // as in the initial query.
            if (this.dw_query.DataWindowObjectExists ( "endtime" ) && this.dw_query.GetProperty("endtime.visible") == "1") //当前时间
            {
                qs["endtime"] = DateTime.Now.ToString("HH:mm");
            }
        }
        #region GetQueryData(g.xdic qs,  string QueryWindow = "" )--可以针对提交到服务端前，修改检索条件！
        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {

              qs=base.GetQueryData(qs,QueryWindow);

            if (qs == null) return new g.xdic();

            // A null time becomes 00:00 or 23:59. Otherwise only its first five characters are
            // kept, so 08:30:00 becomes 08:30.
            if (qs.ContainsKey("starttime")) qs["starttime"] = qs["starttime"] == null ? "00:00" : g.xapi.left(qs["starttime"].ToString(), 5);
            if (qs.ContainsKey("endtime")) qs["endtime"] = qs["endtime"] == null ? "23:59" : g.xapi.left(qs["endtime"].ToString(), 5);
            return qs;
        }
        
        #endregion

        #region CheckQuery(ref string as_errmsg , xdic qs) ~~
        public override Boolean CheckQuery(ref string as_errmsg, xdic qs)
        {
            //检查检索条件
            //流水数据太大,查询期间不能超过9天！
            long ll_days = 0;
            // The parsed dates are also stored in ls_startdate and ls_enddate, which
            // GetQueryResult uses in its SQL. CheckQuery must therefore run first, as ue_query
            // does.
            ls_startdate = qs.GetString("startdate");
            ls_enddate = qs.GetString("enddate");
            DateTime ldt_startdate, ldt_enddate;
            // A date that cannot be read stops the query with a message. The range counts both ends:
            // the 1st to the 9th is 9 days and allowed, the 1st to the 10th is refused.
            if (!DateTime.TryParse(ls_startdate, out ldt_startdate) || !DateTime.TryParse(ls_enddate, out ldt_enddate))
            {
                as_errmsg = "日期不正确!";
                return false;
            }
            ll_days = (ldt_enddate - ldt_startdate).Days + 1;
            if (ll_days > 9)
            {
                as_errmsg = "流水数据太大,查询期间不能超过9天！";
                return false;
            }
            return true;
        }
        #endregion

        #region GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        /// <summary>
        /// 执行sql，查询返回数据~~
        /// </summary>
        /// <param name="zg1"></param>
        /// <param name="as_type"></param>
        /// <param name="as_where"></param>
        /// <returns></returns>
        public override Boolean GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            String sql = string.Empty, ls_unit = string.Empty, ls_caption=string.Empty,
                    ls_organ=string.Empty, ls_depart=string.Empty, ls_sort=string.Empty;

                //读取查询条件
                g.xdic qs = as_type as g.xdic;
                // A trailing % turns each value into a like prefix. An empty organ, depart or sort
                // becomes %, which matches every code.
                ls_organ = qs.GetString("organ") + "%";
                ls_depart = qs.GetString("depart") + "%";
                ls_sort = qs.GetString("sort") + "%";
			ls_starttime=qs.GetString("starttime");
			// Normalises the start time. Under five characters gives 00:00; exactly five is kept;
			// six to fifteen keep the first five; sixteen or more are read as "yyyy-MM-dd HH:mm…"
			// and keep characters 11 to 15, the HH:mm part.
			if (ls_starttime==string.Empty || ls_starttime.Length<5) 
				ls_starttime="00:00";
			else if(ls_starttime.Length>5 && ls_starttime.Length<16)
				ls_starttime=g.xapi.left(ls_starttime,5);
			else if(!(ls_starttime.Length<16))
				ls_starttime=ls_starttime.Substring(11,5);

			// The end time is normalised the same way, but an empty or too-short value becomes
			// 23:59.
			ls_endtime=qs.GetString("endtime");
			if (ls_endtime==string.Empty || ls_endtime.Length<5) 
				ls_endtime="23:59";
			else if(ls_endtime.Length>5 && ls_endtime.Length<16)
				ls_endtime=g.xapi.left(ls_endtime,5);
			else if(!(ls_endtime.Length<16))
				ls_endtime=ls_endtime.Substring(11,5);

            //判断数据是否合计：
            //二.单站运营 - j.报表查询(全公司销售汇总) - 时段销售数据对比
            //不合计卖场 ，合计销售
            sql = string.Format(@"select busdate,week,sum(sum_all) as sell_sum,sum(sum_sd) as sell_sd from 
			(select substring(selldate,1,10) as busdate,
				(case date_format(selldate,'%w') when 1 then '星期一' when 2 then '星期二' when 3 then '星期三' when 4 then '星期四'
					when 5 then '星期五' when 6 then '星期六' when 0 then '星期天' end) as week,
				sum(sum_sell) as sum_all,sum(case when (substring(selldate,12,5)>='{5}' and substring(selldate,12,5)<'{6}') then sum_sell else 0 end) as sum_sd
			from sell_waste_all where selldate>='{0}' and selldate<date_add('{1}',INTERVAL 1 DAY)
					and type in ('单品销售','退货','更正','磨损折扣')
					and depart in(select code from sys_depart where code like '{2}' and organ like '{3}')
					and code in(select code from commodity where sort like '{4}%')
					group by substring(selldate,1,10)
			union all
					select substring(selldate,1,10) as busdate,
				(case date_format(selldate,'%w') when 1 then '星期一' when 2 then '星期二' when 3 then '星期三' when 4 then '星期四'
					when 5 then '星期五' when 6 then '星期六' when 0 then '星期天' end) as week,
				sum(sum_sell) as sum_all,sum(case when (substring(selldate,12,5)>='{5}' and substring(selldate,12,5)<'{6}') then sum_sell else 0 end) as sum_sd
			from sell_waste_day where selldate>='{0}' and selldate<date_add('{1}',INTERVAL 1 DAY)
					and type in ('单品销售','退货','更正','磨损折扣')
					and depart in(select code from sys_depart where code like '{2}' and organ like '{3}')
					and code in(select code from commodity where sort like '{4}%')
					group by substring(selldate,1,10)) as sell
			group by busdate,week order by busdate asc;",EscapeSql(ls_startdate),EscapeSql(ls_enddate),EscapeSql(ls_depart),EscapeSql(ls_organ),EscapeSql(ls_sort),EscapeSql(ls_starttime),EscapeSql(ls_endtime));

            // The SQL unions per-day sums from sell_waste_all and sell_waste_day for four sale
            // types, from the start date up to the end of the end date. It then regroups them by
            // day. sell_sd counts only sales whose HH:mm is at or after starttime and before
            // endtime. Each returned dictionary is one day.
            List<g.xdic> lsdic = zg.GetSQLJSon(sql) as List<g.xdic>;
            {
                // mydt is cleared first, so each query replaces the chart data instead of adding
                // to it.
                mydt.Clear();
                // The title marks the end time as excluded, which matches the < endtime test in
                // the SQL. uf_Bind_Chart copies it into title2 once mydt has been refilled.
                ls_title=ls_title="销售时段 "+ls_starttime+"至"+ls_endtime+"(不包括)";
                //开始生成图表
                ue_ImportChart(lsdic);

                //绑定数据源
                uf_Bind_Chart();
            }

            // Returns true even when no rows come back.
            return true;
        }
        #endregion

        /// <summary>
        /// Same quoting as the SQL literals above need: backslashes and single quotes are doubled,
        /// and null or empty input is returned as is.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #region ue_ImportChart() //从string 导入，是为 参数需要转空格的 操作 , 导出到Chart控件~
        /// <summary>
        /// 从string 导入，是为 参数需要转空格的 操作
        /// 导出到Chart控件
        /// </summary>
        /// <param name="dic"></param>
        public void ue_ImportChart(List<g.xdic> dic)
        {
            DataRow row ;

            // Copies each day into mydt as text, in the busdate order the SQL returns. This keeps
            // row j aligned with chart point j for the hover tooltips.
            for (int i = 0; i < dic.Count; i++)
            {
                row = mydt.NewRow();
                row["busdate"] = dic[i].GetString("busdate");
                row["sell_sd"] = dic[i].GetString("sell_sd");
                row["sell_sum"] = dic[i].GetString("sell_sum");
                row["week"] =dic[i].GetString("week");
                mydt.Rows.Add(row);
            }

        }
        #endregion
    }
}
