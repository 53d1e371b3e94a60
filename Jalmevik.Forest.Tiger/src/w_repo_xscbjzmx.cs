/*
 * An account-ledger report with the top query panel hidden and the report moved to the top of the
 * window. AddCondition maps query items to account.* fragments, and any item it does not know goes
 * to the base class. ReplaceFromQueryWindow is set in the constructor, so it is in place before
 * any initialisation runs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
namespace Jalmevik.Forest.Tiger {
	internal class w_repo_xscbjzmx : w_basic_zgreport {
		public w_repo_xscbjzmx() {
			ReplaceFromQueryWindow = "YES";
		}

		private static String EscapeSql(String value) {
			if(value==null) return String.Empty;
			return value.Replace("\\","\\\\").Replace("'","''");
		}
		
		public override  void  SetFormLayout() {
			base.SetFormLayout();
			panel1.Visible = false;
			dw_report.Top = 5;
		}
		
		public override void ue_initializtion() {
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_repo_xscbjzmx_query";
			dw_report.DataWindowObject = "dw_repo_xscbjzmx";
		}

		public override String AddCondition(String ls_item, String ls_value) {
			String lstr_condition = String.Empty;
			// Unlike the other windows, values are not trimmed here, so a value of only spaces
			// still adds a condition.
			if((ls_item==String.Empty)||(ls_value==String.Empty)) return lstr_condition;
			String ls_esc = EscapeSql(ls_value);
			switch(ls_item) {
				case "startdate":
					lstr_condition = String.Format(" and account.busdate>='{0}' ", ls_esc);
					break;
				case "enddate":
					lstr_condition = String.Format(" and account.busdate<='{0}' ", ls_esc);
					break;
				case "moredate":
					// Removes the 日期: prefix before the digit check.
					String ls_days = ls_value.Replace("日期:","");
					// Only digits, commas and spaces pass; 5,12 becomes in (0,5,12).
					if(Regex.IsMatch(ls_days,@"^[0-9, ]*$")) lstr_condition = String.Format(" and day(account.busdate) in (0{0}) ", String.Concat(ls_days.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => "," + d)));
					break;
				case "provider":
				case "client":
					// Values of 4 or more characters match without a wildcard, and shorter ones
					// match as a prefix. For example, 12 becomes '12%' and 1234 stays '1234'.
					lstr_condition = String.Format(" and account.{0} like '{1}' ", ls_item, ls_value.Length>=4?ls_esc:ls_esc+"%");
					break;
				case "organ":
				case "depart":
				case "jyfs":
					lstr_condition = String.Format(" and account.{0} like '{1}%' ", ls_item, ls_esc);
					break;
				case "price_statu":
					// A negative value such as -1 means no filter. The value is parsed without a
					// number check, so non-numeric input throws.
					lstr_condition = decimal.Parse(ls_value)>=0?String.Format(" and account.price_statu={0} ",ls_value):String.Empty;
					break;
				case "acctype":
					lstr_condition = String.Format(" and account.{0} like '{1}%' ", ls_item, ls_esc);
					break;
				case "tax":
					// Only numeric input is used, and it goes in unquoted.
					if(base_function.IsNumber(ls_value)) lstr_condition = String.Format(" and account.{0}={1} ", ls_item, ls_value);
					break;
				default:
					lstr_condition = base.AddCondition(ls_item, ls_value);
					break;
			}
			return lstr_condition;
		}

	}
}
