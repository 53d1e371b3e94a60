/*
 * Draws a chart that shows, for each business day, the summed sales, the number of distinct
 * receipts and the average amount per receipt. Initialisation builds the chart and binds it to the
 * in-memory table mydt. It then runs a first query from two days before today through today.
 * GetQueryResult runs one SQL statement, keeps the rows in result, refills mydt through
 * ue_ImportChart and rebinds through uf_Bind_Chart. The radio group only changes ls_type, which
 * uf_Bind_Chart reads to choose between all three series and a single one.
 */
namespace Jalmevik.Forest.Tiger
{

	/// <summary>
	/// 客单销售分析
	/// </summary>
	internal class w_graph_sellkd_rtb : w_basic_report
	{
		public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
		/// <summary>
		/// series1 to series3 are fields so that uf_Bind_Chart can take them out of chart1 and put
		/// them back when the display mode changes.
		/// </summary>
		System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
		System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
		System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();
		/// <summary>
		/// Columns are added without a type, so every cell holds a string; ue_ImportChart fills
		/// them from the GetString values of each result row.
		/// </summary>
		public System.Data.DataTable mydt = new System.Data.DataTable();
		/// <summary>
		/// Display mode read by uf_Bind_Chart; it starts as "全部", the same option SetFormLayout's
		/// radio group checks at the start.
		/// </summary>
		string ls_type = "全部";
		/// <summary>
		/// Last query result; it is null until the first query, and radio_CheckedChanged rebinds
		/// only when it holds at least one row.
		/// </summary>
		System.Collections.Generic.List<g.xdic> result = null;
		public w_graph_sellkd_rtb()
		{
			mydt.Columns.Add("busdate");
			mydt.Columns.Add("sum_sell");
			mydt.Columns.Add("kds");
			mydt.Columns.Add("kdj");
		}
		///<summary>
		///窗口布局
		///</summary>
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			panel1.Visible = true;
			QuickBox.Visible = false;
			label1.Visible = false;
			dw_report.Visible = false;
			panel1.Dock = System.Windows.Forms.DockStyle.Fill; // the chart's panel takes the sheet at whatever size the frame gives it
			//=====
			System.Windows.Forms.GroupBox gbx1 = CreateHRedioBox("全部,客单数,客单价", "全部", 10, "");
			// The group offers exactly the three values that uf_Bind_Chart's switch recognises,
			// with "全部" checked at the start.
			panel1.Controls.Add(gbx1);
			gbx1.Location = new System.Drawing.Point(10, 7);
			gbx1.Text = "显示方式";
		}
		///<summary>
		///信息初始化
		///</summary>
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			is_query_window = "dw_repo_kdjfx_query";
			dw_report.Visible = false;
			//----------------
			chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
			((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
			//-----------------
			uf_CreateChart();
			panel1.Controls.Add(chart1);
			//--------
			((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
			// Binding before the first query attaches the still empty mydt, so the series already
			// point at its columns.
			uf_Bind_Chart();
			System.DateTime now = System.DateTime.Now;
			// {0:d} uses the current culture's short date pattern. Run on day 10, this gives start
			// day 8 and end day 10, both without a time part, so the SQL end bound includes all of
			// day 10.
			string startdate = string.Format("{0:d}", now.AddDays(-2));    //开始日期
			string enddate = string.Format("{0:d}", now);           //结束日期
			g.xdic dic = new g.xdic();          //创建查询参数对象
			ForestJson.SetItem(dic, "startdate", startdate);    //参数：(参数对象，字段名，字段值)
			ForestJson.SetItem(dic, "enddate", enddate);
			// Goes straight to ue_query, which calls GetQueryResult without going through
			// CheckQuery.
			ue_query(dic);
		}
		///<summary>
		///绑定报表
		///</summary>
		public void uf_Bind_Chart()
		{
			chart1.DataSource = mydt;
			// After a single-series mode only series1 is left, so series2 and series3 are put
			// back. On the first call all three are already present from uf_CreateChart, so
			// nothing is added.
			if (chart1.Series.Count == 1)
			{
				chart1.Series.Add(series2);
				chart1.Series.Add(series3);
			}
			// Resetting the name every time undoes a rename left by a single-series mode. Example:
			// switching from "客单价" back to "全部" re-adds the two series, names series1 "S1_金额"
			// again and binds it to sum_sell.
			series1.Name = "S1_金额";
			switch (ls_type)
			{
				case "全部"://============
					chart1.Series[0].YValueMembers = "sum_sell";
					chart1.Series[1].YValueMembers = "kds";
					chart1.Series[2].YValueMembers = "kdj";
					break;
				case "客单价":      //只显示客单价
					// Removing the other two series leaves series1 at index 0, so the index-based
					// assignment below targets it.
					chart1.Series.Remove(series2);
					chart1.Series.Remove(series3);
					series1.Name = "S1_客单价";
					chart1.Series[0].YValueMembers = "kdj";
					break;
				case "客单数":      //只显示客单数
					chart1.Series.Remove(series2);
					chart1.Series.Remove(series3);
					series1.Name = "S1_客单数";
					chart1.Series[0].YValueMembers = "kds";
					break;
			}
			// Only series 0 gets its X member here; series2 and series3 keep the busdate member
			// set in uf_CreateChart.
			chart1.Series[0].XValueMember = "busdate";
			// DataBind turns the current rows of mydt into series points. A mode matching no case
			// leaves the series as they were.
			chart1.DataBind();
		}
		///<summary>
		///绘图
		///</summary>
		public void uf_CreateChart()
		{
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
			System.Windows.Forms.DataVisualization.Charting.LegendItem legendItem1 = new System.Windows.Forms.DataVisualization.Charting.LegendItem();
			System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
			((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
			this.chart1.BackColor = System.Drawing.Color.Empty;
			this.chart1.BorderlineColor = System.Drawing.Color.Empty;
			//------坐标设置
			chartArea1.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
			chartArea1.AxisX.IsLabelAutoFit = false;
			// Labels are fixed at -60 degrees with auto fit turned off, so the axis does not
			// re-lay them on its own.
			chartArea1.AxisX.LabelStyle.Angle = -60;
			chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
			chartArea1.AxisX.TextOrientation = System.Windows.Forms.DataVisualization.Charting.TextOrientation.Horizontal;
			chartArea1.AxisX2.LabelStyle.IsEndLabelVisible = false;
			chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
			chartArea1.AxisY2.MinorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.InsideArea;
			chartArea1.Name = "ChartArea1";
			this.chart1.ChartAreas.Add(chartArea1);
			//-----图例
			legend1.BackColor = System.Drawing.Color.Green;
			legend1.Name = "Legend1";
			legend1.Title = "图形说明";
			this.chart1.Legends.Add(legend1);
			this.chart1.Location = new System.Drawing.Point(10, 20);
			this.chart1.Name = "chart1";
			series1.ChartArea = "ChartArea1";
			//柱1
			series1.IsValueShownAsLabel = true;     //显示值
			series1.Label = "#VAL{N2}";             //数值格式(#VAL{N0}千分位整数，#VAL{N2}两位小数)
			series1.Legend = "Legend1";
			series1.Name = "S1_金额";
			series1.XValueMember = "busdate";
			series1.YValueMembers = "sum_sell";
			series2.ChartArea = "ChartArea1";
			//柱2
			series2.IsValueShownAsLabel = true;
			// Receipt counts show unformatted, while amounts and per-receipt values use two
			// decimals.
			series2.Label = "#VAL";
			series2.Legend = "Legend1";
			series2.Name = "S2_客单数";
			series2.XValueMember = "busdate";
			series2.YValueMembers = "kds";
			series3.ChartArea = "ChartArea1";
			//点图
			series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Point;
			series3.IsValueShownAsLabel = true;
			series3.Label = "#VAL{N2}";
			series3.Legend = "Legend1";
			series3.Name = "S3_客单价";
			series3.XValueMember = "busdate";
			series3.YValueMembers = "kdj";
			//---------添加图形
			this.chart1.Series.Add(series1);
			this.chart1.Series.Add(series2);
			this.chart1.Series.Add(series3);
			// Sized from the sheet's inside as it loads; it follows the sheet's size, which the frame gives it after loading.
			this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width - 40, this.ClientSize.Height - 30);
			// Anchoring all four sides keeps the chart's margins to the panel edges fixed as the
			// panel resizes.
			this.chart1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.chart1.TabIndex = 7;
			this.chart1.Text = "chart1";
			//--------标题
			title1.Name = "title";
			title1.Text = "客单销售日同比图";
			title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chart1.Titles.Add(title1);
		}
		/// <summary>
		/// The empty body with no base call means the base menu setup does not run for this window.
		/// </summary>
		protected override void SetOperatorMenu()
		{
		}

		/// <summary>
		/// Accepts either a mode string directly or a RadioButton whose Tag holds the mode text.
		/// The unchecking event is ignored, so switching buttons rebinds once, from the newly
		/// checked button.
		/// </summary>
		public override void radio_CheckedChanged(object sender, System.EventArgs e)
		{
			string ls_tag = string.Empty, ls_text = string.Empty, ls_check = string.Empty, ls_value = string.Empty;      //ls_tag是qcbox的tag
			if (sender is System.String)
			{
				ls_tag = sender as System.String;
			}
			else
			{
				if (!((sender as System.Windows.Forms.RadioButton).Checked)) return;
				ls_tag = (sender as System.Windows.Forms.RadioButton).Tag.ToString();
			}
			ls_type = ls_tag;
			// Before any query, or after one that returned no rows, only ls_type is stored; the
			// next GetQueryResult binds with it.
			if (result != null && result.Count > 0)
			{
				uf_Bind_Chart();
			}
		}
		//扩展
		public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
		{
			bool ret = false;     //是否查询成功
			// Both event flags are set before querying. Any exception is rethrown as a new one
			// carrying the window name, the original message and the stack trace, so the original
			// exception type is not kept.
			IsSysEvent = true;          //恢复事件状态
			try
			{
				IsAppEvent = true; //标记应用事件状态
				ret = GetQueryResult(zg1, qs);     //返回查询结果
			}
			catch (System.Exception err)
			{
				throw new System.Exception(WindowName + "\r\n" + err.Message + "\r\n" + err.StackTrace);
			}
			// GetQueryResult returns true here whenever it does not throw.
			return ret;
		}
		public override bool CheckQuery(ref string as_errmsg, g.xdic qs)
		{
			bool ret = false;
			string ls_sdate = string.Empty;
			string ls_edate = string.Empty;
			int days = 0;
			//=====
			ret = base.CheckQuery(ref as_errmsg, qs);
			if (!ret) return false;//返回查询界面
			ls_sdate = qs.GetString("startdate");
			ls_edate = qs.GetString("enddate");
			//搜索起始年月
			System.DateTime sdt = System.Convert.ToDateTime(ls_sdate);
			System.DateTime edt = System.Convert.ToDateTime(ls_edate);
			// Days counts whole days. A start on day 1 and an end on day 11 gives 10 and is
			// rejected; day 1 to day 10 gives 9 and passes.
			days = (edt - sdt).Days;
			if (days > 9)
			{
				System.Windows.Forms.MessageBox.Show("查询期间不能超过9天！");
				return false;
			}
			return true;
		}
		//=====================================================================================
		public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
		{
			string ls_sql = string.Empty;
			string ls_organ = string.Empty;     //分类：店铺 / 营业部 / 全部
			string ls_depart = string.Empty;
			string ls_provider = string.Empty;
			string ls_sort = string.Empty;
			string ls_startdate = string.Empty;
			string ls_enddate = string.Empty;
			//=====
			g.xdic dic = as_type as g.xdic;
			// Each filter gets a trailing % for LIKE, so an empty filter becomes % and matches
			// every code. Sort and provider get a second % from the SQL text.
			ls_organ = dic.GetString("organ") + "%";
			ls_depart = dic.GetString("depart") + "%";
			ls_provider = dic.GetString("provider") + "%";
			ls_sort = dic.GetString("sort") + "%";
			ls_startdate = dic.GetString("startdate");
			ls_enddate = dic.GetString("enddate");
			// The inner queries reduce sell_waste_day and sell_waste_all to rows per receipt key
			// (posid, receid, receipt), summing sum_sell over the listed types. The outer query
			// then, for each busdate, sums the sales, counts distinct receipt keys as kds and
			// divides to get kdj, rounded to 2 places. Example: receipts of 40, 50 and 60 on one
			// day give sell_sum 150, kds 3 and kdj 50.00. The day table is also grouped by an hour
			// bucket, but count(distinct ...) still counts each receipt once.
			ls_sql = "select busdate,sum(sum_sell) as sell_sum,"
					+"count(distinct posid,receid,receipt) as kds,round(sum(sum_sell)/count(distinct posid,receid,receipt),2) as kdj from "
					+"(select DATE_FORMAT(selldate,'%Y-%m-%d') as busdate,"
						+"posid,receid,receipt,sum(sum_sell) as sum_sell"
					+" from sell_waste_day where selldate>='{0}' and selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)"
						+" and type in ('单品销售','退货','更正','磨损折扣')"
						+" and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') "
						+" and code in(select code from commodity where sort like '{4}%' and provider like '{5}%')"
						+" group by (case when HOUR(selldate)<8 then 8 else HOUR(selldate)+1 end),posid,receid,receipt"
				+" union all"
				+" select DATE_FORMAT(selldate,'%Y-%m-%d') as busdate,"
						+"posid,receid,receipt,sum(sum_sell) as sum_sell"
					+" from sell_waste_all where selldate>='{0}' and selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)"
						+" and type in ('单品销售','退货','更正','磨损折扣')"
						+" and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') "
						+" and code in(select code from commodity where sort like '{4}%' and provider like '{5}%')"
						+" group by DATE_FORMAT(selldate,'%Y-%m-%d'),posid,receid,receipt"
				+") as sell"
				+" group by busdate;";
			// The end bound adds 86400 seconds when enddate has no time part, so the whole end day
			// is included. It adds 1 second when enddate has a time, so rows up to that exact
			// second are included. Every value passes through uf_SqlEscape before it goes inside
			// the quoted literals.
			ls_sql = string.Format(ls_sql, uf_SqlEscape(ls_startdate), uf_SqlEscape(ls_enddate), uf_SqlEscape(ls_depart), uf_SqlEscape(ls_organ), uf_SqlEscape(ls_sort), uf_SqlEscape(ls_provider));
			// The list is kept in result so that a later mode change can rebind without querying
			// again.
			result = zg.GetSQLJSon(ls_sql) as System.Collections.Generic.List<g.xdic>;
			{
				// Clearing first stops rows from an earlier query from staying in the chart.
				mydt.Clear();
				ue_ImportChart(result);
				uf_Bind_Chart();
			}
			return true;
		}
		///<summary>
		///转义SQL字符串常量中的字符
		///</summary>
		private static string uf_SqlEscape(string as_value)
		{
			// Null becomes an empty string. Otherwise each backslash and single quote is doubled,
			// so both are read as plain characters inside the single-quoted SQL strings; for
			// example a'b becomes a''b.
			if (as_value == null) return string.Empty;
			return as_value.Replace("\\", "\\\\").Replace("'", "''");
		}
		/// <summary>
		/// Copies each result row into mydt in order, mapping the query's sell_sum column to the
		/// sum_sell column the series bind to. The caller clears mydt first, and a null list throws
		/// at dic.Count.
		/// </summary>
		public void ue_ImportChart(System.Collections.Generic.List<g.xdic> dic)
		{
			System.Data.DataRow row;
			int i = 0;
			for (; i < dic.Count; i++)
			{
				row = mydt.NewRow();
				row["busdate"] = dic[i].GetString("busdate");
				row["sum_sell"] = dic[i].GetString("sell_sum");
				row["kds"] = dic[i].GetString("kds");
				row["kdj"] = dic[i].GetString("kdj");
				mydt.Rows.Add(row);
			}
		}
	}
}
