/*
 * A receipt-level sales reconciliation report. It reads either the open business-day table
 * sell_waste_day or the posted table sell_waste_all, chosen with a radio group. The radio handler
 * rewrites the FROM in dw_report.is_sql and sets ls_tbname. AddCondition(g.xdic) builds the where
 * fragment from the query dictionary, and several filters become exists-subqueries over ls_tbname
 * aliased s1. The s1 date filter builds up in _sellcondition and is put into every ...result...
 * placeholder at the end. The mode must therefore be chosen before AddCondition runs for the
 * subqueries to use the matching table.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger {
	internal class w_repo_sell_waste_xgm : w_basic_zgreport {
		/// <summary>
		/// Holds the text of the mode chosen last.
		/// </summary>
		public string is_type = String.Empty;
		
		string ls_tbname = "sell_waste_day";

		public w_repo_sell_waste_xgm() {
		}

		private static String EscapeSql(String value) {
			if(value==null) return String.Empty;
			return value.Replace("\\","\\\\").Replace("'","''");
		}

		public override void SetFormLayout() {
			base.SetFormLayout();
			QuickBox.Visible = false;
			label1.Visible = false;
			GroupBox rb = CreateHRedioBox("营业中(未登帐),营业后(已登帐)","营业中(未登帐)",10,"");
			panel1.Controls.Add(rb);
			rb.Location = new System.Drawing.Point(60,(panel1.Height-rb.Height)/2);	//查询方式	
			rb.Text = "查询方式";
		}

		public override void ue_initializtion() {
			DSTable = "sell_fath";
			is_query_window = "dw_repo_sell_waste_xgm_query";
			
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_sell_waste_xgm";
		}

		public override void radio_CheckedChanged(System.Object sender, System.EventArgs e) {
			String ls_item = String.Empty;
			String ls_value = String.Empty;
			String ls_extcondition = String.Empty;
			String ls_singleCondition = String.Empty, ls_filter = String.Empty, ls_type = String.Empty;
			// A String sender is taken directly as the mode, so code can pick a mode without a
			// button. Otherwise an unchecked button returns, and a checked one supplies its Tag.
			if(sender!=null && sender is String) ls_item = (String)sender;
			else if(!((RadioButton)sender).Checked) return;
			else ls_item = ((RadioButton)sender).Tag.ToString();

			dw_report.SetRedrawOff();
			is_type = ls_item;
			switch(ls_item) {
				case "营业中(未登帐)":
					dw_report.Modify("t_title.text='营业中商品销售明细对帐表(商场--收银员)'");
					// Posted mode aliases sell_waste_all as sell_waste_day, so the column
					// references and conditions work unchanged. Each Replace only matches the
					// other mode's text, so choosing the same mode twice leaves the SQL as it is.
					dw_report.is_sql = dw_report.is_sql.Replace("from sell_waste_all sell_waste_day","from sell_waste_day");
					// ls_tbname feeds the s1 subqueries built in AddCondition; it starts as the
					// table of the radio checked at open.
					ls_tbname = "sell_waste_day";
					break;
				case "营业后(已登帐)":
					dw_report.Modify("t_title.text='营业后商品销售明细对帐表(商场--收银员)'");
					dw_report.is_sql = dw_report.is_sql.Replace("from sell_waste_day","from sell_waste_all sell_waste_day");
					ls_tbname = "sell_waste_all";
					break;
			}

			dw_report.SetRedrawOn();
		}
		
		public override string AddCondition(g.xdic rq) {
			String ls_condition = String.Empty;
			String sellnumber_begin = String.Empty, sellnumber_end =String.Empty, ls_singleCondition = String.Empty;
			String ls_bak = String.Empty;
			// These sentinels mean no bound. Only values parsed from sum_sell_1 or sum_sell_2
			// narrow the receipt-total range.
			double d_begin = -999999, d_end = 999999;

			String _sellcondition = String.Empty;
			
			
			foreach(System.Collections.Generic.KeyValuePair<String, Object> de in (System.Collections.Generic.Dictionary<String, Object>)rq) {
				String _v = String.Empty;
				if(de.Value==null) continue;
				else if(de.Value is DateTime) _v = ((DateTime)de.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
				else _v = de.Value.ToString();
				ls_bak = _v;
				if(ls_bak.ToString()==String.Empty) continue;
				ls_singleCondition = String.Empty;
				// Free-text values use the escaped copy. Date and numeric values go in raw, but
				// only after IsDateTime or IsNumber accepts them.
				String ls_esc = EscapeSql(ls_bak);
				switch(de.Key) {
					case "startdate":
						if(base_function.IsDateTime(ls_bak)) {
							// When SYS_24HOUR status is "1", dates compare against the selltime
							// timestamp, otherwise against selldate. Each bound also goes into
							// _sellcondition for the s1 subqueries.
							if(Program.GetSystemConfig("SYS_24HOUR","status","")=="1") {
								ls_singleCondition = String.Format(" and sell_waste_day.selltime>='{0}' ", ls_bak);
								_sellcondition += String.Format(" and s1.selltime>='{0}' ", ls_bak);
							} else {
								ls_singleCondition = String.Format(" and sell_waste_day.selldate>='{0}' ", ls_bak);
								_sellcondition += String.Format(" and s1.selldate>='{0}' ", ls_bak);
							}
						}
						break;
					case "enddate":
						if(base_function.IsDateTime(ls_bak)) {
							if(Program.GetSystemConfig("SYS_24HOUR","status","")=="1") {
								ls_singleCondition = String.Format(" and sell_waste_day.selltime<='{0}' ", ls_bak);
								_sellcondition += String.Format(" and s1.selltime<='{0}' ", ls_bak);
							} else {
								ls_singleCondition = String.Format(" and sell_waste_day.selldate<='{0}' ", ls_bak);
								_sellcondition += String.Format(" and s1.selldate<='{0}' ", ls_bak);
							}
						}
						break;
					case "posid":
						ls_singleCondition = String.Format(" and sell_waste_day.posid like '{0}' ", ls_esc);
						break;
					case "receid":
						// receid, organ and depart append to ls_condition directly instead of
						// through ls_singleCondition. The resulting text is the same.
						ls_condition += String.Format(" and sell_waste_day.receid like '{0}' ",ls_esc);
						break;
					case "organ":
						ls_condition += String.Format(" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", ls_esc);
						break;
					case "depart":
						ls_condition += String.Format(" and sell_waste_day.depart like '{0}%' ", ls_esc);
						break;
					case "receipt":
						ls_singleCondition = String.Format(" and sell_waste_day.receipt like '{0}' ",ls_esc);
						break;
					case "seller":
						ls_singleCondition = String.Format(" and sell_waste_day.seller like '{0}' ",ls_esc);
						break;
					case "selltype":
						if(base_function.IsNumber(ls_bak)) ls_singleCondition = String.Format(" and sell_waste_day.selltype={0} ",ls_bak);
						break;
					case "type":
						// A comma list such as A,B becomes 'A','B' for an in() test. A single
						// value, or one that begins with a comma, becomes a contains match on
						// s1.type.
						if(ls_bak.IndexOf(",")>0) {
							ls_esc = ("'"+ls_esc+"'").Replace(",","','");
							ls_singleCondition = String.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type in ({0}) ) ",ls_esc,ls_tbname,_sellcondition);
						} else ls_singleCondition = String.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type like '%{0}%') ",ls_esc,ls_tbname,_sellcondition);
						break;
					case "cardid":
						ls_singleCondition = String.Format(" and (sell_waste_day.card_face like '{0}%' or sell_waste_day.cardid='{0}') ",ls_esc);
						// Keeps receipts where any s1 row's card is found in vip_cards by a
						// card_face prefix or an exact card_id.
						ls_singleCondition = String.Format(" and exists(select 1 from {1} s1,vip_cards where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and vip_cards.card_id=s1.cardid and (vip_cards.card_face like '{0}%' or vip_cards.card_id='{0}')  ) ",ls_esc,ls_tbname,_sellcondition);
						break;
					case "provider":
						ls_singleCondition = String.Format(" and sell_waste_day.code in (select code from commodity where commodity.provider like '{0}%') ",ls_esc);
						break;
					case "payment":
						// Keeps receipts that have a row whose payment contains the value and
						// whose type is not 作废.
						ls_singleCondition = String.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.payment like '%{0}%' and s1.type<>'作废') ",ls_esc,ls_tbname,_sellcondition);
						break;
					case "sum_sell_1":
						if(base_function.IsNumber(ls_bak)) d_begin = double.Parse(ls_bak);
						break;
					case "sum_sell_2":
						if(base_function.IsNumber(ls_bak)) d_end = double.Parse(ls_bak);
						break;
					case "code":
						ls_singleCondition = String.Format(" and (sell_waste_day.code='{0}' or sell_waste_day.code in(select id from commodity_chi where code='{0}')) ",ls_esc);
						break;
					case "barcode":
						ls_singleCondition = String.Format(" and (sell_waste_day.barcode like '%{0}') ",ls_esc);
						break;
					case "nature":
						// The test is reversed: it keeps items whose first two nature characters
						// appear somewhere in the value.
						ls_singleCondition = String.Format(" and sell_waste_day.code in(select code from commodity where '{0}' like concat('%',substring(nature,1,2),'%')) ",ls_esc);
						break;
					case "region":
						ls_singleCondition = String.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.region='{0}' and s1.type<>'作废') ",ls_esc,ls_tbname,_sellcondition);
						break;
					case "billtype":
						// Only these five labels add a condition. Any other billtype adds nothing.
						if(ls_bak=="前台销售")						ls_singleCondition = " and sell_waste_day.receid<>'网上商城' ";
						else if(ls_bak=="批发销售")						ls_singleCondition = " and (sell_waste_day.receid like '__kx%' or sell_waste_day.receid like '__pf%' or sell_waste_day.receid like '__ct%') ";
						else if(ls_bak=="称码销售")						ls_singleCondition = " and sell_waste_day.code in (select code from sh_tld)";
						else if(ls_bak=="网上销售")						ls_singleCondition = " and sell_waste_day.receid='网上商城' ";
						else if(ls_bak=="卡类折扣")						ls_singleCondition = " and sell_waste_day.price_statu in (8) ";
						break;
					default:
						// Unknown keys go to the per-item AddCondition overload.
						ls_singleCondition = AddCondition(de.Key, ls_bak);
						break;
				}
				if(ls_singleCondition!=String.Empty) ls_condition += ls_singleCondition;
			}
			

			// Applies when either bound was given. For each receipt it sums the 付款 and 找钱 rows on
			// the same sell day and keeps receipts whose sum lies within the range. For example,
			// sum_sell_1=100 alone gives a range from 100 to 999999.
			if(d_begin>-999999 || d_end<999999) {
				ls_condition += String.Format(" and (select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_day.selltime,'%Y-%m-%d') \r\n",
					"",ls_tbname);
					ls_condition += String.Format("\t\t\t\t\tand s1.type in ('付款','找钱') group by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={3}) ",
						"",ls_tbname,d_begin,d_end);
			}
			// Placeholders are filled only here, with the final _sellcondition. A subquery built
			// before the date keys were read still gets both date bounds.
			ls_condition = Regex.Replace(ls_condition,@"...result...",_sellcondition,RegexOptions.IgnoreCase);
			return ls_condition;
		}
		
		public override void ModifyDefaultQueryData(g.xdic qs) {
			base.ModifyDefaultQueryData(qs);
			// The default range is the whole of today, from midnight to 23:59:59.
			qs["startdate"] = DateTime.Today;
			qs["enddate"] = DateTime.Today.AddDays(1).AddSeconds(-1);
		}
	}
}
