// The master-data sheet: a list (dw_tree) sharing the records of the form (dw_1), detail grids (dw_2..dw_4) keyed to the current record; add, edit, save, delete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_zgdatum : w_base_component
	{
		public n_dwobject dw_3 { get; set; }
		public n_dwobject dw_5 { get; set; }
		public string is_bill_code = string.Empty;
		public string is_verify_proc = string.Empty;
		public string is_cancel_proc = string.Empty;
		public string is_treasurer_proc = string.Empty;
		public string is_bill_type = string.Empty;
		public string is_bill_title = string.Empty;
		public string is_print_id = string.Empty;
		/// <summary>A condition the commodity lookups of the sheet add (" and commodity.nature in (...)").</summary>
		public string ItemFilter = string.Empty;
		/// <summary>The rows of the detail that a printed bill shows (a DataWindow filter; empty: all).</summary>
		public string PrintFilter = string.Empty;
		public int ai_masklen = 4;
		public bool IsAppCall = false;
		public bool IsFormLoading = true;
		public bool IsFormClosing = false;

		public w_basic_zgdatum()
		{
			is_keycolumn = "code";
			is_main_dw = "dw_1";
			is_MenuItems = "m_new,m_delete,m_save,m_query,m_refresh,m_close";
			dw_1 = new n_dwobject { Name = "dw_1" };
			dw_2 = new n_dwobject { Name = "dw_2" };
			dw_3 = new n_dwobject { Name = "dw_3" };
			dw_5 = new n_dwobject { Name = "dw_5", Visible = false };
			if (appconfig != null && !(appconfig[ClassName] is xdic)) appconfig[ClassName] = new xdic();
		}

		/// <summary>The settings of this window (appconfig by class name).</summary>
		public xdic CurrentOption
		{
			get { return appconfig?[ClassName] as xdic; }
		}

		/// <summary>The stores of the signed-in store's group, comma separated.</summary>
		public string OrganList
		{
			get { return OrganInfo?.GetString("OrganList") ?? string.Empty; }
		}

		#region 界面
		/// <summary>The sheet is laid out by CreateComponent (no report grid); the top panel shows once a sheet puts its own panel (quick-menu buttons) in it.</summary>
		public override void SetFormLayout()
		{
			panel1.Visible = false;
			panel1.ControlAdded += (s, e) => panel1.Visible = true;
			Controls.Add(panel1);
		}

		protected override void SetOperatorMenu()
		{
			foreach (string ls_menu in new[] { "m_new", "m_delete", "m_query", "m_refresh" })
				ue_setMenu(ls_menu, "enabled", "true");
		}

		/// <summary>The list on the left, the form on top of the right, the detail grid below it and the totals row at the bottom.</summary>
		public override void CreateComponent()
		{
			splitContainer1.Dock = DockStyle.Fill;
			splitContainer1.Visible = true;
			splitContainer1.SplitterDistance = 220;
			Controls.Add(splitContainer1);
			dw_tree.Dock = DockStyle.Fill;
			splitContainer1.Panel1.Controls.Add(dw_tree);
			dw_2.Dock = DockStyle.Fill;
			dw_1.Dock = DockStyle.Top;
			dw_1.Height = 160;
			dw_3.Dock = DockStyle.Bottom;
			dw_3.Height = 30;
			splitContainer1.Panel2.Controls.Add(dw_2);
			splitContainer1.Panel2.Controls.Add(dw_1);
			splitContainer1.Panel2.Controls.Add(dw_3);
			splitContainer1.Panel2.Controls.Add(dw_4);
			splitContainer1.Panel2.Resize += (s, e) => { if (!IsFormLoading) ue_resize(); };
		}

		/// <summary>A captioned text box whose Enter goes to PanelTxt_KeyDown and double-click to txt_DoubleClick ("V": caption above the box).</summary>
		public virtual Panel CreateTextBox(string as_title, string as_style, int ai_space, int ai_x = 0)
		{
			Panel lp_panel = new Panel { Width = 260, Height = as_style == "V" ? 44 + ai_space : 26, Left = ai_x };
			Label ll_title = new Label { Text = as_title, AutoSize = true, Location = new System.Drawing.Point(0, 3) };
			TextBox lt_text = new TextBox { Name = as_title, Width = 250 };
			lt_text.Location = as_style == "V" ? new System.Drawing.Point(0, 20 + ai_space) : new System.Drawing.Point(ll_title.PreferredWidth + ai_space, 0);
			lt_text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) PanelTxt_KeyDown(s, e); };
			lt_text.DoubleClick += (s, e) => txt_DoubleClick(s, e);
			lp_panel.Controls.Add(ll_title);
			lp_panel.Controls.Add(lt_text);
			return lp_panel;
		}

		protected override void ue_resize()
		{
		}

		public override void ue_initializtion()
		{
			dw_main = dw_1;
			base.ue_initializtion();
			foreach (n_dwobject dw in new[] { dw_1, dw_2, dw_3, dw_4, dw_5, dw_tree })
				dw.LibraryList = is_LibraryList;
			// A form keyed by another column names it on dw_1 (CorrelationKeyColumn).
			if (dw_1.CorrelationKeyColumn != string.Empty) is_keycolumn = dw_1.CorrelationKeyColumn;
			dw_1.is_FindStr = "isnull(" + is_keycolumn + ") or " + is_keycolumn + "=''";
			dw_1.is_Primary = is_keycolumn;
			// A sheet with a cancel procedure offers 取消审核 beside its 审核, as the bill sheets do.
			if (is_cancel_proc != string.Empty && !("," + is_MenuItems + ",").Contains(",m_cancel,")) is_MenuItems += ",m_cancel";
		}

		/// <summary>After ue_initializtion has named the DataWindow objects: the detail list, the list sharing the form's rows, the events.</summary>
		public override void SetDataObject(Control c)
		{
			if (c == this && IsFormLoading)
			{
				dw_main = dwctrls.Find(row => row.Name == is_main_dw) ?? dw_1;
				// A form keyed on another column than the sheet's names it on dw_1 (is_KeyColumn).
				if (dw_1.is_KeyColumn != string.Empty) is_keycolumn = dw_1.is_KeyColumn;
				SetMainDataWindow();
				SetDetailDataWindow();
				ue_sharedata();
				AddControlEvent();
				CreateDataWindowStyleColumn();
				// The head/detail drop-down lists are filled once, as a PowerBuilder child retrieves with its parent.
				DataWindowChildLoadInfo(null, dw_chi, string.Empty, "local", "NO", "no");
				if (dw_1.RowCount == 0 && dw_1.IsValid) dw_1.InsertRow(0);
				SetControlStyle(null);
				IsFormLoading = false;
				ue_resize();
			}
			base.SetDataObject(c);
		}

		/// <summary>Column styles the sheet sets up once its objects are known (colours of verified rows ...).</summary>
		public virtual void CreateDataWindowStyleColumn()
		{
		}

		public virtual void SetMainDataWindow()
		{
			dw_chi.Clear();
			if (dw_1.IsValid) dw_chi.Add(dw_1);
		}

		public virtual void SetDetailDataWindow()
		{
			if (dw_2.IsValid && !dw_chi.Contains(dw_2)) dw_chi.Add(dw_2);
		}

		/// <summary>The list shows the form's rows unless a subclass shared them already.</summary>
		public virtual void ue_sharedata()
		{
			if (dw_tree.IsValid && !dw_tree.IsShardData) dw_1.ShareData(dw_tree);
			dw_tree.IsShardData = true;
		}

		public virtual void AddControlEvent()
		{
			void Changed(ItemChangedEventArgs e) { if (e.Action == ItemChangedAction.Accept) ue_setMenu("m_save", "enabled", "true"); } // an accepted change enables 保存 (also where a sheet's handler skips its base)
			// a refusal a sheet's check throws (WarningException) rejects the value and is shown, as dw_1_DataChanged takes it
			void Checked(Action<object, ItemChangedEventArgs> af_changed, object s, ItemChangedEventArgs e) { try { af_changed(s, e); } catch (WarningException ex) { e.Action = ItemChangedAction.Reject; MsgBox.ShowError(ex.Message); } }
			dw_1.ItemChanged += (s, e) => { Checked(dw_1_ItemChanged, s, e); Changed(e); };
			dw_2.ItemChanged += (s, e) => { Checked(dw_2_ItemChanged, s, e); Changed(e); };
			dw_3.ItemChanged += (s, e) => { Checked(dw_3_ItemChanged, s, e); Changed(e); };
			dw_4.ItemChanged += (s, e) => { Checked(dw_4_ItemChanged, s, e); Changed(e); };
			dw_1.ButtonClicked += (s, e) => dw_1_ButtonClicked(s, e);
			dw_1.RowFocusChanged += (s, e) => dw_1_RowFocusChanged(s, e);
			dw_1.ItemFocusChanged += (s, e) => dw_1_ItemFocusChanged(s, e);
			dw_2.ItemFocusChanged += (s, e) => dw_2_ItemFocusChanged(s, e);
			dw_2.DoubleClick += (s, e) => dw_2_DoubleClick(s, e);
			dw_3.RowFocusChanged += (s, e) => dw_3_RowFocusChanged(s, e);
			dw_tree.RowFocusChanged += (s, e) => dw_tree_RowFocusChanged(s, e);
			dw_tree.RowFocusChanging += (s, e) => dw_tree_RowFocusChanging(s, e);
			dw_1.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter && dw_1.EnterLastColumn != string.Empty && dw_1.is_CurrentColumn == dw_1.EnterLastColumn) { SetNextControl(dw_1); e.Handled = true; } }; // the head's last column (also the DataWindow's own) moves on, never to a new head
		}

		/// <summary>Enter on the form's last column (EnterLastColumn: is_LastColumn, else the DataWindow's own) moves input on: the head's to the lines' first column.</summary>
		public virtual void SetNextControl(object obj)
		{
			// The sender can come as a list, an array or a single object. All three are turned
			// into an array whose first element is the control that finished input.
			object[] args = null;

			if (obj is List<object>)
			{
				args = ((List<object>)obj).ToArray();
			}
			else if (obj is object[])
			{
				args = (object[])obj;
			}
			else if (obj != null)
			{
				args = new object[] { obj };
			}

			if (args == null)
				return;

			n_dwobject ll_sender = args[0] as n_dwobject;

			if (ll_sender == null)
				return;

			// Leaving the header moves input straight to the first column of the detail grid.
			if (ll_sender.Name == "dw_1")
			{
				if (dw_2.IsValid)
				{
					dw_2.Focus();

					ActiveControl = dw_2;
					dw_2.SetColumn(dw_2.EnterFirstColumn);
				}
			}
		}

		/// <summary>Before the list leaves a row; e.Cancel keeps it.</summary>
		public virtual void dw_tree_RowFocusChanging(object sender, RowFocusChangingEventArgs e)
		{
		}

		/// <summary>Verifies (审核) or takes back (取消审核) the listed bills at once.</summary>
		public virtual bool ue_batch_verify(string as_type)
		{
			return as_type == "审核" && ue_batch_verify();
		}

		/// <summary>Mails the rows of a batch as a table to the window's MailTo setting (none set: no mail).</summary>
		public virtual void SendByEmail(List<xdic> rows)
		{
			string ls_mailto = GetWindowConfig("MailTo", "message", string.Empty);
			if (ls_mailto == string.Empty || rows.Count == 0) return;
			Mail lm_mail = new Mail { MailTo = ls_mailto, Subject = DateTime.Today.ToString("yyyy-MM-dd") + Text, IsBodyHtml = true };
			lm_mail.Body = "<table border=1>" + string.Concat(rows.Select(row => "<tr>" + string.Concat(row.Values.Select(v => "<td>" + System.Net.WebUtility.HtmlEncode(Convert.ToString(v)) + "</td>")) + "</tr>")) + "</table>";
			if (!lm_mail.Send()) MsgBox.ShowError("邮件发送失败:" + lm_mail.ErrMsg);
		}

		/// <summary>Read-only when the sheet says so (a verified bill, a store that does not manage the data).</summary>
		public override void SetControlStyle(object obj, string as_redraw = "YES")
		{
			string ls_readonly = GetReadOnly() ? "yes" : "no";
			foreach (n_dwobject dw in dw_chi)
				if (dw.IsValid) dw.Modify("DataWindow.ReadOnly='" + ls_readonly + "'");
		}

		/// <summary>The toolbar items of the sheet; subclasses add their own commands.</summary>
		public override List<xdic> CreateMenuList(string as_menu)
		{
			List<xdic> list = new List<xdic>();
			foreach (string ls_item in is_MenuItems.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				list.Add(new xdic(new object[] { "name", ls_item, "title", ls_item }));
			return list;
		}

		/// <summary>The supplier commands of 供应商资料 and the contract windows (设置供应商属性, 供应商证照及合同管理); the others go on to the base.</summary>
		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_item = string.Empty;
			List<xdic> list = new List<xdic>();
			string ls_sql = string.Empty;
			string code = string.Empty;
			string ls_name = string.Empty;
			string ls_code = string.Empty;

			if (sender is ToolStripMenuItem)
			{
				ls_item = (sender as ToolStripMenuItem).Text;
			}
			switch (ls_item)
			{
				case "设置供应商属性":
					// Supplier contract settings can only be edited at headquarters, when CenterID
					// is empty.
					if (CenterID != string.Empty)
					{
						MsgBox.Show("供应商属性,只能在总部设置!");
						return;
					}
					// The supplier key is "code" on the provider table itself and "provider" on
					// the other tables.
					ls_name = DSTable == "provider" ? "code" : "provider";
					list = dw_tree.ExportJson(1, dw_tree.RowCount, "", "");
					string providers = "'" + string.Join("','", list.Select(row => uf_sqlquote(row.GetString(ls_name)))) + "'";
					ls_sql = string.Format(@"select
contract.corpid,
contract.id,
contract.provider,
contract_organ.organ,
contract_organ.startdate,
contract_organ.enddate,
contract_organ.style,
contract_organ.modiprice,
contract_organ.accprice,
contract_organ.xprc,
contract_organ.pzs,
contract_organ.state,
contract_organ.remark,
provider.code,
provider.name
from contract,contract_organ,provider
where contract.provider in ({0})
and contract.id=contract_organ.id
and provider.code=contract.provider
", providers);
					list = zg.GetSQLJSon(ls_sql) as List<xdic>;
					w_basic_multiple_choose lw_1 = new w_basic_multiple_choose();
					lw_1.is_LibraryList = is_LibraryList;
					lw_1.dataobject = "dw_contract_organ_xprc";
					// The chooser returns only the rows that were changed, and these are written
					// back with replace.
					lw_1.findstr = "isRowModified()";
					lw_1.Tag = list;
					if (lw_1.ShowDialog() != DialogResult.OK)
						return;
					list = lw_1.Tag as List<xdic>;
					if (list == null || !(list.Count > 0))
						return;
					ls_sql = ForestJson.to_sql(list, "contract_organ", "replace", "corpid,id,organ,startdate,enddate,balance,style,modiprice,accprice,xprc,pzs,state,remark");
					if (!zg.ExecuteSQLTransaction(ls_sql))
						MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
					else
						MsgBox.Show("供应商属性设置成功!");
					return;
				case "供应商证照及合同管理":
					if (dw_1.RowCount > 0 && dw_1.il_CurrentRow > 0)
					{
						// The supplier code column depends on which list is shown.
						if (dw_tree.DataWindowObject == "dw_datum_provider_list")
						{
							ls_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");
						}
						else if (dw_tree.DataWindowObject == "dw_datum_contract_list")
						{
							ls_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
						}
						if (ls_code != string.Empty)
						{
							ls_sql = string.Format("select * from provider where code='{0}' and state='正常'", uf_sqlquote(ls_code));
							list = zg.GetSQLJSon(ls_sql) as List<xdic>;
						}
						OpenChildWindow("w_bill_provider_picture", "M", "供应商证照及合同管理", ls_code, list, false);
					}
					return;
			}
			base.RightMenuClicked(sender, e);
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a '...' SQL literal, for example
		/// O'Brien becomes O''Brien. A null value passes through unchanged.
		/// </summary>
		protected static string uf_sqlquote(string as_value)
		{
			return as_value == null ? as_value : as_value.Replace("'", "''");
		}
		#endregion

		#region 配置
		/// <summary>A window setting: the window_config row of the window and code, else the default its ApplicationConfig names, else as_default.</summary>
		public override string GetWindowConfig(string as_code, string as_item, string as_default)
		{
			return GetWindowConfig(ClassName, as_code, as_item, as_default);
		}

		public virtual string GetWindowConfig(string as_window, string as_code)
		{
			return GetWindowConfig(as_window, as_code, "message", string.Empty);
		}

		public override string GetWindowConfig(string as_window, string as_code, string as_item, string as_default)
		{
			if (as_window == string.Empty) as_window = ClassName;
			if (as_item == string.Empty) as_item = "message";
			List<xdic> rows = appconfig["window_config"] as List<xdic>;
			if (rows == null)
			{
				rows = zg.GetSQLJSon("select `window`,code,title,message from window_config") as List<xdic> ?? new List<xdic>();
				appconfig["window_config"] = rows;
			}
			xdic row = rows.Find(r => r.GetString("window").Equals(as_window, StringComparison.OrdinalIgnoreCase) && r.GetString("code").Equals(as_code, StringComparison.OrdinalIgnoreCase));
			if (row != null) return row.GetString(as_item);
			List<xdic> items = (appconfig[as_window] as xdic)?["ApplicationConfig"] as List<xdic>;
			xdic item = items?.Find(r => r.GetString("code").Equals(as_code, StringComparison.OrdinalIgnoreCase));
			if (item == null) return as_default;
			string ls_default = item.GetString("default");
			// A listbox default names the shown text; the value after the tab is what the code compares.
			foreach (string ls_pair in item.GetString("value").Split('/'))
			{
				string[] ls_kv = ls_pair.Split('\t');
				if (ls_kv.Length == 2 && ls_kv[0] == ls_default) return ls_kv[1];
			}
			return ls_default;
		}

		public virtual string GetWindowOptionEx(string as_type)
		{
			return string.Empty;
		}

		public virtual string GetWindowParm(string as_parm)
		{
			return (args ?? jquery)?.GetString(as_parm) ?? string.Empty;
		}

		public virtual string GetMenuConfig(string as_menu, string as_item)
		{
			return string.Empty;
		}

	#endregion

		#region 查询与浏览
		public override string AddCondition(string ls_item, string ls_value)
		{
			if (ls_value == string.Empty) return string.Empty;
			if (ls_item.ToLower() == is_keycolumn && FathTable != string.Empty)
				return string.Format(" and {0}.{1}='{2}' ", FathTable, is_keycolumn, ls_value.Replace("\\", "\\\\").Replace("'", "''"));
			return base.AddCondition(ls_item, ls_value);
		}

		/// <summary>The head's conditions, and the conditions the items put on the lines (AddDetailCondition) as GetDetailQueryString joins them.</summary>
		public override string AddCondition(xdic dic)
		{
			string ls_detail_where = AddCondition(dic, AddDetailCondition);
			return base.AddCondition(dic) + (ls_detail_where == string.Empty ? string.Empty : GetDetailQueryString(ls_detail_where));
		}

		public virtual string AddDetailCondition(string ls_item, string ls_data)
		{
			return string.Empty;
		}

		/// <summary>The bills that have a line (of goods) the conditions take.</summary>
		public virtual string GetDetailQueryString(string ls_detail_where)
		{
			return string.Format(" and exists(select 1 from {0} left join commodity on commodity.code={0}.code where {0}.id={2}.id {1} ) ", DetailTable, ls_detail_where, FathTable);
		}

		/// <summary>Rows of a text file, tab separated, whose columns as_config names in order; ai_skip header lines are left out.</summary>
		public virtual List<xdic> ConvertTextToJson(string as_file, string as_config, int ai_skip)
		{
			string[] ls_columns = as_config.Split(',');
			List<xdic> list = new List<xdic>();
			foreach (string ls_line in System.IO.File.ReadAllLines(as_file, System.Text.Encoding.Default).Skip(ai_skip))
			{
				if (ls_line.Trim() == string.Empty) continue;
				string[] ls_values = ls_line.Split('\t');
				xdic row = new xdic();
				for (int i = 0; i < ls_columns.Length && i < ls_values.Length; i++)
					if (ls_columns[i] != string.Empty) row[ls_columns[i]] = ls_values[i].Trim();
				list.Add(row);
			}
			return list;
		}

		/// <summary>The import columns of the form: the title of each column of dw_1 names it.</summary>
		public virtual xdic GetProviderImportConfig()
		{
			xdic lx_config = new xdic();
			foreach (var column in dw_1.dwColumn)
				if (column.ColTitle != string.Empty) lx_config[column.ColTitle] = column.ColumnName;
			return lx_config;
		}

		public virtual string GetDefaultCondition()
		{
			return string.Empty;
		}

		/// <summary>A sheet that names the records it opens with (GetDefaultCondition) lists them.</summary>
		public override void LoadDataWindowData(object obj1)
		{
			string ls_where = GetDefaultCondition();
			if (ls_where != string.Empty) ue_query(ls_where, null, true);
		}

		public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			return AddCondition(is_keycolumn, as_info);
		}

		/// <summary>The sheet's supplier condition from a typed code or part of a name.</summary>
		public virtual string GetProviderQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			string ls_info = as_info.Trim().Replace("\\", "\\\\").Replace("'", "''");
			if (ls_info == string.Empty) return string.Empty;
			if (zg1.GetString(string.Format("select code from provider where code='{0}'", ls_info)) != string.Empty)
				return string.Format(" and {0}.provider='{1}' ", DSTable, ls_info);
			return string.Format(" and {0}.provider in (select code from provider where name like '%{1}%') ", DSTable, ls_info);
		}

		public override string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			return GetQuickQueryString(zg1, as_info, ref as_barcode, ref ab_choose, ref as_errmsg);
		}

		/// <summary>After a query: the first record becomes current and its details are read.</summary>
		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			int li_row = 1;
			if (dw_chi.Any(dw => dw.Name == as_currentid)) return true; // a detail grid's end of retrieve (w_basic_column) keeps the record
			if (as_currentid != string.Empty) li_row = Math.Max(1, dw_1.FindRow(is_keycolumn + "='" + as_currentid.Replace("'", "~'") + "'", 1, dw_1.RowCount));
			foreach (n_dwobject dw in dw_chi)
				if (dw != dw_1) dw.Reset();
			dw_1.ResetUpdateStatus();
			if (dw_1.RowCount == 0) { RetrieveDetail(string.Empty); return true; } // none listed: no record is current, as on opening
			dw_1.ScrollToRow(li_row);
			dw_tree_RowNumberFocusChanged(dw_tree, new RowFocusChangedEventArgs(li_row), as_redraw == "YES");
			return true;
		}

		public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
			if (IsAppEvent || e.RowNumber < 1) return;
			dw_tree_RowNumberFocusChanged(sender, e, true);
		}

		/// <summary>Makes a record of the list current and reads its detail grids.</summary>
		public virtual void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
		{
			if (e.RowNumber < 1 || e.RowNumber > dw_1.RowCount) return;
			IsAppEvent = true;
			dw_1.il_CurrentRow = e.RowNumber;
			dw_1.ScrollToRow(e.RowNumber);
			RetrieveDetail(GetCorrelationData(e.RowNumber));
			SetControlStyle(null);
			IsAppEvent = false;
		}

		/// <summary>The form's own row change (a click, ScrollToRow) makes that record current and reads its details, as the list's does.</summary>
		public override void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
			if (IsAppEvent || e.RowNumber < 1) return;
			dw_tree_RowNumberFocusChanged(sender, e, true);
		}

		public override object GetCorrelationData(int ai_row)
		{
			if (ai_row < 1 || ai_row > dw_1.RowCount || dw_1.IsItemNull(ai_row, is_keycolumn)) return string.Empty;
			return dw_1.GetItemString(ai_row, is_keycolumn);
		}

		/// <summary>Reads every detail grid for the key of the current record (an empty key empties them); the sheet's own load on open is LoadDataWindowData.</summary>
		public virtual void RetrieveDetail(object obj1)
		{
			// A record given as its row (xdic) is keyed by dw_1's CorrelationKeyColumn.
			string ls_key = obj1 as string ?? (obj1 as xdic)?.GetString(dw_1.CorrelationKeyColumn) ?? string.Empty;
			is_billid = ls_key; // the current record, as w_basic_column keeps it (its choosers, checks and prints read is_billid)
			if (BillRetrieved == null) BillRetrieved = new List<string>();
			if (ls_key != string.Empty && !BillRetrieved.Contains(ls_key)) BillRetrieved.Add(ls_key);
			foreach (n_dwobject dw in dw_chi)
			{
				if (dw == dw_1 || !dw.IsValid || dw.IsShardData) continue;
				dw.SetRedrawOff();
				dw.Reset();
				if (ls_key != string.Empty)
				{
					string ls_where = GetDetailRetrieveCondition(dw, obj1 is xdic ? obj1 : ls_key); // a whole select replaces the grid's SQL, as in w_basic_column
					string ls_data = zg.GetSQLResult(ls_where.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase) ? ls_where : base_function.gf_add_where(dw.is_sql, ls_where));
					if (!string.IsNullOrEmpty(ls_data)) dw.ImportString(ls_data, FileSaveAsType.Text);
					dw.ResetUpdateStatus();
				}
				dw.SetRedrawOn();
			}
		}

		/// <summary>The where condition of a detail grid: its linking column equal to the record's key.</summary>
		public virtual string GetDetailRetrieveCondition(n_dwobject dwDetail, object obj)
		{
			string ls_column = GetDetailRetrieveColumn(dwDetail);
			string ls_table = GetDataSourceTable(dwDetail.Name);
			// A source given as table.column names the column itself.
			if (ls_table.IndexOf('.') > 0) ls_column = ls_table;
			else if (ls_column.IndexOf('.') < 0 && ls_table != string.Empty) ls_column = ls_table + "." + ls_column;
			return string.Format("{0}='{1}'", ls_column, Convert.ToString(obj is xdic ? ((xdic)obj).GetString(dw_1.CorrelationKeyColumn) : obj).Replace("\\", "\\\\").Replace("'", "''"));
		}

		/// <summary>The column (table-qualified or not) the detail grid is read by.</summary>
		public virtual string GetDetailRetrieveColumn(n_dwobject dwDetail)
		{
			return GetDetailDataColumn(dwDetail);
		}

		/// <summary>The column of a detail grid that holds the record's key.</summary>
		public override string GetDetailDataColumn(n_dwobject dwDetail)
		{
			return dwDetail.CorrelationKeyColumn != string.Empty ? dwDetail.CorrelationKeyColumn : GetDwdetailUnionColname(dwDetail.Name);
		}

		public virtual string GetDataWindowDataColumn(n_dwobject dwDetail)
		{
			return GetDetailDataColumn(dwDetail);
		}

		public virtual string GetDataSourceTable(string dwname)
		{
			n_dwobject dw = dwctrls.Find(row => row.Name == dwname) ?? (dwname == "dw_2" ? dw_2 : dwname == "dw_3" ? dw_3 : dwname == "dw_4" ? dw_4 : null);
			if (dw == null) return string.Empty;
			if (dw == dw_2 && DetailTable != string.Empty) return DetailTable;
			return dw.is_UpdateTable;
		}

		public virtual string GetDwdetailUnionColname(string dwname)
		{
			return is_keycolumn;
		}

		public virtual string GetDwdetailUnionCondition(string dwname, string as_currentid)
		{
			return string.Empty;
		}
		#endregion

		#region 新增与编辑
		/// <summary>A new record: an unfinished row is reused, the details are emptied and the key column gets the focus.</summary>
		public override bool ue_addtive()
		{
			if (!base.ue_addtive()) return false;
			if (!ue_CheckData(13)) return false;
			int ll_row = dw_1.FindRow(dw_1.is_FindStr, 1, dw_1.RowCount);
			if (ll_row == 0) ll_row = dw_1.InsertRow(0);
			IsAppEvent = true;
			dw_1.ScrollToRow(ll_row);
			dw_1.il_CurrentRow = ll_row;
			IsAppEvent = false;
			if (dw_1.DataWindowColumnExists("corpid")) dw_1.SetItem(ll_row, "corpid", SYS.corpid);
			if (dw_1.DataWindowColumnExists("operator")) dw_1.SetItem(ll_row, "operator", op_name);
			if (dw_1.DataWindowColumnExists("recdate")) dw_1.SetItem(ll_row, "recdate", DateTime.Now);
			foreach (n_dwobject dw in dw_chi)
				if (dw != dw_1 && !dw.IsShardData) dw.Reset();
			SetControlStyle(null);
			if (dw_1.DataWindowColumnExists(is_keycolumn)) dw_1.SetColumn(is_keycolumn);
			ue_setMenu("m_save", "enabled", "true");
			return uf_afteradd();
		}

		/// <summary>A new code must not exist yet; the detail rows take it as their key.</summary>
		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			base.dw_1_ItemChanged(sender, e);
			if (e.Action != ItemChangedAction.AcceptText || e.ColumnName != is_keycolumn || DSTable == string.Empty) return;
			if (dw_1.GetRowStatus(e.RowNumber, DataBuffer.Primary) != RowStatus.New && dw_1.GetRowStatus(e.RowNumber, DataBuffer.Primary) != RowStatus.NewModified) return;
			string ls_found = zg.GetString(string.Format("select 1 from {0} where {1}='{2}'", DSTable, is_keycolumn, e.Data.Replace("\\", "\\\\").Replace("'", "''")));
			if (ls_found != string.Empty)
			{
				MsgBox.ShowError("编码" + e.Data + "已经存在!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			SetDetailKey(e.Data);
		}

		/// <summary>Stamps the record's key (and corpid) on the detail rows added and filled in; untouched blank rows and stored rows are left as they are.</summary>
		public virtual void SetDetailKey(string as_key)
		{
			is_billid = as_key; // a new record's typed key is the current record's
			foreach (n_dwobject dw in dw_chi)
			{
				if (dw == dw_1 || !dw.IsValid || dw.IsShardData) continue;
				string ls_column = GetDetailDataColumn(dw);
				for (int i = 1; i <= dw.RowCount; i++)
				{
					if (dw.GetRowStatus(i, DataBuffer.Primary) != RowStatus.NewModified) continue;
					if (dw.DataWindowColumnExists(ls_column) && dw.GetItemString(i, ls_column) != as_key) dw.SetItem(i, ls_column, as_key);
					if (dw.DataWindowColumnExists("corpid") && dw.IsItemNull(i, "corpid")) dw.SetItem(i, "corpid", SYS.corpid);
				}
			}
		}

		/// <summary>A line's code: the commodity is looked up, checked and copied into the line.</summary>
		public virtual void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_errmsg = string.Empty;
			// The goods of a typed code or barcode are in dw_commodity_list before the checks read them;
			// the checks get the goods code of a barcode that names one goods.
			string ls_data = e.Data;
			if (e.ColumnName == "code" && e.Data.Trim() != string.Empty && GetCommodityList(e.Data, null, false) is List<xdic> ll_goods && ll_goods.Count == 1) ls_data = ll_goods[0].GetString("code");
			// The goods checks are made on the goods code (as the bills that call them for their code column do).
			if (e.ColumnName == "code" && !DataWindowCheckBeforeChanged(dw_2, e.RowNumber, e.ColumnName, ls_data, ref ls_errmsg))
			{
				if (ls_errmsg != string.Empty) MsgBox.ShowError(ls_errmsg);
				e.Action = ItemChangedAction.Reject;
				return;
			}
			if (e.ColumnName == "code" && e.Data.Trim() != string.Empty)
			{
				xdic rs = NewRequestJson("", new xdic(new object[] { "sender", dw_2.Name }));
				rs["code"] = e.Data.Trim();
				rs["barcode"] = e.Data.Trim();
				string ls_info = zg.GetCommodityInfo(rs);
				xdic json = zg.IsCompleted == 1 ? xjson.to_object(ls_info) as xdic : null;
				string ls_drop = string.Empty;
				if (json == null)
				{
					MsgBox.ShowError("无效的商品编号:" + e.Data + "\r\n" + zg.ErrorMessage);
					e.Action = ItemChangedAction.Reject;
					return;
				}
				if (!VerifyCommodityInfo(json) || dw_2_CheckDataInput(sender, e, json.GetString("code"), ref ls_drop) == 1)
				{
					e.Action = ItemChangedAction.Reject;
					return;
				}
				if (GetCommodityInfoEx(zg, json) is xdic ex)
					foreach (var kv in ex) json[kv.Key] = kv.Value;
				// The sheet's own line values ('price_new':null, 'bprice_old':'batchprice': another of the goods' values).
				if (xjson.to_object("{" + GetWindowOptionEx("CommodityUpdateOpt").Trim(',') + "}") is xdic lx_option)
					foreach (var kv in lx_option) json[kv.Key] = kv.Value == null ? null : json[Convert.ToString(kv.Value)];
				json[is_keycolumn] = is_billid != string.Empty ? is_billid : GetCorrelationData(Math.Max(1, dw_1.il_CurrentRow));
				SetDataWindowCommodityInfo(dw_2, e.RowNumber, json, true, ls_drop);
				SetDataWindowCommodityExInfo(dw_2, e.RowNumber, json);
				if (e.Data.Trim() != json.GetString("code"))
				{
					dw_2.SetItem(e.RowNumber, "code", json.GetString("code"));
					e.Action = ItemChangedAction.RejectAndAllowFocusChange;
				}
			}
			ue_setMenu("m_save", "enabled", "true");
		}

		public virtual void dw_2_DataChanged(object sender, ItemChangedEventArgs e)
		{
			dw_2_ItemChanged(sender, e);
		}

		public virtual void dw_3_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			ue_setMenu("m_save", "enabled", "true");
		}

		public virtual void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			ue_setMenu("m_save", "enabled", "true");
		}

		public virtual void DataWindowItemChanged(object sender, ItemChangedEventArgs e)
		{
		}

		/// <summary>1 rejects the line (the commodity may not go on it).</summary>
		public virtual int dw_2_CheckDataInput(object sender, ItemChangedEventArgs e, string as_data, ref string as_dropcolumn)
		{
			return 0;
		}

		public virtual int CheckCommodityInfo(n_dwobject dw_source, int ai_row, ref string as_data)
		{
			return 0;
		}

		/// <summary>The commodities whose code or barcode is as_data (read into dw_commodity_list), null when there is none; with ab_choose several are offered to pick from, a cancel gives {code: cancel}.</summary>
		public virtual object GetCommodityList(string as_data, xdic request, bool ab_choose)
		{
			string ls_data = as_data.Trim().Replace("\\", "\\\\").Replace("'", "''");
			List<xdic> list = zg.GetSQLJSon(string.Format("select * from commodity where (code='{0}' or main_barcode='{0}') {1}", ls_data, ItemFilter)) as List<xdic> ?? new List<xdic>();
			dw_commodity_list.LibraryList = is_LibraryList;
			if (dw_commodity_list.DataWindowObject == string.Empty) dw_commodity_list.DataWindowObject = GetCommodityListDataWindowObject();
			dw_commodity_list.Reset();
			if (dw_commodity_list.IsValid) dw_commodity_list.ImportJson(list);
			if (list.Count == 0) return null; // nothing found: the callers refuse the code
			if (list.Count <= 1 || !ab_choose) return list;
			using (w_commodity_choose lw_choose = new w_commodity_choose())
			{
				lw_choose.dw_1.LibraryList = is_LibraryList;
				lw_choose.dw_1.DataWindowObject = dw_commodity_list.DataWindowObject;
				lw_choose.is_corpid = SYS.corpid;
				lw_choose.Tag = list;
				if (lw_choose.ShowDialog() != DialogResult.OK || !(lw_choose.Tag is xdic)) return new xdic(new object[] { "code", "cancel" });
				return new List<xdic> { lw_choose.Tag as xdic };
			}
		}

		public virtual object GetCommodityInfoEx(IForestConnection hc, object obj)
		{
			return null;
		}

		public virtual void AddOtherRequestJson(xdic js)
		{
		}

		/// <summary>The request of a commodity lookup: the store, the day and what the sheet adds.</summary>
		public override xdic NewRequestJson(string as_type = "", xdic js = null)
		{
			js = base.NewRequestJson(as_type, js ?? new xdic()) ?? new xdic();
			js["organ"] = SYS.organ_code;
			js["busdate"] = DateTime.Today;
			AddOtherRequestJson(js);
			return js;
		}

		public virtual void dw_2_DoubleClick(object sender, EventArgs e)
		{
		}

		public virtual void dw_3_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
		}

		public override bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_errmsg)
		{
			if (dw_1.il_CurrentRow < 1 || dw_1.IsItemNull(dw_1.il_CurrentRow, is_keycolumn) || dw_1.GetItemString(dw_1.il_CurrentRow, is_keycolumn) == string.Empty)
			{
				as_errmsg = "请先新增或选择一条记录!";
				return false;
			}
			return true;
		}

		public virtual string GetButtonClickType(string as_name)
		{
			return as_name;
		}

		/// <summary>The commands of the panel buttons and text boxes (scanning a bill number, picking ...).</summary>
		public virtual void PanelTxt_KeyDown(object sender, KeyEventArgs e)
		{
		}

		public virtual void txt_DoubleClick(object sender, EventArgs e)
		{
		}

		public virtual string GetButtonDataObject(string as_name)
		{
			return string.Empty;
		}

		/// <summary>The head column a b_<column> button edits (else moreitem or moreorgan) and its value.</summary>
		public virtual xdic GetButtonClickValue(string as_name)
		{
			string ls_item = new[] { as_name, "moreitem", "moreorgan" }.FirstOrDefault(dw_1.DataWindowColumnExists);
			if (ls_item == null) return null;
			return new xdic(new object[] { "item", ls_item, "data", dw_1.IsItemNull(dw_1.il_CurrentRow, ls_item) ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, ls_item) });
		}

		/// <summary>Ticks (ifchoosed) the rows of a chooser's list whose code is among the chosen codes; an xdic brings the list and the codes (Result).</summary>
		public virtual void SetChooseWindowParm(IForestConnection zg1, object obj, string as_chosen, string as_type)
		{
			if (obj is xdic)
			{
				as_chosen = (obj as xdic).GetString("Result");
				obj = (obj as xdic)["list"];
			}
			foreach (xdic row in (obj as System.Collections.IEnumerable ?? new object[0]).OfType<xdic>())
				row["ifchoosed"] = ("," + as_chosen + ",").Contains("," + row.GetString("code") + ",") ? 1 : 0;
		}
		#endregion

		/// <summary>Saves the current record and runs the verify procedure (corpid, id, operator) on it.</summary>
		public override bool ue_verify()
		{
			if (is_verify_proc == string.Empty || dw_1.il_CurrentRow < 1 || !ue_save()) return false;
			zg.GetProcResult(is_verify_proc, new xdic(new object[] { "corpid", SYS.corpid, "id", dw_1.GetItemString(dw_1.il_CurrentRow, is_keycolumn), "operator", op_name })); // the key, which GetCorrelationData may give with its row
			if (zg.IsCompleted != 1)
			{
				MsgBox.ShowError("审核失败:" + zg.ErrorMessage);
				return false;
			}
			return true;
		}

		/// <summary>Takes the current record's verify back through the cancel procedure (corpid, id, operator).</summary>
		public override bool ue_cancel()
		{
			if (is_cancel_proc == string.Empty || dw_1.il_CurrentRow < 1) return false;
			zg.GetProcResult(is_cancel_proc, new xdic(new object[] { "corpid", SYS.corpid, "id", dw_1.GetItemString(dw_1.il_CurrentRow, is_keycolumn), "operator", op_name }));
			if (zg.IsCompleted != 1)
			{
				MsgBox.ShowError("取消审核失败:" + zg.ErrorMessage);
				return false;
			}
			return true;
		}

		#region 保存
		public override bool ue_CheckData(int ai_state)
		{
			return ue_CheckData(zg, GetCorrelationData(Math.Max(1, dw_1.il_CurrentRow)) as string, ai_state);
		}

		/// <summary>State 1 (before saving): the record has its key; other states pass.</summary>
		public virtual bool ue_CheckData(IForestConnection hc, string as_billid, int ai_state)
		{
			if (ai_state != 1) return true;
			for (int li_row = 1; li_row <= dw_1.RowCount; li_row++)
			{
				RowStatus lr_status = dw_1.GetRowStatus(li_row, DataBuffer.Primary);
				if (lr_status == RowStatus.NotModified || lr_status == RowStatus.New) continue;
				if (dw_1.IsItemNull(li_row, is_keycolumn) || dw_1.GetItemString(li_row, is_keycolumn).Trim() == string.Empty)
				{
					MsgBox.ShowError("编码不能为空!");
					return false;
				}
			}
			return true;
		}

		/// <summary>The detail grids' open edits are taken (a code left in its cell is looked up as Enter would), blank detail rows are dropped and the others carry the record's key before the SQL is built.</summary>
		public override bool ue_save(ref IForestConnection zg1, bool ab_refresh)
		{
			if (!dw_1.AcceptText()) return false;
			foreach (n_dwobject dw in dw_chi)
				if (dw != dw_1 && dw.IsValid && !dw.IsShardData && dw.is_FindStr != string.Empty)
				{
					if (!dw.AcceptText()) return false;
					dw.DeleteEmptyRow(dw.is_FindStr);
				}
			string ls_key = GetCorrelationData(Math.Max(1, dw_1.il_CurrentRow)) as string;
			if (!string.IsNullOrEmpty(ls_key)) SetDetailKey(ls_key);
			return base.ue_save(ref zg1, ab_refresh);
		}

		/// <summary>The SQL of the operator_log lines of as_info (one text or a list of texts): who did what at this workstation.</summary>
		public virtual string GenerateOperatorLogSQL(object obj, object as_info)
		{
			StringBuilder lsb_sql = new StringBuilder();
			foreach (string ls_info in as_info is IEnumerable<string> && !(as_info is string) ? (IEnumerable<string>)as_info : new[] { as_info as string ?? string.Empty })
				lsb_sql.AppendFormat("insert into operator_log(corpid,oprtime,oprcode,oprname,workstation,oprinfo) values('{0}',now(),'{1}','{2}','{3}','{4}');",
					SYS.corpid, op_code.Replace("'", "''"), op_name.Replace("'", "''"), base_function.GetLocalComputerName().Replace("'", "''"), ls_info.Replace("\\", "\\\\").Replace("'", "''"));
			return lsb_sql.ToString();
		}

		public virtual bool ConnectToServer(ref IForestConnection zg1)
		{
			return ConnectToServer(ref zg1, string.Empty);
		}

		public override void RecordOperationLog(object obj)
		{
			zg.ExecuteSQLTransaction(GenerateOperatorLogSQL(null, obj as string));
		}

		/// <summary>What was written is now the stored state.</summary>
		public override void ue_save_sucess(int ai_row, bool ab_refresh)
		{
			foreach (n_dwobject dw in dw_chi)
				if (dw.IsValid) dw.ResetUpdateStatus();
			dw_1.ResetUpdateStatus();
			ue_setMenu("m_save", "enabled", "false");
		}

		/// <summary>Prints a bill through the server's print service.</summary>
		public virtual bool ue_print(IForestConnection zg1, string as_billid, bool ab_preview, ref bool ab_contiue, object sPrint = null, string as_print_type = "", string as_cxfs = "")
		{
			if (!zg1.PrintBill(is_print_id == string.Empty ? ClassName : is_print_id, FathTable, string.Empty, SYS.corpid, as_billid))
			{
				MsgBox.ShowError("打印失败:" + zg1.ErrorMessage);
				return false;
			}
			return true;
		}

		/// <summary>The print log of a bill: one bill_print line per print.</summary>
		public virtual bool RecordPrintLog(ref IForestConnection zg1, string as_billid, string as_style = "", int ai_degree = 1)
		{
			string ls_sql = string.Format("insert into bill_print(busdate,type,style,id,organ,workstation,opname,degree,kd) values(now(),'{0}','{1}','{2}','{3}','{4}','{5}',{6},uuid())",
				ClassName, as_style.Replace("'", "''"), as_billid.Replace("'", "''"), SYS.organ_code, base_function.GetLocalComputerName().Replace("'", "''"), op_name.Replace("'", "''"), ai_degree);
			if (zg1.ExecuteSQLTransaction(ls_sql)) return true;
			MsgBox.ShowError(zg1.ErrorMessage);
			return false;
		}

		/// <summary>The head row of a bill as the data of a print template.</summary>
		public virtual xdic FormatToFastReportJson(object obj1, int li_startrow, int li_endrow)
		{
			return dw_1.ExportJson(li_startrow, li_endrow, "dddw=yes&exportnull=yes").FirstOrDefault() ?? new xdic();
		}

		public virtual bool SaveBillStatus(HttpConnection hc, string as_billid)
		{
			return true;
		}

		public virtual bool ue_retrans()
		{
			return true;
		}

		#endregion

		#region 商品
		/// <summary>w_basic_window's two forms again, with the defaults (refresh, no dropped column) that the bill windows call them with.</summary>
		public new virtual bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj, bool ab_refresh = true, string as_dropcolumn = "")
		{
			return base.SetDataWindowCommodityInfo(dw_target, ai_row, obj, ab_refresh, as_dropcolumn);
		}

		public new virtual bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, n_dwobject dw_source, int ai_current_row, bool ab_refresh = true, string as_dropcolumn = "")
		{
			if (ai_current_row < 1 || ai_current_row > dw_source.RowCount) return false;
			return SetDataWindowCommodityInfo(dw_target, ai_row, dw_source.ExportJson(ai_current_row, ai_current_row)[0], ab_refresh, as_dropcolumn);
		}

		public virtual bool SetDataWindowCommodityExInfo(n_dwobject dwo, int li_row, xdic dic)
		{
			return true;
		}

		public virtual bool SetDataWindowCommodityExInfo(object obj)
		{
			return true;
		}

		/// <summary>Whether a commodity may go on this sheet: its nature must be one the config lists.</summary>
		public virtual bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
		{
			string ls_nature = cfg?.GetString("nature") ?? string.Empty;
			if (ls_nature == string.Empty || !rs.ContainsKey("nature")) return true;
			if (("," + ls_nature + ",").Contains("," + rs.GetString("nature") + ",")) return true;
			MsgBox.ShowError(rs.GetString("code") + "商品类型[" + rs.GetString("nature") + "]不能录入此单据!");
			return false;
		}
		#endregion
	}
}
