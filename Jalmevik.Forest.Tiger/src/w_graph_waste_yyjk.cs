/*
 * Draws sales totals for a chosen date range as a 3D chart, grouped by one of four item kinds
 * picked in the query conditions, and shows each bar's share of the grand total on hover.
 * ue_initializtion builds the chart through uf_CreateChart, binds it to the in-memory table mydt
 * and runs a first query for today grouped by the first kind. ue_query hands the conditions to
 * GetQueryResult, which builds and runs the SQL, refills mydt through ue_ImportChart and rebinds
 * with uf_Bind_Chart. ue_ImportChart also recomputes the total li_totla and the subtitle, and the
 * hover handler divides each row by that total, so both depend on the last import.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 营业监控占比统计图
    /// </summary>
    class w_graph_waste_yyjk : w_basic_report
    {
        /// <summary>
        /// Created in ue_initializtion, so uf_CreateChart, uf_Bind_Chart and the hover handler can
        /// only run after that point.
        /// </summary>
        Chart chart1;
        Title title1 = new Title();
        Title title2 = new Title();
        /// <summary>
        /// Feeds the chart; both columns are added without a type, so they hold strings, and every
        /// reader parses sum_sell with decimal.Parse.
        /// </summary>
        DataTable mydt = new DataTable();
        String ls_title = "营业监控占比图";
        /// <summary>
        /// Subtitle text, filled with the period and grand total by ue_ImportChart and copied into
        /// title2 by uf_Bind_Chart.
        /// </summary>
        String ls_title2 = "";
        String ls_startdate = string.Empty;
        String ls_enddate = string.Empty;
        String ls_hztype = string.Empty;
        /// <summary>
        /// Sum of sum_sell over the rows last imported into mydt; it is the denominator of the
        /// hover percentages.
        /// </summary>
        decimal li_totla = 0; 
        public w_graph_waste_yyjk()
        {
            mydt.Columns.Add("item");
            mydt.Columns.Add("sum_sell");
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = false;
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_graph_waste_yyjk_query";
            this.dw_report.Visible = false;

            // The chart must exist before uf_CreateChart configures it, and uf_Bind_Chart expects
            // the series and the two titles that uf_CreateChart adds.
            this.chart1 = new Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();

            uf_CreateChart();
            this.Controls.Add(this.chart1);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            // mydt is still empty here, so this first bind shows no points; the query below fills
            // mydt and binds again.
            uf_Bind_Chart();

            xdic t = new xdic();
            DateTime now = DateTime.Now;
            // Start and end both hold today in the current culture's short date format, so the
            // default query covers one whole day, because the SQL extends a plain-date end to the
            // next midnight.
            ls_startdate = String.Format("{0:d}", now);
            ls_enddate = String.Format("{0:d}", now);
            // Selects the first branch of the switch in GetQueryResult.
            ls_hztype = "收银机";
            ForestJson.SetItem(t, "startdate", ls_startdate);
            ForestJson.SetItem(t, "enddate", ls_enddate);
            ForestJson.SetItem(t, "item", ls_hztype);
            this.ue_query(t);
        }

        /// <summary>
        /// Points the first series at mydt and swaps in the current titles. The two RemoveAt(0)
        /// calls drop the two titles already on the chart before title1 and title2 are added back,
        /// so the count stays at two; with fewer than two titles present, RemoveAt throws.
        /// </summary>
        public void uf_Bind_Chart()
        {
            chart1.DataSource = mydt;
            chart1.Series[0].YValueMembers = "sum_sell";
            chart1.Series[0].XValueMember = "item";
            title1.Text = ls_title;
            title2.Text = ls_title2;
            chart1.Titles.RemoveAt(0);
            chart1.Titles.RemoveAt(0);
            chart1.Titles.Add(title1);
            chart1.Titles.Add(title2);
            // DataBind comes after the source and member names are set; it turns the current rows
            // of mydt into points.
            chart1.DataBind();
        }

        /// <summary>
        /// Builds the chart area, a legend, one series and the two titles. The series added here is
        /// Series[0], which uf_Bind_Chart and the hover handler index.
        /// </summary>
        public void uf_CreateChart()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            Legend legend1 = new Legend();
            LegendItem legendItem1 = new LegendItem();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            // 3D area with X labels turned -60 degrees, so long "[code]name" items fit along the
            // axis.
            chartArea1.Area3DStyle.Enable3D = true;
            chartArea1.Area3DStyle.PointDepth = 50;
            chartArea1.Area3DStyle.Rotation = 10;
            chartArea1.AxisX.ArrowStyle = AxisArrowStyle.Triangle;
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelStyle.Angle = -60;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            chartArea1.AxisX.Title = "";
            chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.ArrowStyle = AxisArrowStyle.Triangle;
            chartArea1.AxisY.Title = "销售金额";
            chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            legend1.BackColor = System.Drawing.Color.Green;
            // The legend is added but disabled, so only bars, value labels and titles show.
            legend1.Enabled = false;
            legend1.Name = "Legend1";
            legend1.Title = "数据说明";
            this.chart1.Legends.Add(legend1);
            this.chart1.Location = new System.Drawing.Point(10, 15);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.IsValueShownAsLabel = true;
            series1.Legend = "Legend1";
            series1.Name = "S1_当日销售";
            series1.XValueMember = "item";
            series1.YValueMembers = "sum_sell";
            // "#VAL" shows the point's value as its tooltip until the first hover replaces it with
            // a percentage.
            series1.ToolTip = "#VAL";
            this.chart1.Series.Add(series1);
            // Sized from the sheet's inside as it loads; it follows the sheet's size, which the frame gives it after loading.
            this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width-40, this.ClientSize.Height-30);
            // Anchored on all four sides, so the chart grows and shrinks with the window after its
            // initial size.
            this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.chart1.TabIndex = 7;
            this.chart1.Text = "chart1";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "营业监控占比图";
            this.chart1.Titles.Add(title1);
            title2.Alignment = System.Drawing.ContentAlignment.BottomCenter;
            title2.Name = "title2";
            title2.Text = ls_title2;
            this.chart1.Titles.Add(title2);
            this.chart1.MouseHover += new System.EventHandler(this.chart_MouseHover);
        }

        /// <summary>
        /// On every hover, rewrites each point's tooltip as its share of li_totla, rounded to two
        /// decimals. Point i is read from row i of mydt, which lines up because the series is bound
        /// to mydt in row order. Example: a row of 250 with li_totla 1000 gives 100*250/1000 = 25,
        /// so the tooltip is "25%"; a third of the total gives "33.33%".
        /// </summary>
        private void chart_MouseHover(object sender, EventArgs e)
        {
            if (chart1.Series.Count >= 1)
            {
                if (mydt.Rows.Count > 0)
                {
                    DataRow dr;
                    decimal i_single= 0M;
                    for (int i = 0; i < chart1.Series[0].Points.Count; i++)
                    {
                        dr = mydt.Rows[i];
                        i_single = decimal.Parse(dr["sum_sell"] as string);
                        chart1.Series[0].Points[i].ToolTip = Math.Round(100 * i_single / li_totla,2).ToString() + "%";
                    }
                }
            }
        }

        protected override void SetOperatorMenu()
        {
        }

        /// <summary>
        /// Keeps the conditions and runs GetQueryResult. Any exception is rethrown as a new
        /// Exception whose message holds the window name, the original message and its stack trace,
        /// one per line.
        /// </summary>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool lb_return = false;
            IsSysEvent = true;
            jquery = qs as g.xdic; // the query window opens with the last conditions, as in the base
            try
            {
                IsAppEvent = true;
                lb_return = GetQueryResult(zg1, qs);
            }
            catch (System.Exception e)
            {
                throw new Exception(WindowName + "\r\n" + e.Message + "\r\n" + e.StackTrace);
            }
            return lb_return;
        }

        /// <summary>
        /// Rejects a period longer than nine days, counting both ends: the day difference plus one.
        /// Equal dates give 1; start on the 1st and end on the 9th give 9 and pass; an end on the
        /// 10th gives 10 and fails, with the message in as_errmsg. Convert.ToDateTime throws on
        /// text it cannot parse instead of returning false.
        /// </summary>
        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            long ll_query_days = 0;
            ls_startdate = qs.GetString("startdate");
            ls_enddate = qs.GetString("enddate");
            DateTime startdate = (System.Convert.ToDateTime(ls_startdate));
            DateTime enddate = (System.Convert.ToDateTime(ls_enddate));
            ll_query_days = (enddate - startdate).Days + 1;
            if (ll_query_days > 9)
            {
                as_errmsg = "流水数据太大,查询期间不能超过9天！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal: each backslash is doubled and each
        /// single quote is doubled, so O'Neil becomes O''Neil. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string uf_SqlText(string as_value)
        {
            if (string.IsNullOrEmpty(as_value)) return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            String sql = string.Empty;
            String ls_organ = string.Empty;
            xdic qs = as_type as xdic;
            // The trailing % turns the organ into a LIKE prefix: organ 01 also matches 0101. An
            // empty or missing organ becomes "%" and matches every organ.
            ls_organ = uf_SqlText(qs.GetString("organ")) + "%";
            ls_startdate = uf_SqlText(qs.GetString("startdate"));
            ls_enddate = uf_SqlText(qs.GetString("enddate"));
            // item is not escaped because it only picks a branch below and goes into the title;
            // the SQL text itself comes only from the literals in the switch.
            ls_hztype = qs.GetString("item");

            // Each branch unions the archived table sell_waste_all with the current-day table
            // sell_waste_day; the item's rows of both are added up below. An item value other than
            // the four cases leaves sql empty.
            switch (ls_hztype)
            {
                case "收银机":
                    // The end bound is exclusive. If the end value has no time part, timestamp
                    // equals date and 86400 seconds are added, so the whole end day counts; if it
                    // carries a time, one second is added, so rows up to that second count. The
                    // four type values choose which sale rows are summed.
                    sql = string.Format(@"select posid as item,sum(sum_sell) as sum_sell from sell_waste_all sell
						inner join commodity comm on sell.code=comm.code
						where selldate>='{0}' and selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and type in ('单品销售','退货','更正','磨损折扣')
						and depart in(select code from sys_depart where organ like '{2}')
						group by posid
					union all
						select posid as item,sum(sum_sell) as sum_sell from sell_waste_day sell
						inner join commodity comm on sell.code=comm.code
						where selldate>='{0}' and selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and type in ('单品销售','退货','更正','磨损折扣')
						and depart in(select code from sys_depart where organ like '{2}')
						group by posid
					", ls_startdate, ls_enddate, ls_organ);
                    break;
                case "大类":
                    // The comm_sort subquery keeps only codes that have no shorter code as a
                    // prefix, which are the top-level sorts. Each product joins the top-level sort
                    // that its own sort code starts with. Example: with sorts 01 and 0102, only 01
                    // is kept, and a product of sort 010203 is counted under [01] and its name.
                    sql = string.Format(@"select concat('[',sortx.code,']',sortx.name) as item,sum(sum_sell) as sum_sell from sell_waste_all sell
						inner join commodity comm on sell.code=comm.code
						inner join (select code,name from comm_sort cs where exists(
								select count(code) from comm_sort where length(code)<length(cs.code) and cs.code like concat(comm_sort.code,'%')
								having count(code)=0)) sortx on comm.sort like concat(sortx.code,'%')						
						where sell.selldate>='{0}' and sell.selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and sell.type in ('单品销售','退货','更正','磨损折扣')
						and sell.depart in(select code from sys_depart where organ like '{2}')
						group by concat('[',sortx.code,']',sortx.name)
					union all
						select concat('[',sortx.code,']',sortx.name) as item,sum(sum_sell) as sum_sell from sell_waste_day sell
						inner join commodity comm on sell.code=comm.code
						inner join (select code,name from comm_sort cs where exists(
								select count(code) from comm_sort where length(code)<length(cs.code) and cs.code like concat(comm_sort.code,'%')
								having count(code)=0)) sortx on comm.sort like concat(sortx.code,'%')						
						where sell.selldate>='{0}' and sell.selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and sell.type in ('单品销售','退货','更正','磨损折扣')
						and sell.depart in(select code from sys_depart where organ like '{2}')
						group by concat('[',sortx.code,']',sortx.name)
					", ls_startdate, ls_enddate, ls_organ);
                    break;
                case "部门":
                    // The organ prefix moves into the depart join, so each sale is counted under
                    // its own department, and only when that department belongs to a matching
                    // organ.
                    sql = string.Format(@"select concat('[',depart.code,']',depart.name) as item,sum(sum_sell) as sum_sell from sell_waste_all sell
						inner join commodity comm on sell.code=comm.code
						inner join (select code,name from sys_depart where organ like '{2}') depart on depart.code=sell.depart						
						where sell.selldate>='{0}' and sell.selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and sell.type in ('单品销售','退货','更正','磨损折扣')
						group by concat('[',depart.code,']',depart.name)
					union all
						select concat('[',depart.code,']',depart.name) as item,sum(sum_sell) as sum_sell from sell_waste_day sell
						inner join commodity comm on sell.code=comm.code
						inner join (select code,name from sys_depart where organ like '{2}') depart on depart.code=sell.depart						
						where sell.selldate>='{0}' and sell.selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and sell.type in ('单品销售','退货','更正','磨损折扣')
						group by concat('[',depart.code,']',depart.name)
					", ls_startdate, ls_enddate, ls_organ);
                    break;
                case "机构":
                    // The organ subquery is joined without ON; the depart condition ties each sale
                    // to the organ whose departments include the sale's department.
                    sql = string.Format(@"select concat('[',organ.code,']',organ.name) as item,sum(sum_sell) as sum_sell from sell_waste_all sell
						inner join commodity comm on sell.code=comm.code
						inner join (select code,name from sys_organ where code like '{2}') organ						
						where sell.selldate>='{0}' and sell.selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and sell.type in ('单品销售','退货','更正','磨损折扣')
						and sell.depart in(select code from sys_depart where organ=organ.code)
						group by concat('[',organ.code,']',organ.name)
					union all
						select concat('[',organ.code,']',organ.name) as item,sum(sum_sell) as sum_sell from sell_waste_day sell
						inner join commodity comm on sell.code=comm.code
						inner join (select code,name from sys_organ where code like '{2}') organ						
						where sell.selldate>='{0}' and sell.selldate<date_add('{1}',INTERVAL if(timestamp('{1}')=date('{1}'),86400,1) SECOND)
						and sell.type in ('单品销售','退货','更正','磨损折扣')
						and sell.depart in(select code from sys_depart where organ=organ.code)
						group by concat('[',organ.code,']',organ.name)
					", ls_startdate, ls_enddate, ls_organ);
                    break;
            }
            //Sql 拼接完成
            if (sql != string.Empty) sql = "select item,sum(sum_sell) as sum_sell from (" + sql + ") sell group by item";
            // Before this point the branch SQL is wrapped in an outer select that groups by item
            // again, because the same item can come from both tables: posid 3 with 100 archived
            // and 20 for the day becomes one row of 120.
            List<xdic> dic = zg.GetSQLJSon(sql) as List<xdic>;
            {
                // Old rows are cleared before the import, so the chart and li_totla reflect only
                // this query. The title is set before uf_Bind_Chart copies it into title1.
                mydt.Clear();
                ls_title = "营业监控占比图(" + ls_hztype+")";
                ue_ImportChart(dic);
                uf_Bind_Chart();
            }
            return true;
        }

        /// <summary>
        /// Copies each result row into mydt as text and adds its sum_sell to li_totla. The total is
        /// reset to zero first, so a new query does not add onto the old one. Example: rows of 120,
        /// 80 and 50 give 250. An empty result leaves 0. A sum_sell that is not numeric text makes
        /// decimal.Parse throw.
        /// </summary>
        public void ue_ImportChart(List<xdic> dic)
        {
            DataRow dr;
            String ls_sday = string.Empty;
            String ls_eday = string.Empty;
            li_totla = 0;
            for (int i = 0; i < dic.Count; i++)
            {
                dr = mydt.NewRow();
                dr["item"] = dic[i].GetString("item");
                dr["sum_sell"] = dic[i].GetString("sum_sell");
                li_totla += decimal.Parse(dic[i].GetString("sum_sell"));
                mydt.Rows.Add(dr);
            }
            // The start and end strings are trimmed with g.xapi.left and right before they go into
            // the subtitle together with the total.
            ls_sday = g.xapi.left(ls_startdate, 10);
            ls_sday = g.xapi.right(ls_sday, 5);
            ls_eday = g.xapi.left(ls_enddate, 10);
            ls_eday = g.xapi.right(ls_eday, 5);
            ls_title2 = "金额合计(" + ls_sday + "至" + ls_eday + ")：" + li_totla.ToString();
        }
    }
}
