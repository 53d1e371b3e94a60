/*
 * Salesperson sales report that builds its own SQL. ue_initializtion stores a full aggregate query
 * in __isql. When a mode is chosen, radio_CheckedChanged hides the columns that mode does not use.
 * It rebuilds the select and group-by lists from the remaining visible columns and writes the new
 * SQL into dw_report. AddCondition turns query-window values into " and ..." clauses for that SQL,
 * using a receipt subquery for card, payment and receipt-total filters. A right-docked button
 * recalculates salesperson results by calling a stored procedure once per day of a chosen range.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Text;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// 营业员明细
	/// </summary>
	internal class w_repo_seller_new:w_basic_zgreport
	{
		/// <summary>
		/// Passed as the mode text on load.
		/// </summary>
		public string is_type = string.Empty;
		
		/// <summary>
		/// Column metadata copied once from dw_report.config. Each row is read for band, visible,
		/// type, name and width.
		/// </summary>
		public List<g.xdic> __config = null;
		/// <summary>
		/// Source query: only its from/join text is reused directly, and the select and group-by
		/// lists come from DynamicSQLGroup.
		/// </summary>
		public string __isql = null;
		
		public w_repo_seller_new()
		{
		}
		
		protected override void OnLoad(System.EventArgs e) {
			base.OnLoad(e);
			// Passes is_type as a string sender, which radio_CheckedChanged takes as the mode. Any
			// text other than the three modes returns at once.
			radio_CheckedChanged(is_type,null);
		}
		
		public override void SetFormLayout() {
			base.SetFormLayout();
			// QuickBox is hidden but still serves as the position anchor for the radio group.
			this.QuickBox.Visible=false;
			this.label1.Visible =false;
			
			//设置菜单栏
			GroupBox grp1 = CreateHRedioBox("汇总,商品汇总,明细","汇总",10,"");
			panel1.Controls.Add(grp1);
			grp1.Location = new Point(QuickBox.Right+20,(panel1.Height-grp1.Height)/2);
			grp1.Text = "查询方式";
			
			// The button text must match the case in RightMenuClicked.
			Panel pnlMdl = CreateQuickMenuPanel("重算营业员业绩", false, "");
            panel1.Controls.Add(pnlMdl);
            pnlMdl.BringToFront();
			pnlMdl.Dock = DockStyle.Right;
		}
		public override void ue_initializtion(){
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_repo_seller_query";
			dw_report.DataWindowObject = "dw_repo_seller";
            
			// For commodities whose nature starts with 联营, sum_cost is derived from the sale:
			// sum_sell 200 with rate 15 gives 200*85*0.01 = 170. Other commodities use the
			// recorded sum_cost. sum_tc is sum_sell*integral*0.01, so 200 at integral 3 gives
			// 6.00. sum_item counts only sales whose category has a positive integral. The left
			// join keeps sales that have no commission setting. The "from " and "where " keywords
			// must stay, because radio_CheckedChanged cuts this text at them.
			__isql = string.Format(
                @"select
date_format(sell_waste_all.selldate,'%Y-%m-%d') as busdate,
sys_depart.organ,
sell_waste_all.seller,
sell_waste_all.posid,
sell_waste_all.receipt,
sell_waste_all.code,
commodity.name,
commodity.spec,
commodity.unit,
sum(sell_waste_all.amount) as amount,
-- round(sum(case when commodity.nature like '联营%' then sell_waste_all.sum_sell * (100 - commodity.rate) * 0.01 else sell_waste_all.amount * commodity.costprice end),2) as sum_cost,
round(sum(case when commodity.nature like '联营%' then sell_waste_all.sum_sell * (100 - commodity.rate) * 0.01 else sell_waste_all.sum_cost end),2) as sum_cost,
sum(sell_waste_all.sum_sell) as sum_price,
null as comer,
commodity.provider,
sum(case when ifnull(percent_sort_set.integral,0)>0 then sell_waste_all.sum_sell else 0 end) as sum_item,
round(sum(sell_waste_all.sum_sell * percent_sort_set.integral * 0.01),2) as sum_tc,
sell_waste_all.kd
from sell_waste_payment sell_waste_all,commodity inner join sys_depart  left join percent_sort_set
	on percent_sort_set.sort=commodity.sort and sys_depart.organ=percent_sort_set.organ and ifnull(percent_sort_set.bill_type,'类别提成设置')='类别提成设置' 
where sell_waste_all.type in ('单品销售','退货','更正','赠送')
	and sell_waste_all.depart=sys_depart.code
	and commodity.code=sell_waste_all.code
");
		}
		//明细/汇总radio的Click事件
		public override void radio_CheckedChanged(object sender, EventArgs e) {
			string ls_org=string.Empty;
			string ls_report=string.Empty;
			string lsFilter=string.Empty;
			string ls_Object=string.Empty;
			string ls_filterString=string.Empty;
			string ls_browse=string.Empty;
			String ls_union=",";
			String lsSQL=String.Empty;
			String ls_where=String.Empty;
			String ls_closeHidd = ",";
			int li_start_position=0;
			//参数为字符串时直接作为查询方式
			if (sender != null && sender is string) {
				ls_org = sender as string;
			} else {
				//判断该选项radio，是否选中
				if ( (sender as RadioButton).Checked == false ) return;  //如果取消选择就不触发事件
				ls_org = (sender as RadioButton).Tag.ToString();  
			}
			// Loaded only on the first call; later changes to dw_report.config are not seen.
			if (__config == null) __config = dw_report.config;
			// The hide lists are wrapped in commas so that IndexOf(",name,") matches whole names
			// only; ",code," does not match barcode. Unknown modes return before redraw is
			// switched off.
			switch (ls_org) {
				case "明细":
					break;
				case "汇总":
					ls_closeHidd = @",busdate,date_6,code,name,spec,unit,posid,receipt,provider,kd,avg_price,";
					break;
				case "商品汇总":
	                ls_closeHidd = @",busdate,date_6,posid,receipt,kd,";
					break;
				default:
					return;
			}
			dw_report.SetRedrawOff();

			// Only visible detail-band columns and computed fields take part in the rebuild.
			List<g.xdic> lstCols = __config.FindAll((g.xdic row) => {
				return row.GetString("band") == "detail"
            		&& row.GetInt32("visible") == 1
            			&& (row.GetString("type")=="column" || row.GetString("type")=="compute") ;
			});


            // Hidden columns get width 0. Kept columns get their configured width back and are
            // appended to ls_union, producing a list like ",seller,amount,".
            foreach(var item in lstCols) {
					if (ls_closeHidd.IndexOf(","+ item.GetString("name") +",") >= 0)
						dw_report.Modify(item.GetString("name") +".width=0");
					else {
						dw_report.Modify(item.GetString("name") +".width=" + item.GetString("width"));
						ls_union+=item.GetString("name")+",";
					}
			}
		// Repeats the where clause of __isql, because the from text taken below is cut off before
		// "where ".
		ls_where = @" where sell_waste_all.type in ('单品销售','退货','更正','赠送') and sell_waste_all.depart=sys_depart.code and commodity.code=sell_waste_all.code ";
		// Takes the text from the first "from " up to the next "where ", which keeps the joins and
		// the on clause. If either keyword is missing at a position above 0, that cut is skipped.
		li_start_position = this.__isql.IndexOf("from ");
		if ( li_start_position > 0) ls_browse = this.__isql.Substring(li_start_position);
		li_start_position = ls_browse.IndexOf("where ");                        
		if ( li_start_position > 0) ls_browse = ls_browse.Substring(0,li_start_position);  
		// DynamicSQLGroup receives the full source query and the kept column list; chld[0] and
		// chld[1] are used as the select and group-by lists.
		String[] chld = DynamicSQLGroup(this.__isql, ls_union);
		//拼接SQL，分别是查询字段select和分组字段group by
		lsSQL =  @"select " + chld[0] + " " + ls_browse + " " +  ls_where + @"
		 group by " + chld[1];
			
		// The SQL goes into the DataWindow's Select property and into is_sql. Reset drops the old
		// rows, so the user queries again to see the new mode.
		dw_report.Modify("DataWindow.Table.Select=\""+ lsSQL + "\"");
		dw_report.is_QueryType = "select";
		dw_report.is_sql = lsSQL;
		dw_report.Reset();
		dw_report.SetRedrawOn();
		}
		
		/// <summary>
		/// Doubles backslashes and single quotes for a quoted SQL literal; null passes through. %
		/// and _ remain LIKE wildcards.
		/// </summary>
		private static string EscapeSqlText(string as_value) {
			if (as_value == null) return as_value;
			return as_value.Replace("\\","\\\\").Replace("'","''");
		}
		
		/// <summary>
		/// Each non-empty value adds one clause. Dates are formatted as yyyy-MM-dd HH:mm:ss.fff
		/// first. Most cases build lsValue2, which is appended after the switch, while receid,
		/// organ and depart append to lsSQL directly. Date conditions are also collected for alias
		/// s1 in ls_selltimetemp, so receipt subqueries cover the same period.
		/// </summary>
		public override string AddCondition(g.xdic rq) {
			string lsValue=string.Empty;
			string lsSQL=string.Empty;
			String lsColumn=String.Empty;
			String lsData=String.Empty;

			String lsBrowseTable = "";
	  
	        String ls_selltimetemp = "";
	        // Sentinel bounds: the receipt-total condition is added only if either bound was
	        // supplied.
	        double ld_from = -999999;
	        double ld_to = 999999;
	        String lsValue2;
	            
			lsBrowseTable = "sell_waste_all";
			foreach(var item in rq) {
				string tempStr = string.Empty;
				
				if (item.Value == null) {
				}
				else {
					if (item.Value is DateTime) {
						tempStr = ((DateTime)item.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
					} else {
						tempStr = item.Value.ToString();
					}
				
	          	lsValue = tempStr;
	          	if (lsValue.ToString() == string.Empty ){
	              		continue;
	          	}
	          	lsValue2 = string.Empty;
	          	switch (item.Key) {
	          		case "startdate":
	              if (base_function.IsDateTime(lsValue)) {
	                  // When the system config SYS_24HOUR has status "1", the start bound compares
	                  // selltime; otherwise it compares selldate.
	                  if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1") {
	                      lsValue2 = string.Format(" and sell_waste_all.selltime>='{0}' ", lsValue);
	                      ls_selltimetemp += string.Format(" and s1.selltime>='{0}' ", lsValue);
	                  } else {
	                      lsValue2 = string.Format(" and sell_waste_all.selldate>='{0}' ", lsValue);
	                      ls_selltimetemp += string.Format(" and s1.selldate>='{0}' ", lsValue);
	                  }
	              }
	              break;
	          		case "enddate":
	          			if (base_function.IsDateTime(lsValue)) {
	                  // Comparing to the end date plus one day includes every row of the end date
	                  // itself.
	                  lsValue2 = string.Format(" and sell_waste_all.selldate<date_add('{0}',interval 1 day) ", lsValue);
	                  ls_selltimetemp += string.Format(" and s1.selldate<date_add('{0}',interval 1 day) ", lsValue);
	              }
	              break;
	          		case "posid":
	          			lsValue2 = string.Format(" and sell_waste_all.posid like '{0}' ", EscapeSqlText(lsValue));
	              break;
	          		case "receid":
	          			lsSQL += string.Format(" and sell_waste_all.receid like '{0}' ", EscapeSqlText(lsValue));
	              break;
	          		case "organ":
	              lsSQL += string.Format(" and sell_waste_all.depart in (select code from sys_depart where organ like '{0}%') ", EscapeSqlText(lsValue));
	              break;
	          		case "depart":
	              lsSQL += string.Format(" and sell_waste_all.depart like '{0}%' ", EscapeSqlText(lsValue));
	              break;
	          		case "receipt":
	          			lsValue2 = string.Format(" and sell_waste_all.receipt like '{0}' ", EscapeSqlText(lsValue));
	              break;
	          		case "seller":
	          			lsValue2 = string.Format(" and sell_waste_all.seller like '{0}' ", EscapeSqlText(lsValue));
	              break;
	          		case "selltype":
	              // The base overload handles selltype first. If it returns nothing and the value
	              // is numeric, an equality test is used.
	              lsValue2 = AddCondition(item.Key, lsValue);
	              if (lsValue2 == string.Empty && base_function.IsNumber(lsValue)) lsValue2 = string.Format(" and sell_waste_all.selltype={0} ", lsValue);
	              break;
	          		case "cardid":
	              //查询提货卡号和提货卡面卡号
	              lsValue2 = string.Format(" and (sell_waste_all.card_face like '{0}%' or sell_waste_all.cardid='{0}') ", EscapeSqlText(lsValue));
	              
	              // {{0}} stays in the text as a literal {0}, which is replaced at the end with
	              // the s1 date conditions.
	              lsValue2 = string.Format(" and exists(select 1 from {1} s1,vip_cards where s1.posid=sell_waste_all.posid and s1.receipt=sell_waste_all.receipt {{0}} and vip_cards.card_id=s1.cardid and (vip_cards.card_face like '{0}%' or vip_cards.card_id='{0}')  ) ", EscapeSqlText(lsValue), lsBrowseTable);
	              break;
	          		case "provider":
	          			lsValue2 = string.Format(" and sell_waste_all.code in (select code from commodity where commodity.provider like '{0}%') ", EscapeSqlText(lsValue));
	              break;
	          		case "payment":
	          			switch (lsValue) {
	          					case "提货卡返利":
	              		lsValue2 = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_all.posid and s1.receipt=sell_waste_all.receipt {{0}} and s1.payment like '%提货卡%' and s1.region=05 and s1.type<>'作废') ", lsValue, lsBrowseTable);
	              break;
	          					default:
	              // Keeps rows whose receipt has a payment row containing the text and not of type
	              // 作废.
	              lsValue2 = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_all.posid and s1.receipt=sell_waste_all.receipt {{0}} and s1.payment like '%{0}%' and s1.type<>'作废') ", EscapeSqlText(lsValue), lsBrowseTable);
	              break;
	          			}
	              break;
	          		case "sum_sell_1":
	              // Non-numeric bounds are ignored and the sentinel stays.
	              if (base_function.IsNumber(lsValue)) ld_from = double.Parse(lsValue);
	              break;
	          		case "sum_sell_2":
	              if (base_function.IsNumber(lsValue)) ld_to = double.Parse(lsValue);
	              break;
	          		case "code":
	              // Also matches rows whose code is listed as an id in commodity_chi under the
	              // given code.
	              lsValue2 = string.Format(" and (sell_waste_all.code='{0}' or sell_waste_all.code in(select id from commodity_chi where code='{0}')) ", EscapeSqlText(lsValue));
	              break;
	          		case "barcode":
	              lsValue2 = string.Format(" and (sell_waste_all.barcode like '%{0}') ", EscapeSqlText(lsValue));
	              break;
	          		case "nature":
	              // The LIKE runs in reverse: the first two characters of each commodity's nature
	              // must appear in the input. For example, "联营,租赁" matches natures starting with
	              // 联营 or 租赁.
	              lsValue2 = string.Format(" and sell_waste_all.code in(select code from commodity where '{0}' like concat('%',substring(nature,1,2),'%')) ", EscapeSqlText(lsValue));
	              break;
	          		default:
	              // Keys without their own case go to the base overload.
	              lsValue2 = AddCondition(item.Key, lsValue);
	              break;
	      		}
	          	if (lsValue2 != string.Empty) lsSQL+= lsValue2;
	        	}
			}
	      	// The subquery sums the 付款 and 找钱 rows of the same receipt on the same day. It yields
	      	// 1 when the total lies within the bounds. The null-safe <=> compares the days. With
	      	// only a lower bound of 100, the upper bound stays 999999.
	      	if (ld_from>-999999 || ld_to<999999) {
	        lsSQL+=string.Format(
	        	@" and (select 1 from {1} s1 where s1.posid=sell_waste_all.posid and s1.receipt=sell_waste_all.receipt " +
	        	"{0}{3} " +
	        	"and s1.type in ('付款','找钱') " +
	        	"group by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt " +
	        	"having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={4}) "
	        	, ls_selltimetemp, lsBrowseTable ,ld_from, " and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_all.selltime,'%Y-%m-%d')", ld_to);
	        
	      	}
			// Runs after the loop because the date keys may come after cardid or payment in the
			// dictionary.
			lsSQL = Regex.Replace(lsSQL,"\\{0\\}",ls_selltimetemp);
			return lsSQL;
		}
		
		/// <summary>
		/// Only the recalculation button is handled here; everything else goes to the base handler.
		/// </summary>
		public override void RightMenuClicked(object sender, EventArgs e) {
			string as_description=string.Empty;
			g.xdic sat=null;
			string lsValue=string.Empty;
			DateTime ldt_start=DateTime.Today;
			DateTime ldt_end=DateTime.Today;
			DateTime ldt_temp=DateTime.Today;
			string s=string.Empty;
			
			if (sender is Button){
				as_description = (sender as Button).Text;
			}
			switch (as_description) {
				case "重算营业员业绩":
	            // A null result, such as a cancelled query window, ends without doing anything.
	            sat = ue_open_query(is_query_window);
			    if (sat == null) return;
			    s = sat.GetString("startdate");
			    // Missing or unparseable dates stay at today.
			    if (base_function.IsDateTime(s)) ldt_start = DateTime.Parse(s);  //开始日期
			    s = sat.GetString("enddate");
			    if (base_function.IsDateTime(s)) ldt_end = DateTime.Parse(s);  //截止日期
			    
			    // Rejects a start date more than 8 months before the end date.
			    if (ldt_start < ldt_end.AddMonths(-8)) {
			        MsgBox.ShowError("重新计算的日期似乎太长了！");
			        return ;
			    }
			    ldt_temp = ldt_start;
			    // Runs one procedure call per day, including both ends, and stops at the first
			    // failed call after showing its error.
			    while (ldt_temp <= ldt_end) {
	                u_infobox.setinfo("正在计算" + ldt_temp.ToString("yyyy-MM-dd"));
			        
			        lsValue = string.Format("call up_genarate_sellrepo('{0}','','','{2}','{2}','seller');", SYS.corpid, "", ldt_temp.ToString("yyyy-MM-dd"));
			        
					if (!zg.ExecuteSQL(lsValue)) {
						MsgBox.ShowError(zg.ErrorMessage);
						u_infobox.setinfo("");
						return;
					}
	                u_infobox.setinfo("");
			        
			        ldt_temp = ldt_temp.AddDays(1);
			    }
			    return;
			}
			base.RightMenuClicked(sender,e);
		}
	}
}
