/*
 * A report over commodity and salefq_info records. AddCondition maps each query item to a fragment
 * of the where clause, and any item it does not know goes to the base class. Values are trimmed,
 * then escaped for SQL before they go inside quotes.
 */
using System;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger {
	internal class w_repo_eshopcomm : w_basic_zgreport {
		public String is_where = String.Empty;
		public w_repo_eshopcomm() {
		}

		private static String EscapeSql(String value) {
			if(value==null) return String.Empty;
			return value.Replace("\\","\\\\").Replace("'","''");
		}

		public override void ue_initializtion() {
			base.ue_initializtion();
    		DSTable = "commodity";
			is_query_window = "dw_repo_eshopcomm_query";
			dw_report.DataWindowObject = "dw_repo_eshopcomm";
	 		dw_report.IsMouseLeftUnSelected = false;
		}
		
		public override String AddCondition(String ls_item, String ls_value )
		{
			String ls_condition = String.Empty;
			String ls_bak = String.Empty;
			// Full-width spaces are normalised before trimming, so a blank-looking value adds no
			// condition.
			ls_value = ls_value.Replace("　", " ").Trim();
			if((ls_item==String.Empty)||(ls_value==String.Empty)) return ls_condition;
			ls_bak = EscapeSql(ls_value);
			switch(ls_item.ToLower()) {
				case "billid":
				case "id":
					// billid and id both do a prefix match on salefq_info.billid.
					ls_condition = String.Format(" and salefq_info.billid like '{0}%' ", ls_bak);
					break;
				case "organ":
					// Organ selects records whose department belongs to that organ in sys_depart,
					// compared exactly.
					ls_condition = String.Format(" and salefq_info.depart in (select code from sys_depart where organ='{0}') ",ls_bak);
					break;
				case "provider":
					// The column name is ls_item as the caller passed it, and the value is matched
					// as a prefix.
					ls_condition = String.Format(" and commodity.{0} like '{1}%' ", ls_item, ls_bak);
					break;
				case "depart":
					ls_condition = String.Format(" and salefq_info.{0} like '{1}%' ", ls_item, ls_bak);
					break;
				case "recdate1":
					// recdate1 and recdate2 keep records whose startdate–enddate period overlaps
					// the query range. For example, a period from the 1st to the 10th overlaps a
					// range from the 5th to the 20th.
					ls_condition = String.Format(" and salefq_info.enddate>='{0}' ", ls_bak);
					break;
				case "recdate2":
					ls_condition = String.Format(" and salefq_info.startdate<='{0}' ", ls_bak);
					break;
				case "days":
					// Only numeric input is used, and it goes in unquoted. A value of 7 keeps
					// records whose enddate is no earlier than 7 days before now.
					if(base_function.IsNumber(ls_value)) ls_condition = String.Format(" and salefq_info.enddate>=date_add(now(),interval -{0} day) ", ls_value);
					break;
				case "mark":
					// Only argument {1} appears in the format, so mark is matched anywhere in
					// commodity.mark. Appending to the empty string gives the same result as
					// assigning.
					ls_condition += String.Format(" and commodity.mark like '%{1}%' ", ls_item, ls_bak);
					break;
				case "bill_type":
					// No wildcard is added, so the match is exact unless the value itself holds %
					// or _.
					ls_condition = String.Format(" and salefq_info.{0} like '{1}' ", ls_item, ls_bak);
					break;
				default:
					ls_condition = base.AddCondition(ls_item, ls_value);
					break;
			}
			return ls_condition;
		}
	}
}
