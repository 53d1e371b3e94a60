// The members of w_basic_window that its pieces and its bill and report subclasses share: the query flow, the grids and the command hooks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
	public partial class w_basic_window
	{
		public n_dwobject dw_main { get; set; }
		public n_dwobject dw_report = new n_dwobject();
		public n_dwobject dw_query = new n_dwobject();
		public n_dwobject dw_temp = new n_dwobject();
		public n_dwobject dw_excel = new n_dwobject();
		public Panel panel1 = new Panel();
		public Label label1 = new Label();
		public TextBox QuickBox = new TextBox();
		public List<n_dwobject> dw_chi = new List<n_dwobject>();
		public List<str_bill_print> bill_style = new List<str_bill_print>();
		public n_dwobject dw_tree = new n_dwobject { Name = "dw_tree" };
		public n_dwobject dw_4 = new n_dwobject { Name = "dw_4", Visible = false };
		public n_dwobject dw_print = new n_dwobject { Name = "dw_print", Visible = false };
		/// <summary>How often each bill was printed (id, degree).</summary>
		public n_dwobject dw_printnum = new n_dwobject { Name = "dw_printnum", Visible = false };
		public List<str_bill_print> xls_style => bill_style.FindAll(row => row.bill_type.ToUpper() == "XLS");
		public n_dwobject dw_quick = new n_dwobject { Name = "dw_quick" };
		public n_dwobject dw_commodity_list = new n_dwobject { Name = "dw_commodity_list", Visible = false };
		public SplitContainer splitContainer1 = new SplitContainer { Dock = DockStyle.Fill, Visible = false, FixedPanel = FixedPanel.Panel1 }; // the left list keeps the width its sheet gives it, the right side takes the rest
		public Panel panelTree = new Panel { Dock = DockStyle.Left, Width = 240, Visible = false };
		public TextBox txtInput = new TextBox { Multiline = true, Dock = DockStyle.Fill, Visible = false };
		public List<xdic> MixQueryItem = new List<xdic>();
		public List<string> BillRetrieved = new List<string>();
		public Control GotFocusControl = null;
		public List<xdic> system_dws = null;

		public string is_query_window = string.Empty;
		public string DSTable = string.Empty;
		public string FathTable = string.Empty;
		public string DetailTable = string.Empty;
		public string ReplaceFromQueryWindow = "NO";
		public string is_ShopWindow = "NO";
		public string is_batch_window = string.Empty;
		public string is_batch_condition = string.Empty;
		public string is_billid = string.Empty;
		public string is_keycolumn = "id";
		public string WindowName = string.Empty;
		public string CenterID = string.Empty;
		public string Errmsg = string.Empty;
		public string is_sql = string.Empty;
		public string is_main_dw = "dw_report";
		public string DataWindowClearDate = "YES";
		public string RemoveObjectList = string.Empty;
		public string ControlList = string.Empty;
		public string RemoveMenuItems = string.Empty;
		public string AdvanceMenu = string.Empty;
		public string QueryFilter = string.Empty;
		public string QueryType = "sql";
		public string ImportFilter = string.Empty;
		public string ReturnWindow = string.Empty;
		public string IsDataManage = "NO";
		public string CorpName = string.Empty;
		public string cxfs = string.Empty;
		public string WorkStation = Environment.MachineName;
		public string CurrentDirectory = Program.CurrentDirectory;
		public bool ib_verify = false;
		public bool ShowOnly = false;
		public bool IsSysEvent = false;
		public bool iShowtips = true;
		/// <summary>False stops a long import between two lines.</summary>
		public bool iContinue = true;
		/// <summary>The icons of a sheet's tree (folder, file).</summary>
		public ImageList imageList1;
		public bool RemeberLastResult = false;

		public string ApplicationName => Jalmevik.NoName.ModuleFileName;
		public xdic OrganInfo => Program.OrganInfo;
		/// <summary>The store's name as the printed forms head it.</summary>
		public string DisplayName => OrganInfo.GetString("name");
		public xdic QueryInfo => Program.QueryInfo;
		public xdic FilterInfo => Program.FilterInfo;
		public xdicstring sys_config => Program.sys_config;
		public List<xdic> operator_pur => Program.operator_pur;
		public OptionCarry opt => Program.Options;

		public w_basic_window()
		{
			WindowName = this.GetType().Name;
			CenterID = OrganInfo.GetString("centerid"); // the signed-in store's center (its sys_organ row): empty at the center itself, the center's code at a branch
			panel1.Dock = DockStyle.Top;
			panel1.Height = 40;
			label1.Text = "常用条件";
			label1.AutoSize = true;
			label1.Location = new Point(5, 13);
			QuickBox.Location = new Point(65, 9);
			QuickBox.Width = 160;
			QuickBox.KeyDown += (s, e) => QuickBox_EditChanged(s, e);
			panel1.Controls.Add(label1);
			panel1.Controls.Add(QuickBox);
			dw_report.Name = "dw_report";
			dw_report.Dock = DockStyle.Fill;
			dw_report.DoubleClick += (s, e) => dw_report_DoubleClick(s, e);
			dw_report.ItemChanged += (s, e) => dw_report_ItemChanged(s, e);
			dw_query.Name = "dw_query";
			dw_query.Dock = DockStyle.Fill;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			splitContainer1.Size = ClientSize; // the split starts at the sheet's size, so the list's width that CreateComponent sets stands
			CreateComponent();
			SetFormLayout();
			ue_initializtion();
			if (dw_report.Parent == null && dw_report.DataWindowObject != string.Empty) // a sheet that arranges its own panel and names a report shows it as the base does: filling the sheet under the panel
			{
				Controls.Add(dw_report);
				dw_report.BringToFront();
				if (panel1.Parent == null) Controls.Add(panel1);
			}
			SetDataObject(this);
			SetOperatorMenu();
			if (jquery != null) ue_query(jquery, null, true); else LoadDataWindowData(Tag); // what the opener handed over (OpenChildWindow's as_tag)
		}

		/// <summary>Puts the report grid and the condition panel on the sheet; subclasses add their option boxes to panel1.</summary>
		public virtual void SetFormLayout()
		{
			Controls.Add(dw_report);
			Controls.Add(panel1);
		}

		public virtual void ue_initializtion()
		{
			if (dw_main == null) dw_main = dw_report;
			dw_report.LibraryList = is_LibraryList;
			dw_query.LibraryList = is_LibraryList;
			dw_temp.LibraryList = is_LibraryList;
			dw_excel.LibraryList = is_LibraryList;
			dw_tree.LibraryList = is_LibraryList;
			if (dw_1 != null) dw_1.LibraryList = is_LibraryList;
		}

		public virtual string GetCommodityListDataWindowObject()
		{
			return string.Empty;
		}

		public virtual void SetDataObject(Control c)
		{
			if (c == null) c = this;
			foreach (Control iv_c in c.Controls)
			{
				if (RemoveObjectList.Contains("," + iv_c.Name + ",")) continue;
				if (iv_c is n_dwobject)
				{
					if (!dwctrls.Contains(iv_c as n_dwobject)) dwctrls.Add(iv_c as n_dwobject);
					iv_c.GotFocus += (s, e) => GotFocusControl = s as Control;
					(iv_c as n_dwobject).RightMenuClick -= dw_RightMenuClick;
					(iv_c as n_dwobject).RightMenuClick += dw_RightMenuClick;
				}
				else SetDataObject(iv_c);
			}
		}

		/// <summary>An item of a grid's right-click menu goes to the window's RightMenuClicked.</summary>
		private void dw_RightMenuClick(object sender, EventArgs e)
		{
			RightMenuClicked(sender, e);
		}

		#region 查询
		public override bool ue_query()
		{
			xdic qs = ue_open_query(is_query_window, string.Empty, null);
			if (qs == null) return false;
			return ue_query(qs, null, true);
		}

		/// <summary>Checks the conditions, keeps them in jquery and fills the main grid from them.</summary>
		public virtual bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
		{
			string ls_errmsg = string.Empty;
			xdic lqs = qs as xdic ?? new xdic();
			jquery = lqs;
			// A string is a where fragment for this query alone (as in ShowDetailInfo).
			if (qs is string) lqs = new xdic("where", qs);
			if (!CheckQuery(ref ls_errmsg) || !CheckQuery(ref ls_errmsg, lqs))
			{
				if (ls_errmsg != string.Empty) MsgBox.ShowError(ls_errmsg);
				return false;
			}
			lqs = GetQuickObject(lqs); // what the sheet's own list adds (盘点差异: the days ticked in it)
			if (!ModifyQueryData(lqs)) return false;
			SetOtherQueryCondition(lqs);
			return GetQueryResult(zg1 ?? zg, lqs, string.Empty);
		}

		/// <summary>Shows the query DataWindow as a dialog, filled with the last and the default conditions; null when cancelled.</summary>
		public virtual xdic ue_open_query(string as_query_window, string as_filter = "", object as_data = null)
		{
			xdic qs = jquery == null ? new xdic() : ForestJson.Clone(jquery);
			if (DataWindowClearDate == "YES") foreach (string ls_key in qs.Keys.Where(k => qs[k] is DateTime).ToList()) qs.Remove(ls_key);
			if (as_data is xdic) foreach (var kv in (xdic)as_data) qs[kv.Key] = kv.Value;
			InitQuery(qs);
			if (string.IsNullOrEmpty(as_query_window)) return GetQueryData(qs, as_query_window);

			dw_query.LibraryList = is_LibraryList;
			dw_query.DataWindowObject = as_query_window;
			dw_query.Reset();
			dw_query.InsertRow(0);
			ModifyDefaultQueryData(qs);
			foreach (var kv in qs)
				if (kv.Value != null && dw_query.DataWindowColumnExists(kv.Key)) dw_query.SetItem(1, kv.Key, kv.Value);

			if (!ShowQueryDialog(this, dw_query)) return null;
			foreach (var kv in dw_query.ExportJson(1, 1)[0]) qs[kv.Key] = kv.Value;
			return GetQueryData(qs, as_query_window);
		}

		/// <summary>Shows a query DataWindow in a dialog of its own; true when the operator confirms.</summary>
		public static bool ShowQueryDialog(IWin32Window owner, n_dwobject dwo)
		{
			using (Form lw_query = new Form())
			{
				Button lb_ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
				Button lb_cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
				Panel lp_button = new Panel { Dock = DockStyle.Bottom, Height = 30 };
				lp_button.Controls.Add(lb_ok);
				lp_button.Controls.Add(lb_cancel);
				lw_query.Text = "查询条件";
				lw_query.StartPosition = FormStartPosition.CenterParent;
				lw_query.Size = new Size(600, 400);
				lw_query.AcceptButton = lb_ok;
				lw_query.CancelButton = lb_cancel;
				lw_query.Controls.Add(dwo);
				lw_query.Controls.Add(lp_button);
				DialogResult lr_value = lw_query.ShowDialog(owner);
				lw_query.Controls.Remove(dwo);
				return lr_value == DialogResult.OK && dwo.AcceptText();
			}
		}

		/// <summary>The conditions of the query DataWindow's first row, over those given.</summary>
		public virtual xdic GetQueryData(xdic qs, string QueryWindow = "")
		{
			if (qs == null) qs = new xdic();
			if (QueryWindow != string.Empty && dw_query.DataWindowObject == QueryWindow && dw_query.RowCount > 0)
				foreach (var kv in dw_query.ExportJson(1, 1)[0]) qs[kv.Key] = kv.Value;
			return qs;
		}

		public virtual void InitQuery(xdic qs)
		{
		}

		/// <summary>Default conditions: start and end date of today.</summary>
		public virtual void ModifyDefaultQueryData(xdic qs)
		{
			foreach (string ls_col in new[] { "startdate", "enddate", "busdate1", "busdate2" })
				if (qs[ls_col] == null && dw_query.DataWindowColumnExists(ls_col)) qs[ls_col] = DateTime.Today;
		}

		public virtual bool ModifyQueryData(xdic obj = null)
		{
			return true;
		}

		public virtual bool CheckQuery(ref string as_errmsg)
		{
			return true;
		}

		public virtual bool CheckQuery(ref string as_errmsg, xdic qs)
		{
			return true;
		}

		/// <summary>The main grid's SQL with the conditions, the sheet's own where text, the operator rights and the providers.</summary>
		public virtual string GetQuerySQL(xdic qs)
		{
			if (is_sql_where.TrimStart().StartsWith("execute", StringComparison.OrdinalIgnoreCase)) return is_sql_where;
			string ls_sql = GetQuerySyntax(dw_main);
			if (ls_sql.TrimStart().StartsWith("execute", StringComparison.OrdinalIgnoreCase)) return GenerateProcedureString(qs ?? new xdic(), ls_sql);
			ls_sql = GenerateSQlQuery(qs, ls_sql);
			if (is_sql_where.Trim() != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, is_sql_where);
			ls_sql = AddOperatorPurCondition(ls_sql, op_code);
			string ls_provider = GetProviderList(SYS.organ_code);
			return ls_provider == string.Empty ? ls_sql : AddProviderToQuery(ls_sql, ls_provider);
		}

		/// <summary>Runs the query as text rows into the main grid.</summary>
		public virtual bool GetQueryResult(IForestConnection zg1, object qs = null, string as_curentid = "")
		{
			if (zg1 == null) zg1 = zg;
			string ls_data = zg1.GetSQLResult(GetQuerySQL(qs as xdic));
			if (zg1.ErrorMessage != string.Empty && string.IsNullOrEmpty(ls_data))
			{
				MsgBox.ShowError("查询失败:" + zg1.ErrorMessage);
				return false;
			}
			// ModifyQueryResult merges into dw_temp holding the rows, unless the sheet keeps another object there (a grid made from dw_temp's syntax keeps the same select)
			if (dw_temp.DataWindowObject == string.Empty || dw_temp.DataWindowObject == dw_main.DataWindowObject || dw_main.DataWindowObject == string.Empty && dw_temp.Describe("DataWindow.Table.Select") == dw_main.Describe("DataWindow.Table.Select"))
			{
				if (dw_main.DataWindowObject != string.Empty) dw_temp.DataWindowObject = dw_main.DataWindowObject;
				dw_temp.Reset();
				if (!string.IsNullOrEmpty(ls_data)) dw_temp.ImportString(ls_data, FileSaveAsType.Text);
			}
			ls_data = ModifyQueryResult(zg1, ls_data);
			dw_main.SetRedrawOff();
			dw_main.Reset();
			if (!string.IsNullOrEmpty(ls_data)) dw_main.ImportString(ls_data, FileSaveAsType.Text);
			dw_main.ResetUpdateStatus();
			GetOtherResult(zg1, qs as xdic);
			bool lb_return = ue_retrieveend(zg1, as_curentid);
			dw_main.SetRedrawOn();
			return lb_return;
		}

		/// <summary>Runs the query as JSON rows into the main grid.</summary>
		public virtual bool GetQueryJson(IForestConnection zg1, object qs, string as_curentid = "")
		{
			if (zg1 == null) zg1 = zg;
			List<xdic> list = zg1.GetSQLJSon(GetQuerySQL(qs as xdic)) as List<xdic>;
			if (list == null)
			{
				MsgBox.ShowError("查询失败:" + zg1.ErrorMessage);
				return false;
			}
			dw_main.SetRedrawOff();
			dw_main.Reset();
			dw_main.ImportJson(list);
			dw_main.ResetUpdateStatus();
			GetOtherResult(zg1, qs as xdic);
			bool lb_return = ue_retrieveend(zg1, as_curentid);
			dw_main.SetRedrawOn();
			return lb_return;
		}

		public virtual bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			if (dw_main.RowCount > 0) dw_main.ScrollToRow(1);
			ue_setMenu("m_savexls", "enabled", dw_main.RowCount > 0 ? "true" : "false");
			return true;
		}

		/// <summary>A condition of one query item: dates by the table's busdate, other items as columns of the table; the goods' code, category, name and barcode through the goods (of a bill head: through its lines).</summary>
		public virtual string AddCondition(string ls_item, string ls_value)
		{
			string ls_table = DSTable == string.Empty ? string.Empty : DSTable + ".";
			string ls_esc = ls_value.Replace("\\", "\\\\").Replace("'", "''");
			switch (ls_item.ToLower())
			{
				case "startdate":
				case "busdate1":
					return string.Format(" and {0}busdate>='{1}' ", ls_table, ls_esc);
				case "enddate":
				case "busdate2":
					// A plain date takes in its whole day; an end with a time ends at that time.
					return string.Format(" and {0}busdate<date_add('{1}',interval if(timestamp('{1}')=date('{1}'),86400,1) second) ", ls_table, ls_esc);
				case "code":
					if (DSTable == "billdata_fath" || DSTable == "sell_fath" || DSTable == "adjust_fath") return string.Format(" and {0}.id in (select id from {1} where code='{2}') ", DSTable, DSTable.Replace("_fath", "_chi"), ls_esc);
					goto case "organ";
				case "id":
				case "organ":
				case "depart":
				case "provider":
				case "client":
					return string.Format(" and {0}{1}='{2}' ", ls_table, ls_item, ls_esc);
				case "sort": // the category, name or barcode of the goods: of the goods list itself, or of the goods of the sales, stock, ledger and bill lines
				case "name":
				case "main_barcode":
					string ls_goods = string.Format(ls_item == "name" ? "name like '%{1}%'" : "{0} like '{1}%'", ls_item, ls_esc);
					if (DSTable == "commodity") return " and commodity." + ls_goods + " ";
					if (DSTable == "account" || DSTable == "cur_stock" || DSTable == "sell_data") return string.Format(" and {0}code in (select code from commodity where {1}) ", ls_table, ls_goods);
					if (DSTable == "billdata_fath" || DSTable == "sell_fath") return string.Format(" and {0}.id in (select id from {1} where code in (select code from commodity where {2})) ", DSTable, DSTable.Replace("_fath", "_chi"), ls_goods);
					break;
			}
			return string.Empty;
		}

		public virtual string AddOtherCondition(xdic dic)
		{
			return string.Empty;
		}
		#endregion

		#region 控件
		/// <summary>A row of radio buttons; "***" in an item adds a text box after it.</summary>
		public override GroupBox CreateHRedioBox(string as_items, string as_checked, int ai_space = 10, string as_name = "")
		{
			return CreateBox(as_items, "," + as_checked + ",", ai_space, as_name, true, true);
		}

		public virtual GroupBox CreateVRedioBox(string as_items, string as_checked, int ai_space, string as_name = "", int ai_x = 0, int ai_height = 16)
		{
			return CreateBox(as_items, "," + as_checked + ",", ai_space, as_name, true, false);
		}

		public virtual GroupBox CreateHCheckBox(string as_items, string as_checked, int ai_space, string as_name = "", int ai_x = 0, int ai_height = 16)
		{
			return CreateBox(as_items, "," + as_checked + ",", ai_space, as_name, false, true);
		}

		public virtual GroupBox CreateVCheckBox(string as_items, string as_checked, int ai_space, string as_name = "", int ai_x = 0, int ai_height = 16)
		{
			return CreateBox(as_items, "," + as_checked + ",", ai_space, as_name, false, false);
		}

		private GroupBox CreateBox(string as_items, string as_checked, int ai_space, string as_name, bool ab_radio, bool ab_horizontal)
		{
			GroupBox lg_box = new GroupBox();
			lg_box.Name = as_name;
			lg_box.Text = as_name.StartsWith("gbox") ? string.Empty : as_name;
			int li_x = 5, li_y = 12;
			foreach (string ls_item in as_items.Split(','))
			{
				ButtonBase lb_item = ab_radio ? new RadioButton() : new CheckBox();
				lb_item.Text = ls_item.Replace("***", string.Empty);
				lb_item.Name = ls_item;
				lb_item.Tag = ls_item;
				lb_item.AutoSize = true;
				lb_item.Location = new Point(li_x, li_y);
				if (ab_radio)
				{
					(lb_item as RadioButton).Checked = as_checked.Contains("," + ls_item + ",");
					(lb_item as RadioButton).CheckedChanged += (s, e) => radio_CheckedChanged(s, e);
				}
				else
				{
					(lb_item as CheckBox).Checked = as_checked.Contains("," + ls_item + ",");
					(lb_item as CheckBox).CheckedChanged += (s, e) => chk1_CheckedChanged(s, e);
				}
				lg_box.Controls.Add(lb_item);
				lb_item.Size = lb_item.PreferredSize; // Mono's auto-size only grows a box: at its default 104 px it lay over the next choice
				int li_width = lb_item.PreferredSize.Width;
				if (ls_item.Contains("***"))
				{
					TextBox lt_value = new TextBox { Width = 40, Location = new Point(li_x + li_width, li_y - 3) };
					lt_value.Tag = lb_item.Name;
					lb_item.Tag = lt_value;
					if (ab_radio) lt_value.TextChanged += (s, e) => RadioTextBox_TextChanged(s, e);
					else lt_value.TextChanged += (s, e) => GroupTextBox_TextChanged(s, e);
					lg_box.Controls.Add(lt_value);
					li_width += 45;
				}
				if (ab_horizontal) li_x += li_width + ai_space;
				else li_y += lb_item.PreferredSize.Height + ai_space;
			}
			lg_box.Size = ab_horizontal ? new Size(li_x + 5, 36) : new Size(160, li_y + 5);
			return lg_box;
		}

		/// <summary>A row of buttons whose clicks go to RightMenuClicked.</summary>
		public virtual Panel CreateHButtonPanel(string as_items, int ai_space, int ai_x = 0)
		{
			Panel lp_panel = new Panel { Height = 30 };
			int li_x = ai_x;
			foreach (string ls_item in as_items.Split(','))
			{
				Button lb_item = CreateButton(ls_item);
				lb_item.Location = new Point(li_x, 2);
				lp_panel.Controls.Add(lb_item);
				li_x += lb_item.Width + ai_space;
			}
			lp_panel.Width = li_x;
			return lp_panel;
		}

		public override Panel CreateQuickMenuPanel(string as_items, bool ab_vertical, string as_name = "")
		{
			Panel lp_panel = CreateHButtonPanel(as_items, 3, 0);
			lp_panel.Name = as_name;
			return lp_panel;
		}

		public virtual Button CreateButton(string as_text)
		{
			Button lb_item = new Button { Text = as_text, Tag = as_text, AutoSize = true };
			lb_item.Click += (s, e) => RightMenuClicked(s, e);
			return lb_item;
		}

		public virtual GroupBox CreateHButton(string as_items, int ai_space, int ai_x = 0)
		{
			GroupBox lg_box = new GroupBox { Height = 36 };
			Panel lp_panel = CreateHButtonPanel(as_items, ai_space, ai_x);
			lp_panel.Location = new Point(3, 8);
			lg_box.Controls.Add(lp_panel);
			lg_box.Width = lp_panel.Width + 6;
			return lg_box;
		}

		/// <summary>A column of buttons whose clicks go to RightMenuClicked.</summary>
		public virtual Panel CreateVButtonPanel(string as_items, int ai_space, int ai_y = 0)
		{
			Panel lp_panel = new Panel();
			int li_y = ai_y;
			foreach (string ls_item in as_items.Split(','))
			{
				Button lb_item = CreateButton(ls_item);
				lb_item.Location = new Point(0, li_y);
				lp_panel.Controls.Add(lb_item);
				li_y += lb_item.Height + ai_space;
				lp_panel.Width = Math.Max(lp_panel.Width, lb_item.PreferredSize.Width);
			}
			lp_panel.Height = li_y;
			return lp_panel;
		}

		public virtual GroupBox CreateVButton(string as_items, int ai_space)
		{
			GroupBox lg_box = new GroupBox();
			Panel lp_panel = CreateVButtonPanel(as_items, ai_space);
			lp_panel.Location = new Point(3, 12);
			lg_box.Controls.Add(lp_panel);
			lg_box.Size = new Size(lp_panel.Width + 6, lp_panel.Height + 15);
			return lg_box;
		}

		public virtual GroupBox CreateQuickGroupBox(string as_name)
		{
			dw_quick.LibraryList = is_LibraryList;
			return new GroupBox { Name = as_name, Size = new Size(200, 36) };
		}

		/// <summary>A titled text box whose changes go to GroupTextBox_TextChanged.</summary>
		public virtual GroupBox CreateTextGroupBox(string as_title, string as_value, string as_name, int ai_width)
		{
			GroupBox lg_box = new GroupBox { Name = as_name, Text = as_title, Size = new Size(ai_width + 12, 40) };
			TextBox lt_value = new TextBox { Text = as_value, Width = ai_width, Location = new Point(6, 14) };
			lt_value.TextChanged += (s, e) => GroupTextBox_TextChanged(s, e);
			lg_box.Controls.Add(lt_value);
			return lg_box;
		}

		public virtual DateTimePicker CreateDateTimePicker()
		{
			return new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
		}

		public virtual RadioButton GetGroupBoxRadioOptions(GroupBox gb)
		{
			return gb.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked);
		}

		/// <summary>The checked items of a box, joined by commas.</summary>
		public virtual string GetGroupBoxOptions(GroupBox gb)
		{
			return string.Join(",", gb.Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Tag as string ?? c.Text));
		}

		public virtual void chk1_CheckedChanged(object sender, EventArgs e)
		{
		}

		public virtual void RadioTextBox_TextChanged(object sender, EventArgs e)
		{
		}

		public virtual void GroupTextBox_TextChanged(object sender, EventArgs e)
		{
		}

		public virtual void QuickBox_EditChanged(object sender, KeyEventArgs e)
		{
			if (e != null && e.KeyCode != Keys.Enter) return;
			string ls_errmsg = string.Empty;
			if (!SetQuickQueryString(zg, dw_query, QuickBox.Text.Trim(), ref ls_errmsg) && ls_errmsg != string.Empty)
				MsgBox.ShowError(ls_errmsg);
		}

		/// <summary>The quick box's text as a code condition of the query.</summary>
		public virtual bool SetQuickQueryString(IForestConnection zgp, n_dwobject dw_quick, string as_data, ref string as_errmsg)
		{
			if (as_data == string.Empty) return false;
			xdic qs = jquery == null ? new xdic() : ForestJson.Clone(jquery);
			qs["code"] = as_data;
			return ue_query(qs, zgp, true);
		}

		public void RightMenuClicked(object sender)
		{
			RightMenuClicked(sender, EventArgs.Empty);
		}

		public virtual void dw_report_DoubleClick(object sender, EventArgs e)
		{
		}

		public virtual void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
		}
		#endregion

		/// <summary>Loads the drop-down lists of a grid's columns through the connection.</summary>
		public virtual void DataWindowChildLoadInfo(object as_type)
		{
			DataWindowChildLoadInfo(null, dw_main ?? dw_report, string.Empty, as_type as string);
		}

		public override void DataWindowChildLoadInfo(IForestConnection zg1, object dwo = null, string as_column = "", string as_type = "", string as_redraw = "YES", string as_reset = "no")
		{
			if (zg1 == null) zg1 = zg;
			List<n_dwobject> list = dwo is IEnumerable<n_dwobject> ? ((IEnumerable<n_dwobject>)dwo).ToList()
				: new List<n_dwobject> { dwo as n_dwobject ?? dwctrls.Find(row => row.Name == dwo as string) ?? dw_main };
			foreach (n_dwobject dw in list)
			{
				if (dw == null || dw.DataWindowObject == string.Empty) continue;
				foreach (var column in dw.dwColumn)
				{
					if (as_column != string.Empty && column.ColumnName != as_column) continue;
					if (dw.Describe(column.ColumnName + ".dddw.name").Trim('?', '!') == string.Empty) continue;
					if (dw.GetChild(column.ColumnName).RowCount == 0 || as_reset == "yes") dw.DataWindowChildRemoteRetrieve(zg1, column.ColumnName);
				}
			}
		}

		public virtual void ue_search(n_dwobject dws, string as_condition, int ai_start)
		{
			if (as_condition == "adfasfadfdas") as_condition = dws.is_SearchCondition;
			else dws.is_SearchCondition = as_condition;
			int ll_row = dws.FindRow(as_condition, ai_start, dws.RowCount);
			if (ll_row <= 0)
			{
				MsgBox.Show("没有找到符合条件的记录!");
				return;
			}
			dws.ScrollToRow(ll_row);
			dws.SelectRow(0, false);
			dws.SelectRow(ll_row, true);
		}

		/// <summary>Keeps a grid's layout as the operator's own style in a local file, or drops it for the definition's.</summary>
		public virtual void SystemDWSProcess(n_dwobject dwo, string as_text)
		{
			if (dwo == null || dwo.DataWindowObject == string.Empty) return;
			string ls_file = System.IO.Path.Combine(Jalmevik.NoName.ApplicationPath, "dwstyle", ClassName + "." + dwo.Name + "." + op_code + ".srd");
			if (as_text.StartsWith("设置为"))
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ls_file));
				System.IO.File.WriteAllText(ls_file, dwo.Describe("DataWindow.Syntax"), Encoding.UTF8);
			}
			else if (as_text.StartsWith("清除") || as_text.StartsWith("恢复"))
			{
				if (System.IO.File.Exists(ls_file)) System.IO.File.Delete(ls_file);
				List<xdic> list = dwo.ExportJson(1, dwo.RowCount, "exportnull=yes");
				string ls_object = dwo.DataWindowObject;
				dwo.DataWindowObject = string.Empty;
				dwo.DataWindowObject = ls_object;
				dwo.ImportJson(list);
			}
		}

		public virtual void ShowReceiptInfo(string as_text, List<xdic> list)
		{
			if (list.Count > 0) ShowDetailInfo("dw_sell_waste_detail", list[0]);
		}

		public virtual void PrintLabel()
		{
			List<xdic> list = dw_main.ExportJson(1, dw_main.RowCount, "isSelected()");
			if (list.Count == 0) list = dw_main.ExportJson(1, dw_main.RowCount);
			if (list.Count > 0) CreateEmptyLabel(new xdic(), list);
		}

		/// <summary>Saves a grid's rows to a JSON file.</summary>
		public virtual void ExportJson(n_dwobject dwo, string as_name)
		{
			if (dwo == null) return;
			using (SaveFileDialog ld_file = new SaveFileDialog { FileName = as_name + ".json", Filter = "json|*.json" })
			{
				if (ld_file.ShowDialog() != DialogResult.OK) return;
				System.IO.File.WriteAllText(ld_file.FileName, xjson.to_string(dwo.ExportJson(1, dwo.RowCount)), Encoding.UTF8);
			}
		}

		/// <summary>Appends the rows of a JSON file (or of the given data) to a grid; false when none came in.</summary>
		public virtual bool ImportJson(n_dwobject dwo, object obj1)
		{
			if (dwo == null) return false;
			if (obj1 == null)
				using (OpenFileDialog ld_file = new OpenFileDialog { Filter = "json|*.json" })
				{
					if (ld_file.ShowDialog() != DialogResult.OK) return false;
					obj1 = System.IO.File.ReadAllText(ld_file.FileName, Encoding.UTF8);
				}
			return dwo.ImportJson(obj1) > 0;
		}

		/// <summary>A FastReport template listing the header and detail columns, one text per column.</summary>
		public virtual void CreateFastReportTemplate(List<xdic> columns_fath, List<xdic> columns_head, List<xdic> columns_body, string tFile)
		{
			StringBuilder ls_frx = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Report>\r\n<ReportPage Name=\"Page1\">\r\n");
			int li_band = 0;
			foreach (List<xdic> list in new[] { columns_fath, columns_head, columns_body })
			{
				li_band++;
				ls_frx.AppendFormat("<DataBand Name=\"Data{0}\" Height=\"20\">\r\n", li_band);
				int li_x = 0;
				foreach (xdic column in list)
				{
					ls_frx.AppendFormat("<TextObject Name=\"Text{0}_{1}\" Left=\"{2}\" Width=\"100\" Height=\"18\" Text=\"[{1}]\"/>\r\n", li_band, System.Security.SecurityElement.Escape(column.GetString("name")), li_x);
					li_x += 100;
				}
				ls_frx.Append("</DataBand>\r\n");
			}
			ls_frx.Append("</ReportPage>\r\n</Report>\r\n");
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tFile));
			System.IO.File.WriteAllText(tFile, ls_frx.ToString(), Encoding.UTF8);
		}

		#region 配置
		/// <summary>An item (message, title) of this window's setting row in window_config.</summary>
		public virtual string GetWindowConfig(string as_code, string as_item, string as_default)
		{
			return GetWindowConfig(ClassName, as_code, as_item, as_default);
		}

		public virtual string GetWindowConfig(string as_window, string as_code, string as_item, string as_default)
		{
			List<xdic> window_config = zg.GetSQLJSon("select `window`,code,title,message from window_config") as List<xdic> ?? new List<xdic>();
			xdic row = window_config.Find(r => r.GetString("code") == as_code && (as_window == string.Empty || r.GetString("window") == as_window));
			return row == null || row.GetString(as_item) == string.Empty ? as_default : row.GetString(as_item);
		}

		/// <summary>The setting items in the 选项 dialog, each with the value of its saved setting (configs), its own or its default: a check box, a list (value "text\tvalue/...") or a text box named by its code; 确定 gives them back with the chosen values in message, 取消 gives null.</summary>
		public virtual List<xdic> SetWindowConfig(List<xdic> items, List<xdic> configs)
		{
			using (Form lw_option = new Form { Text = "选项", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, Width = 460 })
			{
				ToolTip lt_tips = new ToolTip();
				List<Control> ll_boxes = new List<Control>();
				int li_y = 10;
				foreach (xdic item in items)
				{
					xdic config = configs?.Find(r => r.GetString("code") == item.GetString("code"));
					string[][] ls_pairs = item.GetString("value").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Split('\t')).Where(v => v.Length == 2).ToArray();
					string ls_value = config != null ? config.GetString("message") : item.ContainsKey("message") ? item.GetString("message") : item.GetString("default");
					ls_value = ls_pairs.FirstOrDefault(v => v[0] == ls_value && !ls_pairs.Any(w => w[1] == ls_value))?[1] ?? ls_value; // a default may name the shown text
					Control lc_box;
					if (item.GetString("type") == "checkbox") lc_box = new CheckBox { Text = item.GetString("text") == string.Empty ? item.GetString("title") : item.GetString("text"), Checked = ls_pairs.Length > 0 ? ls_value == ls_pairs[0][1] : ls_value == "YES", AutoSize = true };
					else if (item.GetString("type") == "listbox")
					{
						ComboBox lc_list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
						lc_list.Items.AddRange(ls_pairs.Select(v => (object)v[0]).ToArray());
						lc_list.SelectedIndex = Array.FindIndex(ls_pairs, v => v[1] == ls_value);
						lc_box = lc_list;
					}
					else lc_box = new TextBox { Text = ls_value, Width = 260 };
					lc_box.Name = item.GetString("code");
					lc_box.Location = new Point(150, li_y);
					lt_tips.SetToolTip(lc_box, item.GetString("tips"));
					lw_option.Controls.Add(new Label { Text = item.GetString("title"), Location = new Point(10, li_y + 3), AutoSize = true });
					lw_option.Controls.Add(lc_box);
					ll_boxes.Add(lc_box);
					li_y += 30;
				}
				Button lb_ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(250, li_y + 10) };
				Button lb_cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(340, li_y + 10) };
				lw_option.Controls.Add(lb_ok);
				lw_option.Controls.Add(lb_cancel);
				lw_option.AcceptButton = lb_ok;
				lw_option.CancelButton = lb_cancel;
				lw_option.ClientSize = new Size(440, li_y + 50);
				if (lw_option.ShowDialog() != DialogResult.OK) return null;
				for (int i = 0; i < items.Count; i++)
				{
					string[][] ls_pairs = items[i].GetString("value").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Split('\t')).Where(v => v.Length == 2).ToArray();
					if (ll_boxes[i] is CheckBox lc_check) items[i]["message"] = ls_pairs.Length > 1 ? ls_pairs[lc_check.Checked ? 0 : 1][1] : lc_check.Checked ? "YES" : "NO";
					else if (ll_boxes[i] is ComboBox lc_list) items[i]["message"] = lc_list.SelectedIndex < 0 ? string.Empty : ls_pairs[lc_list.SelectedIndex][1];
					else items[i]["message"] = ll_boxes[i].Text;
				}
			}
			return items;
		}

		public virtual bool VerifyConfigInfo(List<xdic> list)
		{
			return list.TrueForAll(r => r.GetString("code") != string.Empty);
		}

		/// <summary>The code length of a category level (大类, 中类, 明细类) from the grades of comm_sort.</summary>
		public virtual int GetSortLength(string as_type, string as_default)
		{
			List<xdic> list = zg.GetSQLJSon("select grade,max(length(code)) as len from comm_sort group by grade order by grade") as List<xdic>;
			if (list == null || list.Count == 0) return 10;
			int li_index = as_type == "大类" ? 0 : as_type == "中类" ? Math.Min(1, list.Count - 1) : list.Count - 1;
			return list[li_index].GetInt32("len");
		}

		/// <summary>An SQL text kept as a resource of the program.</summary>
		public virtual string readres(string as_namespace, string as_file)
		{
			using (System.IO.Stream lst_res = GetType().Assembly.GetManifestResourceStream(as_namespace + "." + as_file))
				return lst_res == null ? string.Empty : new System.IO.StreamReader(lst_res, Encoding.UTF8).ReadToEnd();
		}
		#endregion

		#region 子类的挂钩
		/// <summary>Builds the sheet's controls before its layout; the report grid is the main grid unless a subclass says otherwise.</summary>
		public virtual void CreateComponent()
		{
			if (dw_main == null) dw_main = dw_report;
		}

		/// <summary>The toolbar buttons this sheet offers: query, export and print for a report grid.</summary>
		protected virtual void SetOperatorMenu()
		{
			ue_setMenu("m_query", "enabled", "true");
			ue_setMenu("m_savexls", "enabled", "true");
			ue_setMenu("m_print", "enabled", "true");
		}

		protected virtual void ue_resize()
		{
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			ue_resize();
		}

		public virtual void LoadDataWindowData(object obj1)
		{
		}

		public virtual List<xdic> CreateMenuList(string as_menu)
		{
			return new List<xdic>();
		}

		public virtual bool SetMenuEnabled(string as_menu)
		{
			return true;
		}

		public virtual bool SetColumnVisible(IForestConnection zg1, string as_organ_code)
		{
			return true;
		}

		public virtual void SetControlStyle(object obj, string as_redraw = "YES")
		{
		}

		/// <summary>关闭 with typing not yet saved (rows that 保存 would write in the main grid or another grid it writes, or text a grid refuses) asks whether to save it: 是 saves (a failed save keeps the sheet), 否 closes, 取消 keeps the sheet.</summary>
		public virtual bool ue_CloseQuery()
		{
			if (!dw_chi.Union(new[] { dw_main }).Any(dw => dw != null && dw.IsValid && dw.is_UpdateTable != string.Empty && (!dw.AcceptText() || dw.DataWindowGenerateCommitSQL() != string.Empty))) return true;
			switch (MessageBox.Show("数据已修改,是否保存?", "询问", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
			{
				case DialogResult.Yes: return ue_save();
				case DialogResult.No: return true;
				default: return false;
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!ue_CloseQuery()) e.Cancel = true;
			base.OnFormClosing(e);
			if (e.Cancel || CustomControls.Count == 0) return;
			xdic ld_kept = new xdic();
			foreach (CheckBox lc_box in CustomControls.OfType<CheckBox>()) ld_kept[lc_box.Name] = new xdic("checked", lc_box.Checked ? "yes" : "no");
			(appconfig[ClassName] as xdic)["CustomControls"] = ld_kept;
		}

		/// <summary>Controls whose state the sheet keeps in its options when it closes (a check box: checked yes/no).</summary>
		public List<Control> CustomControls = new List<Control>();

		/// <summary>The kept state (an xdic) of the CustomControls control as_name in the options config, or null.</summary>
		public object GetControlConfig(xdic config, string as_name)
		{
			return ((config[ClassName] as xdic)?["CustomControls"] as xdic)?[as_name];
		}

		/// <summary>工具->选项: the sheet's options (ApplicationConfig) are set in the 选项 dialog and kept for the window in window_config (窗口参数), where GetWindowConfig reads them.</summary>
		public virtual bool ue_option()
		{
			List<xdic> ll_items = (appconfig?[ClassName] as xdic)?["ApplicationConfig"] as List<xdic>;
			if (ll_items == null || ll_items.Count == 0)
			{
				MsgBox.ShowError("当前窗口无自定义选项!");
				return false;
			}
			List<xdic> ll_configs = zg.GetSQLJSon(string.Format("select * from window_config where `window`='{0}'", ClassName)) as List<xdic> ?? new List<xdic>();
			List<xdic> list = SetWindowConfig(ll_items.ConvertAll(r => new xdic("code", r["code"], "title", r["title"], "type", r["type"], "text", r["text"], "value", r["value"], "default", r["default"], "tips", r["tips"])), ll_configs);
			if (list == null || !VerifyConfigInfo(list)) return false;
			foreach (xdic row in list)
			{
				row["corpid"] = SYS.corpid;
				row["operator"] = "SYSTEM";
				row["window"] = ClassName;
				row["state"] = "正常";
			}
			if (!zg.ExecuteSQLTransaction(ForestJson.to_sql(list, "window_config", "replace", "corpid,operator,window,code,message,title,type,state")))
			{
				MsgBox.ShowError("选项保存失败:" + zg.ErrorMessage);
				return false;
			}
			appconfig["window_config"] = null; // the sheets read the options again
			return true;
		}

		/// <summary>另存: the grid the user is in (the one last focused, else the main grid), as 导出 picks it.</summary>
		public override bool ue_saveas()
		{
			n_dwobject ldw_save = GotFocusControl as n_dwobject ?? dw_main;
			return ldw_save != null && ldw_save.IsValid && ue_saveas(ldw_save);
		}

		public virtual bool ue_saveas(n_dwobject dwo)
		{
			return ue_savexls(dwo, null, string.Empty);
		}

		public virtual bool ue_show_billinfo(n_dwobject n_dws)
		{
			return true;
		}

		public virtual object oFunc1(object sender, object obj1)
		{
			return null;
		}

		public virtual object SetChooseInfo()
		{
			return null;
		}

		public virtual string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			return as_info;
		}

		public virtual string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			return as_info;
		}

		public virtual string GetQuickSearchCondition(string as_item, string as_data)
		{
			return AddCondition(as_item, as_data);
		}

		public virtual string AddQuickCondition(string as_item, string as_value)
		{
			return AddCondition(as_item, as_value);
		}

		public virtual xdic GetQuickObject(xdic qs)
		{
			return qs;
		}

		public virtual string AddOperatorTreePurCondition(string as_sql, string as_operator)
		{
			return as_sql;
		}

		public virtual string GetDetailDataColumn(n_dwobject dwDetail)
		{
			return string.Empty;
		}

		public virtual xdic SetRightData(xdic dic)
		{
			return dic;
		}

		public virtual string GetRightWhere(xdic dic)
		{
			return string.Empty;
		}

		/// <summary>The goods categories as a tree (CategoryTree) on the sheet's left panel, panelTree; a category chosen goes to SortTreeSelectChanged.</summary>
		public virtual void ShowSortTree()
		{
			if (panelTree.Controls.OfType<CategoryTree>().Any()) return;
			CategoryTree ltv_sort = new CategoryTree { Dock = DockStyle.Fill };
			ltv_sort.AfterSelect += (s, e) => SortTreeSelectChanged((e.Node.Tag as NodeTag)?.Data);
			panelTree.Controls.Add(ltv_sort);
			if (panelTree.Parent == null) Controls.Add(panelTree);
			panelTree.SendToBack();
			IntPtr lp_handle = ltv_sort.Handle; // made on the sheet's thread, so that the tree's loading thread hands its nodes over by Invoke (Invoke runs on the calling thread while a control has no handle)
			ltv_sort.LoadSQL(zg.GetSQLJSon("select code,name,parent,(case when exists(select 1 from comm_sort c1 where c1.parent=comm_sort.code) then '否' else '是' end) as grade from comm_sort where state='正常' order by code") as List<xdic> ?? new List<xdic>());
		}

		/// <summary>The report's goods of the category chosen and the categories under it (所有商品: all).</summary>
		public virtual void SortTreeSelectChanged(xdic dic)
		{
			if (dic == null || !dw_report.DataWindowColumnExists("sort")) return;
			dw_report.SetFilter(dic.GetString("code") == string.Empty ? string.Empty : "sort like '" + dic.GetString("code").Replace("~", "~~").Replace("'", "~'") + "%'");
			dw_report.Filter();
		}

		public virtual void QuickBox_TextChanged(object sender, KeyEventArgs e)
		{
		}

		public virtual void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
		}

		public virtual void dw_tree_DoubleClick(object sender, EventArgs e)
		{
		}

		public virtual void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
		}

		public virtual void dw_report_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
		}

		public virtual int dw_report_CheckDataInput(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			return 0;
		}
		#endregion

		#region 命令
		/// <summary>A bill in a spreadsheet: the template's {column} cells from the head, its row naming columns only the lines have once per line; without a template, the titles of the head and of the lines over their values.</summary>
		public virtual bool FormatBillToExcel(DevExpress.XtraSpreadsheet.SpreadsheetControl sp, n_dwobject dw_fath, n_dwobject dw_chi, string as_billid, string as_file)
		{
			int li_fath = dw_fath.FindRow("id='" + as_billid + "'", 1, dw_fath.RowCount);
			if (li_fath <= 0) return false;
			dw_fath.ScrollToRow(li_fath); // the bill made current, so that the lines (dw_chi) are its own
			if (sp == null) sp = spc = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
			if (System.IO.File.Exists(as_file)) sp.LoadDocument(as_file);
			else
			{
				sp.CreateNewDocument();
				foreach (int li_top in new[] { 0, 3 })
				{
					n_dwobject dw = li_top == 0 ? dw_fath : dw_chi;
					int li_col = 0;
					foreach (var column in dw.dwColumn)
					{
						string ls_title = dw.Describe(column.ColumnName + "_t.text").Trim('?', '!', '"');
						sp.Document.Worksheets[0][li_top, li_col].Value = ls_title == string.Empty ? column.ColumnName : ls_title;
						sp.Document.Worksheets[0][li_top + 1, li_col++].Value = "{" + column.ColumnName + "}";
					}
				}
			}
			DevExpress.Spreadsheet.Worksheet ws = sp.Document.Worksheets[0];
			foreach (int li_row in ws.Search("{", new DevExpress.Spreadsheet.SearchOptions()).Select(c => c.RowIndex).Distinct().OrderByDescending(r => r).ToList())
			{
				string[] ls_template = Enumerable.Range(0, 256).Select(c => ws[li_row, c].Value?.ToString()).ToArray();
				bool lb_detail = dw_chi.dwColumn.Any(column => !dw_fath.DataWindowColumnExists(column.ColumnName) && ls_template.Any(t => t != null && t.Contains("{" + column.ColumnName + "}")));
				if (lb_detail && dw_chi.RowCount > 1) ws.Rows.Insert(li_row + 1, dw_chi.RowCount - 1);
				for (int i = 0; i < (lb_detail ? Math.Max(dw_chi.RowCount, 1) : 1); i++)
					for (int c = 0; c < ls_template.Length; c++)
						if (ls_template[c] != null && ls_template[c].Contains("{"))
							ws[li_row + i, c].Value = !lb_detail ? FillBillText(ls_template[c], dw_fath, li_fath) : dw_chi.RowCount == 0 ? string.Empty : FillBillText(ls_template[c], dw_chi, i + 1);
			}
			return true;
		}

		/// <summary>Prints plain text on the named printer.</summary>
		public virtual void WinPrint(string as_text, string as_printer)
		{
			System.Drawing.Printing.PrintDocument lp_doc = new System.Drawing.Printing.PrintDocument();
			lp_doc.PrinterSettings.PrinterName = as_printer;
			lp_doc.PrintPage += (s, pe) => pe.Graphics.DrawString(as_text, new Font("宋体", 10), Brushes.Black, pe.MarginBounds.Location);
			lp_doc.Print();
		}

		private static string FillBillText(string as_text, n_dwobject dw, int ai_row)
		{
			foreach (var column in dw.dwColumn)
			{
				if (!as_text.Contains("{" + column.ColumnName + "}")) continue;
				string ls_value = dw.DataWindowGetData(ai_row, column.ColumnName, DataBuffer.Primary, "no");
				as_text = as_text.Replace("{" + column.ColumnName + "}", ls_value == "null" ? string.Empty : ls_value);
			}
			return as_text;
		}

		public virtual bool ue_import(n_dwobject dwo, string as_data = "", string as_column = "")
		{
			return ue_import();
		}

		/// <summary>Saves a grid's rows as an Excel file chosen by the operator: an HTML table (.xls), or a workbook (.xlsx, what Excel导出 offers first).</summary>
		public virtual bool ue_savexls(n_dwobject dwo, object obj1, string as_file)
		{
			if (as_file == string.Empty)
				using (SaveFileDialog ld_file = new SaveFileDialog { FileName = FormTitle + (obj1 as string == "Excel导出" ? ".xlsx" : ".xls"), Filter = "Excel(HTML)|*.xls|Excel工作簿|*.xlsx", FilterIndex = obj1 as string == "Excel导出" ? 2 : 1 })
				{
					if (ld_file.ShowDialog() != DialogResult.OK) return false;
					as_file = ld_file.FileName;
				}
			return dwo.SaveAs(as_file, as_file.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? FileSaveAsType.Xlsx : FileSaveAsType.HtmlTable) == 1;
		}

		#region 导出、排序、过滤、预览、打印 (the main grid)
		public override bool ue_savexls()
		{
			if (dw_main == null || !dw_main.IsValid) return false;
			return ue_savexls(dw_main, null, string.Empty);
		}

		/// <summary>The main grid sorted by the columns chosen in w_basic_sort.</summary>
		public override bool ue_sort()
		{
			if (dw_main == null || !dw_main.IsValid) return false;
			w_basic_sort lw_sort = new w_basic_sort { Tag = dw_main.dwColumn };
			if (lw_sort.ShowDialog() != DialogResult.OK || (lw_sort.Tag as string ?? string.Empty) == string.Empty) return false;
			dw_main.SetSort((string)lw_sort.Tag);
			dw_main.Sort();
			return true;
		}

		/// <summary>The main grid's rows kept to the conditions of w_basic_filter, which the window shows again next time; no condition shows all rows.</summary>
		public override bool ue_filter()
		{
			if (dw_main == null || !dw_main.IsValid) return false;
			w_basic_filter lw_filter = new w_basic_filter { datainfo = FilterInfo?.GetString(WindowName) ?? string.Empty, Tag = dw_main.dwColumn };
			if (lw_filter.ShowDialog() != DialogResult.OK) return false;
			if (FilterInfo != null) FilterInfo[WindowName] = lw_filter.datainfo;
			try
			{
				dw_main.SetFilter(lw_filter.Tag as string ?? string.Empty);
				dw_main.Filter();
			}
			catch (Exception ex)
			{
				MsgBox.Show("语法错误:" + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>The pages of the main grid in the preview dialog, whose 打印 prints them.</summary>
		public override bool ue_printview()
		{
			string ls_file = SavePrintFile();
			if (ls_file == string.Empty) return false;
			w_basic_print lw_preview = new w_basic_print { PrintingSettings = PrintingSettings, system_dws = system_dws, Tag = ls_file };
			lw_preview.dw_preview.DataWindowObject = ls_file;
			lw_preview.dw_preview.Modify("DataWindow.Print.Preview='yes'");
			lw_preview.ShowDialog();
			System.IO.File.Delete(ls_file);
			return true;
		}

		/// <summary>Prints the main grid's rows on the printer of the print settings.</summary>
		public override bool ue_print()
		{
			string ls_file = SavePrintFile();
			if (ls_file == string.Empty) return false;
			try
			{
				dw_print.DataWindowObject = ls_file;
				if (!string.IsNullOrEmpty(PrintingSettings?.PrinterName)) dw_print.Modify(string.Format("DataWindow.Printer='{0}'", PrintingSettings.PrinterName));
				dw_print.Print();
			}
			catch (Exception ex)
			{
				MsgBox.ShowError("打印失败:" + ex.Message);
				return false;
			}
			finally
			{
				System.IO.File.Delete(ls_file);
			}
			return true;
		}

		/// <summary>The main grid's shown rows saved as a report file (on a bill sheet the current bill, saved first); empty when there is nothing to print or the operator may not print.</summary>
		protected string SavePrintFile()
		{
			string ls_msg = string.Empty;
			if (!uf_pur("P", ref ls_msg))
			{
				if (ls_msg != string.Empty) MsgBox.ShowWarning(ls_msg);
				return string.Empty;
			}
			if (dw_main == null || !dw_main.IsValid) return string.Empty;
			if (is_billid != string.Empty && !ue_save()) return string.Empty;
			string ls_path = System.IO.Path.Combine(Jalmevik.NoName.ApplicationPath, "RepoPrint");
			System.IO.Directory.CreateDirectory(ls_path);
			string ls_file = System.IO.Path.Combine(ls_path, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".psr");
			dw_main.SaveAs(ls_file, FileSaveAsType.PSReport);
			if (is_billid == string.Empty || !dw_main.DataWindowColumnExists(is_keycolumn)) return ls_file;
			dw_print.DataWindowObject = ls_file;
			dw_print.SetFilter(is_keycolumn + "='" + is_billid.Replace("'", "~'") + "'");
			dw_print.Filter();
			dw_print.SaveAs(ls_file, FileSaveAsType.PSReport);
			return ls_file;
		}
		#endregion

		public virtual bool uf_pur(string PurCode)
		{
			string ls_errmsg = string.Empty;
			bool lb_return = uf_pur(PurCode, ref ls_errmsg);
			if (!lb_return && ls_errmsg != string.Empty) MsgBox.ShowWarning(ls_errmsg);
			return lb_return;
		}

		/// <summary>The SELECT list and GROUP BY list of a statement kept to the given columns (the rest become null or sums).</summary>
		public virtual string[] DynamicSQLGroup(string as_sql, string as_groupby)
		{
			System.Text.RegularExpressions.RegexOptions lo_opt = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
			string ls_sql = System.Text.RegularExpressions.Regex.Replace(as_sql, @"^\s*select\s", string.Empty, lo_opt), ls_keep = "," + as_groupby.Trim(',') + ",";
			List<string> items = new List<string>(), sel = new List<string>(), grp = new List<string>();
			for (int i = 0, st = 0, depth = 0; i <= ls_sql.Length; i++)
			{
				bool lb_end = i == ls_sql.Length || (depth == 0 && System.Text.RegularExpressions.Regex.IsMatch(ls_sql.Substring(i, Math.Min(6, ls_sql.Length - i)), @"^\sfrom\s", lo_opt));
				if (lb_end || (depth == 0 && ls_sql[i] == ',')) { items.Add(ls_sql.Substring(st, i - st).Trim()); st = i + 1; }
				if (lb_end) break;
				depth += ls_sql[i] == '(' ? 1 : ls_sql[i] == ')' ? -1 : 0;
			}
			foreach (string it in items)
			{
				string ls_alias = System.Text.RegularExpressions.Regex.Match(it, @"(\w+)\W*$").Groups[1].Value;
				bool lb_keep = ls_keep.IndexOf("," + ls_alias + ",", StringComparison.OrdinalIgnoreCase) >= 0;
				bool lb_agg = System.Text.RegularExpressions.Regex.IsMatch(it, @"\b(sum|count|max|min|avg)\s*\(", lo_opt);
				sel.Add(lb_agg || lb_keep ? it : "null as " + ls_alias);
				if (lb_keep && !lb_agg) grp.Add(System.Text.RegularExpressions.Regex.Replace(it, @"\s+as\s+\w+\s*$", string.Empty, lo_opt));
			}
			return new[] { string.Join(",", sel), string.Join(",", grp) };
		}

		/// <summary>Adds computed columns to a grid from rows of name/title/expression.</summary>
		public virtual void CreateDataWindowColumn(n_dwobject dwo, object obj1, bool ab_reset = false)
		{
			IEnumerable<xdic> list = obj1 as IEnumerable<xdic> ?? (obj1 is xdic ? new[] { (xdic)obj1 } : new xdic[0]);
			foreach (xdic column in list)
			{
				string ls_name = column.GetString("name");
				if (ls_name == string.Empty || (!ab_reset && dwo.DataWindowObjectExists(ls_name))) continue;
				// coltype column: a result column of its datatype that rows are imported into.
				if (column.GetString("coltype") == "column")
					dwo.Modify(string.Format("create table(column=(type={0} name={1} dbname=\"{1}\" )) create column(band=detail alignment=\"1\" border=\"0\" x=\"{2}\" y=\"8\" height=\"60\" width=\"240\" name={1} visible=\"1\" )", column.GetString("datatype"), ls_name, dwo.GetDataWindowWidth() + 10));
				else
				dwo.Modify(string.Format("create compute(band=detail alignment=\"1\" expression=\"{0}\" border=\"0\" x=\"{1}\" y=\"8\" height=\"60\" width=\"240\" name={2} visible=\"1\" )",
					column.GetString("expression").Replace("\"", "~\""), dwo.GetDataWindowWidth() + 10, ls_name));
				dwo.Modify(string.Format("create text(band=header alignment=\"2\" text=\"{0}\" border=\"0\" x=\"{1}\" y=\"8\" height=\"60\" width=\"240\" name={2}_t )", column.GetString("title"), dwo.GetDataWindowWidth() + 10, ls_name));
			}
		}

		public virtual void SetReportTotalInfo()
		{
		}

		/// <summary>The commodity of a code or barcode, through the server's commodity service, into dw_commodity_list.</summary>
		public virtual string GetCommodityCode(string as_data, ref string as_name)
		{
			xdic row = xjson.to_object(zg.GetCommodityInfo(new xdic("code", as_data, "barcode", as_data))) as xdic;
			if (zg.IsCompleted != 1 || row == null) return string.Empty;
			dw_commodity_list.LibraryList = is_LibraryList;
			dw_commodity_list.DataWindowObject = GetCommodityListDataWindowObject();
			dw_commodity_list.Reset();
			dw_commodity_list.ImportJson(row);
			as_name = row.GetString("name");
			return row.GetString("code");
		}

		public virtual bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_name)
		{
			return as_data != string.Empty;
		}

		public virtual bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj, bool ab_refresh = true, string as_dropcolumn = "")
		{
			xdic json = obj as xdic ?? (obj as IList<xdic>)?.FirstOrDefault() ?? (obj as object[])?.OfType<xdic>().FirstOrDefault();
			if (json == null) return false;
			if (as_dropcolumn != string.Empty) json.Remove(as_dropcolumn);
			return SetDataWindowCommodityInfo(dw_target, ai_row, json, ab_refresh);
		}

		public virtual bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, n_dwobject dw_source, int ai_current_row, bool ab_refresh = true, string as_dropcolumn = "")
		{
			if (ai_current_row < 1 || ai_current_row > dw_source.RowCount) return false;
			return SetDataWindowCommodityInfo(dw_target, ai_row, dw_source.ExportJson(ai_current_row, ai_current_row)[0], ab_refresh, as_dropcolumn);
		}

		public virtual bool ue_import(object sender)
		{
			return ue_import();
		}

		public virtual bool ue_treasurer(string as_type)
		{
			return true;
		}

		public virtual bool ue_know()
		{
			return true;
		}

		public virtual bool ue_batch_verify()
		{
			return true;
		}

		public virtual bool ue_batch_cancel()
		{
			return true;
		}

		public virtual bool ue_sql_query()
		{
			return true;
		}

		public virtual bool ue_CheckData(int ai_state)
		{
			return true;
		}

		/// <summary>After a committed save: what was written is now the stored state, so a next save writes only what changes after it.</summary>
		public virtual void ue_save_sucess(int ai_row, bool ab_refresh)
		{
			if (dw_main != null && dw_main.IsValid) dw_main.ResetUpdateStatus();
			foreach (n_dwobject dw in dw_chi)
				if (dw.IsValid) dw.ResetUpdateStatus();
		}

		public virtual bool CheckDataWindowDeleteStatus(string as_name)
		{
			return !ib_verify; // an approved bill is read-only (w_bill_treasurer allows it)
		}

		/// <summary>The operator's right to a command ("A" add, "D" delete ...) from the rights list of the login.</summary>
		public virtual bool uf_pur(string PurCode, ref string as_Errmsg)
		{
			return uf_pur(op_code, ClassName, PurCode, ref as_Errmsg);
		}

		public virtual bool uf_pur(string as_operator, string PurCode, ref string as_Errmsg)
		{
			return uf_pur(as_operator, ClassName, PurCode, ref as_Errmsg);
		}

		public virtual bool uf_pur(string as_operator, string as_window, string PurCode, ref string as_Errmsg)
		{
			if (UserType == "超级用户") return true;
			xdic row = (purList ?? Program.purList)?.Find(r => r.GetString("type") == "功能" && r.GetString("subapp_id") == as_window && r.GetString("funct").Contains(PurCode));
			if (row == null || row.GetString("state") != "禁用") return true;
			as_Errmsg = "没有此项操作权限!";
			return false;
		}

		/// <summary>A connection for this sheet: the program's one, connected.</summary>
		public virtual bool ConnectToServer(ref IForestConnection zg1, string ShopCode)
		{
			if (zg1 == null) zg1 = zg;
			return zg1.IsConnected || zg1.Connect();
		}

		public virtual string GenerateCommitSQL(string as_dwname)
		{
			return string.Empty;
		}

		/// <summary>The operator-log SQL that ue_save adds to its batch.</summary>
		public virtual string GenerateOperatorLogSQL(StringBuilder as_syntax)
		{
			return string.Empty;
		}

		/// <summary>At a branch of a centre the centre's data is read-only unless the branch manages data.</summary>
		public virtual bool GetReadOnly()
		{
			return CenterID != string.Empty && IsDataManage != "YES";
		}

		/// <summary>One operator_log line for this operator and workstation; obj is its text or a row with oprinfo.</summary>
		public virtual void RecordOperationLog(object obj)
		{
			string[] ls_values = { SYS.corpid, op_code, op_name, base_function.GetLocalComputerName(), (obj as xdic ?? new xdic("oprinfo", obj)).GetString("oprinfo") };
			zg.ExecuteSQLTransaction(string.Format("insert into operator_log(corpid,oprtime,oprcode,oprname,workstation,oprinfo) values('{0}',now(),'{1}','{2}','{3}','{4}')",
				ls_values.Select(v => (v ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''")).ToArray()));
		}

		public virtual n_dwobject GetBatchDataWindowObject()
		{
			return dw_2;
		}

		public virtual string GetBatchDataWindowColumn()
		{
			return "code";
		}

		public virtual bool SetDataWindowCommodityInfo(n_dwobject dwo, int ai_row, xdic json, bool ab_all)
		{
			foreach (var kv in json)
				if (kv.Value != null && dwo.DataWindowColumnExists(kv.Key)) dwo.SetItem(ai_row, kv.Key, kv.Value);
			return true;
		}

		public virtual void SetDataWindowCommodityExInfo(List<xdic> list)
		{
		}

		public virtual xdic NewRequestJson(string as_type = "", xdic json = null)
		{
			return json;
		}

		public virtual xdic NewResultJson(xdic json, string as_type)
		{
			return json;
		}

		public virtual xdic ModifyRequestJson(string as_type, xdic json)
		{
			return json;
		}

		public virtual void SetExtFunc(object form, object obj1)
		{
		}
		#endregion
	}
}
