/*
 * Defines a stock-move bill window built on the basic move bill. The constructor sets its bill
 * codes and procedures, OnLoad retitles the header, and focus changes on the header narrow the
 * department drop-downs. When focus enters the export or import column, the nature of the
 * department already chosen on the other side decides the filter. A move out of an M-type
 * department can therefore only go into a department whose nature does not start with M.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using Sybase.DataWindow;


namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_stockmove : w_bill_basic_move
	{
		public w_bill_stockmove()
		{
			is_bill_code = "bill_112" ;
			is_bill_type = "商品移库单" ;
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
			is_verify_proc = "up_stockmove_verify";
			is_cancel_proc = "none";
			is_treasurer_proc = "none";
			
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// 修改一下界面显示的标题
			dw_1.SetRedrawOff();
    		dw_1.Modify("t_billname.text='商品移库管理'");
    		dw_1.SetRedrawOn();
		}   
		
		 public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		 {
			 string ls_exp = string.Empty ;
			 string ls_imp = string.Empty ;
			 string ls_code = string.Empty ;
			 int li_find = 0 ;
			 // These early returns skip the base handler for every column: when there is no
			 // current row, when the header has no id yet, or when the bill is verified.
			 if(!(dw_1.il_CurrentRow>0)) return  ;
	    	 string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow,"id")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"id");
	    	 if(ls_id == string.Empty ) return ;
	    	 
	    	 if(ib_verify) return ;
			 DataWindowChild dw = null ;
			 string ls_Filter = string.Empty ;
			 switch(e.ColumnName)
			 {
				 case "export":
				 	if(!dw_1.IsItemNull(dw_1.il_CurrentRow,"import"))
				 	 ls_imp = dw_1.GetItemString(dw_1.il_CurrentRow,"import"); else ls_imp = string.Empty ;
				 	if(ls_imp != string.Empty)
					{
						dw = dw_1.GetChild("import");
						// Both branches look up the other side in the import child's list by
						// matching its code column against the chosen value.
						li_find = dw.FindRow(string.Format("code='{0}'",ls_imp),1,dw.RowCount);
						if(li_find > 0) ls_code = dw.IsItemNull(li_find,"nature")?string.Empty:dw.GetItemString(li_find,"nature") ;
					}
				 	dw = dw_1.GetChild(e.ColumnName);
					// S1–S4 and M1–M4 natures limit the list to the organ's own branch with grade
					// 是. Any other nature, or no match at all, leaves the drop-down's current
					// filter in place.
					switch(ls_code)
					{
						case "S1":
						case "S2":
						case "S3":
						case "S4":
							ls_Filter = string.Format("branch_id='{0}' and grade='是'",SYS.organ_code);
							break ;
						case "M1":
						case "M2":
						case "M4":
						case "M3":
							ls_Filter = string.Format("branch_id='{0}' and grade='是'",SYS.organ_code) ;
							break ;
						default:
							break ;
					}
				 	break;
				 case "import":
				 	if(!dw_1.IsItemNull(dw_1.il_CurrentRow,"export")) ls_exp = dw_1.GetItemString(dw_1.il_CurrentRow,"export");  else ls_exp = string.Empty ;
				 	if(ls_exp != string.Empty) 
					{
						// 调入 调出均为 M M
						dw  = dw_1.GetChild("import");
						li_find = dw.FindRow(string.Format("code='{0}'",ls_exp),1,dw.RowCount);
						if(li_find > 0) ls_code = dw.IsItemNull(li_find,"nature")?string.Empty:dw.GetItemString(li_find,"nature") ;
					}
				 	dw = dw_1.GetChild(e.ColumnName);
				 	switch(ls_code)
					{
						case "S1":
						case "S2":
						case "S3":
						case "S4":
							ls_Filter = string.Format("branch_id='{0}' and grade='是'",SYS.organ_code);
							break ;
						case "M1":
						case "M2":
						case "M4":
						case "M3":
							// This is the only place where M matters: if the export side is
							// M-type, M-type departments are also removed from the import list.
							ls_Filter = string.Format("branch_id='{0}' and grade='是' and (nature not like 'M%')",SYS.organ_code) ;
							break ;
						default:
							break ;
					}
				 	break ;
				 default :
				 	// Other columns use the base handler; their filter stays empty, so no
				 	// filtering is applied below.
				 	base.dw_1_ItemFocusChanged(sender,e);	
					break  ;
			 }
			 if(ls_Filter != string.Empty)
			 {
				 // dw here is the focused column's child, and Filter must follow SetFilter for the
				 // new filter to take effect.
				 dw.SetFilter(ls_Filter) ;
				 dw.Filter();
			 }
				
		 }
	}
}
