/*
 * Shows a per-organ commodity report. Double-clicking a detail cell opens a modal window listing
 * the records behind that cell. The clicked column decides the kind of detail, sales or stock, and
 * may add an extra filter, while the clicked row supplies busdate and organ. The SQL of the chosen
 * layout in dw_4 is extended with these conditions through gf_add_where and run through zg. The
 * result text is then handed to w_basic_showdetail together with a date range caption.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq.Expressions;

namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_organ_mx : Jalmevik.Forest.Tiger.w_basic_zgreport
    {
 		public w_repo_organ_mx() : base()
		{
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();

			// Hides the upper panel so the report can start near the top.
			this.panel1.Visible=false;
			this.dw_report.Top=5;

		}
		
		public override void ue_initializtion()
		{
            // Here the base runs first, and the table, query window and layout are set after it.
            base.ue_initializtion();

            this.DSTable = "commodity";
            this.is_query_window = "dw_acc_sortjxc_query";
			
			this.dw_report.DataWindowObject = "dw_repo_organ_mx";

			this.DataWindowClearDate="NO";
        }


        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
        	string ls_data = string.Empty;
        	string ls_datewhere = string.Empty;
        	string ls_sql2 = string.Empty;
        	ObjectAtPointer selObject = this.dw_report.ObjectUnderMouse;
            string selObjectName = selObject.Gob.Name;
            
        	string ls_where2 = string.Empty;
        	string ls_where_name = string.Empty;
            
        	var ll_row=this.dw_report.ObjectUnderMouse.RowNumber;
        	
        	// Any of these guards ends the handler: no layout, no rows, no query object, a click
        	// on the report background, or a click outside the detail band.
        	if (this.dw_report.DataWindowObject == string.Empty) return;
        	if (this.dw_report.RowCount<1) return;
        	if (this.jquery == null) return;
        	
        	if (selObjectName.ToUpper() == "DATAWINDOW") return;
        	
        	if (this.dw_report.ObjectUnderMouse.Band.Type!= BandType.Detail) return;
        	

			// Row numbers start at 1; a click that lands on no row gives 0 or less.
			if (ll_row<=0) return;
			
        	// Exports only the clicked row, whose busdate and organ drive every filter below.
        	var dic=this.dw_report.ExportJson(ll_row,ll_row).FirstOrDefault();
        	if (dic == null) return;
        	
        	// Column names map to a detail kind; a column that is not listed opens nothing.
        	switch (selObjectName)
            {
				case "sum_price":
				case "ws_price":
				case "amount":
				case "sum_cost":
					ls_where_name="销售";
					break;
				case "price_th":
				case "amou_th":
				case "cost_th":
					ls_where_name="销售";
					// Returns are the sales detail narrowed to records whose resume is 销售退货.
					ls_where2=" and account.resume='销售退货' ";
					break;
				case "price_tj":
				case "amou_tj":
				case "cost_tj":
					ls_where_name="销售";
					// Adjustment columns narrow the sales detail to records with price_statu 1.
					ls_where2=" and account.price_statu=1 ";
					break;
				case "stock_cost":
					ls_where_name="库存";
					break;
				case "num_zero":
				case "cost_zero":
					ls_where_name="库存";
					// Zero-sale stock means items of that organ with no 销售 or 销售退货 record on that
					// busdate, matched by code.
					ls_where2=string.Format(" and not exists(select 1 from account where account.busdate='{0}' and account.organ='{1}' and account.code=cur_stock.code and account.resume in ('销售','销售退货')) ",dic.GetDateTime("busdate").ToString("yyyy-MM-dd"),dic.GetString("organ"));
					break;
				case "num_qh":
					ls_where_name="缺货";
					break;
				default:
                	return;
            }
        	
        	
	        try
	        {
		        u_infobox.setinfo("正在检索数据......");
				this.dw_4.LibraryList = this.is_LibraryList;
				// Only 销售 and 库存 have a detail layout. Any other kind returns here, and the
				// finally block still clears the info box.
				switch (ls_where_name)
				{
					case "销售":
						this.dw_4.DataWindowObject = "dw_repo_commmx";
						// The sales detail is limited to the clicked day and organ, appended after
						// any filter set by the first switch.
						ls_where2+=string.Format(" and account.busdate='{0}' and account.organ='{1}' ",dic.GetDateTime("busdate").ToString("yyyy-MM-dd"),dic.GetString("organ"));
						break;
					case "库存":
						this.dw_4.DataWindowObject = "dw_repo_acc_stock_mx";
						// The stock detail is filtered by organ only, with no date condition.
						ls_where2+=string.Format(" and cur_stock.organ='{0}' ",dic.GetString("organ"));
						break;
					default:
						return;
				}
					
				ls_sql2=this.dw_4.is_sql;
				
				if (ls_where2 != string.Empty) ls_sql2=base_function.gf_add_where(ls_sql2,ls_where2);
				
				// The caption uses busdate as both ends of the range and then names the kind, in
				// the form yyyy-MM-dd -- yyyy-MM-dd    (销售).
				ls_datewhere=string.Format("{0:yyyy-MM-dd} -- {1:yyyy-MM-dd}    ({2})",dic.GetDateTime("busdate"),dic.GetDateTime("busdate"),ls_where_name);
				
				ls_data=zg.GetSQLResult(ls_sql2);

				
	            w_basic_showdetail lw_showdetail = new w_basic_showdetail();
	            lw_showdetail.ParentWindow=this.WindowName;
	            
	            lw_showdetail.CorpName=this.CorpName;
	            lw_showdetail.as_dateinfo=ls_datewhere;
	            lw_showdetail.LibraryList=this.is_LibraryList;
	            lw_showdetail.DataWindowObject=this.dw_4.DataWindowObject;
	            lw_showdetail.zg=zg;
            	lw_showdetail.is_corpid=this.SYS.corpid;
            	lw_showdetail.as_data=ls_data;
            	
            	lw_showdetail.Width=1020; 
            	lw_showdetail.Height=520; 

	            // The dialog is modal; the finally block resets the info box after it closes, or
	            // when the query throws.
	            lw_showdetail.ShowDialog();
	        }
	        finally
	        {
		        u_infobox.setinfo();
			}
        }
	}
}
