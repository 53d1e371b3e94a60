/*
 * Produces a sales account report that can be narrowed to items with a special sale or cost price.
 * Before the base class finishes a query result, special sale prices with their promotion periods
 * and special cost prices that overlap the queried dates are merged into the temporary grid by
 * item code. The chosen filter is kept in is_filter. It is applied when the option is toggled and
 * again after each retrieve. AddCondition turns query-window fields into SQL fragments on account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_acc_sale1: w_basic_zgreport
	{
		GroupBox gbox2 = null;
		/// <summary>
		/// Current grid filter; empty means unfiltered, and ue_retrieveend reapplies it after each
		/// retrieve when it is non-empty.
		/// </summary>
		string is_filter = string.Empty;
		public w_repo_acc_sale1()
		{

		}

		public override void ue_initializtion()
		{
			DSTable = "account";
			is_query_window = "dw_acc_sell_query";

			base.ue_initializtion ();

			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject="dw_repo_acc_sale1";
			dw_report.Location = new Point(5, 7);
			dw_report.Height =dw_report.Height + 32;
		}


		public override void SetFormLayout()
		{
			base.SetFormLayout();
			gbox2 = CreateHCheckBox("仅显示特价商品", "",  5, "");
			panel1.Controls.Add(gbox2);
			gbox2.Location = new Point(QuickBox.Right + 20,(panel1.Height - gbox2.Height ) / 2);
			gbox2.Text = "选项";
		}

		public override void chk1_CheckedChanged(object sender, EventArgs e)
		{
			System.Windows.Forms.CheckBox chk1 = null;
			if (sender is System.Windows.Forms.CheckBox) {
				chk1 = sender as System.Windows.Forms.CheckBox;

				// When checked, this keeps rows with a positive special sale or cost price; when
				// unchecked, it stores an empty filter, which clears filtering. A sender that is
				// not a check box just reapplies the stored filter.
				is_filter = chk1.Checked ? "((not isnull(spec_price)) and spec_price>0) or  ((not isnull(spec_costprice)) and spec_costprice>0) " : "";
			}

			dw_report.SetRedrawOff();
			dw_report.SetFilter(is_filter);
			dw_report.Filter();
			dw_report.SetRedrawOn();
		}

		public override string ModifyQueryResult(IForestConnection zg1, object obj)
		{
			string returnValue = string.Empty;
			string change_json = string.Empty;
			bool isChanged = false;
			List<xdic> rows = null;
			string organ_code = string.Empty;
			string depart = string.Empty;
			string code = string.Empty;
			string querySQL = string.Empty;
			string codes = string.Empty;
			string sqladdwhere = string.Empty;

			StringBuilder sbJson = new StringBuilder();

			DateTime sd = DateTime.Today;
			DateTime ed = DateTime.Today;

			try{
				dw_temp.SetRedrawOff();
				try
				{
					sd=jquery.GetDateTime("startdate");
					// An end date before the fixed cutoff is replaced by today.
					ed=jquery.GetDateTime("enddate")<new DateTime(2015,1,1)?DateTime.Today:jquery.GetDateTime("enddate");

					// Promotions of the user's organ qualify when their period overlaps the range,
					// that is, they end on or after the start and start on or before the end.
					querySQL=string.Format(@"select organ,depart,code,spec_price,agio,concat(date_format(startdate,'%Y-%m-%d'),' 至 ', date_format(enddate,'%Y-%m-%d')) as specinfo from pop_info 
								where enddate>='{0}' and startdate<='{1}' and organ='{2}' ",sd.ToString("yyyy-MM-dd"),ed.ToString("yyyy-MM-dd"),SYS.organ_code);

					sqladdwhere+=" and bill_type in ('商品特价促销') and enddate>=startdate";
					// Promotions starting after today sort first and already-started ones last,
					// latest start first within each group; the cost query below orders starts
					// ascending instead.
					querySQL+=sqladdwhere+" order by (case when pop_info.startdate<=date_format(now(),'%Y-%m-%d') then 99999 else 0 end) asc,pop_info.startdate desc ";
					rows = zg.GetSQLJSon(querySQL) as List<xdic>;

					change_json = "code";
					if (rows != null && rows.Count>0)
					{
						// Rows are matched to the temporary grid by code, and only spec_price and
						// specinfo are taken from them.
						dw_temp.UpdateFromJson(rows,change_json,"spec_price,specinfo");
						isChanged = true;
					}

					//成本价
					sqladdwhere = string.Empty;
					querySQL=string.Format(@"select organ,depart,code,spec_costprice from specicost_info where enddate>='{0}' and startdate<='{1}' and organ='{2}' ",sd.ToString("yyyy-MM-dd"),ed.ToString("yyyy-MM-dd"),SYS.organ_code);

					sqladdwhere+="  and enddate>=startdate";
					querySQL+=sqladdwhere+" order by (case when specicost_info.startdate<=date_format(now(),'%Y-%m-%d') then 99999 else 0 end) asc,specicost_info.startdate asc ";
					rows = zg.GetSQLJSon(querySQL) as List<xdic>;

					change_json = "code";
					if (rows != null && rows.Count>0)
					{
						dw_temp.UpdateFromJson(rows,change_json,"spec_costprice");
						isChanged = true;
					}
				}catch{}

				if (isChanged)
				{
					// Only after a merge is the outgoing data replaced by the temporary grid's
					// full data.
					change_json = dw_temp.Describe("DataWindow.Data");
					obj = change_json;
				}
				change_json = base.ModifyQueryResult(zg1,obj);
			}finally{
				dw_temp.SetRedrawOn();
			}

			return change_json;
		}


		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			bool returnValue = false;
			returnValue = base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
			if(!returnValue) return false;

			if (is_filter!= string.Empty) {
				dw_report.SetRedrawOff();
				dw_report.SetFilter(is_filter);
				dw_report.Filter();
				dw_report.SetRedrawOn();
			}
			return true;
		}

		private static string EscapeSqlText(string s)
		{
			// Doubles backslashes and single quotes for a quoted SQL literal: O'Neil becomes
			// O''Neil, and a\b becomes a\\b.
			return s.Replace("\\", "\\\\").Replace("'", "''");
		}

		//override 添加自定义查询窗口条件
		public override string AddCondition(string ls_item, string ls_value)
		{
			string lsRtn = string.Empty;

			if(ls_item==string.Empty || ls_value==string.Empty)
				return lsRtn;

			switch(ls_item)
			{
			case "startdate":
				lsRtn=string.Format(" and account.busdate>='{0}' ",ls_value);
				break;
			case "enddate":
				lsRtn=string.Format(" and account.busdate<='{0}' ",ls_value);
				break;
			case "moredate":
				// Removes the 日期: label and prefixes each day with a comma after a leading 0, so
				// "日期:5,12" gives "in (0,5,12)" and a value with no days still gives "in (0)".
				lsRtn=string.Format(" and day(account.busdate) in (0{0}) ",string.Concat(ls_value.Replace("日期:","").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => "," + d)));
				break;
			case "provider":
				// A value of four or more characters with a comma is a list: "1001,1002" becomes
				// ",1001,1002," and matches rows whose provider sits between commas in it. Shorter
				// values match as a prefix, and longer single values are the whole LIKE pattern.
				if(ls_value.Length>=4 && ls_value.Contains(","))
					lsRtn=string.Format(" and '{1}' like concat('%,',account.{0},',%')",ls_item,EscapeSqlText(","+ls_value+","));
				else
					lsRtn=string.Format(" and account.{0} like '{1}' ",ls_item,EscapeSqlText(ls_value.Length>=4?ls_value:ls_value+"%"));
				break;
			case "client":
			case "contractid":
				lsRtn=string.Format(" and account.{0} like '{1}' ",ls_item,EscapeSqlText(ls_value.Length>=4?ls_value:ls_value+"%"));
				break;
			case "organ":
			case "depart":
			case "jyfs":
				lsRtn=string.Format(" and account.{0} like '{1}%' ",ls_item,EscapeSqlText(ls_value));
				break;
			case "price_statu":
				// A negative status adds no condition; non-numeric input makes decimal.Parse
				// throw.
				lsRtn=decimal.Parse(ls_value)>=0?string.Format(" and account.price_statu={0} ",ls_value):string.Empty;
				break;
			case "acctype":
				lsRtn=string.Format(" and account.{0} like '{1}%' ",ls_item,EscapeSqlText(ls_value));
				break;
			case "tax":
				lsRtn=string.Format(" and account.{0}={1} ",ls_item,ls_value);
				break;
			case "frame":
				lsRtn=string.Format(" and exists(select 1 from framecomm_info where framecomm_info.frame='{1}' and framecomm_info.code=account.code and framecomm_info.startdate<=account.busdate and framecomm_info.enddate>=account.busdate) ",ls_item,EscapeSqlText(ls_value));
				break;
			case "mark":
				lsRtn=string.Format(" and account.code in (select code  from commodity where mark='{0}' )",EscapeSqlText(ls_value));
				break;
			case "derive":
				lsRtn=string.Format(" and account.provider in(select code from provider where derive like '{0}%') ",EscapeSqlText(ls_value));
				break;
			case "billtype":
				// Sale types map to bill id patterns checked at the third and fourth characters;
				// 前台销售 also takes empty bill ids, and an unlisted type adds no condition.
				if(ls_value=="前台销售"){
					lsRtn=" and (account.billid='' or account.billid like '__xt%') ";
				}else if(ls_value=="批发销售"){
					lsRtn=" and account.billid<>'' and (account.billid like '__kx%' or account.billid like '__pf%' or account.billid like '__ct%') ";
				}else if(ls_value=="批发配送"){
					lsRtn=" and account.billid<>'' and account.billid like '__pt%'";
				}else if(ls_value=="称码销售"){
					lsRtn=" and account.code in (select code from sh_tld)";
				}
				break;
			default:
				lsRtn=base.AddCondition(ls_item,ls_value);
				break;
			}

			return lsRtn;
		}
	}
}
