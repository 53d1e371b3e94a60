/*
 * Draws a two-line spline chart comparing two customer groups, labelled 会员 and 散客, across sales
 * periods for one metric picked from four radio options. The constructor defines a period column
 * and an x/y column pair per metric in mydt. ue_initializtion builds the chart, binds it, then
 * runs a default query for today grouped by 日. GetQueryResult calls app_repo_vipzb, resets the
 * legend labels, lets ue_ImportChart refill mydt and append totals to those labels, then rebinds.
 * uf_Bind_Chart relies on uf_CreateChart having added both series, because it addresses them by
 * index 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.OleDb;
using g;
using System.Linq.Expressions;
using System.Windows.Forms.DataVisualization.Charting;

namespace Jalmevik.Forest.Tiger
{
    internal class w_graph_line_vipzb : w_basic_graph
    {
    	public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
    	/// <summary>
    	/// Kept as a field rather than a local so that uf_Bind_Chart can replace its Y axis title
    	/// with the chosen metric on every bind.
    	/// </summary>
    	private System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();//添加ChartArea类型
    	
        /// <summary>
        /// series1 is added to the chart first and so is Series[0], which plots the _x column of
        /// each pair; series2 is Series[1] and plots the _y column. Both names are overwritten with
        /// the label strings on every bind.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Series series1=new System.Windows.Forms.DataVisualization.Charting.Series();
        private System.Windows.Forms.DataVisualization.Charting.Series series2=new System.Windows.Forms.DataVisualization.Charting.Series();
        /// <summary>
        /// Base legend texts. GetQueryResult restores them before each import because
        /// ue_ImportChart appends totals to them; without that reset a second query would stack a
        /// second set of totals.
        /// </summary>
        private string ls_ser1="会员";
        private string ls_ser2="散客";
        
        public w_graph_line_vipzb() : base()
        {
            // Each metric has an _x column for the first series and a _y column for the second.
            // kdj_x and kdj_y are not read from the result but computed per row in ue_ImportChart.
            mydt.Columns.Add("period");
            mydt.Columns.Add("sell_x");
            mydt.Columns.Add("sell_y");
            mydt.Columns.Add("ml_x");
            mydt.Columns.Add("ml_y");
            mydt.Columns.Add("kds_x");
            mydt.Columns.Add("kds_y");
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

            // Offers the four metrics that uf_Bind_Chart switches on, with 客单数 preselected.
            GroupBox ldg_type = CreateHRedioBox("金额,毛利,客单数,客单价", "客单数", 10, "");
            this.panel1.Controls.Add(ldg_type);
            ldg_type.Location = new System.Drawing.Point(10, 7);
            ldg_type.Text = "查询方式";
            
            // Matches the preselected option, so the first bind plots kds_x and kds_y.
            this.ls_type="客单数";
        }
        
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            
            this.is_query_window = "dw_graph_line_vipzb_query";
 			
			this.dw_report.Visible=false;
			 			
 			// The chart must exist and hold both series before uf_Bind_Chart runs, since binding
 			// indexes Series[0] and Series[1].
 			this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
 			((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
 			
			uf_CreateChart();
			
			
			this.panel1.Controls.Add(this.chart1);			
			
			((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();

            uf_Bind_Chart();
            
            var qs=new xdic();
            
            // Start and end are both today, in the current culture's short date format, so the
            // first view covers a single day split by 日.
            DateTime dt=System.DateTime.Now; 
            string ls_startdate=string.Format("{0:d}",dt);
            string ls_enddate=string.Format("{0:d}",dt);
            
            ForestJson.SetItem(qs,"startdate",ls_startdate);
            ForestJson.SetItem(qs,"enddate",ls_enddate);
            ForestJson.SetItem(qs,"item","日");
            
            this.ue_query(qs);
        }

		public override void uf_Bind_Chart()
		{
			// Points at mydt, which GetQueryResult clears and refills before calling here.
			chart1.DataSource = this.mydt;
			
			// An ls_type outside the four cases leaves the previously bound Y columns in place.
			switch (ls_type)
			{
				case "金额":
					this.chart1.Series[0].YValueMembers = "sell_x";
					this.chart1.Series[1].YValueMembers = "sell_y";
					break;
				case "毛利":
					this.chart1.Series[0].YValueMembers = "ml_x";
					this.chart1.Series[1].YValueMembers = "ml_y";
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
			// Only the first series is given the period column as its X value member.
			this.chart1.Series[0].XValueMember = "period";
			
            // After an import these label strings carry the totals built by ue_ImportChart, so
            // they become the legend text.
            this.series1.Name=ls_ser1;
			this.series2.Name=ls_ser2;
			
			this.chartArea1.AxisY.Title=ls_type;
				
			chart1.DataBind();
        }
        
        public void uf_CreateChart()
        {
        	System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
			System.Windows.Forms.DataVisualization.Charting.LegendItem legendItem1 = new System.Windows.Forms.DataVisualization.Charting.LegendItem();
			System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
 			System.Windows.Forms.DataVisualization.Charting.Title title2 = new System.Windows.Forms.DataVisualization.Charting.Title();
			
        	((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
			
			this.chartArea1.AxisX.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
			this.chartArea1.AxisX.MajorGrid.Enabled = true;
			this.chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
			this.chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
			this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
			this.chartArea1.AxisX.Title="销售时段";
			this.chartArea1.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chartArea1.AxisY.ArrowStyle = System.Windows.Forms.DataVisualization.Charting.AxisArrowStyle.Triangle;
			// Overwritten by uf_Bind_Chart with ls_type on every bind.
			this.chartArea1.AxisY.Title="销售金额";
			this.chartArea1.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chartArea1.Name = "ChartArea1";
			this.chart1.ChartAreas.Add(this.chartArea1);
			
			legend1.Name = "Legend1";
			legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Top;
			legend1.Alignment=System.Drawing.StringAlignment.Center;
			this.chart1.Legends.Add(legend1);
			
			this.chart1.Location = new System.Drawing.Point(10, 15);
			this.chart1.Name = "chart1";
			
			this.series1.ChartArea = "ChartArea1";
			this.series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;//SeriesChartType.Spline是折线图
			this.series1.IsValueShownAsLabel = true;
			this.series1.BorderWidth=2;
			this.series1.Legend = "Legend1";
			// Both series names set here are replaced with ls_ser1 and ls_ser2 by uf_Bind_Chart.
			this.series1.Name = "S1_会员销售";
			
			this.series2.ChartArea = "ChartArea1";
			this.series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;//SeriesChartType.Spline是折线图
			this.series2.IsValueShownAsLabel = true;
			this.series2.BorderWidth=2;
			this.series2.Legend = "Legend1";
			this.series2.Name = "S2_散客销售";
			
			this.chart1.Series.Add(this.series1);
			this.chart1.Series.Add(this.series2);
			
			// The chart is 40 pixels narrower and 30 pixels shorter than the client area, so an
			// 800 by 600 client gives 760 by 570; the anchor keeps those margins as the sheet
			// resizes.
			this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width-40, this.ClientSize.Height-30);
			this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; // follows the sheet's size, which the frame gives it after loading
			this.chart1.TabIndex = 7;
			this.chart1.Text = "chart1";
			
 			title1.Font= new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
 			title1.ForeColor= System.Drawing.Color.Blue;
			title1.Name = "title1";
			title1.Text = "会员消费占比走势";
			
 			title2.Alignment=System.Drawing.ContentAlignment.BottomCenter;
			title2.Name = "title2";
			title2.Text = "数据说明:只包括营业后的销售流水!";
 			title2.DockingOffset=-2;
 			
			this.chart1.Titles.Add(title1);
 			this.chart1.Titles.Add(title2);
        }

        private static string uf_SqlText(string as_text)
        {
        	// Doubles every single quote so a value stays inside its quoted literal in the
        	// procedure call; for example a'b becomes a''b. Null passes through unchanged.
        	return as_text == null ? as_text : as_text.Replace("'", "''");
        }

        public override bool GetQueryResult(IForestConnection zg1, object as_type,string as_where="")
        {
       		string ls_sql=string.Empty;
       		string ls_organ=string.Empty;
       		string ls_item=string.Empty;
			string ls_startdate=string.Empty;
			string ls_enddate=string.Empty;
			
			var dit=as_type as xdic;
       		// A % is appended to the organ code before it is passed on.
       		ls_organ=dit.GetString("organ")+"%";

			ls_item=dit.GetString("item");
			// An empty or missing item falls back to 日, the same grouping the default query uses.
			if (string.IsNullOrEmpty(ls_item) || ls_item == null || ls_item.Length <1) ls_item="日";
       		
       		ls_startdate=dit.GetString("startdate");
       		ls_enddate=dit.GetString("enddate");
       		
       		// Builds one execute statement with five quoted arguments in this order: start date,
       		// end date, organ pattern, grouping item and op_code.
       		ls_sql=string.Format("execute app_repo_vipzb '{0}','{1}','{2}','{3}','{4}'",uf_SqlText(ls_startdate),uf_SqlText(ls_enddate),uf_SqlText(ls_organ),uf_SqlText(ls_item),op_code);
			
        	try
            {
				// On failure the message is shown and false returned before mydt is cleared, so
				// the chart keeps showing the previous result.
				Lsdic_result = zg.GetProcJson(ls_sql);
            }
            catch (Exception ve)
            {
                MessageBox.Show("查询失败：" + ve.Message);
                return false;
            }
			
            {
				// Cleared so that rows from the previous query are not kept alongside the new
				// ones.
				mydt.Clear();
				
				this.ls_ser1="会员";
				this.ls_ser2="散客";
				
				// Must run before uf_Bind_Chart, which reads both the refilled table and the label
				// strings this call extends.
				ue_ImportChart(Lsdic_result);
				
				uf_Bind_Chart();
            }
            return true;
        }
        
        public void ue_ImportChart(List<xdic> dic)
        {
            System.Data.DataRow newRow;
            decimal ld_sell_x,ld_sell_y,cur_sell;

			ld_sell_x=0;
			ld_sell_y=0;
			cur_sell=0;
			int i_days_x=0,i_days_y=0;
			int i_kds_x,i_kds_y,i_kds;
			i_kds_x=0;
			i_kds_y=0;
			i_kds=0;
			
			string ls_sell_x_rj="";
			string ls_sell_y_rj="";
			
            for (int i = 0; i < dic.Count; i++)
            {
                newRow = mydt.NewRow();
                newRow["period"] = dic[i].GetString("period");
				newRow["sell_x"] = dic[i].GetString("sell_x");
				newRow["sell_y"] = dic[i].GetString("sell_y");
				newRow["ml_x"] = dic[i].GetString("ml_x");
				newRow["ml_y"] = dic[i].GetString("ml_y");
				newRow["kds_x"] = dic[i].GetString("kds_x");
				newRow["kds_y"] = dic[i].GetString("kds_y");
				
				// cur_sell holds sell_x here and is reused for kdj_x below, so its reassignment to
				// sell_y must stay after that step. Only periods with non-zero sales count toward
				// i_days_x, so zero periods do not lower the daily average.
				cur_sell=decimal.Parse(dic[i].GetString("sell_x"));
				if (cur_sell!=0)
				{
					ld_sell_x=ld_sell_x+cur_sell;
					i_days_x=i_days_x+1;
				}
				
				i_kds=int.Parse(dic[i].GetString("kds_x"));
				if (i_kds!=0)
				{
					// Per-period average ticket: sales of 100 over 8 tickets gives 12.5, rounded
					// to 12.50. A zero ticket count stores 0.00 instead of dividing by zero.
					newRow["kdj_x"] = System.Math.Round((cur_sell/i_kds),2);
					i_kds_x=i_kds_x+i_kds;
				}
				else
					newRow["kdj_x"] =0.00;			  
					
				// Same steps for the second group, using the _y columns.
				cur_sell=decimal.Parse(dic[i].GetString("sell_y"));
				if (cur_sell!=0)
				{
					ld_sell_y=ld_sell_y+cur_sell;
					i_days_y=i_days_y+1;
				}
					
				i_kds=int.Parse(dic[i].GetString("kds_y"));
				if (i_kds!=0)
				{
					newRow["kdj_y"] = System.Math.Round((cur_sell/i_kds),2);
					i_kds_y=i_kds_y+i_kds;
				}
				else
					newRow["kdj_y"] =0.00;
					
                mydt.Rows.Add(newRow);
            }
            
			// The daily average uses non-zero periods only. Sales of 100, 0 and 50 give a total of
			// 150 over 2 days, an average of 75.00. With no such period, the average part is left
			// out.
			if (i_days_x!=0) ls_sell_x_rj=",日均销售:"+System.Math.Round(ld_sell_x/i_days_x,2).ToString();
			if (i_days_y!=0) ls_sell_y_rj=",日均销售:"+System.Math.Round(ld_sell_y/i_days_y,2).ToString();
			
			// Gives legend text such as 会员销售合计:150,日均销售:75.00, followed by the ticket count and
			// average when any tickets exist.
			this.ls_ser1=this.ls_ser1+"销售合计:"+ld_sell_x.ToString()+ls_sell_x_rj;
			this.ls_ser2=this.ls_ser2+"销售合计:"+ld_sell_y.ToString()+ls_sell_y_rj;
			
			// The overall average ticket is total sales over total tickets, not the mean of the
			// per-period values: 150 over 10 tickets gives 15.00.
			if (i_kds_x!=0) this.ls_ser1=this.ls_ser1+",客单数:"+i_kds_x.ToString()+",客单价:"+System.Math.Round(ld_sell_x/i_kds_x,2).ToString();
			if (i_kds_y!=0) this.ls_ser2=this.ls_ser2+",客单数:"+i_kds_y.ToString()+",客单价:"+System.Math.Round(ld_sell_y/i_kds_y,2).ToString();
        }
    }
}
