/*
 * Report window for provider licenses. A radio group filters the retrieved rows on the client side
 * into all, expiring soon or already expired. The filter expression is kept in ls_Filter1 and
 * applied by uf_Filter. uf_Filter runs again after every retrieve, so the chosen mode survives a
 * re-query. The "expiring soon" window comes from the afterdays window setting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_provider_license : w_basic_zgreport
	{
		public string ls_Filter1 = string.Empty;
		public w_repo_provider_license()
		{
            // Registers the afterdays setting under this class's ApplicationConfig entry. The
            // setting is read back in radio_CheckedChanged.
            List<g.xdic> lists;

            //查询参数配置
            lists = new List<g.xdic> { 
                new g.xdic("code", "afterdays" , "title", "即将失效天数" ,"type", "number", "value",""
				,"default", "7","tips", "设置查询时结束日期在多少天内失效,默认结束日期30天内失效!")
            };

            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = lists;
        }
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			// The quick box and its label are hidden, so the radio group takes their place at the
			// left edge.
			QuickBox.Visible = false;
			label1.Visible = false;

			GroupBox redioBox1 = CreateHRedioBox("全部,即将过期,己过期", "全部", 10, "");
			panel1.Controls.Add(redioBox1);
			redioBox1.Location = new Point(6, (panel1.Height - redioBox1.Height) / 2);
			redioBox1.Text = "查询方式";
			cxfs = "全部";
		}

		public override void ue_initializtion()
		{
			DSTable = "provider_license";
			is_query_window = "dw_repo_provider_license_query";
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_provider_license";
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

			ls_value = ls_value.Replace("　", " ").Trim();
			if ((ls_item == string.Empty) || (ls_value == string.Empty)) return condition;

			switch (ls_item.ToLower())
			{
				case "busdate1":
					// Rows with a null startdate are compared using the fixed fallback date in the
					// literal.
					condition = string.Format(" and ifnull(provider_license.startdate,'2020-01-01')>=date('{0}') ", SqlText(ls_value));
					break;
				case "busdate2":
					condition = string.Format(" and ifnull(provider_license.startdate,'2020-01-01')<=date('{0}') ", SqlText(ls_value));
					break;
				case "id_no":
					condition = string.Format(" and provider_license.id_no='{0}' ", SqlText(ls_value));
					break;
				default:
					condition = base.AddCondition(ls_item, ls_value);
					break;
			}

			return condition;
		}

		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_like = string.Empty;
			string ls_value = string.Empty;
			ls_value = GetWindowConfig("afterdays", "message", "");
			// An empty setting gives 30 days, and int.Parse throws on a non-numeric setting. The
			// setting is read even for the unchecking event.
			int afterday = (ls_value == string.Empty || ls_value.Length < 1) ? 30 : int.Parse(ls_value);
			if (!(sender as RadioButton).Checked) return;

			dw_report.SetRedrawOff();

			// The mode is read from the button's Tag, not its Text.
			ls_like = (sender as RadioButton).Tag.ToString();

			switch (ls_like)
			{
				case "全部":
					// A single space is not empty, so uf_Filter still runs and, after Trim, sets
					// an empty filter expression.
					ls_Filter1 = " ";
					break;
				case "己过期":
					ls_Filter1 = " enddate<today() ";
					break;
				case "即将过期":
					// With afterday at 30, a row is kept when its enddate is after today and less
					// than 30 days away.
					ls_Filter1 = " enddate>today() and daysafter(today(),enddate)<" + afterday.ToString();
					break;
			}

			if (ls_Filter1 != string.Empty) uf_Filter();
			dw_report.SetSort("provider A,id_no A");
			dw_report.Sort();
			dw_report.SetRedrawOn();
		}

		public virtual void uf_Filter()
		{
			string condition = string.Empty;

			if (ls_Filter1 != string.Empty) condition = ls_Filter1;
			dw_report.SetRedrawOff();
			// Before any radio event, ls_Filter1 is empty and an empty expression is applied.
			dw_report.SetFilter(condition.Trim());
			dw_report.Filter();
			dw_report.SetRedrawOn();
		}

		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
			// After each retrieve, the report is made editable and the current mode's filter is
			// applied again.
			dw_report.Modify("datawindow.Readonly='no'");
			uf_Filter();
			return true;
		}
	}
}
