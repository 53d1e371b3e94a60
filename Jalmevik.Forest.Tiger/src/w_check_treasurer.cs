/*
 * Report window over check_fath stock-check bills, shown through dw_check_treasurer with
 * dw_bill_check_query as its query window. AddCondition turns one query item and its value into an
 * SQL fragment that starts with " and ". Most items filter check_fath columns; provider checks
 * commodities linked to the bill through check_chi. A double-click runs the 显示票据 right-menu
 * action.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Web;
using Microsoft.Win32;



namespace Jalmevik.Forest.Tiger
{
    class w_check_treasurer : w_basic_zgreport
    {

        public string ls_Filter1 = string.Empty;
        public string ls_Filter2 = string.Empty;
      public w_check_treasurer()
        {
		    
        }

        
		
      public override void ue_initializtion()
       {
           
			// The table, query window and report object are set both before and after the base
			// initialisation. Any values the base call assigns to them are therefore replaced by
			// these.
			DSTable = "check_fath"; //检索方式理由 
			is_query_window = "dw_bill_check_query" ;

            dw_report.LibraryList=is_LibraryList;

            dw_report.DataWindowObject = "dw_check_treasurer";

            base.ue_initializtion();

            DSTable = "check_fath"; //检索方式理由 
            is_query_window = "dw_bill_check_query";

            dw_report.LibraryList=is_LibraryList;

            dw_report.DataWindowObject = "dw_check_treasurer";

        }
			
		public override string AddCondition( string ls_item , string ls_value )
		{
			 string ls_filter = string.Empty;
			string ls_table = "commodity" ;
			              
				// Full-width spaces become normal spaces before trimming. An empty item or an
				// empty value returns an empty filter.
				ls_value = ls_value.Replace("　"," ").Trim();
			               
				if ( ls_item == string.Empty  || ls_value == string.Empty )
	            {
		             return ls_filter;
	            }

				ls_value = EscapeSql(ls_value);
			
			if (this.DSTable != string.Empty)
			{
				ls_table = this.DSTable;		
			}
			else
			{
	            if ( this.FathTable != string.Empty)
		            ls_table = this.FathTable;
	            else{
		            	if ( this.DetailTable != string.Empty)
		            	{
		            		ls_table = this.DetailTable;
		            	}
				}
			}
			
            if(ls_value!=string.Empty)
            {
                switch (ls_item.ToLower())
                {
                    case "provider":
                        // A value containing a comma is a provider list. It is wrapped as ",a,b,"
                        // and tested with like against ",provider," built from each commodity's
                        // provider, so provider b matches ",a,b,". A value without a comma is a
                        // prefix match on provider.
                        if (ls_value.StartsWith(",") || ls_value.IndexOf(",") >= 0)
                            ls_filter = string.Format(" and exists(select 1 from commodity,check_chi where '{0}' like concat('%,',commodity.provider,',%') and " +
		                         "check_chi.code=commodity.code and check_chi.id=check_fath.id) ", "," + ls_value + ",", ls_table);
						else
							ls_filter = string.Format(" and exists(select 1 from commodity,check_chi where commodity.provider like '{0}%' and " +
		                         "check_chi.code=commodity.code and check_chi.id=check_fath.id) ", ls_value, ls_table);
                        break;                
                    case "frame":
                    case "billid":
                        ls_filter = string.Format(" and check_fath.billid like '{0}%' ", ls_value);
                        break;
                    case "id":
                        ls_filter = string.Format(" and check_fath.id='{0}' ", ls_value);
                        break;
                    case "organ":
                        ls_filter = string.Format(" and check_fath.organ like '{0}%' ", ls_value);
                        break;
					case "depart":
						// Matches bills whose import starts with the value. It also matches bills
						// imported as 卖场 whose organ owns a department with that code prefix.
						ls_filter=string.Format(" and (check_fath.import like '{0}%' or (check_fath.import='卖场' and check_fath.organ in "+
						                        "(select sys_depart.organ from sys_depart where sys_depart.code like '{0}%'))) ",ls_value);
						break;						

				    case "startdate":
				    case "busdate1":
					    ls_filter=string.Format(" and check_fath.busdate>='{0}' ", ls_value );
					    
				    	break ;
				    case "enddate":
				    case "busdate2":
					   ls_filter=string.Format(" and check_fath.busdate<='{0}' ", ls_value );
					    
				    	break ;
					case "recdate1":
					    ls_filter=string.Format(" and check_fath.recdate>='{0}' ", ls_value );
					    
				    	break ;
				    case "recdate2":
					    // The inclusive end day is turned into an exclusive bound: a value of day
					    // D becomes recdate < D+1, so all of day D is included even when recdate
					    // carries a time. DateTime.Parse throws on an unreadable value.
					    DateTime ldt;
					    ldt=DateTime.Parse(ls_value);
					    ldt=ldt.AddDays(1.0);
					    ls_filter=string.Format(" and check_fath.recdate<'{0}' ",ldt.ToString("yyyy-MM-dd") );
				    	
				    	break ;
				
                }
            }

            
			
			return ls_filter;
		}

        private static string EscapeSql(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

			
		
		/// <summary>
		/// A double-click does the same as choosing 显示票据 from the right-click menu.
		/// </summary>
		public override void dw_report_DoubleClick(object sender, System.EventArgs e)
		{
			 this.RightMenuClicked("显示票据",e);
		}
   }
}
