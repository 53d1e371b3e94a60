/*
 * Draws a price-band share chart for a category of goods, as a report window with a category list
 * on the left and a chart on the right. LoadDataWindowData fills dw_tree with categories and their
 * comma-separated price points, then runs ue_query for today. GetQueryResult fetches per-price
 * item counts, sales and margin, and buckets them into zones between consecutive price points. It
 * keeps raw zone sums in result and totals in li_pxhz, ld_xshz and ld_mlhz, and converts them to
 * fractions in mydt through ue_ImportChart. uf_Bind_Chart then plots two of the three shares,
 * chosen by the radio selection held in ls_type. uf_CreateChart must run before any binding,
 * because binding indexes Series[0] and Series[1].
 */
#region   using 

using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using Sybase.DataWindow;


#endregion

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 价格带占比分析图
    /// </summary>
    internal class w_graph_line_pricezone : w_basic_report
    {

        public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        private System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
        private System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
        private System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
        /// <summary>
        /// One row per price zone, holding the zone label and three shares as fractions of the
        /// totals. Columns added by name alone are string-typed, so the rounded decimals are stored
        /// as text before the chart binds them.
        /// </summary>
        private System.Data.DataTable mydt = new System.Data.DataTable();
        private String ls_ser1 = "品项:";
        private String ls_ser2 = "销售:";
        /// <summary>
        /// Current display mode, which must equal one of the switch labels in uf_Bind_Chart; the
        /// default matches the radio box's default choice.
        /// </summary>
        private String ls_type = "品项&销售";
        private String ls_sort = "";
        private String ls_point = "";
        private String ls_startdate=string.Empty;
        private String ls_enddate=string.Empty;
        /// <summary>
        /// Raw per-zone sums from the last query; null before any query, and radio changes only
        /// rebind the chart once it has entries.
        /// </summary>
        private List<g.xdic> result=null;
        /// <summary>
        /// These totals are the denominators in ue_ImportChart and also appear in the chart's
        /// subtitle.
        /// </summary>
        private int li_pxhz=0;//品项数合计
        private decimal ld_xshz=0;//销售
        private decimal ld_mlhz=0;//毛利

 


        /// <summary>
        /// mydt's columns are named to match the YValueMembers and XValueMember assigned in
        /// uf_Bind_Chart.
        /// </summary>
        public w_graph_line_pricezone()
        {
            mydt.Columns.Add("zone");
            mydt.Columns.Add("per_px");
            mydt.Columns.Add("per_xs");
            mydt.Columns.Add("per_ml");
        }

        public override void SetFormLayout()
        {

             


            splitContainer1.Dock = DockStyle.Fill;
            panel1.Parent = splitContainer1.Panel2;
            panel1.Dock = DockStyle.Fill;
            base.SetFormLayout();
            dw_tree.Parent = splitContainer1.Panel1;
            dw_tree.Visible = true;
            dw_tree.Dock = DockStyle.Fill;
            panel1.Visible = true;
            QuickBox.Visible = false;
            label1.Visible = false;
            dw_report.Visible = false;

            panel1.Height = this.Height - 3;
            // The comma-separated options become the radio values passed to radio_CheckedChanged,
            // so they must stay spelled exactly like the cases in uf_Bind_Chart.
            GroupBox box= CreateHRedioBox("品项&销售,品项&毛利,销售&毛利", "品项&销售", 10, "");
            panel1.Controls.Add(box);
            box.Location = new Point(10, 7);
            box.Text = "查询方式";
            splitContainer1.SplitterDistance = 200;
            
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_repo_kdjfx_query"; //查询窗口
            dw_tree.DataWindowObject = "dw_sort_pricepoint_set";
            dw_tree.LibraryList = is_LibraryList;
            // The two count columns are hidden and the list made read-only, so dw_tree only serves
            // to pick the category row driving the query.
            dw_tree.Modify("nums_all.visible=0");

            dw_tree.Modify("nums_set.visible=0"); 
            dw_tree.Modify("DataWindow.Readonly='YES'");

            


            //=======生成图形=====//
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            panel1.Controls.Add(chart1);
            // uf_CreateChart calls BeginInit on the new chart, and the EndInit below closes that
            // initialization.
            uf_CreateChart();

            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            chart1.Dock = DockStyle.Fill;
        }

        protected override void ue_resize()
        {
            base.ue_resize();
            int newpanel2Width = splitContainer1.Panel2.Width;
            // Keeps the panel 20 pixels narrower than the right split pane and the chart 10 pixels
            // narrower than the panel.
            panel1.Width = newpanel2Width - 20;
            chart1.Width = panel1.Width - 10;

        }
        public override void LoadDataWindowData(object obj)
        {
            String ls_where = string.Empty;
            String ls_sql = string.Empty;
            string ls_result = string.Empty;
            string ls_pricepoint = string.Empty;
            // Per category and price-point string, counts shop items for this organ flagged
            // sort_px = 'Y' among active commodities under the category code prefix; rows without
            // a price point are excluded.
            ls_sql = string.Format(@"select 0 as ifchoosed,comm_sort.code,0 nums_all,0 as nums_set,count(commodity_shop.code) as nums_zone,price_point
		from comm_sort inner join commodity on commodity.sort like concat(comm_sort.code,'%') and commodity.state='正常'
		left join commodity_shop on commodity_shop.code=commodity.code and commodity_shop.organ='{0}' and ifnull(commodity_shop.sort_px,'N')='Y'
		where ifnull(price_point,'')<>''
		group by comm_sort.code,price_point;", uf_SqlText(SYS.organ_code));

            ls_result = zg.GetSQLResult(ls_sql);
            dw_tree.Reset();
            // Text of 5 characters or fewer is treated as no data, leaving dw_tree empty so the
            // check below stops the load.
            if (ls_result.Length > 5) dw_tree.ImportString(ls_result, FileSaveAsType.Text);
            dw_tree.ResetUpdateStatus();

            if (dw_tree.RowCount<1)
            {
                MessageBox.Show("尚未设置类别的分析商品和价格点,无法使用本报表！");
                return;
            }
            //以下是生成示例的QUERY参数
            g.xdic q_str = new g.xdic();
            DateTime now = DateTime.Now;
            // Start and end are both today's short date, so the initial chart covers a single day.
            string dt = String.Format("{0:d}", now);
            string et = String.Format("{0:d}", now);
            ls_sort = dw_tree.GetItemString(dw_tree.CurrentRow, "code");
            ls_pricepoint = dw_tree.GetItemString(dw_tree.CurrentRow, "price_point");
            // Queries only when the current row has a code longer than one character and a
            // price-point string longer than ten characters.
            if (ls_sort != string.Empty && ls_sort.Length > 1&& ls_pricepoint!=string.Empty && ls_pricepoint.Length>10)
            {
                ForestJson.SetItem(q_str, "startdate", dt);
                ForestJson.SetItem(q_str, "enddate", et);
                ForestJson.SetItem(q_str, "organ", SYS.organ_code);
               

                ue_query(q_str, null);
            }
        }

        /// <summary>
        /// Picks which two mydt columns the series plot from ls_type, renames the series for the
        /// legend, rewrites the subtitle from the stored dates and totals, and rebinds. When mydt
        /// is empty, the chart is drawn with no points but the subtitle is still refreshed.
        /// </summary>
        public void uf_Bind_Chart()
        {
           
            chart1.DataSource = mydt;
          
            switch (ls_type)
            {
                case "品项&销售":
                    chart1.Series[0].YValueMembers = "per_px";
                    chart1.Series[1].YValueMembers = "per_xs";
                    ls_ser1 = "品项占比";
                    ls_ser2 = "销售占比";
                    break;
                case "品项&毛利":
                    chart1.Series[0].YValueMembers = "per_px";
                    chart1.Series[1].YValueMembers = "per_ml";
                    ls_ser1 = "品项占比";
                    ls_ser2 = "毛利占比";
                    break;
                case "销售&毛利":
                    chart1.Series[0].YValueMembers = "per_xs";
                    chart1.Series[1].YValueMembers = "per_ml";
                    ls_ser1 = "销售占比";
                    ls_ser2 = "毛利占比";
                    break;
            }
            chart1.Series[0].XValueMember = "zone";
            //序列
            series2.Name = "2";
            series1.Name = ls_ser1;
            series2.Name = ls_ser2;
            chartArea1.AxisY.Title=ls_type+"占比";
            // Only the first 10 characters of each stored date are shown, which trims any time
            // part from the query strings.
            title2.Text = "日期:"+g.xapi.left(ls_startdate,10) + "--" + g.xapi.left(ls_enddate,10) + "; 品项数:" + li_pxhz.ToString() + "; 销售金额:" + ld_xshz.ToString()+"; 毛利:"+ld_mlhz.ToString();
            chart1.DataBind();
 
        }

        
   
        /// <summary>
        /// Builds the chart area, a top-centred legend, two spline series with percentage labels,
        /// and two titles. The second title's text is filled later by uf_Bind_Chart.
        /// </summary>
        public void uf_CreateChart()
        {
            System.Windows.Forms.DataVisualization.Charting.Legend legend1=new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.LegendItem legendItem1=new System.Windows.Forms.DataVisualization.Charting.LegendItem() ;
            System.Windows.Forms.DataVisualization.Charting.Title title1=new System.Windows.Forms.DataVisualization.Charting.Title();
               
          
            this.chart1.BeginInit();
            //ChartArea
           
            this.chartArea1.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisX.MajorGrid.Enabled = true;
            this.chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            this.chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;

            this.chartArea1.AxisX.Title = "销售时段";
            this.chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
            this.chartArea1.AxisY.Title = "销售金额";
            this.chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // Values are fractions, so 0.25 is shown as 25%; the #VAL{P} labels on both series
            // format point values the same way.
            this.chartArea1.AxisY.LabelStyle.Format = "0%";

            this.chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(this.chartArea1);

           

           
            legend1.Name = "Legend1";
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Top;
            legend1.Alignment = System.Drawing.StringAlignment.Center;

            chart1.Legends.Add(legend1);
         

            // Initial size comes from the form at creation time; ue_initializtion docks the chart
            // to fill the panel right after this call.
            chart1.Size = new System.Drawing.Size(Width - splitContainer1.Panel1.Width -30, Height-20);
            chart1.Location = new System.Drawing.Point(15, 15);
            chart1.Name = "chart1";
            //
            // series1
            //
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            series1.IsValueShownAsLabel = true;
            series1.BorderWidth = 2;
            series1.Legend = "Legend1";
            // Both series names here are placeholders that uf_Bind_Chart replaces on every bind.
            series1.Name = "S1_销售周";
            series1.Label = "#VAL{P}";
         

            //
            // series2
            //
            series2.ChartArea = "ChartArea1";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            series2.IsValueShownAsLabel = true;
            series2.BorderWidth = 2;
            series2.Legend = "Legend1";
            series2.Name = "S2_对比周";
            series2.Label = "#VAL{P}";
           
            this.chart1.Series.Add(series1);
            this.chart1.Series.Add(series2);
           

            chart1.TabIndex = 7;
            chart1.Text = "chart1";
            //
            // title1
            //
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,  ((byte)(0)));
            title1.ForeColor = System.Drawing.Color.Blue;
            title1.Name = "title1";
            title1.Text = "价格带占比分析图";
            title1.ToolTip = "用于分析某类商品的各价格区间的销售占比,使用前先要进行'价格带品项/价格点设置'！";
            //
            // title2   实现居中显示
            //
            title2.Alignment = System.Drawing.ContentAlignment.BottomCenter;
            title2.Name = "title2";
            title2.Text = "";
            title2.DockingOffset = -2;


            chart1.Titles.Add(title1);
            chart1.Titles.Add(title2);

        }

        protected override void SetOperatorMenu()
        {
        }

        /// <summary>
        /// Accepts either a plain string mode or a RadioButton whose Tag holds the mode. An
        /// unchecked event returns early, so only the newly selected button changes ls_type.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            String ls_val = string.Empty;
            String ls_query_sql = string.Empty;
            String ls_where_sql = string.Empty;
            String ls_commodity = string.Empty;

            if (sender is string)
            {
                ls_val = sender as string;
            }
            else
            {
                if (!((RadioButton)sender).Checked) return;
                ls_val = ((RadioButton)sender).Tag.ToString();

            }
            ls_type = ls_val;//图形展示方式
            // Without query results, the new mode is only stored and takes effect at the next
            // query's bind.
            if (result!=null && result.Count>0)
            {
                uf_Bind_Chart();
            }
        }
        /// <summary>
        /// Sets the event flags, optionally shows a waiting message, and delegates to
        /// GetQueryResult. Any exception is rethrown with the window name, message and stack trace,
        /// in which case the message line is not cleared.
        /// </summary>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool lb_result = false;

            IsSysEvent = true;
            if (iShowtips) u_infobox.setinfo("正在连接服务器查询数据，请稍候......");
            try
            {
                IsAppEvent = true;
                lb_result = GetQueryResult(zg1, qs, "");

            }
            catch (Exception ex)
            {
                throw new Exception(WindowName + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);

            }
            u_infobox.setinfo("");
            return lb_result;

        }
        /// <summary>
        /// Reads dates from the g.xdic query, takes the category and price points from the current
        /// dw_tree row, and requires at least five points. It fetches per-price rows, then sums
        /// each price zone into result and the running totals. Zone n covers prices from the
        /// previous point (0 for the first) up to but excluding point n.
        /// </summary>
        public override bool GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
        {
            decimal ld_tmpa,ld_tmpb;
            String ls_dpcode = string.Empty;
            String ls_orcode = string.Empty;
            string ls_sql = string.Empty;

            g.xdic q_str = as_type as g.xdic;
            String[] ls_points = null;
            ld_tmpa = 0;
            ld_tmpb = 0;
            int li_results = 0;
            decimal ld_xs= 0;
            decimal ld_ml=0;
         
            result = new List<g.xdic>();
            
            ls_orcode = q_str.GetString("organ") + "%";
            ls_dpcode = q_str.GetString("depart") + "%";
            //=====
            ls_startdate = q_str.GetString("startdate");
            ls_enddate = q_str.GetString("enddate");
            ls_sort = dw_tree.GetItemString(dw_tree.CurrentRow, "code");
            ls_point = dw_tree.GetItemString(dw_tree.CurrentRow, "price_point");
            if (ls_sort == string.Empty || ls_sort.Length < 1 || ls_point == string.Empty || ls_point.Length < 10) return false;//无结果集
            ls_points = g.xapi.split(ls_point, new string[] { "," });
            if (ls_points.Length < 5)
            {
                MsgBox.Show("价格点数以逗号分隔,至少5个数字！");
                return false;
            }
            // Groups by unit price: distinct flagged items, summed sale amount and summed amount
            // minus cost over sales and sales returns within the date range. The left join keeps
            // flagged items that had no sales in the period.
            ls_sql = string.Format(@"select comm.price,count(distinct shop.code) as pxs,sum(account.sum_price) as xs,sum(account.sum_price -account.sum_cost) as ml from commodity comm inner join commodity_shop shop on comm.code = shop.code and shop.sort_px = 'Y' and shop.organ = '{3}' left join account on comm.code = account.code and account.busdate >= '{0}' and account.busdate <= '{1}' and account.resume in ('销售', '销售退货') where comm.sort like '{2}%' group by comm.price order by comm.price; ", uf_SqlText(ls_startdate), uf_SqlText(ls_enddate), uf_SqlText(ls_sort), uf_SqlText(SYS.organ_code));

            List<g.xdic> dic = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            if (dic == null || dic.Count < 1) return false;//无结果集
            // Totals are reset only after the data fetch succeeds, so an empty result keeps the
            // previous totals and chart.
            li_pxhz = 0;//品项数合计
            ld_xshz = 0;//销售
            ld_mlhz = 0;//毛利

            // Example: points "10,20,30,50,100" yield zones 0-10, 10-20, 20-30, 30-50 and 50-100,
            // and the block after the loop adds 100以上, six zones in all. A price of exactly 20
            // lands in 20-30.
            for (int i=0;i<ls_points.Length;i++)
            {
                if (!decimal.TryParse(ls_points[i],out ld_tmpb))
                {
                    MsgBox.Show("价格点是以逗号分隔的数字,不能有字符！");
                    return false;
                }
                // Only a strictly descending pair is rejected, so a repeated point is accepted and
                // produces an empty zone such as 20-20.
                if (ld_tmpa>0 && ld_tmpa>ld_tmpb)
                {
                    MsgBox.Show("价格点是以逗号分隔的数字,请按从小到大的顺序！");
                    return false;
                }
                // A zero or negative point is rejected, so ld_tmpa is positive after any full pass
                // through the loop.
                if (ld_tmpb<=0)
                {
                    MsgBox.Show("价格点是以逗号分隔的数字,请按从小到大的顺序！");
                    return false;
                }
                //想价格过滤
                var query = from x in dic where x.GetDecimal("price") >= ld_tmpa && x.GetDecimal("price")<ld_tmpb select x;
                li_results = query.Sum(x => x.GetInt32("pxs"));
                ld_xs = query.Sum(x => x.GetDecimal("xs"));
                ld_ml = query.Sum(x => x.GetDecimal("ml"));

                g.xdic xic = new g.xdic();
                xic.Add("zone", ld_tmpa.ToString()+"-"+ld_tmpb.ToString());
                xic.Add("pxs", li_results);
                xic.Add("xs", ld_xs);
                xic.Add("ml", ld_ml);
                result.Add(xic);
                li_pxhz += li_results;
                ld_xshz += ld_xs;
                ld_mlhz += ld_ml;

                // The upper bound becomes the next zone's lower bound, so zones tile the price
                // range without gaps.
                ld_tmpa = ld_tmpb;//将数复于前一个数,以利察减
            }

            //最后一个数已久在循环里处理,继要处理高于输入的最大者
            if (ld_tmpa>0)
            {
                // Collects every price at or above the last point into an open-ended top zone.
                var query = from x in dic where x.GetDecimal("price") >= ld_tmpa select x;
                li_results = query.Sum(x => x.GetInt32("pxs"));
                ld_xs = query.Sum(x => x.GetDecimal("xs"));
                ld_ml = query.Sum(x => x.GetDecimal("ml"));

                g.xdic xic = new g.xdic();
                xic.Add("zone", ld_tmpa.ToString() + "以上");
                xic.Add("pxs", li_results);
                xic.Add("xs", ld_xs);
                xic.Add("ml", ld_ml);
                result.Add(xic);
                li_pxhz += li_results;
                ld_xshz += ld_xs;
                ld_mlhz += ld_ml;
            }

            //开始生成用于画图的信息
            if (result.Count>0 && ld_xshz!=0)
            {
                mydt.Clear();
                ue_ImportChart(result);
                uf_Bind_Chart();
            }
            else
            {
                mydt.Clear();
                uf_Bind_Chart();
            }

            return true;
        }
        /// <summary>
        /// Converts each zone's sums into shares rounded to three places. For example, 12 items out
        /// of li_pxhz 48 gives 0.25, shown as 25%. The margin share becomes 0 when the margin total
        /// is zero, while the sales share relies on the caller's nonzero check.
        /// </summary>
        public  void ue_ImportChart(List<g.xdic> dic)
        {
            DataRow dr;
           
            for (int i=0;i<dic.Count;i++)
            {
                dr = mydt.NewRow();
                dr["zone"] = dic[i].GetString("zone");
                dr["per_px"] = Math.Round(decimal.Parse(dic[i].GetString("pxs")) / li_pxhz, 3);
                dr["per_xs"] = Math.Round(decimal.Parse(dic[i].GetString("xs")) / ld_xshz, 3);
                dr["per_ml"] = (ld_mlhz==0? 0:Math.Round(decimal.Parse(dic[i].GetString("ml")) /ld_mlhz, 3));
                
                mydt.Rows.Add(dr);
               
            }

        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal;
        /// for example, a'b becomes a''b. Null or empty input is returned unchanged.
        /// </summary>
        private static string uf_SqlText(string as_value)
        {
            if (string.IsNullOrEmpty(as_value)) return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }
        
    }
}
