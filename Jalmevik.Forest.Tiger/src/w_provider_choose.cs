/*
 * Shows a modal picker over suppliers or departments in a DataWindow grid. Rows are fetched by
 * running the grid's SQL on a background thread, which writes the result to a per-corp cache file
 * that is then imported. In single mode a double-click returns one row. In multiple mode the user
 * ticks an "ifchoosed" column and confirms. Tag is both input and output: on load it may hold an
 * object pair, a config xdic or a row list, and on OK it carries the chosen code or row, the row
 * list, or the updated config. A second, smaller form lists rows passed in Tag and returns the
 * current row as an xdic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using g;
using Jalmevik;
using Sybase.DataWindow;
using System.Collections;

namespace Jalmevik.Forest.Tiger
{
	public class w_provider_choose : wpfc_w_master
	{
        /// <summary>
        /// The grid; its DataWindowObject is switched between list layouts, and its is_sql is what
        /// the loaders run against the server.
        /// </summary>
        public n_dwobject dw_1;
        public System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.TextBox QuickBox;
        public System.Windows.Forms.Label label1;
        private Panel panel2;
        private Button cmbCancel;
        private Button cmbEnter;
        /// <summary>
        /// "部门" selects the depart layouts and cache file, and any other value selects provider; it
        /// is also the key under which ticked rows are stored in appconfig.
        /// </summary>
        public string is_type = string.Empty;
        /// <summary>
        /// When non-empty, OnLoad builds a radio group from it next to panel1.
        /// </summary>
        public string ChooseItems = string.Empty;
        /// <summary>
        /// Key in appconfig whose xdic maps each is_type to its saved list of rows.
        /// </summary>
        public string OperationType = "票据选择";
        /// <summary>
        /// Layout name used only when Tag arrives as a List&lt;xdic&gt;.
        /// </summary>
        public string dwobject = string.Empty;
        private System.ComponentModel.IContainer components = null;
        
		public w_provider_choose(): base()
		{
            this.InitializeComponent();
            // KeyDown, not TextChanged, drives the quick search, so a search runs on keys;
            // LostFocus reruns it with null arguments.
            this.QuickBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.QuickBox_TextChanged);
            this.QuickBox.LostFocus += new System.EventHandler(this.QuickBox_LostFocus);
            this.dw_1.DoubleClick += new System.EventHandler(this.dw_1_DoubleClick);
            this.dw_1.IsMouseLeftUnSelected = false;
            this.dw_1.MouseUp += new MouseEventHandler(this.dw_1_MouseUp);
            this.cmbCancel.Click += new System.EventHandler(this.cmbCancel_Click);
            this.cmbEnter.Click += new System.EventHandler(this.cmbEnter_Click);
            // Default menu text; OnLoad replaces it when the config supplies RightMoreMenu.
            this.dw_1.RightMoreMenu = "SQL高级检索&Excel导入";
        }

        protected override void OnLoad(EventArgs e)
        {
            string ls_file = string.Empty;
            string ls_sql = string.Empty;
            string ls_data = string.Empty;
            string ls_right_menu = string.Empty;
            string ls_type = string.Empty;
            IEnumerable items = null;
            int li_i = 0;
            int li_ifchoosed = 0;

            // LibraryList is copied from the base-class field only after base.OnLoad has run.
            base.OnLoad(e);
            this.dw_1.LibraryList = this.is_LibraryList;
            // Redraw stays off through every branch below and is switched back on just before
            // DataWindowChildLoadInfo.
            this.dw_1.SetRedrawOff();

            // A two-element array means [0] is the layout name and [1] the data to import; config,
            // server load, radio group and cache file are all skipped.
            if (this.Tag is object[] && (this.Tag as object[]).Length == 2)
            {
                var topars = this.Tag as object[];
                this.dw_1.DataWindowObject = topars[0] as string;
                this.dw_1.ImportJson(topars[1]);
            }
            else
            {
	            if (this.Tag is g.xdic) 
	            {
		            this.appconfig = ForestJson.Clone(this.Tag as g.xdic);
                    ls_right_menu = appconfig.GetString("RightMoreMenu");
                    if (ls_right_menu != string.Empty) this.dw_1.RightMoreMenu = ls_right_menu;
                    this.ChooseItems = appconfig.GetString("ChooseItems");
                    // A non-empty DefaultItem overrides is_type; otherwise the preset is_type
                    // becomes the default for the radio group.
                    ls_type = appconfig.GetString("DefaultItem");
                    if (ls_type == string.Empty) ls_type = this.is_type;
                    else this.is_type = ls_type;
	            }
	            // Example: is_type "部门" gives "dw_datum_depart_list"; "" or "供应商" gives
	            // "dw_datum_provider_list".
	            this.dw_1.DataWindowObject = "dw_datum_" + (this.is_type == "部门" ? "depart" : "provider") + "_list";
                // Multiple mode shows the OK/Cancel panel and the ifchoosed column; Modify
                // failures are swallowed so a layout without that column still loads.
                if (this.ChooseType == "multiple") 
	            {
                    this.panel2.Visible = true;
                    try
                    {
                        this.dw_1.Modify("ifchoosed.visible=1");
                        this.dw_1.Modify("ifchoosed.x=130");
                    }catch{}
	            }
                // A row list in Tag replaces the layout chosen above with dwobject and is imported
                // directly, with no server query.
                if (this.Tag is List<xdic>)
                {
                    dw_1.DataWindowObject = this.dwobject;
                    this.dw_1.ImportJson(this.Tag);
                }
                else
                {
                    // Cache path such as
                    // ApplicationPath\temp\<corpid>_d_dddw_data\dw_provider_choose.txt for
                    // suppliers.
                    ls_file = Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\dw_"
                        + (this.is_type == "部门" ? "depart" : "provider") + "_choose.txt";
                    // The thread is joined at once, so OnLoad blocks until the query finishes; its
                    // result reaches the grid only through the cache file. If the query returns 5
                    // characters or fewer, any earlier cache file is left in place and imported
                    // below.
                    System.Threading.Thread cmg_thread = new System.Threading.Thread(delegate()
                    {
                        IForestConnection conn = InitFromIForestConnection(zg);
                        if (conn.Connect())
                        {
                            string txt = conn.GetSQLResult(this.dw_1.is_sql);
                            if (txt.Length > 5)
                            {
                                try
                                {
                                    // Clearing attributes lets a read-only cache file be deleted;
                                    // failures such as a missing file are ignored.
                                    File.SetAttributes(ls_file, FileAttributes.Normal);
                                    File.Delete(ls_file);
                                }
                                catch
                                { }
                                try
                                {
                                    // Written in the system ANSI code page and read back through
                                    // ReadAllFormatText.
                                    File.WriteAllText(ls_file, txt, System.Text.Encoding.Default);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }
                    });
                    cmg_thread.IsBackground = true;
                    cmg_thread.Start();
                    cmg_thread.Join();
                    // Only content longer than 10 characters is imported; otherwise the grid stays
                    // empty and gets a blank row further down.
                    if (File.Exists(ls_file))
                    {
                        ls_data = base_function.ReadAllFormatText(ls_file);
                        if (ls_data.Length > 10) this.dw_1.ImportString(ls_data);
                    }
                    if (ChooseItems != null && ChooseItems != string.Empty)
                    {
                        // Built only when ChooseItems is non-empty and placed just to the right of
                        // panel1.
                        GroupBox box = CreateHRedioBox(ChooseItems, ls_type, 10, "");
                        this.Controls.Add(box);
                        box.Left = this.panel1.Right + 1;
                        box.Text = "类型选择";
                    }
                    ls_file = Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\dw_provider_choose.txt";
                }
            }
            this.dw_1.SetRedrawOn();
            DataWindowChildLoadInfo(null, this.dw_1, "", "local", "NO", "no");

            // Reapplies saved ticks from appconfig[OperationType][is_type]; an empty is_type is
            // treated as "供应商" here. Example: a saved {code:"A01", ifchoosed:1} sets ifchoosed to
            // 1 on the row whose code is A01, and codes not in the grid are ignored.
            if (this.appconfig != null && this.ChooseType == "multiple" && this.dw_1.RowCount > 0)
            {
                if (this.is_type == string.Empty) this.is_type = "供应商";
                xdic ph = this.appconfig[this.OperationType] as xdic;
                if (ph != null && ph[this.is_type] is IEnumerable)
                {
                    items = ph[this.is_type] as IEnumerable;
                    foreach (var item in items)
                    {
                        if (item is xdic == false) continue;
                        li_i = this.dw_1.FindRow("code='" + (item as xdic).GetString("code") + "'", 1, this.dw_1.RowCount);
		                if (li_i > 0)
		                {
			                li_ifchoosed = (item as xdic).GetInt32("ifchoosed");
			                this.dw_1.SetItemDouble(li_i, "ifchoosed",li_ifchoosed);
		                }
	                }
                }
            }
            // Guarantees at least one row; the blank row has no code, so double-clicking it
            // returns nothing.
            if (this.dw_1.RowCount == 0) this.dw_1.InsertRow(0);
            this.panel1.Focus();
            // Setting ActiveControl as well as calling Focus leaves the caret in the search box
            // when the dialog opens.
            ActiveControl = QuickBox;
            this.QuickBox.Focus();
        }

        /// <summary>
        /// A string sender names the type directly. It is tested before IEnumerable, since a string
        /// is also enumerable. A RadioButton counts only when checked, so the unchecked event from
        /// the previously selected button is ignored. Any other IEnumerable is a list of saved
        /// choices, applied straight away via the goto without reloading.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            IEnumerable items = null;
            int li_i = 0;
            int li_ifchoosed = 0;
            string ls_file = string.Empty;

            xdic ph = null;
            
            if (sender is string) ls_text = sender as string;
            else if (sender is RadioButton)
            {
                ls_text = (sender as RadioButton).Text;
                if (!(sender as RadioButton).Checked) return;
            }
            else if (sender is IEnumerable) 
            {
                items = sender as IEnumerable;
                goto _SetChoosed;
            }
            // Current rows and ticks are saved under the old is_type before it is reassigned, so
            // switching back later restores them; this must stay ahead of the assignment to
            // is_type.
            ph = this.appconfig == null ? null : this.appconfig[this.OperationType] as xdic;
            if (ph != null) 
	        {
                ph[this.is_type] = this.dw_1.ExportJson(1, this.dw_1.RowCount);
	        }
            this.is_type = ls_text;
            // Only "供应商" and "部门" reload the grid; any other text changes is_type but keeps the
            // current rows.
            switch (ls_text)
            {
            case "供应商":
			case "部门":
                dw_1.DataWindowObject = "dw_datum_" + (is_type == "部门" ? "depart" : "provider") + "_list";
                try
                {
                    this.dw_1.Modify("ifchoosed.visible=1");
                    this.dw_1.Modify("ifchoosed.x=130");
                }catch{}
                ls_file = Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\dw_"
                    + (this.is_type == "部门" ? "depart" : "provider") + "_choose.txt";
                // Same blocking background load as in OnLoad; write failures are ignored silently
                // here.
                System.Threading.Thread cmg_thread = new System.Threading.Thread(delegate()
                {
	                IForestConnection conn = InitFromIForestConnection(zg);
	                if (conn.Connect())
	                {
	                    string txt = conn.GetSQLResult(this.dw_1.is_sql);
		                if (txt.Length > 5)
		                {
			                try
			                {
                                File.SetAttributes(ls_file, FileAttributes.Normal);
				                File.Delete(ls_file);
			                }catch{}					
                            try
                            {
                                File.WriteAllText(ls_file, txt, System.Text.Encoding.Default);
                            }
			                catch{}
		                }
	                }
                });
                cmg_thread.IsBackground = true;
                cmg_thread.Start();
				cmg_thread.Join();
				if (File.Exists(ls_file)) 
				{
                    // ls_text is reused to hold file content; it is not read as the type name
                    // after this point.
                    ls_text = base_function.ReadAllFormatText(ls_file);
					if (ls_text.Length > 10)
					{
						this.dw_1.ImportString(ls_text);
					}
				}
                break;
            }
            // In multiple mode the saved ticks for the new type are applied to the reloaded rows.
            if (this.appconfig != null && this.ChooseType == "multiple") 
	        {
		        ph = this.appconfig[this.OperationType] as xdic;
		        if (ph != null && ph[this.is_type] is IEnumerable)
		            items = ph[this.is_type] as IEnumerable;
	        }
            // Shared tail for saved lists, whether they came from the config or directly from the
            // sender.
            _SetChoosed:
            if (items != null)
            {
                foreach (var item in items)
                {
		            if (item is xdic == false) continue;
		            li_i = this.dw_1.FindRow("code='" + (item as xdic).GetString("code") + "'", 1, this.dw_1.RowCount);
		            if (li_i > 0)
		            {
			            li_ifchoosed = (item as xdic).GetInt32("ifchoosed");
			            this.dw_1.SetItemDouble(li_i, "ifchoosed", li_ifchoosed);
		            }
	            }
            }
        }

        /// <summary>
        /// Handles KeyDown despite the name; department lists skip the quick search, and any
        /// exception is logged and shown in a message box.
        /// </summary>
        public virtual void QuickBox_TextChanged(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (this.is_type != "部门")
                {
                    this.QuickBox_EditChanged(sender, e);
                    this.QuickBox.Focus();
                }
            }
            catch (Exception ex) 
            {
                xerr.save(ex);
                System.MsgBox.ShowError(ex.Message);
            }
        }

        public virtual void QuickBox_LostFocus(object sender, EventArgs e)
        {
            // Leaving a non-empty box searches with null arguments, unless IsAppEvent is already
            // set; QuickBox_EditChanged sets it whenever a search proceeds.
            if (this.QuickBox.Text == string.Empty) return;
            if (!this.IsAppEvent) this.QuickBox_TextChanged(null, null);
        }
        
        public virtual void QuickBox_EditChanged(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            string ls_sql = string.Empty;
            string ls_where = string.Empty;
            string ls_code = string.Empty;
            string ls_text = string.Empty;

            // A null e means a lost-focus call, which does nothing when the box is empty.
            if (e == null && this.QuickBox.Text == string.Empty) return;
            if (e != null)
            {
                // Escape cancels the dialog, then the next check returns, because only Return and
                // Tab go on to search.
                if (e.KeyCode == System.Windows.Forms.Keys.Escape) this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                if (e.KeyCode != System.Windows.Forms.Keys.Return && e.KeyCode != System.Windows.Forms.Keys.Tab) return;
            }
            IsAppEvent = true;
            if (this.QuickBox.Text == string.Empty) return;
            // Single quotes are doubled for the SQL literal, so O'Brien becomes O''Brien.
            ls_code = this.QuickBox.Text.Trim().Replace("'", "''");
            // Only the "select" query type searches; other types just clear the box.
            switch (this.dw_1.is_QueryType.ToLower())
            {
            case "select":
                // A numeric entry of 6 or more characters is also tried as a commodity code or
                // barcode suffix, matching providers of those commodities.
                if (base_function.IsNumber(ls_code) && ls_code.Length >= 6)
                {
                    ls_where += string.Format(" or provider.code in (select commodity.provider from commodity left join comm_barcode " +
                    "on commodity.code=comm_barcode.code where commodity.code='{0}' or comm_barcode.barcode like '%{0}') ", ls_code);
                }
                ls_where += string.Format(" or provider.name like '%{0}%' or provider.code in (select provider from commodity where commodity.name like '%{0}%') or provider.code='{0}' ", ls_code);
                // The false "1<>1" seed lets every clause start with " or ". Example: "12" yields
                // " and (1<>1  or provider.name like '%12%' or ... or provider.code='12' ) ".
                ls_where = " and (1<>1 " + ls_where + ") ";

                // gf_add_where merges the filter into is_sql; unlike the loaders, this query runs
                // on the UI thread through zg and bypasses the cache file.
                ls_sql = base_function.gf_add_where(this.dw_1.is_sql, ls_where);
                ls_text = zg.GetSQLResult(ls_sql);
                this.dw_1.SetRedrawOff();
                // Reset makes the results replace the rows; a blank row is added when nothing
                // matches.
                this.dw_1.Reset();
                if (ls_text.Length > 5)
                {
                    this.dw_1.ImportString(ls_text);
                }
                if (this.dw_1.RowCount == 0) this.dw_1.InsertRow(0);
                this.dw_1.SetRedrawOn();
	            break;
            }
            // The box is cleared after each search so the next term can be typed at once.
            this.QuickBox.Text = string.Empty;
            this.QuickBox.Focus();
        }

        /// <summary>
        /// Returns a pick only in single mode. Clicks on the grid background (object "DATAWINDOW")
        /// and row numbers outside 1..RowCount are ignored. With ReturnType "json", Tag gets the
        /// row as an xdic; otherwise it gets the code string, and a blank code is ignored.
        /// </summary>
        void dw_1_DoubleClick(object sender, EventArgs e)
        {
            ObjectAtPointer dwObject;
            string ls_display = string.Empty;
            string ls_code = string.Empty;

            if (this.ChooseType != "single") return;
            dwObject = this.dw_1.ObjectUnderMouse;
            ls_display = dwObject.Gob.Name;
            if (ls_display.ToUpper() == "DATAWINDOW") return;
            if (this.dw_1.il_CurrentRow <= 0 || this.dw_1.il_CurrentRow > this.dw_1.RowCount) return;
            if (this.ReturnType == "json") 
            {
		        List<xdic> ja = this.dw_1.ExportJson(this.dw_1.il_CurrentRow, this.dw_1.il_CurrentRow);
                this.Tag = ja.FirstOrDefault();
            }
            else
            {
            	ls_code = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "code") ? "" : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "code");
	            if (ls_code == string.Empty) return;
		        this.Tag = ls_code;
            }
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// In single mode this toggles the highlight: clicking the selected row clears every
        /// selection, and clicking any other row selects only that row; row 0 addresses all rows.
        /// </summary>
        void dw_1_MouseUp(object sender, MouseEventArgs e)
        {
            int li_row = 0;
            li_row = this.dw_1.il_CurrentRow;
            if (li_row <= 0 || li_row > this.dw_1.RowCount) return;
            if (this.ChooseType != "single") return;
            if (this.dw_1.IsSelected(li_row))
            {
                this.dw_1.SelectRow(0, false);
            }
            else
            {
                this.dw_1.SelectRow(0, false);
                this.dw_1.SelectRow(li_row, true);
            }
        }
        
        /// <summary>
        /// Exports every row, ticked or not, with its ifchoosed value. Without a config, Tag is
        /// that list. With one, the list is stored under [OperationType][is_type], creating the
        /// inner xdic if absent, and Tag becomes the whole config, including lists saved for other
        /// types during radio switches.
        /// </summary>
        void cmbEnter_Click(object sender, EventArgs e)
        {
            List<xdic> jb = this.dw_1.ExportJson(1, this.dw_1.RowCount);
            if (this.appconfig == null)
            {
                this.Tag = jb;
            }
            else
            {
                xdic vh = this.appconfig[this.OperationType] as xdic;
                if (vh == null) vh = new xdic();
                vh[this.is_type] = jb;
                this.appconfig[this.OperationType] = vh;
                this.Tag = this.appconfig;
            }
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Cancel leaves Tag as it was at that moment.
        /// </summary>
        void cmbCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }
        
        /// <summary>
        /// "Excel导入" is handled here; every other menu text falls through to the base class.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            int li_import = 0;
            string ls_file = string.Empty;

            if (sender is string) ls_text = sender as string;
            else if (sender is System.Windows.Forms.ToolStripMenuItem)
            {
                ls_text = (sender as System.Windows.Forms.ToolStripMenuItem).Text;
            }
            switch (ls_text)
            {
	            case "Excel导入":
	                System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
	                // Falls back to the desktop when Program.CurrentDirectory is empty or no
	                // longer exists.
	                if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory)) 
	                {
	                    openDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
	                }
	                else openDialog.InitialDirectory = Program.CurrentDirectory;
	                openDialog.Filter = "Excel文件)|*.xls;*.xlsx";
	                if (openDialog.ShowDialog(this) != DialogResult.OK) return;
	                ls_file = openDialog.FileName;
	                if (ls_file == string.Empty) return;
	                xdic pi = this.GetExcelImportConfig(null);
	                // An empty or null conversion result is reported as a format error and nothing
	                // is changed.
	                var arr = ConvertExcelToJson(spc, ls_file, pi, ExcelTitle);
	                if (arr == null || arr.Count < 1)
	                {
	                    MsgBox.ShowError("文件格式似乎不正确！");
	                    return;
	                }
	                // Each spreadsheet row's code is read from the "depart" column for "部门" and
	                // from "provider" for any other type.
	                if (this.is_type == "供应商") ls_text = "provider";
	                else if (this.is_type == "部门") ls_text = "depart";
	                else ls_text = "provider";
	                
	                foreach (var xd in arr) 
	                {
		                if (xd.GetString(ls_text) == string.Empty) continue;
		                li_import = 0;
		                // Every grid row with that code is updated, duplicates included, each
		                // search starting just after the last match. "1", "是" and case-insensitive
		                // "yes" or "true" give 1; anything else gives 0. Example: "Yes" gives 1
		                // and "No" gives 0.
		                li_import = dw_1.FindRow("code='" + xd.GetString(ls_text) + "'", li_import + 1, dw_1.RowCount);
		                while (li_import > 0) 
		                {
			                dw_1.SetItemSqlDecimal(li_import, "ifchoosed", xd.GetString("ifchoosed") == "1" || xd.GetString("ifchoosed").ToUpper() == "YES" || xd.GetString("ifchoosed") == "是" || xd.GetString("ifchoosed").ToUpper() == "TRUE" ? 1 : 0);
			                // Stops at the last row, since the next search would start beyond
			                // RowCount.
			                if (li_import >= dw_1.RowCount) break;
			                li_import = dw_1.FindRow("code='" + xd.GetString(ls_text) + "'", li_import + 1, dw_1.RowCount);
		                }
	                }
	                return;
            }
            base.RightMenuClicked(sender,e);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) this.components.Dispose();
            base.Dispose(disposing);
        }
    
        /// <summary>
        /// Designer layout; panel2 with the OK/Cancel buttons starts hidden and is shown only in
        /// multiple mode.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager c = new System.ComponentModel.ComponentResourceManager(typeof(w_provider_choose));
            this.dw_1 = new Jalmevik.Forest.Tiger.n_dwobject();
            this.panel1 = new System.Windows.Forms.Panel();
            this.QuickBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cmbCancel = new System.Windows.Forms.Button();
            this.cmbEnter = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout(); this.panel2.SuspendLayout(); this.SuspendLayout();
			// 
			// dw_1
			// 
			this.dw_1.ColumnObjectList = ",,";
			this.dw_1.config = null;
			this.dw_1.DataWindowObject = "";
			this.dw_1.Icon = (System.Drawing.Icon)(c.GetObject("dw_1.Icon"));
			this.dw_1.il_CurrentRow = 0;
			this.dw_1.is_QueryType = null;
			this.dw_1.is_sql = "";
			this.dw_1.is_UpdateStatus = "null";
			this.dw_1.is_UpdateTable = "";
			this.dw_1.LibraryList = "";
			this.dw_1.Location = new System.Drawing.Point(3, 49);
			this.dw_1.Name = "dw_1";
			this.dw_1.ObjectList = null;
			this.dw_1.proc = "";
			this.dw_1.ReadOnly = "";
			this.dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
			this.dw_1.Size = new System.Drawing.Size(765, 370);
            this.dw_1.TabIndex = 0;
			this.dw_1.Text = "n_dwobject1";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.QuickBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(379, 45);
            this.panel1.TabIndex = 5;
            //QuickBox
            this.QuickBox.Location = new System.Drawing.Point(88, 16);
            this.QuickBox.Name = "QuickBox";
            this.QuickBox.Size = new System.Drawing.Size(259, 21);
            this.QuickBox.TabIndex = 1;
            //label1
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.label1.Location = new System.Drawing.Point(5, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "快速查询：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cmbCancel);
            this.panel2.Controls.Add(this.cmbEnter);
            this.panel2.Location = new System.Drawing.Point(604, 4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(164, 45);
            this.panel2.TabIndex = 6;
            this.panel2.Visible = false;
            // 
            // cmbCancel
            // 
            this.cmbCancel.Location = new System.Drawing.Point(89, 8);
            this.cmbCancel.Name = "cmbCancel";
            this.cmbCancel.Size = new System.Drawing.Size(69, 29);
            this.cmbCancel.TabIndex = 1;
            this.cmbCancel.Text = "(&C)取消";
            this.cmbCancel.UseVisualStyleBackColor = true;
            // 
            // cmbEnter
            // 
            this.cmbEnter.Location = new System.Drawing.Point(10, 8);
            this.cmbEnter.Name = "cmbEnter";
            this.cmbEnter.Size = new System.Drawing.Size(65, 29);
            this.cmbEnter.TabIndex = 0;
            this.cmbEnter.Text = "(&Y)确定";
            this.cmbEnter.UseVisualStyleBackColor = true;
            // 
            // w_provider_choose
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(772, 424);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.dw_1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "w_provider_choose";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "供应商查询(厂编/名称/商品条码)";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
		}
    }


    /// <summary>
    /// Plain picker that lists rows and returns the current one as an xdic in Tag, chosen by
    /// double-click or Enter.
    /// </summary>
    public class w_basic_single_choose : Form
    {
        public string is_LibraryList = string.Empty;
        public string DataWindowObject = string.Empty;
        /// <summary>
        /// Created in the constructor, because InitializeComponent adds no grid; it is docked to
        /// fill the form.
        /// </summary>
        private n_dwobject dw_1 = null;


        private System.ComponentModel.IContainer components = null;

        public w_basic_single_choose()
        {
            this.InitializeComponent();
            if (this.dw_1 == null)
            {
                this.dw_1 = new Jalmevik.Forest.Tiger.n_dwobject();
                this.dw_1.DataWindowObject = "";
                this.dw_1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.dw_1.LibraryList = "";
                this.dw_1.Location = new System.Drawing.Point(5, 5);
                this.dw_1.Name = "dw_1";
                this.dw_1.Size = new System.Drawing.Size(253, 354);
                this.dw_1.TabIndex = 0;
                this.dw_1.Text = "n_dwobject1";
                this.Controls.Add(this.dw_1);
            }
            this.dw_1.DoubleClick += new System.EventHandler(this.dw_1_DoubleClick);
        }

        /// <summary>
        /// Caller-set fields take precedence over Tag's "LibraryList" and "DataWindowObject". A row
        /// list or object array in Tag is imported directly. Otherwise the xdic's "data" is
        /// imported and the grid scrolls to the row whose code or name equals DefaultData. Example:
        /// "A1" gives the filter "code='A1' or name='A1'".
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            string ls_LibraryList = string.Empty;
            xdic ph = this.Tag as xdic;
            string ls_default_data = string.Empty;
            int li_row = 0;

            base.OnLoad(e);
            this.dw_1.SetRedrawOff();
            if (this.is_LibraryList != string.Empty) this.dw_1.LibraryList = this.is_LibraryList;
            else if (ph != null)
            {
                ls_LibraryList = ph.GetString("LibraryList");
                this.dw_1.LibraryList = ls_LibraryList;
            }
            if (this.DataWindowObject != string.Empty) this.dw_1.DataWindowObject = this.DataWindowObject;
            else if (ph != null)
            {
                // ls_LibraryList is reused for the layout name, and later for the filter text.
                ls_LibraryList = ph.GetString("DataWindowObject");
                this.dw_1.DataWindowObject = ls_LibraryList;
            }

            if (this.Tag is List<xdic> || this.Tag is object[]) this.dw_1.ImportJson(this.Tag);
            else if (ph != null && ph["data"] != null)
            {
                this.dw_1.ImportJson(ph["data"]);
                ls_default_data = ph.GetString("DefaultData");
                ls_LibraryList = string.Format("code='{0}' or name='{0}'", ls_default_data);
                li_row = this.dw_1.FindRow(ls_LibraryList, 1, this.dw_1.RowCount);
                if(li_row > 0) this.dw_1.ScrollToRow(li_row);
            }
            this.dw_1.Focus();
            this.dw_1.SetRedrawOn();
        }

        /// <summary>
        /// Current row 0 means no row is current, so the dialog stays open.
        /// </summary>
        void dw_1_DoubleClick(object sender, EventArgs e)
        {
            int li_row = 0;
            string ls_display = string.Empty;
            string ls_code = string.Empty;

            li_row = this.dw_1.il_CurrentRow;
            if (li_row > 0)
            {
                List<xdic> ja = this.dw_1.ExportJson(li_row, li_row);
                this.Tag = ja[0];
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        /// <summary>
        /// KeyPreview is on, so the form sees these keys before the grid; Enter confirms and Escape
        /// cancels.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
        }

        /// <summary>
        /// On OK, Tag is replaced by the current row, so Enter returns the same row as a
        /// double-click; with no current row, Tag keeps whatever it held at that moment.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            int li_row = 0;

            if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                li_row = this.dw_1.il_CurrentRow;
                if (li_row > 0)
                {
                    List<xdic> ja = this.dw_1.ExportJson(li_row, li_row);
                    this.Tag = ja[0];
                    this.DialogResult = DialogResult.OK;
                }
            }
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(295, 377);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "w_basic_single_choose";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "请选择类型";
            this.ResumeLayout(false);
        }
    }
}
