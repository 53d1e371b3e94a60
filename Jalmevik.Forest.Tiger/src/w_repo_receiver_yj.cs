/*
 * Report over sell_waste_all for payment rows in sell_waste_payment. AddCondition maps organ to
 * the departments listed under it in sys_depart and bounds selldate by a date range. The end bound
 * uses date_add with a strict less-than, so the whole end day is kept. Other keys go to the base
 * class. ModifyDefaultQueryData makes both query dates default to today, so a fresh query covers
 * the current day.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_receiver_yj : w_basic_zgreport
	{
		public w_repo_receiver_yj()
		{

		}

		public override void ue_initializtion()
		{
			string xmlfile = string.Empty;
			DSTable = "sell_waste_all";
			is_query_window = "dw_repo_receiver_yj_query";
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_receiver_yj";
		}

		private static string SqlText(string value)
		{
			if (value == null) return value;
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}

		public override string AddCondition(string ls_item, string ls_value)
		{
			string condition = string.Empty;
			string value2 = string.Empty;

			// Full-width spaces become ASCII spaces before trimming. An empty key or value adds no
			// condition.
			ls_value = ls_value.Replace("　", " ").Trim();
			if ((ls_item == string.Empty) || (ls_value == string.Empty)) return condition;

			switch (ls_item.ToLower())
			{
				case "receid":
					condition = string.Format(" and sell_waste_payment.receid like '{0}%' ", SqlText(ls_value));
					break;
				case "posid":
					// The receipt id matches as a prefix, while the POS id may match anywhere in
					// the value.
					condition = string.Format(" and sell_waste_payment.posid like '%{0}%' ", SqlText(ls_value));
					break;
				case "organ":
					condition = string.Format(" and sell_waste_payment.depart in (select code from sys_depart where organ='{0}') ", SqlText(ls_value));
					break;
				case "busdate1":
					condition = string.Format(" and sell_waste_payment.selldate>='{0}' ", SqlText(ls_value));
					break;
				case "busdate2":
					condition = string.Format(" and sell_waste_payment.selldate<date_add('{0}',interval 1 day) ", SqlText(ls_value));
					break;

				default:
					condition = base.AddCondition(ls_item, ls_value);
					break;
			}

			return condition;
		}

		public override void ModifyDefaultQueryData(g.xdic qs)
		{
			base.ModifyDefaultQueryData(qs);
			qs["startdate"] = DateTime.Today;
			qs["enddate"] = DateTime.Today;
		}
	}
}
