/*
 * Reports sales and sales returns from account, grouped by frame and manager, in a summary view
 * and in a detail view that adds commodity columns. The radio group sets is_type, which both
 * toggles report columns and decides the grouping that GetQuerySyntax builds. AddCondition turns
 * each query item into a WHERE fragment. Double-clicking a detail row builds a per-commodity query
 * limited to that row's frame and the chosen dates, runs it on the server, and opens the result in
 * a w_basic_showdetail dialog. The dialog's callback oFunc1 hides the date column in summary mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Sybase.DataWindow;
using System.ServiceProcess;

namespace Jalmevik.Forest.Tiger
{
	//
	//	通用商品销售查询窗口
	//
	internal class w_repo_framesale : Jalmevik.Forest.Tiger.w_basic_zgreport
	{
		/// <summary>
		/// Matches the button preselected in SetFormLayout; radio_CheckedChanged, GetQuerySyntax
		/// and oFunc1 compare it with the literal texts "汇总" and "明细".
		/// </summary>
		public string is_type = "汇总";
		
		public w_repo_framesale() { }
		
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			GroupBox gbox22 = CreateQuickGroupBox("gbox22");
			this.panel1.Controls.Add(gbox22);
			gbox22.Location = new Point(this.QuickBox.Right + 20, (this.panel1.Height-gbox22.Height)/2);
			gbox22.Text = "查询日期";
			this.dw_quick.DataWindowObject = "dw_busdate";
			this.dw_quick.InsertRow(0);
			// dw_quick holds one row whose startdate and enddate both default to yesterday, so the
			// initial range is a single day.
			this.dw_quick.SetItemDate(1, "startdate", DateTime.Today.AddDays(-1));
			this.dw_quick.SetItemDate(1, "enddate", DateTime.Today.AddDays(-1));
			this.dw_quick.Modify("startdate.editmask.ddcalendar='yes'");
			this.dw_quick.Modify("enddate.editmask.ddcalendar='yes'");
			
			GroupBox GroupBox0 = CreateHRedioBox("明细,汇总", "汇总", 5, "");
			panel1.Controls.Add(GroupBox0);
			GroupBox0.Location = new Point(gbox22.Right+20, (panel1.Height-GroupBox0.Height)/2);
			GroupBox0.Text = "查询方式";
		}

		public override void  ue_initializtion()
		{
			this.is_query_window = "dw_acc_framecomm_query";
			this.DSTable = "account";
			base.ue_initializtion();
			this.dw_report.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_framesale";
		}

		public override void  radio_CheckedChanged(object sender, System.EventArgs e)
		{
			string ls_text = String.Empty;
			string dataItem = "unit,spec,name,barcode,code";
			string[] ls_list = null;
			
			// Reads the button Text, not its Tag. A sender that is not a RadioButton leaves
			// is_type empty, which shows the commodity columns without moving them.
			if(sender is RadioButton) {
				ls_text = (sender as RadioButton).Text;
			}
			is_type = ls_text;
			
			ls_list = dataItem.Split(new char[]{','});
			this.dw_report.SetRedrawOff();
			foreach(string iv in ls_list) {
				// "汇总" hides code, barcode, name, spec and unit, and any other value shows them;
				// "明细" also moves each of them to x=610.
				this.dw_report.Modify( iv+".visible=" +(is_type=="汇总" ? "0" : "1") );
				if(is_type=="明细")
					this.dw_report.Modify( iv+".x=610");
			}
			this.dw_report.SetRedrawOn();
		}
		
		public override string GetQuerySyntax(n_dwobject dwt)
		{
			string ls_sql = String.Empty;
			string groupby = String.Empty;
			string[] return_list = null;
			string whereSyntax = String.Empty;
			
			// ifchoosed and stock_costprice come back as null columns so the select list still has
			// every column dw_repo_framesale reads.
			ls_sql = @"null as ifchoosed,
framecomm_info.frame,
commodity.code,
commodity.main_barcode as barcode,
commodity.name,
commodity.spec,
commodity.unit,
sum(account.amount) as amount,
sum(account.sum_cost) as sum_cost,
sum(account.sum_price) as sum_price,
null as stock_costprice,
sum(account.icdisc) as icdisc,
framecomm_info.manager";
			
			// Summary rows are grouped by frame and manager only; detail mode adds the commodity
			// columns, so each commodity gets its own row within each frame.
			groupby = "frame,manager,";
			if(is_type=="明细")
				groupby += "code,barcode,name,spec,unit,";
			
			whereSyntax = " where account.code=commodity.code and account.resume in ('销售','销售退货') ";
						
			// return_list[0] is used as the select list and return_list[1] as the group-by list.
			return_list = this.DynamicSQLGroup(ls_sql, groupby);
			
			// The left join keeps sales whose commodity has no frame period covering the sale
			// date, and those rows get a null frame and manager. Commodity is joined to account
			// through the where clause.
			ls_sql = "select "+return_list[0]+" from commodity,account left join framecomm_info on framecomm_info.code=account.code and framecomm_info.startdate<=account.busdate and framecomm_info.enddate>=account.busdate \r\n"+
whereSyntax+
"\r\n group by "+return_list[1];
			this.dw_report.is_QueryType = "select";

			return ls_sql;
		}

		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_sql = String.Empty;
			// An empty item or value adds no condition.
			if(ls_item==String.Empty || ls_value==String.Empty) 
				return ls_sql;
			// base.AddCondition receives the value as typed, before SqlText doubles its quotes.
			string ls_raw = ls_value;
			ls_value = SqlText(ls_value);
			switch(ls_item)
			{
				case 	"startdate": 
					ls_sql = string.Format(" and account.busdate>='{0}' ", ls_value );
					break;
				case 	"enddate":
					ls_sql = string.Format(" and account.busdate<='{0}' ", ls_value );
					break;
				case 	"moredate": 
					// Strips a "日期:" prefix and keeps only the integer days, e.g. "日期:1,15" gives
					// "day(account.busdate) in (0,1,15,0)".
					ls_sql = String.Format(" and day(account.busdate) in ({0}) ",DayList(ls_value.Replace("日期:","")));
					break;
				case 	"provider": 
					// A value of four or more characters that contains a comma matches whole list
					// elements. "1001,1002" becomes "',1001,1002,' like
					// concat('%,',account.provider,',%')", which is true for provider 1001 but not
					// for 100. A single value shorter than four characters gets a trailing % and
					// becomes a prefix match.
					if(ls_value.Length>=4 && ls_value.Contains(","))
						ls_sql = string.Format(" and '{1}' like concat('%,',account.{0},',%')",ls_item,"," + ls_value + ",");
					else
						ls_sql = string.Format(" and account.{0} like '{1}' ", ls_item,ls_value.Length>=4? ls_value : ls_value+"%");
					break;
				case 	"client": 
				case 	"contractid": 
					ls_sql = String.Format(" and account.{0} like '{1}' ",ls_item,ls_value.Length>=4? ls_value : ls_value+"%");
					break;
				case 	"organ": 
				case 	"depart":
				case 	"jyfs":
					ls_sql = String.Format(" and account.{0} like '{1}%' ",ls_item,ls_value);
					break;
				case 	"price_statu":
					// A negative value adds no filter; Decimal.Parse throws on text that is not a
					// number.
					ls_sql = Decimal.Parse(ls_value)>=0 ? String.Format(" and account.price_statu={0} ",ls_value) : String.Empty;
					break;
				case 	"acctype":
					ls_sql = String.Format(" and account.{0} like '{1}%' ",ls_item,ls_value);
					break;
				case 	"tax":
					decimal ld_tax;
					// Tax text that is not a number is dropped and raises nothing.
					ls_sql = Decimal.TryParse(ls_value, out ld_tax) ? String.Format(" and account.{0}={1} ",ls_item,ls_value) : String.Empty;
					break;
				case 	"manager":
				case 	"frame":
					// frame and manager come from the joined framecomm_info, not from account.
					ls_sql = String.Format(" and framecomm_info.{0} like '{1}%' ",ls_item, ls_value);
					break;
				case 	"mark":
					// mark is a commodity column, so it filters account codes through a subquery.
					ls_sql = String.Format(" and account.code in (select code  from commodity where mark='{0}' )",ls_value);
					break;
				default :
					ls_sql = base.AddCondition(ls_item,ls_raw);
					break;
			}
			return ls_sql;
		}

		public override void dw_report_DoubleClick(object sender, System.EventArgs e)
		{
			string ls_type = String.Empty;
			int li_row = 0;
			ObjectAtPointer oop = this.dw_report.ObjectUnderMouse;
			string col_name = oop.Gob.Name;
			string frame = String.Empty;
			
			string[] ls_arr = null;
			string sortcode = String.Empty;
			
			StringBuilder sb = new StringBuilder();
			string ls_where1 = String.Empty;
			
			string ls_syntax = String.Empty;
			string ls_random_table = String.Empty;
			li_row = oop.RowNumber;
			
			// Only detail-band cells on a row within range open the drill-down; header, footer and
			// empty areas do nothing.
			if(oop.Band.Type != BandType.Detail)
				return ;
			
			if(li_row<=0 || li_row>this.dw_report.RowCount )
				return ;
			
			if(col_name.ToLower()=="moresort" || true) {
				// A null frame becomes empty, which later selects commodities that had no frame in
				// the period.
				frame = this.dw_report.IsItemNull(li_row, "frame") ? String.Empty : this.dw_report.GetItemString(li_row, "frame");
				ls_syntax = string.Format(@"account.busdate as busdate,
account.organ as organ,
account.depart as depart,
commodity.code as code,
commodity.main_barcode as main_barcode,
commodity.name as name,
commodity.spec as spec,
commodity.conversion as conversion,
commodity.unit as unit,
commodity.sort as sort,
commodity.costprice as costprice,
commodity.price as price,
null as nums,
sum(account.amount) as amount,
sum(account.sum_cost) as sum_cost,
sum(account.sum_price) as sum_price,
null as price_statu,
null as sum_price_tj,
null as sum_price_zj,
null as spec_costprice,
null as spec_price,
commodity.provider as provider,
null as main_provider,
null as acceptid,
null as comer,
null as sum_day,
null as stock_amou,
null as jyfs,
null as acctype,
null as ws_cost,
null as ws_price,
null as sum_disc,
null as stock_cost,
commodity.mark as mark,
null as remark,
null as client,
null as stts,
null as zzts,
null as saleplan,
null as profitplan,
null as sum_cost_tj,
commodity.incometax as incometax,
null as saletax,
null as comer_rate, 
account.kd as kd,  
null as stock_price, 
null as tax,
commodity.style as style");
				sortcode = "organ,depart,code,main_barcode,name,spec,conversion,unit,sort,costprice,price,provider,mark,incometax";
				ls_arr = DynamicSQLGroup(ls_syntax,sortcode);
				// A null result, or one without exactly two parts, stops with a warning before any
				// query runs.
				if(ls_arr==null)
					throw new Jalmevik.WarningException("错误的语句格式");
				if(ls_arr.Length!=2)
					throw new Jalmevik.WarningException("错误的语句格式");
				
				ls_where1 = String.Empty;
				// Only startdate, enddate and organ from jquery are applied; null or empty values
				// and every other key are skipped.
				foreach(KeyValuePair<string, Object> condition in jquery) {
					if(condition.Value==null) continue;
					if(condition.Value.ToString()== string.Empty) continue;
					switch(condition.Key) {
						case "startdate":
							ls_where1 += String.Format(" and account.busdate>='{1}' ",condition.Key, SqlText(condition.Value));
							break;
						case "enddate":
							ls_where1 += String.Format(" and account.busdate<='{1}' ",condition.Key, SqlText(condition.Value));
							break;
						case	"organ": 
							ls_where1 += String.Format(" and account.{0} like '{1}%' ",condition.Key,SqlText(condition.Value));
							break;
						default:
							break;
					}
				}
				// If none of those three is set, the double-click does nothing.
				if(ls_where1==string.Empty)
					return ;
				ls_where1 = ls_where1 + " and account.resume in ('销售','销售退货') and account.code=commodity.code ";
				// Each fragment starts with " and", so Substring(4) removes the first one: " and
				// account.busdate>='x' and ..." becomes " where  account.busdate>='x' and ...".
				ls_where1 = " where " +ls_where1.Substring(4);
				
				// A row with no frame drills into commodities with no frame period overlapping the
				// chosen dates. Otherwise only commodities assigned to this frame in that period
				// count. A missing start or end date falls back to a fixed early or late bound.
				if(frame==String.Empty) {
					ls_where1 = ls_where1 + string.Format(" and not exists(select 1 from framecomm_info where framecomm_info.code=commodity.code and framecomm_info.enddate>='{1}' and framecomm_info.startdate<='{2}') ","",SqlText(jquery["startdate"]??"2000-01-01"),SqlText(jquery["enddate"]??"2099-12-31"));
				} else 
					ls_where1 = ls_where1 + string.Format(" and exists(select 1 from framecomm_info where framecomm_info.frame='{0}' and framecomm_info.code=commodity.code and framecomm_info.enddate>='{1}' and framecomm_info.startdate<='{2}') ",SqlText(frame),SqlText(jquery["startdate"]??"2000-01-01"),SqlText(jquery["enddate"]??"2099-12-31"));
				
				sb.AppendLine("select").
				   AppendLine(ls_arr[0]).
				   AppendLine("from account,commodity");
				sb.AppendLine(ls_where1);
				sb.AppendLine("group by ").AppendLine(ls_arr[1]);
				ls_syntax = sb.ToString();
				
				// The message is cleared in finally, so it goes away even if GetSQLResult throws.
				u_infobox.setinfo("正在检索数据...");
				try {
					// The string GetSQLResult returns reaches the detail window through its Tag.
					ls_random_table = zg.GetSQLResult(ls_syntax);
				} finally {
					u_infobox.setinfo("");
				}
				w_basic_showdetail w_show = new w_basic_showdetail();
				w_show.is_corpid = SYS.corpid;
				w_show.LibraryList = this.is_LibraryList;
				w_show.DataWindowObject="dw_repo_framesale_mx";
				w_show.Tag = ls_random_table;
				w_show.oFunc = new Func<object, object, object>(oFunc1);
				w_show.Width = 1200;
				w_show.Height = 1000;
				w_show.ShowDialog();
			}
		}
		
		public override object oFunc1(object sender, object obj1)
		{
			// The callback expects an object[] whose first element is the detail DataWindow. Any
			// other input returns null without calling the base.
			object[] arr = sender as object[];
			n_dwobject n1 = arr[0] as n_dwobject;
			if(n1==null) return null;
			
			object o = base.oFunc1(sender,obj1);
			// The drill-down query is the same in both modes; only the busdate column is hidden in
			// summary mode.
			if(is_type=="汇总")
				n1.Modify("busdate.visible=0");
			return null;
		}
		
		private static string SqlText(object value)
		{
			// Doubles single quotes so a value can sit inside a '...' SQL literal; null stays
			// null.
			return value==null ? null : value.ToString().Replace("'", "''");
		}
		
		private static string DayList(string value)
		{
			List<string> days = new List<string>();
			// The leading and trailing 0 keep the IN list non-empty: "" gives "0,0", and "3, x
			// ,12" gives "0,3,12,0" because parts that are not integers are dropped.
			days.Add("0");
			foreach(string part in (value ?? String.Empty).Split(',')) {
				int day;
				if(int.TryParse(part.Trim(), out day))
					days.Add(day.ToString());
			}
			days.Add("0");
			return String.Join(",", days);
		}
		
	}
}
