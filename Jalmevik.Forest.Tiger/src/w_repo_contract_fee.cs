/*
 * Builds SQL filter fragments for the contract fee report and a one-box quick search over
 * contracts. The report is bound to the contract_fee table, and its query form is
 * dw_datum_contract_query. AddCondition turns each query field into an " and ..." clause over
 * contract or contract_fee. Each value is quoted through SqlText, and keys it does not know are
 * passed to the base class. GetQuickQueryString runs a fixed series of count queries against the
 * connection, and the first lookup that finds rows decides the returned clause.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_contract_fee : w_basic_zgreport
	{
		public w_repo_contract_fee()
		{
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable = "contract_fee";
			is_query_window = "dw_datum_contract_query";
			dw_report.DataWindowObject = "dw_repo_contract_fee";
		}

		/// <summary>
		/// Doubles backslashes, then single quotes, so the value stays inside a quoted SQL literal;
		/// for example O'Neil becomes O''Neil.
		/// </summary>
		private static string SqlText(string value)
		{
			if (value == null) return value;
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}

		public override string AddCondition(string ls_item, string ls_value)
		{
			string condition = string.Empty;
			string value2 = string.Empty;
			// Ideographic full-width spaces become ASCII spaces before trimming, so a value made
			// only of such spaces counts as empty and adds no condition.
			ls_value = ls_value.Replace("　", " ").Trim();
			if ((ls_item == string.Empty) || (ls_value == string.Empty)) return condition;
			// Keys are lower-cased, so matching is case-insensitive.
			switch (ls_item.ToLower())
			{
				case "id":
					condition = string.Format(" and contract.id like '{0}%' ", SqlText(ls_value)); return condition;
				case "organ":
					condition = string.Format(" and contract_fee.organ like '%{0}%' ", SqlText(ls_value)); return condition;
				case "provider":
					// Any comma makes the value a list: "A1,B2" is wrapped to ",A1,B2," and is
					// matched by checking that it contains ",provider," for the row's own provider
					// code.
					if (ls_value.StartsWith(",") || ls_value.IndexOf(",") > 0)
						condition = string.Format(" and '{1}' like concat('%,',contract.{0},',%') ", ls_item, SqlText("," + ls_value + ","));
					else
						condition = string.Format(" and contract.{0} like '{1}%' ", ls_item, SqlText(ls_value));
					return condition;
				case "jyfs":
					condition = string.Format(" and contract.opstyle like '{0}%' ", SqlText(ls_value)); return condition;
				case "depart":
					condition = string.Format(" and contract.{0} like '{1}%' ", ls_item, SqlText(ls_value)); return condition;
				case "balance":
					condition = string.Format(" and contract.balance  like '{0}%' ", SqlText(ls_value)); return condition;
				case "acctype":
					condition = string.Format(" and contract.acctype='{0}' ", SqlText(ls_value)); return condition;
				case "busdate1":
					condition = string.Format(" and contract.busdate>='{0}' ", SqlText(ls_value)); return condition;
				case "busdate2":
					string ss = " and contract.busdate<'{0}' ";
					// DateTime.Parse throws on text that is not a date. Adding one day and testing
					// with a strict less-than keeps every time on the chosen end day.
					DateTime xl = DateTime.Parse(ls_value);
					xl = xl.AddDays(1);
					condition = string.Format(ss, xl.ToString("yyyy-MM-dd")); return condition;
				case "startdate":
					// The startdate and enddate keys cross over (the start bound tests enddate and
					// the end bound tests startdate), so a contract is kept when its term overlaps
					// the chosen range.
					condition = string.Format(" and contract.enddate>='{0}' ", SqlText(ls_value)); return condition;
				case "enddate":
					condition = string.Format(" and contract.startdate<='{0}' ", SqlText(ls_value)); return condition;
				case "start_busdate":
					condition = string.Format(" and contract.busdate>='{0}' ", SqlText(ls_value)); return condition;
				case "end_busdate":
					condition = string.Format(" and contract.busdate<='{0}' ", SqlText(ls_value)); return condition;
				case "htstate":
					if (ls_value == string.Empty) return null;
					DateTime dt = DateTime.Now;
					string rq = dt.ToString("yyyy-MM-dd");
					// The value 未过期 keeps contracts ending today or later. Any other value keeps
					// those that ended before today.
					if (ls_value == "未过期") condition = string.Format(" and contract.enddate>='{0}' ", rq);
					else condition = string.Format(" and contract.enddate<'{0}' ", rq);
					return condition;
				default:
					condition = base.AddCondition(ls_item, ls_value);
					return condition;
			}
		}

		public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			string ls_sql = string.Empty;
			string ls_value = string.Empty;
			// This clause matches no row, and it is returned when none of the lookups below find
			// anything.
			string condition = " and 1<>1 ";
			string ls_info = SqlText(as_info);

			ls_sql = string.Format("select count(*) from provider where code='{0}'", ls_info);
			ls_value = zg1.GetSQLResult(ls_sql);
			// A count is treated as a hit unless its text starts with "0". The order of checks is
			// exact provider code, exact contract id, then provider name.
			if (!ls_value.StartsWith("0"))
			{
				condition = string.Format(" and contract.provider='{0}' ", ls_info);
			}
			else
			{
				ls_sql = string.Format("select count(*) from contract where id='{0}'", ls_info);
				ls_value = zg1.GetSQLResult(ls_sql);
				if (!ls_value.StartsWith("0"))
				{
					condition = string.Format(" and contract.id='{0}' ", ls_info);
				}
				else
				{
					ls_sql = string.Format("select count(*) from provider where name like '%{0}%'", ls_info);
					ls_value = zg1.GetSQLResult(ls_sql);
					if (!ls_value.StartsWith("0"))
					{
						condition = string.Format(" and exists(select 1 from provider where provider.name like '%{0}%' and provider.code=contract.provider) ", ls_info);
					}
					else
					{
						ls_sql = string.Format("select count(*) from commodity where code='{0}' or main_barcode='{0}'", ls_info);
						ls_value = zg1.GetSQLResult(ls_sql);
						if (!ls_value.StartsWith("0"))
						{
							condition = string.Format(" and exists(select 1 from provider_price,commodity where commodity.code=provider_price.code and (commodity.code='{0}' or commodity.main_barcode='{0}') and provider_price.id=contract.id) ", ls_info);
						}
						else
						{
							// A barcode suffix search runs only for input of six or more
							// characters. A hit returns at once; otherwise the search falls
							// through to commodity names.
							if (as_info.Length >= 6)
							{
								ls_sql = string.Format("select count(*) from comm_barcode where barcode like '%{0}'", ls_info);
								ls_value = zg1.GetSQLResult(ls_sql);
								if (!ls_value.StartsWith("0"))
								{
									condition = string.Format(" and exists(select 1 from provider_price,comm_barcode where comm_barcode.code=provider_price.code and comm_barcode.barcode like '%{0}' and provider_price.id=contract.id) ", ls_info);
									return condition;
								}
							}
							ls_sql = string.Format("select count(*) from commodity where name like '%{0}%'", ls_info);
							ls_value = zg1.GetSQLResult(ls_sql);
							if (!ls_value.StartsWith("0"))
							{
								condition = string.Format(" and exists(select 1 from provider_price,commodity where commodity.name like '%{0}%' and provider_price.code=commodity.code and provider_price.id=contract.id) ", ls_info);
							}
							else
							{
								// Numeric input of two to five characters is first tried as a
								// provider code prefix.
								if (as_info.Length >= 2 && as_info.Length < 6 && base_function.IsNumber(as_info))
								{
									ls_sql = string.Format("select count(*) from provider where code like '{0}%'", ls_info);
									ls_value = zg1.GetSQLResult(ls_sql);
									if (!ls_value.StartsWith("0"))
									{
										condition = string.Format(" and exists(select 1 from provider where provider.code like '{0}%' and provider.code=contract.provider) ", ls_info);
										return condition;
									}
								}
								// The last fallback matches a commodity code prefix or a barcode
								// suffix through a left join to comm_barcode.
								ls_sql = string.Format(@"select count(*) from commodity left join comm_barcode on commodity.code=comm_barcode.code 
				where commodity.code like '{0}%' or comm_barcode.barcode like '%{0}'", ls_info);
								ls_value = zg1.GetSQLResult(ls_sql);
								if (!ls_value.StartsWith("0"))
								{
									condition = string.Format(" and exists(select 1 from provider_price left join comm_barcode on provider_price.code=comm_barcode.code  \r\n" +
									    "\t\t\t\t\twhere (provider_price.code like '{0}%' or comm_barcode.barcode like '%{0}') and provider_price.id=contract.id ) ", ls_info);
								}
							}
						}
					}
				}
			}
			return condition;
		}
	}
}
