/*
 * Stock report window whose query mode, held in is_type, decides which DataWindow columns are
 * shown and how a double-click drills into detail. Initialisation binds dw_acc_stock only when no
 * object is set, then applies the current mode. A mode change reloads the report object, hides
 * columns for that mode and adds a blank row. A double-click reads the clicked row's provider,
 * code or sort, appends the stored query's organ, depart and provider filters to a detail
 * DataWindow's SQL, runs it through zg and shows the result in a modal detail window. Outgoing
 * query data also carries is_type and ent_nature.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Text;
using Sybase.DataWindow;
using System.Web;
using Microsoft.Win32;


using System.Data.OleDb;
using System.Linq;


namespace Jalmevik.Forest.Tiger
{
	public class w_acc_stock : w_basic_zgreport
	{
		/// <summary>
		/// Current query mode. Its value selects the column lists in radio_CheckedChanged and the
		/// drill-down branch in dw_report_DoubleClick. Empty matches no case in either switch.
		/// </summary>
		public string  is_type = string.Empty ;
        public string ent_nature = string.Empty;

		public w_acc_stock()
		{

		}


        public override void ue_initializtion()
        {
            // Set before the base initialisation runs, so the base already sees this query window
            // name.
            this.is_query_window = "dw_acc_stock_query";

            base.ue_initializtion();

            // Binds the report object only when none is set yet. With is_type still empty at this
            // point, both column lists in radio_CheckedChanged stay empty, so no column is hidden.
            if (this.dw_report.DataWindowObject == string.Empty)
            {
                this.dw_report.LibraryList = this.is_LibraryList;
                this.dw_report.DataWindowObject = "dw_acc_stock";
                this.radio_CheckedChanged(this.is_type,null);
            }
               
        }

		 
		public override void radio_CheckedChanged(object sender, System.EventArgs e)
		{
			string ls_type = string.Empty , ls_dw = string.Empty , ls_where = string.Empty , ls_t = string.Empty , ls_sql = string.Empty , ls_localcomputer = string.Empty ;
			
			// A string sender is a mode name passed directly by code. Any other sender is treated
			// as a RadioButton, and an unchecked one is ignored, so only the newly checked button
			// acts.
			if(sender != null && sender is string)
			{				
				ls_type = sender  as  string;
			}
			else
			{
                if (!((RadioButton)sender).Checked) return;
               
				// The mode comes from the button's Tag, not its caption.
				ls_type = ((RadioButton)sender).Tag.ToString( ) ;
			}
			is_type = ls_type;
            ls_dw = this.dw_report.DataWindowObject;
            this.dw_report.SetRedrawOff();
            // Clearing and re-assigning the same object name reloads the report definition. This
            // drops the visibility, position and width changes of the previous mode before the new
            // ones are applied.
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_dw;
            
               
			SetControlStyle(dw_report , "NO");
            // Each mode fills one of two lists: ls_t names columns to hide, and ls_where names the
            // only columns to keep. Modes that fill ls_where for provider or sort also move their
            // grouping column to x=200 and widen it.
            switch (ls_type)
			{
				case "明细" :
                    ls_t = "nums,sum_price_zj,sum_price_tj,main_provider,sum_day";
					break ;
				case "汇总" :
                    ls_t = "busdate,nums,acceptid,price_statu,main_provider,sum_day,left_day";
					break ;
				case "商品汇总" :
                    ls_t = "busdate,organ,depart,nums,acceptid,price_statu,provider,sum_day,left_day";
					break ;
				case "类别" :
                    dw_report.Modify("sort.x=200");
                    dw_report.Modify("sort.width=600" );
				 	ls_where = "nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort" ;
					break ;
                case "供应商":
                case "供应商汇总":
                    dw_report.Modify("provider.x=200");
                    dw_report.Modify("provider.width=1100");
                    ls_where = "nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,provider";
					break ;
                case "门店供应商":
                    dw_report.Modify("provider.x=200");
                    dw_report.Modify("provider.width=1100"); 
                    ls_where = "organ,nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,provider";
                    break;
				 case "门店汇总" :
					 ls_where = "organ,comer,nums,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day";
					 break ;
				 case "门店每日" :
					 ls_where = "organ,busdate,nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj";
					 break ;
				 case "商场每日" :
					 ls_where = "busdate,nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj";
					 break ;
			}
            // These three modes also keep the compute_2 to compute_6 and compute_9 summary fields.
            if (ls_type== "供应商汇总" || ls_type == "门店供应商" || ls_type == "类别") ls_where += ",compute_2,compute_3,compute_4,compute_5,compute_6,compute_9";

            // Both lists are wrapped in commas so a search for ",name," matches whole column names
            // only. compute_1 is kept whenever a keep-list exists. Example for 门店汇总: organ is
            // found in ",compute_1,organ,comer,...," and stays, while busdate is not found and is
            // hidden.
            ls_where = ls_where == string.Empty ? string.Empty : ",compute_1," + ls_where + "," ;
            ls_t = ls_t == string.Empty ? string.Empty : "," + ls_t + "," ;
           

			foreach (DataWindowColumn col in this.dw_report.dwColumn)
	        {
		           // Only visible columns are examined. Either list can hide a column, and neither
		           // one turns a hidden column back on.
		           if ( col.Visible)
				   {
					   if ( ls_where != string.Empty&&ls_where.IndexOf( "," + col.ColumnName + "," ) < 0 )
					   {
						   ls_sql = col.ColumnName + ".visible=0" ;
						   this.dw_report.Modify( ls_sql ) ;
					   }
					   if ( ls_t.IndexOf( "," + col.ColumnName + "," ) >= 0 )
					   {
						   ls_sql = col.ColumnName + ".visible=0" ;
						   this.dw_report.Modify( ls_sql ) ;
					   }
				   }
	        }
			
		
           // After the loop, t_date1 and compute_8 are forced visible at fixed x positions,
           // whatever the mode lists say.
           this.dw_report.Modify("t_date1.visible=1");
           this.dw_report.Modify("t_date1.x=2245");
           this.dw_report.Modify("compute_8.visible=1");
           this.dw_report.Modify("compute_8.x=338");
				
			ls_localcomputer = base_function.GetLocalComputerName();
				
			DataWindowChildLoadInfo( null , dw_report , string.Empty, "local", "NO" , "no" );
               	
                       try
                       {
                           // Any exception raised by inserting the blank row is ignored.
                           this.dw_report.InsertRow(0);
                       }
                       catch { }
                      // Redraw was turned off before the reload. Switching it off and then on here
                      // repaints once, after all the Modify calls.
                      this.dw_report.SetRedrawOff();
                      this.dw_report.SetRedrawOn();
		} 


		public override void dw_report_DoubleClick( object sender, System.EventArgs e)
		{
			int ll_row;
            
            ObjectAtPointer oap;
			String ls_dw , ls_colname , ls_where , ls_sql , ls_string ;
			String ls_pro , ls_ret;
            String ls_code;
            String ls_sort;
			String ls_provider;
            String ls_method = "select";
            
            // The object under the mouse supplies both the row number and the name of the clicked
            // item.
            oap = this.dw_report.ObjectUnderMouse;
			
			ll_row = oap.RowNumber;
			
			ls_colname = oap.Gob.Name; 
			
             ls_dw = string.Empty ;
			
			ls_where = string.Empty ;
			
			ls_sql = string.Empty ;
			
			ls_string = string.Empty ;
			
			ls_pro = string.Empty ;
			
			ls_ret = string.Empty ;
            DataStore ds_mx;
            
            // Nothing happens for rows outside 1 to RowCount, an empty item name, or a missing
            // jquery. The filters further down read from jquery.
            if ( ll_row <= 0 )
			{
				return ;
			}
			
             if(ll_row > this.dw_report.RowCount)
			{
				return ;
			}
			
			if ( ls_colname == string.Empty )
			{
				return ;
			}
			
             if ( this.jquery == null )
			{
				return ;
			}
			
			// A click on the DataWindow background falls back to the current column. If that is
			// still empty or the background, or names nothing in the report, the handler stops.
			if ( ls_colname.ToLower() == "datawindow" )
			{
				ls_colname = this.dw_report.is_CurrentColumn ;
			}
			
             if ( ls_colname.ToLower() == "datawindow" || ls_colname == string.Empty )
			{
				return ;
			}
			if( ! this.dw_report.DataWindowObjectExists( ls_colname ) )
			{
				return ;
			}
			
			// Each mode picks a detail DataWindow and a key from the clicked row, and stops if
			// that key is null or empty. The escaped key is added to the where text. Other modes,
			// such as 门店汇总 or the daily ones, have no drill-down.
			switch ( is_type )
			{
				case "供应商" ://stock_provider
				case "门店供应商" ://stock_provider_sp
                case "供应商汇总":
                    ls_dw = "dw_repo_acc_stock" ;
					
					if( ! this.dw_report.IsItemNull( ll_row , "provider" ) )
					{
						ls_provider = this.dw_report.GetItemString( ll_row, "provider") ;
					}
					else
					{
						ls_provider = string.Empty;
					}
					ls_pro = ls_provider ;
					
					if ( ls_pro == string.Empty  )
					{
						return ;
					}
					//详细 & 过滤条件
					ls_where += string.Format(" and cur_stock.provider='{0}' " , EscapeSql(ls_pro) ) ;
					break ;
				case "汇总" ://stock_summarize
				case "商品汇总" ://stock_commodity
					ls_dw = "dw_repo_acc_stock_mx" ;
					
					 if( this.dw_report.IsItemNull( ll_row , "code" ) )
					{
						ls_code = string.Empty;
					}
					else
					{ 
						ls_code = this.dw_report.GetItemString( ll_row, "code") ;
					}
					
					if ( ls_code == string.Empty  )
					{
						return ;
					}
					//详细 & 过滤条件
					ls_where += string.Format(" and cur_stock.code='{0}' " , EscapeSql(ls_code)) ;
					break ;
				case "类别" ://stock_sort
                    ls_dw = "dw_repo_acc_stock" ;
					
					if( this.dw_report.IsItemNull( ll_row , "sort" ) )
					{
						ls_sort = string.Empty;
					}
					else
					{
						ls_sort = this.dw_report.GetItemString( ll_row, "sort") ;
					}
					
					
					if ( ls_sort == string.Empty  )
					{
						return ;
					}

					// Sort codes match by prefix, so a row with sort 01 opens every commodity
					// whose sort starts with 01.
					ls_where += string.Format(" and commodity.sort like '{0}%' " , EscapeSql(ls_sort)) ;
					break ;
				default:
					return ;
			}
			
			
			
			//详细 & 过滤条件
			ls_string = jquery.GetString( "organ" ).Trim();
			if (ls_string != string.Empty)
				 ls_where += string.Format (  " and cur_stock.depart in (select code from sys_depart where sys_depart.organ like '{0}%') ", EscapeSql(ls_string))  ;
			
			ls_string = jquery.GetString( "depart" );
			if (ls_string != string.Empty)
				 ls_where += string.Format (  " and cur_stock.depart like '{0}%' ", EscapeSql(ls_string))  ;
			
			
			ls_string = jquery.GetString("provider");
			if (ls_string != string.Empty)
				 ls_where += string.Format (  " and cur_stock.provider like '{0}%' ", EscapeSql(ls_string))  ;
				
				
			
			//解析数据去向
		 	u_infobox.setinfo("正在检索数据......");
             ds_mx = new DataStore();
            ds_mx.LibraryList = is_LibraryList;
            // With ls_method set to select, the detail SQL is the detail DataWindow's own select
            // statement, with ls_where merged in by gf_add_where. The returned text is then
            // fetched through zg.
            switch (ls_method.ToLower())
			{
				case "proc" ://存储过程
					ls_ret =zg.GetProcResult(ls_sql);
					break ;
				case "select" ://select
                    ds_mx.DataWindowObject = ls_dw;
                    ls_sql = ds_mx.Describe("DataWindow.Table.Select");
                    
                    ls_sql = base_function.gf_add_where(ls_sql, ls_where);

                    ls_ret = zg.GetSQLResult(ls_sql);
					break ;
				default:
					u_infobox.setinfo("");
					break ;
			}
            
			u_infobox.setinfo("" );
			
             // The dialog reuses the same library list and detail DataWindow and receives the
             // fetched result as its data. It opens modally at 850 by 620.
             w_basic_showdetail win = new w_basic_showdetail();
            win.LibraryList = is_LibraryList;
             win.DataWindowObject = ls_dw;
			win.is_corpid = SYS.corpid;	
            win.as_data = ls_ret;
            win.as_info = string.Empty;
             win.Width=850;
			win.Height=620;
            win.ShowDialog();
		}

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal;
        /// for example, O'Neil becomes O''Neil. Null or empty input is returned as is.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
		

        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            qs=base.GetQueryData(qs, QueryWindow);
            
            // Adds the current mode and ent_nature after the base has built the query data,
            // overwriting any keys of the same name.
            qs["type"] = is_type;
            qs["ent_nature"] = ent_nature;
            return qs;
        
        }

        /// <summary>
        /// 预加载画面需要显示数据的控件
        /// </summary>
        /// <param name="qs"></param>
        /// <returns></returns>
        public override void InitQuery(g.xdic qs)
        {
            base.InitQuery(qs);

            if (qs == null) qs = new g.xdic();
            // Writes the mode and ent_nature into the dictionary after the base initialisation has
            // used it.
            qs["type"] = is_type;
            qs["ent_nature"] = ent_nature;
        }
	}
}
