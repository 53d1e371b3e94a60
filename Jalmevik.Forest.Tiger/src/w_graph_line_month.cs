/*
 * Draws a two-line spline chart that compares daily sales in one month with daily sales in
 * another, matched by day of month. ue_initializtion builds the chart, binds it to the empty table
 * and queries the current month. GetQueryResult turns the query dates into month starts, runs one
 * SQL statement, refills mydt through ue_ImportChart and rebinds through uf_Bind_Chart. A radio
 * click only changes ls_type, which picks the pair of mydt columns the two series plot, so
 * rebinding reuses the rows already loaded. Each query rebuilds ls_ser1 and ls_ser2, and the month
 * totals appended to them end up as the series names.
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
    class w_graph_line_month : w_basic_report
    {
        public System.Windows.Forms.DataVisualization.Charting.Chart chart1;

        /// <summary>
        /// One row per day of month. Columns added by name alone are string-typed, so every value
        /// is stored as text.
        /// </summary>
        private System.Data.DataTable mydt = new System.Data.DataTable();
        private System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        private System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
        private System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
        /// <summary>
        /// Series labels. GetQueryResult resets each one to its prefix plus the month, and
        /// ue_ImportChart then appends the totals.
        /// </summary>
        private string ls_ser1 = "销售月:";
        private string ls_ser2 = "对比月:";
        /// <summary>
        /// Selects the plotted measure and must equal one of the three case labels in
        /// uf_Bind_Chart. Any other value leaves the series members as they were. Its starting
        /// value matches the radio default set in SetFormLayout.
        /// </summary>
        private string ls_type = "客单数";
        /// <summary>
        /// Rows from the last query. It stays null until the first query, and radio_CheckedChanged
        /// rebinds only when it holds rows.
        /// </summary>
        private List<g.xdic> result = null;

        public w_graph_line_month()
        {
            mydt.Columns.Add("day");
            mydt.Columns.Add("sell_x");
            mydt.Columns.Add("sell_y");
            mydt.Columns.Add("kds_x");
            mydt.Columns.Add("kds_y");
            // No SQL column feeds kdj_x or kdj_y; ue_ImportChart computes them for each row.
            mydt.Columns.Add("kdj_x");
            mydt.Columns.Add("kdj_y");
        } 
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = true;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            this.dw_report.Visible = false;
            this.panel1.Dock = DockStyle.Fill; // the chart's panel takes the sheet at whatever size the frame gives it
            // The default option passed here equals the initial ls_type, so the checked button and
            // the plotted columns agree before any click.
            GroupBox localCollectBox = this.CreateHRedioBox("销售额,客单数,客单价", "客单数", 10, "");
            this.panel1.Controls.Add(localCollectBox);
            localCollectBox.Location = new System.Drawing.Point(10, 7);
            localCollectBox.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_graph_line_month_query";
            this.dw_report.Visible = false;

            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            // Must run before uf_Bind_Chart, which indexes Series[0] and Series[1], and only
            // uf_CreateChart adds those series.
            uf_CreateChart();
            this.panel1.Controls.Add(this.chart1);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();

            uf_Bind_Chart();

            g.xdic ld_query = new g.xdic();
            DateTime today = DateTime.Now;
            // Start and end are the same day, so GetQueryResult maps both to the same month start
            // and takes the single-month query, which draws the current month against itself.
            string d1 = String.Format("{0:yyyy-MM-dd}", today);
            string d2 = String.Format("{0:yyyy-MM-dd}", today);
            ForestJson.SetItem(ld_query, "startdate", d1);
            ForestJson.SetItem(ld_query, "enddate", d2);
            ForestJson.SetItem(ld_query, "type", ls_type);
            this.ue_query(ld_query);
        }

        /// <summary>
        /// Points the series at the column pair for ls_type: the x columns hold the sales month and
        /// the y columns the comparison month. Series[0] is series1 and Series[1] is series2,
        /// because uf_CreateChart adds them in that order.
        /// </summary>
        public void uf_Bind_Chart()
        {
            this.chart1.DataSource = mydt;
            switch (ls_type)
            {
                case "销售额":
                    this.chart1.Series[0].YValueMembers = "sell_x";
                    this.chart1.Series[1].YValueMembers = "sell_y"; break;
                case "客单数": 
                    this.chart1.Series[0].YValueMembers = "kds_x";
                    this.chart1.Series[1].YValueMembers = "kds_y"; break;
                case "客单价":
                    this.chart1.Series[0].YValueMembers = "kdj_x";
                    this.chart1.Series[1].YValueMembers = "kdj_y"; break;
            }
            this.chart1.Series[0].XValueMember = "day";
            // Copies the labels built by the last query, totals included, into the series names.
            this.series1.Name = ls_ser1;
            this.series2.Name = ls_ser2;
            chartArea1.AxisY.Title = ls_type;
            this.chart1.DataBind();
        }
        public void uf_CreateChart()
        {
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
            System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            
            // chartArea1
            this.chartArea1.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisX.MajorGrid.Enabled = true;
            this.chartArea1.AxisX.MajorGrid.LineColor = Color.Transparent;
            this.chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisX.Title = "销售时段";
            this.chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisY.Title = "销售金额";
            this.chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(this.chartArea1);
            // legend1
            legend1.Name = "Legend1";
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Top;
            legend1.Alignment = System.Drawing.StringAlignment.Center;
            this.chart1.Legends.Add(legend1);
            // chart1
            this.chart1.Location = new System.Drawing.Point(10, 15);
            this.chart1.Name = "chart1";
            // series1
            this.series1.ChartArea = "ChartArea1";
            this.series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline; 
            this.series1.IsValueShownAsLabel = true;
            this.series1.BorderWidth = 2;
            this.series1.Legend = "Legend1";
            this.series1.Name = "S1_销售月" ;
            // series2
            this.series2.ChartArea = "ChartArea1";
            this.series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline; 
            this.series2.IsValueShownAsLabel = true;
            this.series2.BorderWidth = 2;
            this.series2.Legend = "Legend1";
            this.series2.Name = "S2_对比月";
            this.chart1.Series.Add(this.series1);
            this.chart1.Series.Add(this.series2);
            // The initial size leaves 40 pixels of width and 30 of height, measured from
            // ClientSize at the moment uf_CreateChart runs.
            this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width - 40, this.ClientSize.Height - 30);
            this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; // follows the sheet's size, which the frame gives it after loading
            this.chart1.TabIndex = 7;
            this.chart1.Text = "chart1";
            // title1
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = Color.Blue;
            title1.Name = "title1";
            title1.Text = "客单销售月对比图";
            // title2
            title2.Alignment = System.Drawing.ContentAlignment.BottomCenter;
            title2.Name = "title2";
            title2.Text = "数据说明:只包括营业后的销售流水!";
            title2.DockingOffset = -2;
            this.chart1.Titles.Add(title1);
            this.chart1.Titles.Add(title2);
        }

        protected override void SetOperatorMenu()
        {
        }
        /// <summary>
        /// sender is either a string that holds the option value itself, or a RadioButton whose Tag
        /// holds it.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {            
            string ls_value = string.Empty;

            if (sender is string) ls_value = sender as string;
            else
            {
                // CheckedChanged also fires for the button being cleared. Returning there means
                // only the newly checked option is applied.
                if (!(sender as RadioButton).Checked) return;
                ls_value = (sender as RadioButton).Tag.ToString();
            }
            this.ls_type = ls_value;
            // With no query rows there is nothing to rebind, but the new ls_type is still kept for
            // the next query's bind.
            if (this.result != null && result.Count > 0)
            {
                this.uf_Bind_Chart();
            }
        }

        /// <summary>
        /// Wraps GetQueryResult in a status message. On failure it rethrows with the window name,
        /// message and stack trace joined by CRLF, and because the clearing line is then skipped,
        /// the status text stays in place.
        /// </summary>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool ln_row = false;
            this.IsSysEvent = true;
            if (this.iShowtips)
                u_infobox.setinfo("正在连接服务器查询数据，请稍候......");
            try
            {
                this.IsAppEvent = true;
                ln_row = this.GetQueryResult(zg1, qs, "");
            }
            catch (Exception ex)
            {
                throw new Exception(this.WindowName + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            u_infobox.setinfo("");
            return ln_row;
        }

        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit inside a quoted SQL
        /// literal, e.g. O'Neil becomes O''Neil. Null comes back as is, and string.Format renders
        /// it as empty text.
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
            string ls_depart = string.Empty;
            string ls_startdate = string.Empty,
                   ls_enddate = string.Empty,
                   ls_sort = string.Empty;

            g.xdic qs = as_type as g.xdic;
            // Appending % turns each code into a prefix match for LIKE. An empty code becomes %
            // alone, which matches every non-null code.
            ls_organ = qs.GetString("organ") + "%";
            ls_depart = qs.GetString("depart") + "%";
            ls_sort = qs.GetString("sort") + "%";

            // Keeping eight characters and adding 01 turns a yyyy-MM-dd value into the first day
            // of its month, so any day picked selects the whole month. A value shorter than eight
            // characters makes Substring throw.
            ls_startdate = qs.GetString("startdate").Substring(0, 8) + "01";
            ls_enddate = qs.GetString("enddate").Substring(0, 8) + "01";
            // When both months are the same, one subquery fills the x and y columns with identical
            // figures. Otherwise two subqueries, each zeroing the other month's columns, are
            // unioned and summed per day of month. For example, day 5 with 300 in the sales month
            // and 250 in the comparison month yields one row with sell_x 300 and sell_y 250.
            // Receipts are counted as distinct posid, receid, receipt triples.
            if (ls_startdate == ls_enddate)
                ls_sql = string.Format(@"select day,sum(sum_a) as sell_x,sum(sum_b) as sell_y,sum(kds_a) as kds_x,sum(kds_b) as kds_y from (
					select day(selldate) as day,
						sum(sum_sell) as sum_a,sum(sum_sell) as sum_b,count(distinct posid,receid,receipt) as kds_a,count(distinct posid,receid,receipt) as kds_b
					from sell_waste_all where selldate>='{0}' and selldate<date_add('{0}',INTERVAL 1 month)
							and type in ('单品销售','退货','更正','磨损折扣')
							and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
							and code in(select code from commodity where sort like '{4}%')
							group by day(selldate)
				) as sell
				group by day;", uf_sqltext(ls_startdate), uf_sqltext(ls_enddate), uf_sqltext(ls_depart), uf_sqltext(ls_organ), uf_sqltext(ls_sort));
            else
                ls_sql = string.Format(@"select day,sum(sum_a) as sell_x,sum(sum_b) as sell_y,sum(kds_a) as kds_x,sum(kds_b) as kds_y from (
					select day(selldate) as day,
							sum(sum_sell) as sum_a,0 as sum_b,count(distinct posid,receid,receipt) as kds_a,0 as kds_b
						from sell_waste_all where selldate>='{0}' and selldate<date_add('{0}',INTERVAL 1 month)
								and type in ('单品销售','退货','更正','磨损折扣')
								and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
								and code in(select code from commodity where sort like '{4}%')
								group by day(selldate)
					union all
					select day(selldate) as day,
							0 as sum_a,sum(sum_sell) as sum_b,0 as kds_a,count(distinct posid,receid,receipt) as kds_b
						from sell_waste_all where selldate>='{1}' and selldate<date_add('{1}',INTERVAL 1 month)
								and type in ('单品销售','退货','更正','磨损折扣')
								and depart in(select code from sys_depart where code like '{2}' and organ like '{3}') 
								and code in(select code from commodity where sort like '{4}%')
								group by day(selldate)
				) as sell
				group by day;", uf_sqltext(ls_startdate), uf_sqltext(ls_enddate), uf_sqltext(ls_depart), uf_sqltext(ls_organ), uf_sqltext(ls_sort));


            // ue_ImportChart reads result.Count, so this cast must yield a non-null list.
            result = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            {
                this.mydt.Clear();
                // Reassigning resets the labels that ue_ImportChart appends to; without it, totals
                // would pile up across queries. Substring(0, 7) keeps the yyyy-MM part.
                this.ls_ser1 = "销售月:" + ls_startdate.Substring(0, 7);
                this.ls_ser2 = "对比月:" + ls_enddate.Substring(0, 7);

                ue_ImportChart(result);
                uf_Bind_Chart();
            }

            return true;
        }
        /// <summary>
        /// Copies each SQL row into mydt, computes each day's average per receipt, and appends
        /// month totals to ls_ser1 and ls_ser2.
        /// </summary>
        public void ue_ImportChart(List<g.xdic> dic)
        {
            DataRow ldr_new;
            decimal ld_sum_sell1 = 0;
            decimal ld_sum_sell2 = 0;
            decimal ld_sum_sell = 0;
            int count1 = 0;
            int count2 = 0;
            int kdcount1 = 0, kdcount2 = 0;
            int kdcount = 0;
            string ls_sell1 = "";
            string ls_sell2 = "";

            for (int i = 0; i < dic.Count; i++)
            {
                ldr_new = this.mydt.NewRow();
                ldr_new["day"] = dic[i].GetString("day");
                ldr_new["sell_x"] = dic[i].GetString("sell_x");
                ldr_new["sell_y"] = dic[i].GetString("sell_y");
                ldr_new["kds_x"] = dic[i].GetString("kds_x");
                ldr_new["kds_y"] = dic[i].GetString("kds_y");

                // decimal.Parse and int.Parse use the current culture and throw on text they
                // cannot read. That stops the import partway, with the earlier rows already added.
                ld_sum_sell = decimal.Parse(dic[i].GetString("sell_x"));
                if (ld_sum_sell != 0)
                {
                    ld_sum_sell1 += ld_sum_sell;
                    count1++;
                }
                kdcount = int.Parse(dic[i].GetString("kds_x"));
                if (kdcount != 0)
                {
                    // The day's average per receipt, rounded to two places: 1234.50 over 30
                    // receipts gives 41.15. With zero receipts it stores 0 instead of dividing.
                    ldr_new["kdj_x"] = Math.Round(ld_sum_sell / kdcount, 2);
                    kdcount1 += kdcount;
                }
                else ldr_new["kdj_x"] = 0;

                // ld_sum_sell is reused, so this parse must come before the kdj_y division below,
                // which needs the comparison month's sales.
                ld_sum_sell = decimal.Parse(dic[i].GetString("sell_y"));
                if (ld_sum_sell != 0)
                {
                    ld_sum_sell2 += ld_sum_sell;
                    count2++;
                }
                kdcount = int.Parse(dic[i].GetString("kds_y"));
                if (kdcount != 0)
                {
                    ldr_new["kdj_y"] = Math.Round(ld_sum_sell / kdcount, 2);
                    kdcount2 += kdcount;
                }
                else ldr_new["kdj_y"] = 0;
                this.mydt.Rows.Add(ldr_new);
            }
            // The daily average divides the month total by days with sales, not by calendar days.
            // When no day has sales, the average part stays empty.
            if (count1 != 0) ls_sell1 = ",日均销售:" + Math.Round(ld_sum_sell1 / count1, 2).ToString();
            if (count2 != 0) ls_sell2 = ",日均销售:" + Math.Round(ld_sum_sell2 / count2, 2).ToString();
            this.ls_ser1 += ",销售合计:" + ld_sum_sell1.ToString() + ls_sell1;
            this.ls_ser2 += ",销售合计:" + ld_sum_sell2.ToString() + ls_sell2;

            // The month-wide average per receipt is total sales over total receipts, not the mean
            // of the daily kdj values. It is shown only when receipts exist.
            if (kdcount1 != 0) this.ls_ser1 += ",客单数:" + kdcount1.ToString() + ",客单均价:" + Math.Round(ld_sum_sell1 / kdcount1, 2).ToString();
            if (kdcount2 != 0) this.ls_ser2 += ",客单数:" + kdcount2.ToString() + ",客单均价:" + Math.Round(ld_sum_sell2 / kdcount2, 2).ToString();
        }
    }
}
