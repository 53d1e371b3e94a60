/*
 * Builds a stock report window with two radio groups. One group picks the view (detail, summary,
 * commodity summary or zero stock); the other picks a row filter applied in memory.
 * radio_CheckedChanged recognizes the texts of both groups: for a view it swaps the DataWindow
 * object and rebuilds is_sql, and for a filter it sets is_Filter and filters rows in place.
 * GetQueryResult reapplies is_Filter after each retrieval. The AddCondition overloads turn query
 * items into SQL fragments, and zero-stock mode tests commodity rows that have no cur_stock row.
 * The shared hc connection fetches store stock per code, which ModifyQueryResult merges into
 * summary results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Sybase.DataWindow;


using g;

namespace Jalmevik.Forest.Tiger {
	public class w_repo_acc_stock_costume : w_repo_acc_stock {
		/// <summary>
		/// Connection used only for store-stock lookups; it stays null until the background task in
		/// ue_initializtion or ModifyQueryResult opens it, whichever gets there first.
		/// </summary>
		private HttpConnection hc = null;
		public w_repo_acc_stock_costume() {
			DataWindowClearDate = "NO";
			// The name is wrapped in commas, so the menu list stays comma-delimited for matching
			// whole item names.
			is_MenuItems += ",m_mix_query,";
		}

		/// <summary>
		/// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal,
		/// e.g. a'b becomes a''b and a\b becomes a\\b; null is returned as is.
		/// </summary>
		private static string SqlEscape(string as_value) {
			if (as_value == null) return as_value;
			return as_value.Replace("\\", "\\\\").Replace("'", "''");
		}

		public override void SetFormLayout() {
			// Filter options for the second radio group; the option with asterisks is the one
			// whose day count is read from a text box in radio_CheckedChanged.
			string ls_fs = "全部,进货超过***天,正库存,负库存";
			base.SetFormLayout();
			// View group, preselected on the summary view; it is placed right of QuickBox and
			// centered vertically in panel1.
			GroupBox gb1 = CreateHRedioBox("明细,汇总,商品汇总,零库存","汇总",10,"");
			panel1.Controls.Add(gb1);
			gb1.Location = new System.Drawing.Point(QuickBox.Right + 20,(panel1.Height - gb1.Height) / 2);
			gb1.Text = "查询方式";

			if (SYS.corpid == "全部,进货超过***天,负库存") {
				ls_fs += ",已上架,未上架";
			}
			// The filter group is laid out to the right of the view group, so gb1 must be
			// positioned first for gb1.Right to be correct.
			GroupBox gb2 = CreateHRedioBox(ls_fs ,"全部",5,"gbox3");
			panel1.Controls.Add(gb2);
			gb2.Location = new System.Drawing.Point(gb1.Right + 20,(panel1.Height - gb2.Height) / 2);
			gb2.Text = "过滤";
		}

		public override void ue_initializtion() {
			// DSTable and the query window name are set before the base call so base
			// initialization sees them.
			DSTable = "cur_stock";
			is_query_window = "dw_repo_cur_stock_query";
			base.ue_initializtion();

			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_acc_stock_costume";

			// Exposes the stock quantity as a decimal column in the mixed query.
			MixQueryItem.Add(new xdic {{"ColumnName","cur_stock.amount"}, {"ColTitle","数量"}, {"Columntype","decimal"}}) ;

			// Opens hc off the UI thread, using the same connection logic as ModifyQueryResult.
			// With no CenterID it clones zg; otherwise it uses the configured server plus port
			// (default 7295), or the ZBSERVER setting. The database name is "db" plus the corp id.
			System.Threading.ThreadPool.QueueUserWorkItem(delegate (object obj) {
				string ls_Center = string.Empty, ls_Port = string.Empty, ls_Host = string.Empty;
				string lsErr = string.Empty;
				string sql = string.Empty;

				try {
					if (this.hc == null) {
						if (CenterID == string.Empty) {
							hc = zg.Clone() as HttpConnection;
							hc.Open();
						} else {
							ls_Center = opt.GetString(CenterID, "Server");
							if (ls_Center == string.Empty) {
								ls_Center = Program.GetSystemConfig("ZBSERVER", "message", "");
							} else {
								ls_Port = opt.GetString(CenterID, "Port", "7295");
								ls_Center = ls_Center + ":" + ls_Port;
							}
							// With no server configured, hc stays null, so ModifyQueryResult tries
							// to connect again on the next query.
							if (ls_Center == string.Empty)
								return;

							hc = new HttpConnection();
							hc.Database = "db" + SYS.corpid;
							hc.Connect(ls_Center);
						}

						// Issues a trivial query over the new connection right after connecting.
						sql = "select 1 from sys_organ";
						ls_Center = hc.GetString(sql);
					}
				} catch { }
			}, null);
		}
		public override List<xdic> CreateMenuList(string as_menu) {
			List<xdic> dics = null;
			dics = base.CreateMenuList(as_menu);
			// The title must equal the case label in RightMenuClicked, because the click handler
			// matches on the menu item's text.
			xdic dic = new xdic { { "name","m_updatetax" },{ "title","同步商品税率" } };
			dics.Add(dic);
			return dics;
		}

		public override string AddQuickCondition(string as_item,string as_value) {
			string ls_result = string.Empty;
			switch (as_item) {
				case "barcode":
					// Zero-stock rows have no cur_stock row to join, so the barcode here must
					// belong to the commodity's code or to one of its child codes. In the other
					// modes it must belong to the stock row's code or to one of its child codes.
					if (is_type == "零库存") {
						// The value is passed to like unchanged, so the user supplies any
						// wildcards; unlike the barcode case in AddCondition, no leading % is
						// added.
						ls_result = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity.code) \r\n" +
																"\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=commodity.code)) " ,
																	SqlEscape(as_value));
					} else {
						ls_result = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '{0}' and comm_barcode.code=cur_stock.code) \r\n" +
																"\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=cur_stock.code)) " ,
																	SqlEscape(as_value));
					}

					break;
				default:
					ls_result = base.AddQuickCondition(as_item,as_value);
					break;
			}
			return ls_result;
		}
		/// <summary>
		/// In zero-stock view, conditions are built against commodity. Organ conditions go inside
		/// the trailing not-exists subquery, so a commodity counts as zero stock when it has no
		/// cur_stock row in that organ. Other views use the base behavior.
		/// </summary>
		public override string AddCondition(xdic dic) {
			string as_filter = string.Empty;
			string ls_item = string.Empty;
			string ls_fld = string.Empty;
			string ls_sql = string.Empty;
			string ls_data = string.Empty;
			string ls_values = string.Empty;
			if(dic == null) return as_filter;
			if(dw_report.DataWindowObject != "dw_repo_stock_zero") return base.AddCondition(dic);

			ls_sql = " and not exists(select 1 from cur_stock where cur_stock.code=commodity.code ";
			foreach(var kv in dic) {
				// The "where" entry, empty keys, null and DBNull values are skipped, and so is any
				// value whose text is empty.
				if(kv.Key.ToLower() == "where" ) continue;
				if(kv.Key == string.Empty) continue;
				if(kv.Value == null || kv.Value is DBNull) continue;

				ls_fld = string.Empty;
				// Dates are formatted as yyyy-MM-dd HH:mm:ss so they compare as SQL datetime
				// literals.
				if(kv.Value is DateTime) ls_fld = ((DateTime)kv.Value).ToString("yyyy-MM-dd HH:mm:ss");
				else ls_fld = kv.Value.ToString();
				if(ls_fld == string.Empty) continue;

				switch(kv.Key.ToLower()) {
					case "organ":
						ls_sql += string.Format(" and (cur_stock.organ like '{0}%') ", SqlEscape(ls_fld));
						break;
					case "provider":
						// Provider is matched through provider_price rather than cur_stock, since
						// zero-stock rows have no stock row to carry a provider.
						as_filter += string.Format(" and exists(select 1 from provider_price where provider_price.provider like '{0}%' and provider_price.code=commodity.code) ", SqlEscape(ls_fld));
						break;
					case "jyfs":
						break;
					default:
						// Delegates to the single-item overload in this class, which can return an
						// empty string for items it ignores.
						ls_fld = AddCondition(kv.Key,ls_fld);
						if(ls_fld != string.Empty) as_filter += ls_fld;
						break;
				}
			}
			ls_sql += ") ";

			// Example: organ "01" alone gives " and not exists(select 1 from cur_stock where
			// cur_stock.code=commodity.code  and (cur_stock.organ like '01%') ) ".
			return as_filter + ls_sql;
		}
		public override string AddCondition(string ls_item,string ls_value) {
			DateTime ldt_busdate;
			string ls_filter = string.Empty;
			string ls_sql = string.Empty;
			// Full-width spaces are turned into ASCII spaces before trimming, so a value of only
			// full-width spaces counts as empty.
			ls_value = ls_value.Replace("　"," ").Trim();
			if(ls_item == string.Empty || ls_value == string.Empty) return ls_filter;

			switch(ls_item.ToLower()) {
				case "billid":
				case "id":
					// Bill number and id both filter by prefix on acceptid.
					ls_filter = string.Format(" and cur_stock.acceptid like '{0}%' ", SqlEscape(ls_value));
					break;
				case "organ":
					// Matches departments whose organ equals the value or appears inside it, e.g.
					// the value "01,02" matches departments of organ 01 and of organ 02.
					ls_filter = string.Format(" and cur_stock.depart in (select code from sys_depart where organ='{0}'  or '{0}' like concat('%',sys_depart.organ,'%')) ", SqlEscape(ls_value));
					break;
				case "provider":
					// A value with a comma is treated as a list. "P1,P2" becomes ',P1,P2,' like
					// '%,P1,%', which matches only whole entries.
					if (ls_value.StartsWith(",") || ls_value.IndexOf(",") > 0)
					{
						ls_filter = string.Format(" and '{1}' like concat('%,',cur_stock.{0},',%') ", ls_item, "," + SqlEscape(ls_value) + ",");
					}
					else
					{
						// A single value of 4 or more characters is matched as given; a shorter
						// one gets a trailing %, e.g. "P1" becomes 'P1%'.
						ls_filter = string.Format(" and cur_stock.{0} like '{1}' ", ls_item, SqlEscape(ls_value.Length >= 4 ? ls_value : ls_value + "%"));
					}

					break;
				case "jyfs":
				case "acctype":
				case "depart":
					ls_filter = string.Format(" and cur_stock.{0} like '{1}%' ",ls_item,SqlEscape(ls_value));
					break;
				case "validate1":
					// Rows with no validate date fall back to busdate plus the commodity's keepday
					// to get an expiry date.
					ls_filter = string.Format(" and (cur_stock.validate>='{0}' or (cur_stock.validate is null and date_add(cur_stock.busdate,interval commodity.keepday day)>='{0}')) ",SqlEscape(ls_value));
					break;
				case "validate2":
					// The end date is made inclusive by moving it one day later and comparing with
					// <. DateTime.Parse throws on text that is not a date.
					ldt_busdate = DateTime.Parse(ls_value);
					ldt_busdate = ldt_busdate.AddDays(1);
					ls_filter = string.Format(" and (cur_stock.validate<'{0}' or (cur_stock.validate is null and date_add(cur_stock.busdate,interval commodity.keepday day)<'{0}')) ",ldt_busdate.ToString("yyyy-MM-dd"));
					break;
				case "busdate1":
					ls_filter = string.Format(" and cur_stock.busdate>='{0}' ",SqlEscape(ls_value));
					break;
				case "busdate2":
					ldt_busdate = DateTime.Parse(ls_value);
					ldt_busdate = ldt_busdate.AddDays(1);
					ls_filter = string.Format(" and cur_stock.busdate<'{0}' ",ldt_busdate.ToString("yyyy-MM-dd"));
					break;
				case "startdate":
				// Start and end dates produce no condition here.
				case "enddate":
					break;
				case "barcode":
					// A leading % makes this a suffix match, so the trailing digits of a barcode
					// are enough; the code can be the stock code itself or one of its
					// commodity_chi child ids.
					ls_filter = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=cur_stock.code) \r\n"
														+ "\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=cur_stock.code)) ",SqlEscape(ls_value));
					break;
				case "mark":
					ls_filter = string.Format(" and cur_stock.code in (select code  from commodity where mark='{0}' )",SqlEscape(ls_value));
					break;
				case "frame":
					if (ls_value == "已上架" || ls_value == "未上架")
						ls_filter = string.Format(" and {0} exists(select 1 from frame_comm where frame_comm.code=cur_stock.code) " , ls_value== "未上架" ? " not " : "");
					else
						ls_filter = string.Format(" and exists(select 1 from frame_comm where frame_comm.frame='{0}' and frame_comm.code=cur_stock.code) ",SqlEscape(ls_value));
					break;
                case "size":
                    // The SQL substring is 1-based, so size compares characters 9–10 of the child
                    // code by prefix, and color compares characters 11–12.
                    ls_filter = string.Format(" and cur_stock.code in (select code from commodity_chi where substring(code,9,2) like '{0}%') ", SqlEscape(ls_value));
                    break;
                case "color":
                    ls_filter = string.Format(" and cur_stock.code in (select code from commodity_chi where substring(code,11,2) like '{0}%') ", SqlEscape(ls_value));
                    break;
                case "class":
                    ls_filter = string.Format(" and cur_stock.code in (select code from commodity where class like '{0}') ", SqlEscape(ls_value));
                    break;
                case "spfw":
                    // Only "特价商品" adds a condition: a pop_info row for the same code and
                    // department whose end date is today or later. Other values add nothing.
                    switch (ls_value)
                    {
                        case "特价商品":
                            ls_filter = string.Format(" and exists(select 1 from pop_info where pop_info.enddate>=date_format(now(),'%Y-%m-%d') and pop_info.code=cur_stock.code and pop_info.depart=cur_stock.depart) ");
                            break;
                    }
                    break;
				default:
					ls_filter = base.AddCondition(ls_item,ls_value);
					break;
			}
			return ls_filter;
		}

		public override bool GetQueryResult(IForestConnection zg1,object qs,string as_curentid = "") {
			bool ls_result = false;

			ls_result = base.GetQueryResult(zg1,qs,as_curentid);
			if(!ls_result) return false;

			// Rows are filtered in memory after each retrieval, and only in the detail views or
			// when the negative-stock filter is chosen; otherwise the fetched rows are left
			// unfiltered.
			if(is_Filter != string.Empty && (dw_report.DataWindowObject == "dw_repo_acc_stock_mx" || dw_report.DataWindowObject == "dw_repo_acc_stock_mx_costume" || is_fs == "负库存") ) {
				dw_report.SetRedrawOff();
				dw_report.SetFilter(is_Filter);
				dw_report.Filter();
				dw_report.SetRedrawOn();
			}

			return ls_result;
		}

		/// <summary>
		/// Finds the radio button named by the text box's Tag and, only if it is checked, reruns
		/// its handler; the first radio button with that name ends the loop either way.
		/// </summary>
		public override void RadioTextBox_TextChanged(object sender,EventArgs e) {
			string ls_radio = string.Empty;
			TextBox tb = sender as TextBox;

			foreach(Control c in tb.Parent.Controls) {
				if(!(c is RadioButton)) continue;
				if(c.Name != tb.Tag.ToString()) continue;
				if(!((RadioButton)c).Checked) return;

				radio_CheckedChanged(c,null);
				return;
			}
		}

		public override void radio_CheckedChanged(object sender,EventArgs e) {
			string ls_det;
			int ll_row = 0;
			string ls_where = string.Empty;
			// Switching buttons fires for both the old and new button; only the newly checked one
			// is handled.
			if(!((RadioButton)sender).Checked) return;

			ls_det = ((RadioButton)sender).Text;
			// is_fs holds the last checked text from either group, so choosing a view replaces a
			// previous filter choice; GetQueryResult reads it.
			is_fs = ls_det;

			switch(ls_det) {
				case "明细":
					// If the plain detail object is already loaded it is kept; otherwise the
					// costume variant is loaded and is_sql is rebuilt with the corp id condition.
					if(dw_report.DataWindowObject != "dw_repo_acc_stock_mx") {
						dw_report.DataWindowObject = "dw_repo_acc_stock_mx_costume";
						is_sql = dw_report.Describe("DataWindow.Table.Select");
						is_sql = base_function.gf_add_where(is_sql," and cur_stock.corpid='" + SYS.corpid + "'");
						dw_report.Modify("datawindow.Readonly='yes'");
					}
					is_type = "明细";
					break;
				case "汇总":
					if(dw_report.DataWindowObject != "dw_repo_acc_stock") {
						dw_report.DataWindowObject = "dw_repo_acc_stock_costume";
						is_sql = dw_report.Describe("DataWindow.Table.Select");
						is_sql = base_function.gf_add_where(is_sql," and cur_stock.corpid='" + SYS.corpid + "'");
						dw_report.Modify("datawindow.Readonly='yes'");
					}
					is_type = "汇总";
					break;
				case "商品汇总":
					if(dw_report.DataWindowObject != "dw_repo_acc_stock_hz") {
						dw_report.DataWindowObject = "dw_repo_acc_stock_hz_costume";
						is_sql = dw_report.Describe("DataWindow.Table.Select");
						is_sql = base_function.gf_add_where(is_sql," and cur_stock.corpid='" + SYS.corpid + "'");
						dw_report.Modify("datawindow.Readonly='yes'");
					}
					is_type = "商品汇总";
					break;
				case "零库存":
					if(dw_report.DataWindowObject != "dw_repo_stock_zero") {
						// Zero-stock view does not rebuild is_sql; its conditions come from the
						// AddCondition and AddOperatorPurCondition overrides.
						dw_report.DataWindowObject = "dw_repo_stock_zero";
						dw_report.Modify("datawindow.Readonly='yes'");
					}
					is_type = "零库存";
					break;
				case "全部":
					// Clears both the stored filter and the live DataWindow filter, so the next
					// retrieval is also unfiltered.
					is_Filter = string.Empty;
					dw_report.SetRedrawOff();
					dw_report.SetFilter("");
					dw_report.Filter();
					dw_report.SetRedrawOn();
					return;

				case "System.Collections.Generic.List`1[System.Windows.Forms.TextBox]":
				case "进货超过**天":
				case "进货超过  天":
				case "进货超过　　天":
				case "进货超过　　　天":
					if ((((RadioButton)sender).Tag == null)) return;

					// The day count comes from the first TextBox in the button's Tag list, with
					// line breaks removed.
					string ls_day = (((RadioButton)sender).Tag as List<TextBox>)[0].Text.Trim().Replace("\r\n","");
					if (ls_day == string.Empty || !base_function.IsNumber(ls_day)) return;
					// The count is negated to go back in time: "30" keeps rows whose busdate is
					// more than 30 days before today.
					int ll_day = -int.Parse(ls_day);
					is_Filter = string.Format("busdate<date('{0}')",System.DateTime.Today.AddDays(ll_day).ToString("yyyy-MM-dd"));

					// The stored filter is applied now only in the detail views; in other views it
					// waits for the next retrieval through GetQueryResult.
					if(dw_report.DataWindowObject != "dw_repo_acc_stock_mx" && dw_report.DataWindowObject != "dw_repo_acc_stock_mx_costume") return;
					dw_report.SetRedrawOff();
					dw_report.SetFilter(is_Filter);
					dw_report.Filter();
					dw_report.SetRedrawOn();

					return;
				case "负库存":
					is_Filter = " amount<0 ";
					dw_report.SetRedrawOff();
					// Views without an amount column keep is_Filter but leave their rows
					// unfiltered.
					if(dw_report.DataWindowColumnExists("amount")) {
						dw_report.SetFilter(is_Filter);
						dw_report.Filter();
					}
					dw_report.SetRedrawOn();
					return;
				case "正库存":
					is_Filter = " amount>0 ";
					dw_report.SetRedrawOff();
					if(dw_report.DataWindowColumnExists("amount")) {
						dw_report.SetFilter(is_Filter);
						dw_report.Filter();
					}
					dw_report.SetRedrawOn();
					return;
				case "已上架":
				case "未上架":
					if(! dw_report.DataWindowColumnExists("frame")) return;

					// A frame counts as set only when it is neither null nor an empty string.
					string ls_filter = ls_det == "已上架" ? " (not isnull(frame) and frame<>'') " : " (isnull(frame) or frame='') ";
					dw_report.SetRedrawOff();
					dw_report.SetFilter(ls_filter);
					dw_report.Filter();
					dw_report.SetRedrawOn();
					return;
			}

			// Only view changes reach this point: the style is reset, child data is loaded, and
			// one empty row is inserted so the new layout shows before a query runs.
			SetControlStyle(dw_report,"NO");
			DataWindowChildLoadInfo("local");
			dw_report.InsertRow(0);
			dw_report.SetRedrawOff();

			dw_report.SetRedrawOn();
		}
		public override string GetQuickSearchCondition(string as_item,string as_data) {
			string as_condition = string.Empty;
			switch(as_item) {
				case "provider":
					// Only provider is handled, as an exact match; every other item gives no
					// condition.
					as_condition = string.Format(" and cur_stock.provider='{0}' ",SqlEscape(as_data));
					break;
			}
			return as_condition;
		}

		public override void ModifyDefaultQueryData(xdic qs) {
			base.ModifyDefaultQueryData(qs);
			// Drops the default date ranges so a stock query starts with no date limits.
			qs.Remove("busdate1");
			qs.Remove("busdate2");
			qs.Remove("validate1");
			qs.Remove("validate2");
		}

		public override void dw_report_DoubleClick(object sender,EventArgs e) {
			ObjectAtPointer opa = dw_report.ObjectUnderMouse;
			int li_row = opa.RowNumber;
			string as_obj = opa.Gob.Name;
			string ls_dw = string.Empty,ls_rpt_filter = string.Empty,ls_Method = "select",ls_Sql = string.Empty,ls_data = string.Empty,ls_info = string.Empty,ls_depart;
			string ls_code = string.Empty;
			DataStore lds_data = new DataStore();
			DateTime ldt_busdate = new DateTime(1990,1,1);

			if(li_row <= 0) return;
			if(li_row > dw_report.RowCount) return;
			if(as_obj == string.Empty) return;
			if(jquery == null) return;

			// A click on the DataWindow background falls back to the current column.
			if(as_obj.ToLower() == "datawindow") as_obj = dw_report.is_CurrentColumn;
			if(as_obj.ToLower() == "datawindow" || as_obj == string.Empty) return;
			if(!dw_report.DataWindowObjectExists(as_obj)) return;

			// Drill-down works only in the summary view, opening detail rows for the clicked code.
			switch(is_type) {
				case "汇总":
					ls_dw = "dw_repo_acc_stock_mx";
					ls_code = dw_report.IsItemNull(li_row,"code") ? string.Empty : dw_report.GetItemString(li_row,"code");
					break;
				default:
					return;
			}
			if(ls_code == string.Empty) return;
			ls_rpt_filter += string.Format(" and cur_stock.code='{0}' ",SqlEscape(ls_code));
			ls_depart = dw_report.IsItemNull(li_row,"depart") ? string.Empty : dw_report.GetItemString(li_row,"depart").Trim();
			// The department is matched as a prefix, so the detail rows include its
			// sub-departments.
			if(ls_depart != string.Empty) ls_rpt_filter += string.Format(" and cur_stock.depart like '{0}%' ",SqlEscape(ls_depart));

			u_infobox.setinfo("正在检索数据......");
			lds_data.LibraryList = is_LibraryList;

			// The method is always "select", so the detail object's own select plus the code and
			// department filter is sent through zg.
			switch(ls_Method) {
				case "proc":
					ls_data = zg.GetProcResult(ls_Sql);
					break;
				case "select":
					lds_data.DataWindowObject = ls_dw;
					ls_Sql = lds_data.Describe("DataWindow.Table.Select");
					ls_Sql = base_function.gf_add_where(ls_Sql,ls_rpt_filter);
					ls_data = zg.GetSQLResult(ls_Sql);
					break;
				default:
					u_infobox.setinfo("");
					break;
			}
			u_infobox.setinfo("");

			w_basic_showdetail w_showdetail = new w_basic_showdetail();
			w_showdetail.LibraryList = is_LibraryList;
			w_showdetail.DataWindowObject = ls_dw;
			w_showdetail.is_corpid = SYS.corpid;

			w_showdetail.as_data = ls_data;
			w_showdetail.as_info = ls_info;
			w_showdetail.Width = 850;
			w_showdetail.Height = 620;
			w_showdetail.ShowDialog();
		}

		public override string ModifyQueryResult(IForestConnection zg1, object obj) {
			string ls_result = string.Empty;
			string ls_key = string.Empty;
			bool lb_flag_update = false;
			List<xdic> data = null;
			string ls_code = string.Empty;
			string ls_Center = string.Empty, ls_Port = string.Empty;
			string lsSql = string.Empty;
			StringBuilder lsb = new StringBuilder();

			try {
				// Store stock is merged only into the summary and commodity-summary objects.
				if (dw_report.DataWindowObject == "dw_repo_acc_stock" || dw_report.DataWindowObject == "dw_repo_acc_stock_hz" || dw_report.DataWindowObject == "dw_repo_acc_stock_costume" || dw_report.DataWindowObject == "dw_repo_acc_stock_hz_costume") {
					dw_temp.SetRedrawOff();

					try {
						//设置门店库存
						if(hc == null) {
							if(CenterID == string.Empty) {
								hc = zg.Clone() as HttpConnection;
								hc.Open();
							} else {
								ls_Center = opt.GetString(CenterID,"Server");
								if(ls_Center == string.Empty) {
									ls_Center = Program.GetSystemConfig("ZBSERVER","message","");
								} else {
									ls_Port = opt.GetString(CenterID,"Port","7295");
									ls_Center = ls_Center + ":" + ls_Port;
								}
								if(ls_Center != string.Empty) {
									hc = new HttpConnection();
									hc.Database = "db" + SYS.corpid;
									hc.Connect(ls_Center);
								}
							}
						}
						if(hc != null && hc.IsConnected) {
							for(int li_row = 1;li_row <= dw_temp.RowCount;li_row++) {
								ls_code = dw_temp.IsItemNull(li_row,"code") ? string.Empty : dw_temp.GetItemString(li_row,"code");
								if(ls_code == string.Empty) continue;

								// Builds a quoted list such as 'A01','B02', with a trailing comma.
								lsb.Append("'").Append(SqlEscape(ls_code)).Append("',");
							}

							// The list is used only when at least 5 characters long; a single
							// one-character code gives 4 and is skipped. The added '' closes the
							// trailing comma.
							if(lsb.Length >= 5) {
								lsb.Append("''");
								lsSql = string.Format("select code,sum(amount) as store_amou from cur_stock where code in ({0}) and organ='{1}' group by code",lsb.ToString(),store_organ);
								data = hc.GetSQLJSon(lsSql) as List<xdic>;
							}
						}
					} catch { }

					ls_key = "code";
					if(data != null && data.Count > 0) {
						// The fetched code and store_amou pairs are passed to dw_temp, with code
						// as the key column.
						dw_temp.UpdateFromJson(data,ls_key,"store_amou","",1,999999);
						lb_flag_update = true;
					}

					if(lb_flag_update) {
						ls_result = dw_temp.Describe("DataWindow.Data");
						// The merged DataWindow text replaces obj, so the base method processes
						// the updated rows instead of the original result.
						obj = ls_result;
					}
				}

				ls_result = base.ModifyQueryResult(zg1,obj);
			} finally {
				// Redraw is switched back on even when the code above failed, and also when it was
				// never switched off.
				dw_temp.SetRedrawOn();
			}
			return ls_result;
		}
		public override string AddOperatorPurCondition(string as_sql,string as_operator) {
			string ls_result = string.Empty;
			string ls_filter = string.Empty;
			string ls_provider = string.Empty;
			List<xdic> operator_pur1 = null;

			if(dw_report.DataWindowObject != "dw_repo_stock_zero") {
				ls_result = base.AddOperatorPurCondition(as_sql,as_operator);
			} else {
				ls_result = as_sql;
				switch(DSTable.ToLower()) {
					case "cur_stock":
						// In zero-stock view, the operator's provider entries of type "供应商" with
						// state "禁用" are collected for exclusion.
						operator_pur1 = operator_pur?.FindAll(row => (row.GetString("type") == "供应商" && row.GetString("state") == "禁用"));
						break;
				}
				if(operator_pur1 != null && operator_pur1.Count > 0) {
					// Example: subapp ids P1 and P2 give " and commodity.provider not in
					// ('P1','P2') ".
					ls_provider = "'" + string.Join("','",operator_pur1.Select(row => SqlEscape(row.GetString("subapp_id")))) + "'";
					ls_filter += string.Format(" and commodity.provider not in ({0}) ",ls_provider);
				}
			}
			if(ls_filter != string.Empty) ls_result = base_function.gf_add_where(ls_result,ls_filter);
			return ls_result;
		}

		public override void RightMenuClicked(object sender,EventArgs e) {
			string ls_func = string.Empty, ls_Sql;
			string ls_Type = string.Empty, ls_Provider = string.Empty;
			string ls_code = string.Empty, ls_BarCode = string.Empty, ls_xh = string.Empty;
			string ls_id = string.Empty;
			string ls_data;
			if(sender is System.Windows.Forms.ToolStripMenuItem) {
				ToolStripMenuItem m_t = sender as ToolStripMenuItem;
				ls_func = m_t.Text;
			}
			switch(ls_func) {
				case "同步商品税率":
					// Only an explicit Yes continues; No is the default button, and Cancel also
					// aborts.
					if(MessageBox.Show("是否同步商品税率?","提示",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
					// Copies each commodity's income tax into its stock rows, touching only rows
					// where the two differ; it runs in one transaction through zg.
					ls_Sql = "update cur_stock inner join commodity on commodity.code=cur_stock.code set cur_stock.tax=commodity.incometax where cur_stock.tax<>commodity.incometax;";
					zg.ExecuteSQLTransaction(ls_Sql);
					MsgBox.Show("商品税率已同步！");
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
		}
	}
}
