/*
 * Reports on supplier contracts, with AddCondition mapping query-window fields onto contract,
 * contract_organ and provider columns. Values are trimmed after full-width spaces become ordinary
 * spaces, then quote- and backslash-escaped for this method's own clauses. Unhandled items go to
 * the base class with the unescaped value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_provider_price_cg: w_basic_zgreport
	{
		public w_repo_provider_price_cg()
		{

		}

		public override void ue_initializtion()
		{
			DSTable = "account";
			is_query_window = "dw_datum_contract_query";

			base.ue_initializtion ();

			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject="dw_repo_provider_price_cg";
			dw_report.Location = new Point(5, 7);
			dw_report.Height =dw_report.Height + 32;
		}

		//override 添加自定义查询窗口条件
		public override string AddCondition(string ls_item, string ls_value)
		{
			string lsRtn = string.Empty;
			string s = string.Empty;
			ls_value = ls_value.Replace("　", " ").Trim();

			if(ls_item==string.Empty || ls_value==string.Empty)
				return lsRtn;

			string ls_raw = ls_value;
			ls_value = ls_value.Replace("\\", "\\\\").Replace("'", "''");

			switch(ls_item.ToLower())
			{
			case "id":
				lsRtn=string.Format(" and contract.id like '{0}%' ",ls_value);
				break;
			case "organ":
				lsRtn=string.Format(" and contract_organ. organ like '{0}%' ",ls_value);
				break;
			case "provider":
				// A leading comma, or a comma after the first character, makes a provider list
				// matched as ",a,b," containing ",provider,"; otherwise the value is a prefix
				// match.
				if(ls_value.StartsWith(",") || ls_value.IndexOf(",")>0)
				{
					lsRtn=string.Format(" and '{1}' like concat('%,',contract.{0},',%') ",ls_item,","+ls_value+",");
				}else{
					lsRtn=string.Format(" and contract.{0} like '{1}%' ",ls_item,ls_value);
				}
				break;
			case "jyfs":
				lsRtn=string.Format(" and provider.{0} like '{1}%' ",ls_item,ls_value);
				break;
			case "depart":
				lsRtn=string.Format(" and contract.{0} like '{1}%' ",ls_item,ls_value);
				break;
			case "balance":
				lsRtn=string.Format(" and contract.balance  like '{0}%' ",ls_value);
				break;
			case "acctype":
				lsRtn=string.Format(" and provider.disc_type='{0}' ",ls_value);
				break;
			case "busdate1":
				lsRtn=string.Format(" and contract.busdate>='{0}' ",ls_value);
				break;
			case "busdate2":
				// Comparing below the day after busdate2 keeps every time on the chosen day.
				lsRtn=string.Format(" and contract.busdate<'{0}' ",DateTime.Parse(ls_value).AddDays(1).ToString("yyyy-MM-dd"));
				break;
			// startdate and enddate select contracts whose period overlaps the range: they end on
			// or after the start and start on or before the end.
			case "startdate":
				lsRtn=string.Format(" and contract.enddate>='{0}' ",ls_value);
				break;
			case "enddate":
				lsRtn=string.Format(" and contract.startdate<='{0}' ",ls_value);
				break;
			case "start_busdate":
				lsRtn=string.Format(" and contract.busdate>='{0}' ",ls_value);
				break;
			case "end_busdate":
				lsRtn=string.Format(" and contract.busdate<='{0}' ",ls_value);
				break;
			case "htstate":
				s=DateTime.Now.ToString("yyyy-MM-dd");

				// 未过期 keeps contracts ending today or later; any other value keeps those already
				// ended.
				if(ls_value=="未过期")
					lsRtn=string.Format(" and contract.enddate>='{0}' "
					,s);
				else
					lsRtn=string.Format(" and contract.enddate<'{0}' "
					,s);
				break;
			default:
				lsRtn=base.AddCondition(ls_item,ls_raw);
				break;
			}

			return lsRtn;
		}
	}
}
