/*
 * Draws a 3D pie chart of one metric, either sales amount, gross margin or customer count, split
 * by a grouping item such as 大类, with a caption giving that metric's total for the period.
 * ue_initializtion builds the chart and queries yesterday by 大类. GetQueryResult stores the query
 * dates in fields, calls app_repo_sell_cur, refills mydt through ue_ImportChart and rebinds.
 * ue_ImportChart prepares the totals for all three metrics in one pass, so uf_Bind_Chart only has
 * to pick a column and a caption. The row count from the last import decides whether pie labels
 * are drawn outside.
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
using System.Reflection;
using System.Linq.Expressions;
using System.Windows.Forms.DataVisualization.Charting;

namespace Jalmevik.Forest.Tiger
{
    internal class w_graph_sell_zb : w_basic_graph
    {
        public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.DataVisualization.Charting.Title title1  = new System.Windows.Forms.DataVisualization.Charting.Title();
        private System.Windows.Forms.DataVisualization.Charting.Title title2  = new System.Windows.Forms.DataVisualization.Charting.Title();
 
        /// <summary>
        /// Title suffix. GetQueryResult replaces it with 占比图 and the grouping item, and
        /// uf_Bind_Chart puts the metric name in front.
        /// </summary>
        public string ls_title="销售占比图(大类/部门/机构/会员)";
        /// <summary>
        /// Ready-made captions for the three metrics, filled by ue_ImportChart so the bind can
        /// switch between them without another query.
        /// </summary>
        public string ls_totala="";
        public string ls_totalb="";
        public string ls_totalc="";
        
        /// <summary>
        /// Row count of the last import; more than five slices moves the labels outside the pie.
        /// </summary>
        private int ld_count=0;
        /// <summary>
        /// Set by GetQueryResult and read by ue_ImportChart to build the date range in the
        /// captions.
        /// </summary>
        private string ls_startdate=string.Empty;
        private string ls_enddate=string.Empty;
        
        public w_graph_sell_zb() : base()
        {
            mydt.Columns.Add("sort");
            mydt.Columns.Add("sum_sell");
            mydt.Columns.Add("sum_ml");
            mydt.Columns.Add("comer");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            this.panel1.Visible = true;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            this.dw_report.Visible = false;

            this.panel1.Dock = DockStyle.Fill; // the chart's panel takes the sheet at whatever size the frame gives it

            // 金额 is preselected, and ls_type is set to match it below.
            GroupBox ldg_type = CreateHRedioBox("金额,毛利,来客数", "金额", 10, "");
            this.panel1.Controls.Add(ldg_type);
            ldg_type.Location = new System.Drawing.Point(10, 7);
            ldg_type.Text = "查询方式";
            
            this.ls_type="金额";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_graph_sell_zb_query";
 			
			this.dw_report.Visible=false;
			
 			this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
 			((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
 			
			uf_CreateChart();
			
			this.panel1.Controls.Add(this.chart1);			
			
			((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
			
            uf_Bind_Chart();
			var qs=new xdic();
			
			DateTime dt=System.DateTime.Now; 
			// These locals shadow the fields of the same name; the default query covers yesterday
			// only.
			string ls_startdate=string.Format("{0:d}",dt.AddDays(-1));
			string ls_enddate=string.Format("{0:d}",dt.AddDays(-1));
            
			ForestJson.SetItem(qs,"startdate",ls_startdate);
			ForestJson.SetItem(qs,"enddate",ls_enddate);
			ForestJson.SetItem(qs,"item","大类");
			
			this.ue_query(qs);
        }

		public override void ModifyDefaultQueryData(xdic qs)
		{
			base.ModifyDefaultQueryData(qs);
			
			// When the query window shows an item field, its default is forced to 大类.
			if (dw_query.DataWindowObjectExists("item") && dw_query.GetProperty("item.visible")=="1") qs["item"]="大类";
		}
		

		public override void uf_Bind_Chart()
		{
			chart1.DataSource = this.mydt;
			
			switch (ls_type)
			{
				case "金额":
					this.chart1.Series[0].YValueMembers = "sum_sell";
					// Each case pairs a value column with the caption total of the same metric.
					this.title2.Text=ls_totala;
					break;
				case "毛利":
					this.chart1.Series[0].YValueMembers = "sum_ml";
					this.title2.Text=ls_totalb;
					break;
				case "来客数":
					this.chart1.Series[0].YValueMembers = "comer";
					this.title2.Text=ls_totalc;
					break;
			}
			this.chart1.Series[0].XValueMember = "sort";
			
			this.title1.Text=ls_type+ls_title;
			
			// With more than five slices, labels are placed outside the pie with black connector
			// lines.
			if (ld_count>5)
			{
				// Series1 is the name given to the only series in uf_CreateChart, and this lookup
				// depends on that name.
				this.chart1.Series["Series1"]["PieLineColor"]= "Black";
				this.chart1.Series["Series1"]["PieLabelStyle"]= "Outside";
			}
			
			chart1.DataBind();
        }
        
        public void uf_CreateChart()
        {
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();//添加ChartArea类型
			System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
			System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();

			((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
			this.SuspendLayout();
			
			chartArea1.Area3DStyle.Enable3D = true;
			chartArea1.Area3DStyle.IsClustered = true;
			chartArea1.Name = "ChartArea1";
			this.chart1.ChartAreas.Add(chartArea1);
			
			legend1.Enabled = false;
			legend1.Name = "Legend1";
			this.chart1.Legends.Add(legend1);
			
			this.chart1.Location = new System.Drawing.Point(10, 15);
			this.chart1.Name = "chart1";
			series1.ChartArea = "ChartArea1";
			series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;//SeriesChartType.Pie是饼图
			series1.IsValueShownAsLabel = true;
			// Each slice label shows its X value and its Y value, for example A: 120.
			series1.Label = "#VALX: #VAL";
			series1.Legend = "Legend1";
			series1.Name = "Series1";
			series1.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.String;
			
			this.chart1.Series.Add(series1);
			
			// The chart is 40 pixels narrower and 30 pixels shorter than the client area: an 800
			// by 600 client gives 760 by 570.
			this.chart1.Size = new System.Drawing.Size(this.ClientSize.Width-40, this.ClientSize.Height-30);
			this.chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; // follows the sheet's size, which the frame gives it after loading
			this.chart1.TabIndex = 0;
			this.chart1.Text = "chart1";
			
 			title1.Font= new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
 			title1.ForeColor= System.Drawing.Color.Blue;
			title1.Name = "title1";
			title1.Text = ls_title;
 			
			this.chart1.Titles.Add(title1);
 			
			title2.Alignment=System.Drawing.ContentAlignment.BottomCenter;
			title2.Name = "title2";
			title2.Text = ls_totala;
 			
			this.chart1.Titles.Add(title2);
			
			((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
			this.ResumeLayout(false);			
        }

        private static string uf_SqlText(string as_text)
        {
        	// Doubles single quotes so a value stays inside its quoted literal in the procedure
        	// call; null passes through.
        	return as_text == null ? as_text : as_text.Replace("'", "''");
        }

        public override bool GetQueryResult(IForestConnection zg1, object as_type,string as_where="")
        {
       		string ls_sql=string.Empty;
       		string ls_organ=string.Empty;
       		string ls_item=string.Empty;
			
			var dit=as_type as xdic;
       		// A % is appended to the organ code before it is passed to the procedure.
       		ls_organ=dit.GetString("organ")+"%";

       		ls_item=dit.GetString("item");
			// An empty or missing item falls back to 大类.
			if (string.IsNullOrEmpty(ls_item) || ls_item == null || ls_item.Length <1) ls_item="大类";
       		
       		// Written to the fields rather than to locals, because ue_ImportChart reads them for
       		// the caption.
       		ls_startdate=dit.GetString("startdate");
       		ls_enddate=dit.GetString("enddate");
       		
       		ls_sql=string.Format("execute app_repo_sell_cur '{0}','{1}','{2}','{3}','{4}'",uf_SqlText(ls_startdate),uf_SqlText(ls_enddate),uf_SqlText(ls_organ),uf_SqlText(ls_item),op_code);
			
        	try
            {
				// On failure the message is shown and false returned before mydt is cleared, so
				// the previous chart stays.
				Lsdic_result = zg.GetProcJson(ls_sql);
            }
            catch (Exception ve)
            {
                MessageBox.Show("查询失败：" + ve.Message);
                return false;
            }
			
            {
				mydt.Clear();
				
				// For item 部门 the title becomes 占比图(部门); uf_Bind_Chart then prefixes the metric,
				// giving for example 金额占比图(部门).
				this.ls_title="占比图("+ls_item+")";
				
				ue_ImportChart(Lsdic_result);
				
				uf_Bind_Chart();
            }
            return true;
        }
        
        public void ue_ImportChart(List<xdic> dic)
        {
            System.Data.DataRow newRow;
            decimal ld_cash_su,ld_cash_sh;

			ld_cash_su=0;
			ld_cash_sh=0;
			
			int i_comer_sum=0;
			string ls_date_su=string.Empty;
			string ls_date_sh=string.Empty;
			
            for (int i = 0; i < dic.Count; i++)
            {
                newRow = mydt.NewRow();
                newRow["sort"] = dic[i].GetString("item");
				newRow["sum_sell"] = dic[i].GetString("sum_sell");
				newRow["sum_ml"] = dic[i].GetString("sum_ml");
				newRow["comer"] = dic[i].GetString("comer");
				
				// All three totals accumulate in one pass. Rows of 30 and 70 in sum_sell give 100
				// in the amount caption.
				ld_cash_su=ld_cash_su+decimal.Parse(dic[i].GetString("sum_sell"));
				ld_cash_sh=ld_cash_sh+decimal.Parse(dic[i].GetString("sum_ml"));
				
				i_comer_sum=i_comer_sum+int.Parse(dic[i].GetString("comer"));
				
                mydt.Rows.Add(newRow);
            }
            
            // Read by uf_Bind_Chart to choose the label style.
            ld_count=dic.Count;
            
            // An empty start date, or one shorter than ten characters, labels the totals as 昨日
            // instead of showing a range.
            if (ls_startdate==string.Empty || ls_startdate.Length<10)
            {
	            ls_totala="金额合计(昨日)："+ld_cash_su.ToString();
	            ls_totalb="毛利合计(昨日)："+ld_cash_sh.ToString();
	            ls_totalc="来客数合计(昨日)："+i_comer_sum.ToString();
            }
            else
            {
            	// xapi.left takes the first ten characters and xapi.right the last five of those,
            	// so a yyyy-MM-dd value keeps only its MM-dd part. The range then reads as start 至
            	// end.
            	ls_date_su=xapi.left(ls_startdate,10);
            	ls_date_su=xapi.right(ls_date_su,5);
            	
            	ls_date_sh=xapi.left(ls_enddate,10);
            	ls_date_sh=xapi.right(ls_date_sh,5);
            	
	            ls_totala="金额合计("+ls_date_su+"至"+ls_date_sh+")："+ld_cash_su.ToString();
	            ls_totalb="毛利合计("+ls_date_su+"至"+ls_date_sh+")："+ld_cash_sh.ToString();
	            ls_totalc="来客数合计("+ls_date_su+"至"+ls_date_sh+")："+i_comer_sum.ToString();
            }
        }

    }
}
