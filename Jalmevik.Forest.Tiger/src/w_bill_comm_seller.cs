/*
 * Drives the salesperson commodity settings bill on top of w_basic_bill. Initialization names the
 * bill, its frame_fath and frame_chi tables and its DataWindow objects, and each new bill gets a
 * default organ and an open-ended date range. Header edits are guarded so the start date and
 * department stay fixed once details exist, and the organ and department dropdowns are filtered to
 * the login organ. Entering a commodity code on a detail row looks up that commodity's earlier
 * manager and rate in frame_dtl for the bill's organ and period. AddCondition turns quick-search
 * fields into SQL fragments, passing each user value through SqlEscape first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;

namespace Jalmevik.Forest.Tiger
{

	/// <summary>
	/// w_bill_comm_seller 的摘要说明。 
	/// 营业员商品设置单
	/// </summary>
	internal class w_bill_comm_seller : w_basic_bill
	{
		public w_bill_comm_seller()
		{
			// Detail rows in dw_2 are identified by their commodity code column alone.
			dw_2.PrimaryKeyColumn = "code";
		}
		public override void SetFormLayout()
		{
			// 重写基类设置窗口布局,以增加检索商品按钮
			base.SetFormLayout();
			
			// The search-commodity button panel is added to the right pane and brought to the
			// front so other controls there do not cover it, then pinned near the pane's top-left
			// corner.
			Panel panel1 =  CreateHButtonPanel("检索商品",3,0);
			splitContainer1.Panel2.Controls.Add(panel1);
			panel1.BringToFront();
			panel1.Location = new System.Drawing.Point(5,25);
			
			// 设置树形栏不可见
			dw_4.Visible = false;
		}
		public override void ue_initializtion()
		{

			// 初始化业务单据功能参数
			this.is_bill_code = "bill_020";
			// The bill identity and table names are assigned before base.ue_initializtion runs, so
			// they are already in place during the base call; the DataWindow objects are only
			// assigned after it.
			is_bill_type="营业员商品设置";
			// The title is the organ code without its first two characters followed by the first
			// two characters of the configured message, so an organ code shorter than 2 throws
			// here.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			is_verify_proc="up_commseller_verify";	
			DSTable="frame_fath";
			FathTable="frame_fath";
			DetailTable="frame_chi";
			is_query_window = "dw_bill_comframe_query";
			base.ue_initializtion();
	
			
			dw_1.DataWindowObject = "dw_bill_commseller_fath";
			dw_2.DataWindowObject = "dw_bill_commseller_chi";
			dw_3.DataWindowObject = "dw_bill_commseller_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_commseller_fath_tree";
			
			
			// Bill queries are limited to rows whose BILL_TYPE holds the same text as
			// is_bill_type.
			this.is_sql_where = "BILL_TYPE='营业员商品设置'";
			dw_2.LastColumn = "code";
				
		}
		public override bool ue_addtive()
		{
			bool ll_return = false;
			DataWindowChild dddw_organ = null;
			String ls_filter = string.Empty;
			
			// The base adds the new row first, and everything below writes into dw_1's current
			// row.
			ll_return = base.ue_addtive();
			//设置机构分公司控制
			dddw_organ = dw_1.GetChild("organ");
			// Only organs whose branch_id equals the login organ stay in the dropdown. When
			// exactly one is left it becomes the default; with none or several, the organ is left
			// for the user to pick.
			ls_filter = string.Format("branch_id='{0}'",SYS.organ_code); 
			dddw_organ.SetFilter(ls_filter);
			dddw_organ.Filter();
			if(dddw_organ.RowCount == 1)
			{
				dw_1.SetItemString(dw_1.il_CurrentRow,"organ",dddw_organ.IsItemNull(1,"code") ? String.Empty : dddw_organ.GetItemString(1,"code"));
			}	
			//默认起始结束日期
			dw_1.SetItemDateTime(dw_1.il_CurrentRow,"startdate",DateTime.Today);
			// Start defaults to today and end to a far-future date, the same sentinel
			// dw_2_ItemChanged falls back to when the end date is null.
			dw_1.SetItemDateTime(dw_1.il_CurrentRow,"enddate",DateTime.Parse("2099-12-31"));
			return ll_return;
		}
		public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			// Nothing is filtered, and the base handler does not run either, when there is no
			// current row, the header has no id yet, or ib_verify is set.
			if(dw_1.il_CurrentRow <=0) return;
			string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow,"id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"id");
			if(ls_id == string.Empty) return;
			if(ib_verify) return;
			DataWindowChild	dddw_child=null;
			string ls_filter = string.Empty;
			switch (e.ColumnName)
			{
				case "organ":
					dddw_child=dw_1.GetChild(e.ColumnName);
					ls_filter = string.Format("branch_id='{0}'",SYS.organ_code); 
					break;
				case "depart":
					dddw_child=dw_1.GetChild(e.ColumnName);
					// Departments are narrowed to the row's organ, or to the login organ when the
					// row's organ is null.
					string ls_organ=dw_1.IsItemNull(e.RowNumber,"organ") ? SYS.organ_code : dw_1.GetItemString(e.RowNumber,"organ");
					ls_filter = string.Format("organ='{0}'",ls_organ);
					break;
				default: 
					base.dw_1_ItemFocusChanged(sender,e);
					break;
			}
			// Only the two handled columns set a filter; other columns go to the base handler and
			// leave it empty, so dddw_child is not used while still null.
			if(ls_filter!=String.Empty)
			{
				dddw_child.SetFilter(ls_filter);			
				dddw_child.Filter();
			}
		}

		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			
			int rowcount; 
			rowcount = dw_2.RowCount;
			// Because && binds tighter than ||, this rejects a start-date change, or a department
			// change to anything other than "卖场", once dw_2 has more than one row. With two detail
			// rows, choosing "卖场" as the department still goes through.
			if(rowcount > 1 && (e.ColumnName == "startdate" || e.ColumnName == "depart" && e.Data != "卖场"))
			{
				MessageBox.Show("子表己录入商品，禁止修改起始日期和具体部门！！！");
				e.Action = ItemChangedAction.Reject;
				return;
			}	
			if(e.ColumnName == "rate")
			{
				// The limits are inclusive, so 0 and 99 pass and 99.5 is rejected; text that is
				// not a number makes double.Parse throw.
				if(double.Parse(e.Data) > 99 ||double.Parse(e.Data)< 0)
				{
					MessageBox.Show("提成点超过0-99的限制！！！");
					e.Action = ItemChangedAction.Reject;
					return;
				}
			}
			base.dw_1_ItemChanged(sender,e);
		}
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_manager = String.Empty;
			string ls_depart = String.Empty;
			string ls_code = String.Empty;
			string ls_organ = String.Empty;
			string ls_sql = String.Empty;
			decimal ld_rate =0.00M;
			decimal ld_oldrate =0.00M;
			DateTime startdate;
			DateTime ldt_enddate;
			
			//读取主单记录
			ls_manager = dw_1.IsItemNull(dw_1.CurrentRow,"manager") ? String.Empty : dw_1.GetItemString(dw_1.CurrentRow,"manager");
			ls_depart  = dw_1.IsItemNull(dw_1.CurrentRow,"depart") ? String.Empty : dw_1.GetItemString(dw_1.CurrentRow,"depart");
			ld_rate    = dw_1.IsItemNull(dw_1.CurrentRow,"rate") ? 0.00M : dw_1.GetItemDecimal(dw_1.CurrentRow,"rate");
			startdate  = dw_1.IsItemNull(dw_1.CurrentRow,"startdate") ? DateTime.Parse("2000-01-01") : dw_1.GetItemDateTime(dw_1.CurrentRow,"startdate");
			ldt_enddate	   = dw_1.IsItemNull(dw_1.il_CurrentRow,"enddate") ? DateTime.Parse("2099-12-31") : dw_1.GetItemDateTime(dw_1.il_CurrentRow,"enddate");
				
			
			// When the base handler rejects the edit, the lookup is skipped.
			base.dw_2_ItemChanged(sender,e);
			
			if(e.Action == ItemChangedAction.Reject)
				return;
		
			
		
			//查询条件处理
			if(e.ColumnName == "code")
			{
				ls_code = dw_2.IsItemNull(e.RowNumber,"code") ? String.Empty : dw_2.GetItemString(e.RowNumber,"code");
				ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow,"organ") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"organ");
				if(ls_code == String.Empty) return;
				
				// Takes one frame_dtl row for this code and organ. Rows whose period overlaps the
				// bill's rank first ({2} is the bill start and {3} its end), then rows still
				// running past the bill start, then the rest. Example: for a bill running March to
				// June, a row from January to April ranks 0, one starting in July ranks 1, and one
				// ending in February ranks 9999.
				ls_sql = string.Format(@"select manager,ifnull(rate,0) as oldrate,startdate from frame_dtl 
								where code='{0}' and organ='{1}' order by (case when startdate<='{3}' and enddate>='{2}' then 0 when enddate>='{2}' then 1 else 9999 end) limit 1 ",
								new object[]{SqlEscape(ls_code),SqlEscape(ls_organ),startdate.ToString("yyyy-MM-dd"),ldt_enddate.ToString("yyyy-MM-dd")});
				// An empty result gives null here and leaves the row's old fields untouched.
				xdic previous = (zg.GetSQLJSon(ls_sql) as List<xdic>).FirstOrDefault();
				if(previous != null)
				{
					ls_manager = ForestJson.GetItem(previous,"manager");
					ld_oldrate = previous.GetDecimal("oldrate");
					startdate = previous.GetDateTime("startdate");
					// The old manager and rate are copied only when the earlier row names a
					// manager.
					if(ls_manager != String.Empty)
					{   
						dw_2.SetItemString(e.RowNumber,"old_manager",ls_manager);
						dw_2.SetItemDecimal(e.RowNumber,"old_rate",ld_oldrate);
					}
				}
			}		
		
		}
		public override bool ue_refresh()
		{
			bool ll_return = false;
			ll_return = base.ue_refresh();
			// After the refresh, the tree DataWindow is made editable again.
			dw_tree.Modify("DataWindow.ReadOnly='no'");
			return ll_return;
		}
		#region 快捷检索方式编辑函数，由脚本存取
		public override string AddCondition(string ls_item,string ls_value)
		{
		    // 声明子类需要增加的快捷方式
		    string ls_where = string.Empty;
		    string ls_code = "commodity";
		    string ls_vendrop = string.Empty;

		    // An empty value yields an empty string. Otherwise each handled item yields a fragment
		    // starting with " and", ready to append to a WHERE clause, and any other item goes to
		    // the base class.
		    if(ls_value != String.Empty)
		    {
		        switch(ls_item.ToLower())
		        {
		            case "organ":
		                // The organ, department and provider filters match by prefix through like,
		                // so "01" also matches "0102".
		                ls_where = string.Format(" and frame_fath.organ like '{0}%' ",SqlEscape(ls_value));
		                break;
		            case "depart":
		                ls_where=string.Format(" and exists(select 1 from sys_depart where code like '{0}%' and sys_depart.organ=frame_fath.organ) ",SqlEscape(ls_value));
		                break;
		            case "provider":
		                ls_where = string.Format(" and exists(select 1 from commodity,frame_chi where commodity.provider like '{0}%' and frame_chi.code=commodity.code and frame_chi.id=frame_fath.id) ",SqlEscape(ls_value),ls_code);
		                break;
		            case "recdate1":
		                ls_where=string.Format(" and frame_fath.recdate>='{0}' ",SqlEscape(ls_value));
		                break;
		            case "recdate2":
		                // Comparing against the next day makes the end date cover every time of
		                // day on it.
		                ls_where=string.Format(" and frame_fath.recdate<date_add('{0}',interval 1 day) ",SqlEscape(ls_value));
		                break;							            		                            
		            default :
		                ls_where = base.AddCondition(ls_item,ls_value);
		                break;
		        }
		    }
		    return ls_where;
		}
		#endregion 
		/// <summary>
		/// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal:
		/// a'b becomes a''b and a\b becomes a\\b. Null stays null, which string.Format prints as
		/// empty.
		/// </summary>
		private static string SqlEscape(string value)
		{
			return value == null ? null : value.Replace("\\","\\\\").Replace("'","''");
		}
	}
}
