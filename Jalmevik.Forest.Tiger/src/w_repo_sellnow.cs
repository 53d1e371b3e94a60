/*
 * Runs a live sales report with three radio-selected views: hourly sales (dw_sell_trans, or
 * dw_sell_trans_new when DisplayCover is YES), register monitoring (dw_sell_posid) and cashier
 * statistics (dw_sell_receid). radio_CheckedChanged and the refresh button swap dw_report's
 * DataWindow object and call ue_retrieve. For the hourly views, ue_retrieve builds hour totals in
 * memory from the current and history sales tables; for the other views it adds filters to the
 * object's own select. The date range lives in idt_startdate and idt_enddate, which AddCondition
 * and ModifyQueryData set and which ue_retrieve and AddOperatorPurCondition read; jquery keeps the
 * last query dictionary.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text.RegularExpressions;
	class w_repo_sellnow : w_basic_zgreport
	{
		public String is_sql = String.Empty;
		/// <summary>
		/// Formatting to a date and parsing it again drops the time, so the default range runs from
		/// today's midnight to 23:59:59.
		/// </summary>
		public DateTime idt_startdate = DateTime.Parse(DateTime.Today.ToString("yyyy-MM-dd"));
		public DateTime idt_enddate = DateTime.Parse(DateTime.Today.ToString("yyyy-MM-dd")+" 23:59:59");
		public w_repo_sellnow()
		{
			// Registers three window settings under this class in appconfig. Each option is a
			// display text and a stored value joined by a tab, and options are separated by
			// slashes. DisplayFS is read in ue_retrieve and DisplayCover in radio_CheckedChanged.
			var dic = new System.Collections.Generic.List<g.xdic> { new g.xdic { { "code", "DisplayFS" }, { "title", "显示数据" }, { "type", "listbox" }, { "value", "所有销售\t所有销售/收银销售\t收银销售/" }, { "default", "所有销售" }, { "tips", "是否显示批发销售数据" } } };
			dic.Add(new g.xdic { { "code", "DisplayCover" }, { "title", "显示来客数" }, { "type", "checkbox" }, { "text", "显示来客数" }, { "value", "显示来客数\tYES/显示来客数\tNO" }, { "default", "NO" }, { "tips", "" } });
			dic.Add(new g.xdic { { "code", "remark" }, { "title", "备注" }, { "type", "text" }, { "value", "" }, { "default", "" } });
			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = dic;

		}
		private static string SqlText(object value)
		{
			return Convert.ToString(value).Replace("\\", "\\\\").Replace("'", "''");
		}
		public override void SetFormLayout()
		{
			base.SetFormLayout();

			// radio_CheckedChanged switches on these same three captions through each button's
			// Tag.
			var group = CreateHRedioBox("时段销售,收银台监控,收银员统计", "时段销售");
			panel1.Controls.Add(group);

			QuickBox.Visible = false;
			label1.Visible = false;
			group.Location = new System.Drawing.Point(6, (panel1.Height - group.Height) / 2);
			group.Text = "查询方式";
			// RightMenuClicked matches this caption to run a refresh.
			var btnX = CreateButton("数据刷新");
			panel1.Controls.Add(btnX);
	
			btnX.Location = new System.Drawing.Point(group.Right + 12, group.Top + (group.Height - btnX.Height) / 2 + 4);
			
		}
		public override void ue_initializtion()
		{
			DSTable = "sell_waste_day";
			is_query_window = "dw_repo_sellnow_query";
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			// The hourly view is the object shown when the window opens.
			dw_report.DataWindowObject ="dw_sell_trans";
			dw_report.SetRedrawOn();

			DataWindowClearDate = "NO";
		}

		/// <summary>
		/// Translates one query field into a WHERE fragment. The date cases also record the range
		/// in idt_startdate and idt_enddate for later queries.
		/// </summary>
		public override String AddCondition(String ls_item, String ls_value)
		{
			String ls_sql = String.Empty;
			switch (ls_item)
			{
				case "startdate":
				case "busdate1":
					ls_sql = String.Format(" and sell_waste_day.selldate>='{0}' ", ls_value);
					idt_startdate = DateTime.Parse(ls_value);
					break;
				case "enddate":
				case "busdate2":
					// The end date becomes an exclusive bound at the next midnight, so the whole
					// end day is included; idt_enddate is set to that same next midnight.
					ls_sql = String.Format(" and sell_waste_day.selldate<'{0}' ", DateTime.Parse(ls_value).AddDays(1).ToString("yyyy-MM-dd"));
					idt_enddate = DateTime.Parse(ls_value).AddDays(1);
					break;
				case "organ":
					// Organ and department codes are matched as prefixes by appending %.
					ls_sql = String.Format(" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", SqlText(ls_value));
					break;
				case "depart":
					ls_sql = String.Format(" and sell_waste_day.depart like '{0}%' ", SqlText(ls_value));
					break;
				default:
					ls_sql = base.AddCondition(ls_item, ls_value);
					break;
			}
			return ls_sql;
		}
		/// <summary>
		/// Rejects ranges longer than 30 days, except for dw_sell_trans. For example, the 1st to
		/// the 31st gives 30 days and passes, while the 1st to the 32nd day gives 31 and fails.
		/// </summary>
		public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
		{
			g.xdic dic = qs as g.xdic;
			String ls_begin_date = String.Empty;
			String ls_end_date = String.Empty;
			ls_begin_date = dic.GetString("busdate1");
			ls_end_date = dic.GetString("busdate2");
			int days = 0;
			DateTime bedate = Convert.ToDateTime(ls_begin_date);
			DateTime endate = Convert.ToDateTime(ls_end_date);
			days = (endate - bedate).Days;
			if (days > 30 && dw_report.DataWindowObject!="dw_sell_trans")
			{
				System.Windows.Forms.MessageBox.Show("查询期间不能超过30天！");
				return false;
			}
			
			// The hourly views keep the query in jquery and retrieve locally through ue_retrieve;
			// the other views go through the base retrieval.
			if (dw_report.DataWindowObject == "dw_sell_trans" || dw_report.DataWindowObject == "dw_sell_trans_new")
			{
				jquery = qs as g.xdic;
				ue_retrieve();

			}
			else
			{
				return base.GetQueryResult(zg1, qs, as_curentid);
			}
			return true;
		}
		/// <summary>
		/// Fills dw_report for the current DataWindow object, then sets the captions and the rate
		/// column. It builds tab-separated text either from in-memory hourly totals or from the
		/// filtered object select, and passes that text through dw_temp and ModifyQueryResult.
		/// </summary>
		public void ue_retrieve()
		{
			int li_count = 0;
			string sql = string.Empty;
			string ls_query_data = string.Empty;
			string query = string.Empty;
			string ls_return = string.Empty;
			string ls_value = string.Empty;
			int li_days = 50;
			List<g.xdic> list_qs = new List<g.xdic>();
			// With no query saved yet, it uses today's range and % for every code filter.
			if (jquery == null)
				jquery = new g.xdic { 
			        { "corpid", SYS.corpid }, 
			        { "startdate", DateTime.Today}, 
			        { "enddate", DateTime.Today},
			        { "organ", "%"}, 
			        { "depart", "%"}, 
			        { "provider", "%"}, 
			        { "sort", "%"} };

			// An object with no name has nothing to retrieve.
			if (dw_report.DataWindowObject == string.Empty)
			{
				return;
			}
			query = GenerateSQlQuery(jquery, sql);
			// Retries the whole retrieval when a DataWindow is not yet created, pausing 200 ms
			// after each failure, and gives up after the sixth failed attempt.
			while (true)
			{
				try
				{

					dw_report.is_sql = dw_report.Describe("DataWindow.Table.Select");
					string where = string.Empty;
					if (dw_report.DataWindowObject == "dw_sell_trans" || dw_report.DataWindowObject == "dw_sell_trans_new")
					{

						// Skeleton rows, one per numeric code in class HH, keyed by hour code with
						// empty totals. The aggregation loop below fills them.
						sql = @"select 
									code_list.code as hour,
									null as sum_sell,
									null as sell_trans,
									0.0000 as rate,
									convert( code_list.code,int) as sort,
									null as sum_amou,
									null as cover,
									code,
									name
								from code_sys code_list 
								where code_list.corpid='jalmevik'
									and code_list.class='HH'
									and code_list.code not like '%[^0-9]%'
								group by code_list.code
								order by sort,hour";
						list_qs = zg.GetSQLJSon(sql) as System.Collections.Generic.List<g.xdic>;

						// li_days is fixed at 50. So dw_sell_trans always groups sales by hour and
						// counts distinct day/register/cashier/receipt combinations as comers.
						// dw_sell_trans_new groups per receipt instead, placing each receipt at
						// the hour of its earliest line and counting it as one comer.
						if (dw_report.DataWindowObject == "dw_sell_trans" && li_days >= 30)
						{
							//按时间格式查询数据
							sql = @"select 
									null as busdate,
									date_format(s1.selldate,'%H') as hour,
									null as posid,
									null as receid,
									null as receipt,
									sum(s1.amount) as amount, 
									sum(s1.sum_sell) as sum_sell,
									count(distinct concat(date_format(s1.selldate,'%Y-%m-%d'),s1.posid,s1.receid,s1.receipt)) as comer
								from sell_waste_day s1 force index (selldate) inner join commodity on commodity.code=s1.code
								where s1.type in ('单品销售','退货')
								group by
									date_format(s1.selldate,'%H')";

						}
						else
						{
							//按时间格式查询数据
							sql = @"select 
									date_format(s1.selldate,'%Y-%m-%d') as busdate,
									date_format(min(s1.selldate),'%H') as hour,
									s1.posid,
									s1.receid,
									s1.receipt,
									sum(s1.amount) as amount, 
									sum(s1.sum_sell) as sum_sell,
									1 as comer
								from sell_waste_day s1 force index (selldate) inner join commodity on commodity.code=s1.code
								where s1.type in ('单品销售','退货')
								group by
									date_format(s1.selldate,'%Y-%m-%d'),
									s1.posid,
									s1.receid,
									s1.receipt";
						}

						// Lets queries that use busdate1/busdate2 keys drive the same date
						// filters.
						if (!jquery.ContainsKey("startdate")) jquery["startdate"] = jquery["busdate1"];
						if (!jquery.ContainsKey("enddate")) jquery["enddate"] = jquery["busdate2"];

						where = string.Empty;
						foreach (var q in jquery)
						{
							// Null or empty values add no condition, so unset filters match
							// everything.
							if (q.Value == null) continue;
							if (q.Value.ToString() == string.Empty)
							{
								continue;
							}
							switch (q.Key)
							{
								case "startdate":
									where += string.Format(" and s1.selldate>='{0}' ", jquery.GetDateTime("startdate").ToString("yyyy-MM-dd"));
									
									break;
								case "enddate":
									where += string.Format(" and s1.selldate<='{0}' ", jquery.GetDateTime("enddate").ToString("yyyy-MM-dd 23:59:59"));
									break;
								case "organ":
									where += string.Format(" and s1.depart in (select code from sys_depart where sys_depart.organ like '{0}') ", SqlText(q.Value));
									break;
								case "depart":
									where += string.Format(" and s1.depart like '{0}' ", SqlText(q.Value));
									break;
								case "provider":
									where += string.Format(" and commodity.provider like '{0}' ", SqlText(q.Value));
									break;
								case "sort":
									where += string.Format(" and commodity.sort like '{0}%' ", SqlText(q.Value));
									break;
								default:
									break;

							}
						}
						sql = base_function.gf_add_where(sql, where);
						// Excludes departments that the operator's permission rows mark as
						// disabled; their subapp_id values are escaped and quoted into an IN list.
						var ls_depart = operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
						if (ls_depart != null && ls_depart.Count > 0)
						{
							string ls_part = "'" + string.Join("','", ls_depart.Select(row => SqlText(row.GetString("subapp_id")))) + "'";
							where = string.Format(" and s1.depart not in ({0}) ", ls_part);
							sql = base_function.gf_add_where(sql, where);
						}
						// Wrapping either query shape in a per-hour sum gives one row per hour.
						sql = @"select 
									hour as hour,
									sum(amount) as amount,
									sum(sum_sell) as sum_sell,
									sum(comer) as comer 
								from (" + sql + ") as t1 group by hour";
						var list3 = zg.GetSQLJSon(sql) as List<g.xdic>;
						//历史数据
						sql = sql.Replace("from sell_waste_day s1", "from sell_waste_all s1");
						var list4 = zg.GetSQLJSon(sql) as List<g.xdic>;
						list3.AddRange(list4);

						//聚合数据
						decimal amount = 0.00m;
						decimal sum_sell = 0.00m;
						int comer = 0;
						foreach (var d in list_qs)
						{
							// Sums each skeleton hour's matching rows. For example, hour 09 with
							// rows of amount 10 and 5 gets 15. Hours with no comers keep their
							// empty totals.
							amount = list3.Sum(row => (row.GetString("hour") == d.GetString("code")) ? row.GetDecimal("amount") : 0.00m);
							sum_sell = list3.Sum(row => (row.GetString("hour") == d.GetString("code")) ? row.GetDecimal("sum_sell") : 0.00m);
							comer = list3.Sum(row => (row.GetString("hour") == d.GetString("code")) ? row.GetInt32("comer") : 0);
							if (comer == 0) continue;
							d["sum_sell"] = sum_sell;
							d["sell_trans"] = comer;
							d["sum_amou"] = amount;
							d["amount"] = amount;
							d["cover"] = comer;
						}

						// Sorts by hour modulo 12 for dw_sell_trans, so hours 09 and 21 (both 9)
						// sit together, and then by code; for other objects modulo 1 is always 0,
						// so the order is by code alone. Outside dw_sell_trans, rows below hour 26
						// with zero amount and zero sales are dropped unless cover is nonzero.
						var rows = System.Linq.Enumerable.Where(
							System.Linq.Enumerable.ThenBy(
									System.Linq.Enumerable.OrderBy(
										list_qs, row => row.GetInt32("hour") % (dw_report.DataWindowObject == "dw_sell_trans" ? 12 : 1)),
									row =>row.GetString("code")),
						row => !(row.GetInt32("hour") < 26 && dw_report.DataWindowObject != "dw_sell_trans" && row.GetDecimal("amount") == 0 && row.GetDecimal("sum_sell") == 0)
						|| row.GetDecimal("cover") != 0);

						// Serializes the rows as tab-separated text for ImportString.
						ls_value = ForestJson.to_result(rows.ToArray(), "ALL", "\t");
					}
					else
					{
						// Other views restrict the object's own select to the current corpid, then
						// add the idt date range and prefix filters on department, organ, provider
						// and sort.
						if (dw_report.is_sql != string.Empty)
							dw_report.is_sql = base_function.gf_add_where(dw_report.is_sql, " and " + base_function.gf_get_sqltable(dw_report.is_sql) + ".corpid='" + SYS.corpid + "'");
						is_sql = dw_report.is_sql;
						where = String.Format(" and sell_waste_day.selldate>='{0}' and sell_waste_day.selldate<'{1}'", idt_startdate.ToString("yyyy-MM-dd HH:mm:ss"), idt_enddate.ToString("yyyy-MM-dd HH:mm:ss"));
						where += String.Format(" and sell_waste_day.depart in(select code from sys_depart where code like '{0}%' and organ like '{1}%')", SqlText(jquery.GetString("depart")), SqlText(jquery.GetString("organ")));
						where += String.Format(" and sell_waste_day.code in(select code from commodity where provider like '{0}%' and sort like '{1}%')", SqlText(jquery.GetString("provider")), SqlText(jquery.GetString("sort")));
						// When DisplayFS stores the cashier-sales option, rows from register
						// SYSTEM whose receipt contains KX are excluded.
						if (GetWindowConfig("DisplayFS", "message", "") == "收银销售")
							where += " and not (sell_waste_day.posid='SYSTEM' and sell_waste_day.receipt like '%KX%')";
						dw_report.SetRedrawOn();
						IForestConnection zg_connect = null;
						ConnectToServer(ref zg_connect, "");

						sql = is_sql;
						if (where.ToLower().Trim().StartsWith("select"))
							sql = where;
						else
							sql = base_function.gf_add_where(sql, where);
						// May switch to the history table and adds the department exclusion.
						sql = AddOperatorPurCondition(sql, op_code);
						ls_value = zg.GetSQLResult(sql);
					}

					ls_return = ls_value;
					// dw_temp copies dw_main's object, or its syntax when dw_main has no object
					// name, so the result is imported with dw_main's layout.
					dw_temp.LibraryList = dw_main.LibraryList;
					if (dw_main.DataWindowObject == string.Empty)
					{
						ls_query_data = dw_main.Describe("DataWindow.Syntax");
						dw_temp.Create(ls_query_data);
					}
					else
					{
						dw_temp.DataWindowObject = dw_main.DataWindowObject;
					}
					dw_temp.Reset();
					// Text of two characters or fewer is not imported.
					if (ls_return.Length > 2)
					{
						dw_temp.ImportString(ls_return, Sybase.DataWindow.FileSaveAsType.Tab);
					}
					dw_temp.ResetUpdateStatus();
					// A result of "." is passed to ModifyQueryResult as null.
					if (ls_return == ".")
					{
						ls_return = ModifyQueryResult(zg, null);
					}
					else
					{
						ls_return = ModifyQueryResult(zg, ls_return);
					}
					// Replaces dw_report's rows only when the final text is longer than five
					// characters; shorter results leave the current rows in place.
					if (ls_return.Length > 5)
					{
						dw_report.Reset();
						dw_report.ImportString(ls_return, Sybase.DataWindow.FileSaveAsType.Tab);
					}

					if (dw_report.DataWindowObjectExists("rate"))
					{
						// The rate is each row's sum_sell divided by the compute_1 total read from
						// row 1; for example, a total of 200 and a row of 50 give 0.25. A total of
						// zero or less skips the loop, which avoids dividing by zero.
						decimal sum_all = dw_report.GetItemDecimal(1, "compute_1");
						for (int i = 1; i <= dw_report.RowCount; i++)
						{
							if (sum_all <= 0)
							{
								break;
							}
							decimal sell = dw_report.IsItemNull(i, "sum_sell") ? 0 : dw_report.GetItemDecimal(i, "sum_sell");
							dw_report.SetItemDecimal(i, "rate", sell / sum_all);
						}
					}
					if (dw_report.DataWindowObjectExists("t_date"))
					{
						try
						{
							dw_report.Modify(string.Format("t_date.text='{0}'", idt_startdate.ToString("yyyy-MM-dd")));
						}
						catch
						{
						}
					}
					try
					{
						// The caption defaults to the whole-store text. A matched organ shows as
						// [code]name unless its name already starts with [, e.g. code 01 and name
						// Main give [01]Main.
						ls_value = "全场销售";
						if (jquery.GetString("organ") != string.Empty)
						{
							var organ = SYS.__sys_organ.FirstOrDefault(row => row.GetString("code") == jquery.GetString("organ"));
							if (organ != null)
							{
								ls_value = organ.GetString("name").StartsWith("[") ? organ.GetString("name") : "[" + organ?.GetString("code") + "]" + organ.GetString("name");
							}
						}
						dw_report.Modify("t_depart.text='" + ls_value + "'");
					}
					catch (Exception e)
					{
						Console.WriteLine(e.Message);
					}
					dw_report.SetRedrawOn();
				}
				catch (Sybase.DataWindow.DataWindowNotCreatedException)
				{
					System.Threading.Thread.Sleep(200);
					li_count++;
					if (li_count > 5) return;
					continue;
				}
				return;
			}
		}
		/// <summary>
		/// The refresh button calls radio_CheckedChanged with the form as sender; that sender is
		/// not a RadioButton, so the tag stays empty and the default branch re-retrieves the
		/// current object.
		/// </summary>
		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_menus = string.Empty;
			string ls_value = string.Empty;
			System.Windows.Forms.Button group = null;
			if (sender is System.Windows.Forms.Button)
			{
				group = sender as System.Windows.Forms.Button;
				ls_menus = (sender as System.Windows.Forms.Button).Text;
			}
			switch (ls_menus)
			{
				case "数据刷新":
					radio_CheckedChanged(this, null);
					break;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}

		/// <summary>
		/// Switches dw_report to the object for the selected view and retrieves it.
		/// </summary>
		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
			string tag = string.Empty;
			string dw = dw_report.DataWindowObject;
			if (sender is System.Windows.Forms.RadioButton)
			{
				// Changing the selection raises the event for the button being unchecked too; that
				// call is ignored so the view retrieves only once.
				if (!(sender as System.Windows.Forms.RadioButton).Checked)
					return;
				tag = (sender as System.Windows.Forms.RadioButton).Tag.ToString();
			}
			dw_report.SetRedrawOff();
			switch (tag)
			{
				case "时段销售":
					dw_report.DataWindowObject = "dw_sell_trans";
					if (GetWindowConfig("w_repo_sellnow", "DisplayCover", "message", "").ToUpper()=="YES")
						dw_report.DataWindowObject = "dw_sell_trans_new";
					ue_retrieve();
					break;
				case "收银台监控":
					dw_report.DataWindowObject = "dw_sell_posid";
					ue_retrieve();
					break;
				case "收银员统计":
					dw_report.DataWindowObject = "dw_sell_receid";
					ue_retrieve();
					break;
				default:
					ue_retrieve();
					break;
			}
			// Child DataWindow info is reloaded only when the object actually changed.
			if (dw_report.DataWindowObject != dw)
				DataWindowChildLoadInfo("local");
			dw_report.SetRedrawOn();
		}
		/// <summary>
		/// For the hourly views, returns dw_report.is_sql with its fixed date literals and
		/// corporate id replaced by idt_startdate, idt_enddate and SYS.corpid; otherwise returns
		/// the base result.
		/// </summary>
		public override string GenerateSQlQuery(g.xdic dic, string ls_sql)
		{
			string ls_organ = string.Empty;
			ls_sql = base.GenerateSQlQuery(dic, ls_sql);
			if (dw_report.DataWindowObject == "dw_sell_trans" || dw_report.DataWindowObject == "dw_sell_trans_new")
			{
				ls_sql = dw_report.is_sql;
				ls_sql = ls_sql.Replace("2014-06-19", idt_startdate.ToString("yyyy-MM-dd"));
				ls_sql = ls_sql.Replace("2014-06-20", idt_enddate.ToString("yyyy-MM-dd"));
				ls_sql = ls_sql.Replace("500466", SYS.corpid);

			}
			return ls_sql;
		}

		/// <summary>
		/// After the base retrieval ends, writes the date range into t_date and recomputes the rate
		/// column with doubles. A null start shows as 2000-01-01 and a null end shows as today.
		/// </summary>
		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			bool l_result = base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
			if (dw_report.DataWindowObjectExists("t_date"))
			{
				String ls_value = string.Empty;
				if (jquery.ContainsKey("startdate") && jquery.ContainsKey("enddate"))
				{
					ls_value = (jquery["startdate"] == null ? "2000-01-01" : jquery.GetDateTime("startdate").ToString("yyyy-MM-dd")) +
						" -- " + (jquery["enddate"] == null ? DateTime.Today.ToString("yyyy-MM-dd") : jquery.GetDateTime("enddate").ToString("yyyy-MM-dd"));
				}
				else if (jquery.ContainsKey("busdate1") && jquery.ContainsKey("busdate2"))
				{
					ls_value = (jquery["busdate1"] == null ? "2000-01-01" : jquery.GetDateTime("busdate1").ToString("yyyy-MM-dd")) +
						" -- " + (jquery["busdate2"] == null ? DateTime.Today.ToString("yyyy-MM-dd") : jquery.GetDateTime("busdate2").ToString("yyyy-MM-dd"));
				}
				dw_report.Modify("t_date.text='" + ls_value + "'");
			}


			if (dw_report.DataWindowObjectExists("rate"))
			{
				double sum_all = dw_report.GetItemDouble(1, "compute_1");
				for (int i = 1; i <= dw_report.RowCount; i++)
				{
					if (sum_all <= 0)
					{
						break;
					}
					double sell = dw_report.IsItemNull(i, "sum_sell") ? 0 : dw_report.GetItemDouble(i, "sum_sell");
					dw_report.SetItemDouble(i, "rate", sell / sum_all);
				}
			}
			return l_result;
		}
		/// <summary>
		/// Counts rows in the current-day table within the idt range; a count starting with "0"
		/// rewrites the query to read sell_waste_all under the alias sell_waste_day, so the rest of
		/// the SQL still resolves. The hourly views rewrite the join clause, and the other views
		/// rewrite the FROM clause.
		/// </summary>
		public override string AddOperatorPurCondition(string as_sql, string as_operator)
		{
			string where = string.Empty;
			string count = string.Empty;
			where = string.Format(@"select count(*) from sell_waste_day where selldate>='{0}' and selldate<'{1}' and type in ('单品销售','退货','更正','付款','找钱') and sum_sell<>0 ", idt_startdate.ToString("yyyy-MM-dd"), idt_enddate.ToString("yyyy-MM-dd HH:mm:ss"));
			count = zg.GetString(where);
			if (count.StartsWith("0"))
			{
				if (dw_report.DataWindowObject == "dw_sell_trans" || dw_report.DataWindowObject == "dw_sell_trans_new")
					as_sql = Regex.Replace(as_sql, "join sell_waste_day", "join sell_waste_all sell_waste_day", RegexOptions.IgnoreCase);
				else
					as_sql = Regex.Replace(as_sql, "from sell_waste_day", "from sell_waste_all sell_waste_day", RegexOptions.IgnoreCase);
			}
			where = string.Format(@" and sell_waste_day.depart not in (select subapp_id from operator_pur where operator_pur.appname='{0}' and operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='部门' and operator_pur.state='禁用') ",
	    Jalmevik.NoName.ModuleFileName, op_code, SYS.organ_code);
			// For the hourly views the extra condition is emptied and the ON clause is prefixed
			// with 1 = 1; the other views get the operator's disabled-department exclusion for
			// this module and organ.
			if (dw_report.DataWindowObject == "dw_sell_trans" || dw_report.DataWindowObject == "dw_sell_trans_new")
			{
				where = string.Empty;
				as_sql = Regex.Replace(as_sql, "on sell_waste_day.", "on 1 = 1 " + where + " and sell_waste_day.", RegexOptions.IgnoreCase);
			}
			else
			{
				where = string.Format(@" and sell_waste_day.depart not in (select subapp_id from operator_pur where operator_pur.appname='{0}' and operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='部门' and operator_pur.state='禁用') ",
	Jalmevik.NoName.ModuleFileName, op_code, SYS.organ_code);
			}
			as_sql = base_function.gf_add_where(as_sql, where);
			return as_sql;
		}
		/// <summary>
		/// Copies busdate1 and busdate2 into idt_startdate and idt_enddate. A null argument counts
		/// as empty, and the method returns true whatever the base call returned.
		/// </summary>
		public override bool ModifyQueryData(g.xdic obj = null)
		{
			string ls_sql = string.Empty;
			bool l_result = false;
			l_result = base.ModifyQueryData(obj);
			if (obj == null) obj = new g.xdic();
			if (obj.ContainsKey("busdate1"))
				idt_startdate = DateTime.Parse(obj["busdate1"].ToString());
			if (obj.ContainsKey("busdate2"))
				idt_enddate = DateTime.Parse(obj["busdate2"].ToString());
			return true;
		}

	}
}
