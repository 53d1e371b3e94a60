/*
 * Report window for commodity display-frame data, filtered by sales date and by a query mode
 * chosen with radio buttons. SetFormLayout adds a sales-date quick box and a radio group. The
 * checked button's text is stored in is_type, which GetQueryData also records under "type". The
 * dictionary overload of AddCondition gathers startdate and enddate into one exists subquery over
 * sales rows in account. When is_type is 有销售无陈列, it also excludes commodities that have any
 * framecomm_info row. All other keys go through the string overload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using g;

namespace Jalmevik.Forest.Tiger
{
	//按商品陈列查询
	public class w_repo_framecomm_info : w_basic_zgreport
	{
		/// <summary>
		/// Holds the text of the last checked radio button. It starts empty.
		/// </summary>
		public string is_type = string.Empty;
		public w_repo_framecomm_info()
		{

		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			GroupBox QuickGroupBox1 = CreateQuickGroupBox("gbox22");
			panel1.Controls.Add(QuickGroupBox1);
			QuickGroupBox1.Location = new Point(this.QuickBox.Right + 10, (panel1.Height - QuickGroupBox1.Height) / 2);
			QuickGroupBox1.Text = "销售日期";
			dw_quick.DataWindowObject = "dw_busdate";
			// The quick box defaults to the seven days before today and ends yesterday.
			dw_quick.InsertRow(0); dw_quick.SetItemDate(1, "startdate", DateTime.Today.AddDays(-7));
			dw_quick.SetItemDate(1, "enddate", DateTime.Today.AddDays(-1));
			dw_quick.Modify("startdate.editmask.ddcalendar='yes'");
			dw_quick.Modify("enddate.editmask.ddcalendar='yes'");

			GroupBox RadioBox22 = CreateHRedioBox("全部,有销售无陈列", "全部", 5, "");
			panel1.Controls.Add(RadioBox22);
			RadioBox22.Location = new Point(QuickGroupBox1.Right + 10, (panel1.Height - RadioBox22.Height) / 2);
			RadioBox22.Text = "查询方式";
		}

		public override void ue_initializtion()
		{
			// Assigned before the base call, so the value is already set while the base
			// initialization runs.
			is_query_window = "dw_repo_framecomm_info_query";
			base.ue_initializtion();
			// A report object is assigned only when none is set after the base initialization.
			if (dw_report.DataWindowObject == string.Empty)
			{
				dw_report.LibraryList = is_LibraryList;
				dw_report.DataWindowObject = "dw_repo_framecomm_info";
			}
		}

		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_like = string.Empty;
			// Unchecking also raises this event, so only the newly checked button is recorded.
			if (!(sender as RadioButton).Checked) return;
			ls_like = (sender as RadioButton).Text;
			is_type = ls_like;
		}

		private static string SqlText(string value)
		{
			if (value == null) return value;
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}

		public override string AddCondition(xdic dic)
		{
			string condition = string.Empty;
			string condition2 = string.Empty;
			string value = string.Empty;
			if (dic == null) return condition;
			foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)dic)
			{
				// The "where" key and empty keys are skipped, as are null, DBNull and empty
				// values.
				if (kvp.Key.ToLower() == "where") continue;
				if (kvp.Key == string.Empty) continue;
				if (kvp.Value == null || kvp.Value is DBNull) continue;
				value = string.Empty;
				// Dates are written with a time part; busdate is a date, so the end date at
				// midnight still takes in that day.
				if (kvp.Value is DateTime) value = ((DateTime)kvp.Value).ToString("yyyy-MM-dd HH:mm:ss");
				else value = kvp.Value.ToString();
				if (value == string.Empty) continue;
				switch (kvp.Key.ToLower())
				{
					case "startdate":
						// Date bounds are collected apart from the other clauses because they
						// apply inside the account subquery built below.
						condition2 += string.Format(" and account.busdate>='{0}' ", SqlText(value));
						break;
					case "enddate":
						condition2 += string.Format(" and account.busdate<='{0}' ", SqlText(value));
						break;
					default:
						value = AddCondition(kvp.Key, value);
						if (value != string.Empty) condition += value;
						break;
				}
			}
			if (condition2 != string.Empty)
			{
				// The first " and " (five characters) is removed so the bounds can follow "where"
				// directly.
				if (condition2.StartsWith(" and ")) condition2 = condition2.Substring(5);
				// Only account rows whose resume is 销售 or 销售退货 for the same commodity code count
				// as sales.
				condition2 = " and exists(select 1 from account where " + condition2 + " and account.resume in ('销售','销售退货') and account.code=commodity.code) ";
				if (is_type == "有销售无陈列") condition2 += " and not exists(select 1 from framecomm_info f1 where f1.code=commodity.code) ";
				condition += condition2;
			}
			return condition;
		}

		/// <summary>
		/// Called from the dictionary overload for every key except startdate and enddate. The date
		/// cases here are therefore reached only by other callers.
		/// </summary>
		public override string AddCondition(string ls_item, string ls_value)
		{
			string condition = string.Empty;
			string as_message = "commodity";
			string as_errmsg = string.Empty;
			if (ls_value != string.Empty)
			{
				switch (ls_item.ToLower())
				{
					case "id":
						condition = string.Format(" and framecomm_info.billid like '{0}%' ", SqlText(ls_value));
						break;
					case "code":
						condition = string.Format(" and (commodity.code like '%{0}%' or commodity.main_barcode like '%{0}%') ", SqlText(ls_value));
						break;
					case "name":
						condition = string.Format(" and commodity.name like '%{0}%' ", SqlText(ls_value));
						break;
					case "sort":
						condition = string.Format(" and commodity.sort like '{0}%' ", SqlText(ls_value));
						break;
					case "provider":
						// Provider is matched through provider_price, and organ and depart through
						// sell_data, by commodity code.
						condition = string.Format(" and commodity.code in (select code from provider_price where provider like '%{0}%') ", SqlText(ls_value));
						break;
					case "organ":
						condition = string.Format(" and commodity.code in (select code from sell_data where organ like '%{0}%') ", SqlText(ls_value));
						break;
					case "depart":
						condition = string.Format(" and commodity.code in (select code from sell_data where depart like '%{0}%') ", SqlText(ls_value));
						break;
					case "frame":
						condition = string.Format(" and framecomm_info.frame like '%{0}%' ", SqlText(ls_value));
						break;
					case "manager":
						condition = string.Format(" and framecomm_info.manager like '%{0}%' ", SqlText(ls_value));
						break;
					case "startdate":
						if (is_type == "有销售无陈列") condition = string.Format(" and account.startdate>='{0}' ", SqlText(ls_value));
						break;
					case "enddate":
						if (is_type == "有销售无陈列") condition = string.Format(" and account.enddate<date_add('{0}',interval 1 day) ", SqlText(ls_value));
						break;
					default:
						condition = base.AddCondition(ls_item, ls_value);
						break;
				}
			}
			return condition;
		}

		public override xdic GetQueryData(xdic qs, string QueryWindow = "")
		{
			// Creates the dictionary when the base returns null, so the "type" entry can always be
			// written.
			qs = base.GetQueryData(qs, QueryWindow);
			if (qs == null) qs = new xdic();
			qs["type"] = is_type;
			return qs;
		}

		public override void InitQuery(xdic qs)
		{
			base.InitQuery(qs);
			if (qs == null) qs = new g.xdic();
			qs["type"] = is_type;
		}


	}
}
