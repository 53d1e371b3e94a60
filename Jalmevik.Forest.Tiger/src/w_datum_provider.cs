/*
 * Maintains supplier master data in a main grid (dw_1), with a per-store detail grid (dw_2), a
 * license grid (dw_3) and a list grid (dw_tree). The constructor registers window settings that
 * later steer query building. Searches are built from SQL fragments returned by
 * GetCommodityQueryString, AddCondition and AddOperatorPurCondition. The item-changed handlers
 * validate edits and fill detail rows with the supplier code, generated keys and ordering values
 * before calling ue_refresh. The right-click import reads text or Excel files, lets the user pick
 * rows, and loads them into dw_1.
 */
using System.Collections.Generic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Web;
using System;
using System.Drawing;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
	class w_datum_provider : w_basic_zgdatum
	{
		public w_datum_provider()
		{
			// This code is the key that SetMainDataWindow passes to Program.GetSystemConfig to
			// read the supplier code rule.
			is_bill_code = "07";
			// Each entry is built from alternating key/value pairs; HideOtherProvider stores YES
			// or NO, which is the value AddOperatorPurCondition compares against.
			List<g.xdic> lx_ApplicationConfig = new List<g.xdic>
			{
				new g.xdic(new object[] { "code", "HideOtherProvider", "title", "隐藏非本店供应商", "type", "checkbox", "text", "隐藏非本店供应商", "value", "隐藏非本店供应商\tYES/隐藏非本店供应商\tNO", "default", "NO", "tips", "勾选后,合同机构中不包括本门店的供应商将不显示!" }),
				new g.xdic(new object[] { "code", "OrganState", "title", "合同机构默认状态", "type", "listbox", "value", "合同门店状态为正常\t正常/合同门店状态为禁用\t禁用/", "default", "合同门店状态为正常", "tips", "自动生成合同时合同执行门店的默认状态" }),
				new g.xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }) 
				
			};
			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = lx_ApplicationConfig;
			(appconfig[ClassName] as g.xdic)["jyfs"] = "经销,代销";
		}

		#region ---初始化界面
		public override void ue_initializtion()
		{
			// The base runs first so the table and DataWindow assignments below replace its
			// defaults.
			base.ue_initializtion();
			DSTable = "provider";
			FathTable = "provider";
			DetailTable = "provider_item";
			is_query_window = "dw_datum_provider_query";
			dw_1.DataWindowObject = "dw_datum_provider";
			dw_2.DataWindowObject = "dw_datum_provider_item";
			dw_3.DataWindowObject = "dw_datum_provider_license";
			dw_tree.DataWindowObject = "dw_datum_provider_list";
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "organ";
			dw_2.is_Primary = "line_no";
			// is_FindStr matches rows whose line_no is still blank, meaning detail rows that
			// dw_2_ItemChanged has not keyed yet.
			dw_2.is_FindStr = "(isnull(line_no) or line_no='')";
			// Detail rows are tied to the main record through their provider column, which the
			// item-changed handlers fill from dw_1's code.
			dw_2.CorrelationKeyColumn = "provider";
			dw_3.is_LastColumn = "remark";
			dw_3.is_FirstColumn = "id_no";
			dw_3.is_Primary = "kd";
			dw_3.is_FindStr = "(isnull(id_no) or id_no='')";
			dw_3.CorrelationKeyColumn = "provider";
			dw_1.RightMenu = "复制,-,升序,降序,-,查找,导出,打印,Excel导出";
			dw_1.RightMoreMenu = "SQL高级检索,-,数据导入";
			dw_tree.RightMenu = "复制,选择,-,升序,降序,-,查找,导出,删除,打印,Excel导出";
			dw_tree.RightMoreMenu = "SQL高级检索&-&设置供应商属性";
		}

		public override List<g.xdic> CreateMenuList(string as_menu)
		{
			// The base list must be non-null, because the two supplier menu entries are appended
			// to it directly.
			List<g.xdic> lx_menu = null;
			lx_menu = base.CreateMenuList(as_menu);
			g.xdic item = new g.xdic(new object[] { "name", "m_provider_prop", "title", "设置供应商属性" });
			lx_menu.Add(item);
			item = new g.xdic(new object[] { "name", "m_setpicture", "title", "供应商证照及合同管理" });
			lx_menu.Add(item);
			return lx_menu;
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			// After the base layout, dw_2 is shown as a fixed 586x100 panel at (24,350) on top of
			// the other controls.
			dw_2.ScrollBars = DataWindowScrollBars.Both;
			dw_2.BorderStyle = DataWindowBorderStyle.Raised;
			dw_2.Visible = true;
			dw_2.BringToFront();
			dw_2.Width = 586;
			dw_2.Height = 100;
			dw_2.Location = new Point(24, 350);
		}

		public override void SetMainDataWindow()
		{
			base.SetMainDataWindow();
			string ls_provider_code_rule = string.Empty;
			ls_provider_code_rule = Program.GetSystemConfig(is_bill_code, "message", "");
			// The configured rule sets the code length only when it has 3 or 4 characters; a rule
			// "ABCD" gives 4, while a rule of length 2 or 6 keeps the previous ai_masklen.
			if (ls_provider_code_rule.Length > 2 && ls_provider_code_rule.Length < 5)
				ai_masklen = ls_provider_code_rule.Length;
			// The edit limit caps typed codes at ai_masklen, and dw_1_ItemChanged rejects shorter
			// ones, so accepted codes have exactly that length.
			dw_1.Modify("code.edit.limit=" + ai_masklen.ToString());
		}

		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			// The license grid is treated as a child detail only when both its library list and
			// its data object are set.
			if (dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty)
				dw_chi.Add(dw_3);
		}

		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			// Values containing either quote character are rejected in every column before any
			// column-specific check runs.
			if (e.Data.IndexOf("'") >= 0 || e.Data.IndexOf("\"") >= 0)
			{
				e.Action = ItemChangedAction.Reject;
				MsgBox.ShowError("输入的数据不允许包含双引号及单引号,请用其它符号代替!");
				return;
			}
			switch (e.ColumnName)
			{
				case "code":
					// With ai_masklen 4, entering "12" is rejected without a message, while "1234"
					// passes on to the base handler.
					if (e.Data.Trim().Length < ai_masklen)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
			}
			base.dw_1_ItemChanged(sender, e);
		}

		public override string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			string sql = string.Empty;
			string ls_return = string.Empty;
			string ls_cond = string.Empty;
			ab_choose = false;
			int i = 0;
			// Single quotes are doubled so that the value can be embedded in the SQL literals
			// below.
			as_info = as_info.Trim().Replace("'", "''");
			sql = string.Format("select count(*),max(code) from provider where code='{0}' ", as_info);
			ls_return = zg1.GetSQLResult(sql).Replace("\r\n", "").Replace("\n", "");
			// The result row is "count<TAB>max(code)", so a row starting with "1\t" means exactly
			// one supplier has that exact code, and the search narrows to it.
			if (ls_return.StartsWith("1\t"))
			{
				ls_cond = string.Format(" and provider.code='{0}'", as_info);
			}
			else
			{
				ls_cond = string.Format(" (name like '%{0}%' or code like '%{0}%')", as_info);
				sql = "select count(*) from provider where " + ls_cond;
				ls_return = zg1.GetSQLResult(sql).Replace("\r\n", "").Replace("\n", "");
				// Int32.Parse throws if the query result is not a plain number.
				i = Int32.Parse(ls_return);
				// A fuzzy match is returned only for 1 to 499 hits; zero hits or 500 and more give
				// an empty condition.
				if (i > 0 && i < 500)
				{
					ls_cond = " and " + ls_cond;
				}
				else
					return string.Empty;
			}
			return ls_cond;
		}

		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_sql = string.Empty;
			string ls_table = "provider";
			string ls_upvalue = string.Empty;
			// Full-width spaces become ASCII spaces before trimming, so an input made only of
			// spaces of either width counts as empty.
			ls_value = ls_value.Replace("　", " ").Trim().Replace("'", "''");
			if (ls_item == string.Empty || ls_value == string.Empty)
				return ls_sql;
			// Unknown items fall through with an empty string; code, operator, sort and the type
			// columns use prefix matches, while the rest use contains matches.
			switch (ls_item.ToLower())
			{
				case "code":
					ls_sql = string.Format(" and provider.code like '{0}%' ", ls_value);
					break;
				case "name":
					ls_sql = string.Format(" and provider.name like '%{0}%' ", ls_value);
					break;
				case "mobile":
					ls_sql = string.Format(" and (provider.phone like '%{0}%' or provider.handset like '%{0}%' or provider.fax like '%{0}%') ", ls_value);
					break;
				case "address":
					ls_sql = string.Format(" and provider.address like '%{0}%' ", ls_value);
					break;
				case "organ":
					// Only suppliers with a contract at a store matching the value and with
					// contract state 正常 qualify.
					ls_sql = string.Format(" and exists(select 1 from contract,contract_organ where contract.provider=provider.code  and contract_organ.id=contract.id and contract_organ.organ like '%{0}%' and contract_organ.state='正常') ", ls_value);
					break;
				case "depart":
					ls_sql = string.Format(" and exists(select 1 from provider_price,sell_data where provider_price.provider=provider.code and provider_price.code=sell_data.code and sell_data.depart like '%{0}%') ", ls_value);
					break;
				case "sort":
					ls_sql = string.Format(" and exists(select 1 from provider_price,commodity where provider_price.provider=provider.code and provider_price.code=commodity.code and commodity.sort like '{0}%') ", ls_value);
					break;
				case "busdate1":
				case "startdate":
					ls_sql = string.Format(" and {1}.busdate>='{0}' ", ls_value, ls_table);
					break;
				case "busdate2":
				case "enddate":
					// The upper bound is the next day with a strict less-than, so for end date D
					// any record timestamped during D is included; is_ShopWindow "no" selects
					// MariaDB date syntax, and any other value selects SYC.
					if (is_ShopWindow.ToLower() == "no")
						ls_upvalue = zg.DbDateAddString("MariaDB", "'" + ls_value + "'", "day", 1);
					else
						ls_upvalue = zg.DbDateAddString("SYC", "'" + ls_value + "'", "day", 1);
					ls_sql = string.Format(" and {0}.busdate<{1} ", ls_table, ls_upvalue);
					break;
				case "operator":
					ls_sql = string.Format(" and {1}.operator like '{0}%' ", ls_value, ls_table);
					break;
				case "recdate1":
					ls_sql = string.Format(" and {1}.recdate>='{0}' ", ls_value, ls_table);
					break;
				case "recdate2":
					if (is_ShopWindow.ToLower() == "no")
						ls_upvalue = zg.DbDateAddString("MariaDB", "'" + ls_value + "'", "day", 1);
					else
						ls_upvalue = zg.DbDateAddString("SYC", "'" + ls_value + "'", "day", 1);
					ls_sql = string.Format(" and {0}.recdate<{1} ", ls_table, ls_upvalue);
					break;
				case "ent_nature":
				case "disc_type":
					// The column name comes from the item itself, so these cases work only for
					// items that match a provider column.
					ls_sql = string.Format(" and provider.{0} like '{1}%' ", ls_item, ls_value);
					break;
				case "jyfs":
					ls_sql = string.Format(" and provider.{0} like '{1}%' ", ls_item, ls_value);
					break;
			}
			return ls_sql;
		}

		public override string AddOperatorPurCondition(string as_sql, string as_operator)
		{
			string ls_sql = string.Empty;
			string ls_cond = string.Empty;
			// The base condition is built first; the store filter is then merged into it with
			// gf_add_where.
			ls_sql = base.AddOperatorPurCondition(as_sql, as_operator);
			//当前单位ID不为空,在使用服务器数据源情况下隐藏不属于当前门店的供货单位
			if (CenterID != string.Empty && GetWindowConfig("HideOtherProvider", "message", "") == "YES")
			{
				// Suppliers with no contract row for the current store, or whose contract at the
				// current store is marked '禁用', are hidden.
				ls_cond = string.Format(" and exists(select 1 from contract_organ,contract where contract.provider=provider.code and contract_organ.id=contract.id and contract_organ.state<>'禁用' and contract_organ.organ='{0}') ", SYS.organ_code);
				ls_sql = base_function.gf_add_where(ls_sql, ls_cond);
			}
			return ls_sql;
		}

		public override bool ue_CheckData(int ai_state)
		{
			int li_row = 0;
			switch (ai_state)
			{
				case 1:
					// Rows with a code but no business mode block the save in state 1; the grid
					// scrolls to the first such row.
					li_row = dw_1.FindRow("(isnull(jyfs) or jyfs='') and (not isnull(code)) and code<>''", 1, dw_1.RowCount);
					if (li_row > 0)
					{
						MessageBox.Show("未正确设置供应商经营方式!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
						dw_1.ScrollToRow(li_row);
						return false;
					}
					break;
				default:
					// All other states are checked by the base only.
					return base.ue_CheckData(ai_state);
			}
			return true;
		}

		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_line_no = string.Empty;
			List<string> ls_similar = new List<string>();
			string ls_provider = string.Empty;
			string ls_kd = string.Empty;
			double ld_value = 0;
			int li_row = 0;
			// Detail edits are rejected while no main row is selected or while the selected
			// supplier has no code, since the provider key would be blank.
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");
			if (ls_provider == string.Empty)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			ls_line_no = dw_2.IsItemNull(e.RowNumber, "line_no") ? string.Empty : dw_2.GetItemString(e.RowNumber, "line_no");
			if (ls_line_no == string.Empty)
			{
				// A blank line_no becomes the largest existing value plus one, zero-padded: max
				// "007" gives "008", no rows give "001", and past 999 it grows to four digits;
				// Int32.Parse throws on a non-numeric maximum.
				ls_line_no = dw_2.GetColumnMaxvalue("line_no");
				if (ls_line_no == string.Empty)
				{
					ls_line_no = "001";
				}
				else
				{
					ls_line_no = (Int32.Parse(ls_line_no) + 1).ToString("000");
				}
				dw_2.SetItemString(e.RowNumber, "line_no", ls_line_no);
			}
			li_row = e.RowNumber;
			dw_2.SetItemString(li_row, "provider", ls_provider);
			if (dw_2.DataWindowColumnExists("corpid"))
				dw_2.SetItemString(li_row, "corpid", SYS.corpid);
			if (dw_2.DataWindowColumnExists("nd"))
			{
				ld_value = dw_2.IsItemNull(li_row, "nd") ? 0 : dw_2.GetItemDouble(li_row, "nd");
				// Missing or non-positive nd values default to the row number times 100, so row 3
				// gets 300.
				if (ld_value <= 0)
				{
					ld_value = li_row * 100;
					dw_2.SetItemDouble(li_row, "nd", ld_value);
				}
			}
			if (dw_2.DataWindowColumnExists("kd"))
			{
				ls_kd = dw_2.IsItemNull(li_row, "kd") ? string.Empty : dw_2.GetItemString(li_row, "kd");
				// Each row without a kd gets a fresh lower-case GUID as its key.
				if (ls_kd == string.Empty)
					dw_2.SetItemString(li_row, "kd", Guid.NewGuid().ToString().ToLower());
			}
			if (dw_2.DataWindowColumnExists("TICK"))
			{
				ld_value = dw_2.IsItemNull(li_row, "TICK") ? 0 : dw_2.GetItemDouble(li_row, "TICK");
				if (ld_value <= 0)
				{
					ld_value = li_row * 100;
					dw_2.SetItemDouble(li_row, "TICK", ld_value);
				}
			}
			ue_refresh();
		}

		public override void dw_3_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_line_no = string.Empty;
			List<string> ls_similar = new List<string>();
			string ls_provider = string.Empty;
			string ls_kd = string.Empty;
			string ls_find = string.Empty;
			double ld_value = 0;
			int li_row = 0;
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");
			if (ls_provider == string.Empty)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			li_row = e.RowNumber;
			// The provider, corpid and kd columns are filled before the duplicate check, so they
			// are set even when the edit is then rejected.
			dw_3.SetItemString(li_row, "provider", ls_provider);
			if (dw_3.DataWindowColumnExists("corpid"))
				dw_3.SetItemString(li_row, "corpid", SYS.corpid);
			if (dw_3.DataWindowColumnExists("kd"))
			{
				ls_kd = dw_3.IsItemNull(li_row, "kd") ? string.Empty : dw_3.GetItemString(li_row, "kd");
				if (ls_kd == string.Empty)
					dw_3.SetItemString(li_row, "kd", Guid.NewGuid().ToString().ToLower());
			}
			switch (e.ColumnName)
			{
				case "id_no":
					// The edited value is inserted into the find expression as it stands, with no
					// quote escaping.
					ls_find = "provider='" + ls_provider + "' and id_no='" + e.Data + "'";
					break;
				case "account":
					ls_find = "provider='" + ls_provider + "' and account='" + e.Data + "'";
					break;
			}
			if (ls_find != string.Empty && ls_find.Length > 5)
			{
				// Any row of the same supplier that already holds the entered id_no or account
				// rejects the edit.
				li_row = dw_3.FindRow(ls_find, 1, dw_3.RowCount);
				if (li_row > 0)
				{
					MessageBox.Show("证照名称或证照号码重复！", "错误");
					e.Action = ItemChangedAction.Reject;
					return;
				}
			}
			ue_refresh();
		}

		public override string GetDataSourceTable(string dwname)
		{
			string ls_ret = string.Empty;
			switch (dwname)
			{
				// The license grid maps to provider_license whether it is looked up by control
				// name or by data object name.
				case "dw_3":
				case "dw_datum_provider_license":
					ls_ret = "provider_license";
					break;
				default:
					ls_ret = base.GetDataSourceTable(dwname);
					break;
			}
			return ls_ret;
		}

		public override string GetDetailDataColumn(n_dwobject dwDetail)
		{
			string ls_ret = string.Empty;
			// Both detail grids link to the main record through provider; other grids use
			// is_keycolumn only if they have that column, and otherwise get an empty string.
			if (dwDetail.Name == "dw_2" || dwDetail.Name == "dw_3")
			{
				ls_ret = "provider";
			}
			else if (dwDetail.DataWindowColumnExists(is_keycolumn))
			{
				ls_ret = is_keycolumn;
			}
			return ls_ret;
		}

		public override string GetDataWindowDataColumn(n_dwobject mdc)
		{
			string ls_col = string.Empty;
			if (mdc.Name == "dw_2" || mdc.Name == "dw_3")
			{
				ls_col = "provider";
			}
			else
			{
				ls_col = base.GetDataWindowDataColumn(mdc);
			}
			return ls_col;
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_name = string.Empty;
			string ls_file = string.Empty;
			List<g.xdic> lx_list = null;
			g.xdic lx_provider = null;
			string ls_config_value = string.Empty;
			string ls_filter = string.Empty;
			g.xdic item;
			// The sender is either a menu name passed as a string or a clicked menu item whose
			// text is the name; anything else leaves the name empty and goes to the base.
			if (sender is string)
			{
				ls_name = (string)sender;
			}
			else if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem menu = (ToolStripMenuItem)sender;
				ls_name = menu.Text;
			}
			switch (ls_name)
			{
				case "数据导入":
					OpenFileDialog dialog = new OpenFileDialog();
					if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
					{
						dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
					}
					else
					{
						dialog.InitialDirectory = Program.CurrentDirectory;
					}
					ls_filter = "Excel文件)|*.xls;*.xlsx|文本文件(*.txt)|*.txt";
					dialog.Filter = ls_filter;
					if (dialog.ShowDialog(this) != DialogResult.OK) return;
					ls_file = dialog.FileName;
					if (ls_file == string.Empty) return;
					// The import does not check supplier codes for duplicates, so the user must
					// confirm before it continues.
					if (System.Windows.Forms.MessageBox.Show("数据导入,未验证厂商编号是否重复,请导入前认真核实!\r\n是否继续续入?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;
					// The chosen folder is remembered as the starting folder for the next import.
					Program.CurrentDirectory = base_function.GetFileInfo(ls_file).path;
					if (ls_file.ToLower().EndsWith(".txt"))
					{
						w_basic_data_import lw_ex = new w_basic_data_import();
						lw_ex.Tag = dw_1.config;
						// Data layout handling stays on unless the current option dataxy is
						// exactly "NO".
						lw_ex.ab_dataxy = ForestJson.GetItem(CurrentOption, "dataxy") == "NO" ? false : true;
						if (lw_ex.ShowDialog() != DialogResult.OK) return;
						if (lw_ex.Tag == null) return;
						ls_config_value = lw_ex.Tag.ToString();
						lx_list = this.ConvertTextToJson(ls_file, ls_config_value, 0);
					}
					else if (ls_file.ToLower().EndsWith(".xls") || ls_file.ToLower().EndsWith(".xlsx"))
					{
						lx_provider = this.GetProviderImportConfig();
						// The comma list names the accepted Excel column headings; files with
						// other extensions leave lx_list null and end the import.
						lx_list = this.ConvertExcelToJson(null, ls_file, lx_provider, "厂编,厂商编号,厂商编码,公司名称,经营方式,传真,地址,供应商编号,供应商名称");
					}
					if (lx_list == null || lx_list.Count <= 0) return;
					item = new g.xdic();
					item["dataobject"] = "dw_datum_provider_list";
					item["list"] = lx_list;
					w_basic_multiple_choose lw_school = new w_basic_multiple_choose();
					lw_school.is_LibraryList = is_LibraryList;
					lw_school.is_corpid = SYS.corpid;
					lw_school.Tag = item;
					DialogResult li_ret = lw_school.ShowDialog();
					if (li_ret != DialogResult.OK) return;
					// The chooser hands back only the rows the user selected, as a list in its
					// Tag.
					lx_list = lw_school.Tag as List<g.xdic>;
					if (lx_list == null) return;
					dw_1.SetRedrawOff();
					try
					{
						foreach(g.xdic lx1 in lx_list)
						{
							lx1["corpid"] = SYS.corpid;
							// A disc_type longer than 3 characters is cut to its second character,
							// so "XYZW" becomes "Y"; shorter values are kept.
							lx1["disc_type"] = lx1.GetString("disc_type").Length > 3 ? lx1.GetString("disc_type").Substring(1, 1) : lx1.GetString("disc_type");
						}
						dw_1.ImportJson(lx_list);
					}
					catch (Exception e2)
					{
						MsgBox.ShowError(e2.Message);
					}
					finally
					{
						// Redraw is switched back on even when the import throws, and the error is
						// only shown, not rethrown.
						dw_1.SetRedrawOn();
					}
					break;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}
		#endregion
	}
}
