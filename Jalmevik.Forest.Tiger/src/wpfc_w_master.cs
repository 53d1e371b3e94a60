using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// The base of the program's windows (sheets and dialogs): the connection, the signed-in
	/// store and operator, what a caller hands over (args, oFunc) and the right-menu commands.
	/// </summary>
	public class wpfc_w_master : Form
	{
		public IForestConnection zg = Program.zg;
		public string is_corpid = Program.zg?.CorpID;
		public g.xdic args = null;
		public Func<object, object, object> oFunc = null;
		public PrintingSettings PrintingSettings = Program.PrintingSettings;
		/// <summary>The library the window's DataWindow objects are read from.</summary>
		public string is_LibraryList = string.Empty;

		public sys_profile SYS
		{
			get { return Program.SYS; }
		}
		private g.xdic ixd_appconfig = null;
		/// <summary>The program's options, or the window's own copy once it sets one.</summary>
		public g.xdic appconfig
		{
			get { return ixd_appconfig ?? Program.appconfig; }
			set { ixd_appconfig = value; }
		}
		public List<n_dwobject> dwctrls = new List<n_dwobject>();
		/// <summary>The window's loading threads, ended when it closes.</summary>
		public List<System.Threading.Thread> ThList = new List<System.Threading.Thread>();
		public DevExpress.XtraSpreadsheet.SpreadsheetControl spc = null;
		public bool IsAppEvent = false;
		/// <summary>A chooser's mode ("single"/"multiple") and what it hands back ("json": the row).</summary>
		public string ChooseType = "single";
		public string ReturnType = string.Empty;
		/// <summary>The titles an Excel import accepts (null: all).</summary>
		public string ExcelTitle = null;
		public g.xdic UserInfo
		{
			get { return Program.UserInfo; }
		}
		public string UserType
		{
			get { return Program.UserInfo?.GetString("UserType"); }
		}
		public string op_code
		{
			get { return Program.UserInfo?.GetString("code"); }
		}
		public string op_name
		{
			get { return Program.UserInfo?.GetString("name"); }
		}
		public string ClassName
		{
			get { return this.GetType().Name; }
		}

		public wpfc_w_master()
		{
			this.KeyPreview = true;
			is_LibraryList = GetLibraryList();
			// Each window keeps its options under its class name (its constructor may fill them).
			if (Program.appconfig != null && !(Program.appconfig[ClassName] is g.xdic)) Program.appconfig[ClassName] = new g.xdic();
		}

		public virtual string GetLibraryList()
		{
			return "app_keeper.dll";
		}

		public IForestConnection InitFromIForestConnection(IForestConnection zgSource)
		{
			return Program.InitFromIForestConnection(zgSource);
		}

		/// <summary>A row of radio buttons whose changes go to radio_CheckedChanged.</summary>
		public virtual GroupBox CreateHRedioBox(string as_items, string as_checked, int ai_space = 10, string as_name = "")
		{
			GroupBox lg_box = new GroupBox { Name = as_name, Height = 36 };
			int li_x = 5;
			foreach (string ls_item in as_items.Split(','))
			{
				RadioButton lr_item = new RadioButton { Text = ls_item, Name = ls_item, Tag = ls_item, AutoSize = true, Location = new Point(li_x, 12), Checked = ls_item == as_checked };
				lr_item.CheckedChanged += (s, e) => radio_CheckedChanged(s, e);
				lg_box.Controls.Add(lr_item);
				li_x += lr_item.PreferredSize.Width + ai_space;
			}
			lg_box.Width = li_x + 5;
			return lg_box;
		}

		public virtual void radio_CheckedChanged(object sender, EventArgs e)
		{
		}

		/// <summary>Fills the drop-down children of the dialog's grids (as_reset "yes": again).</summary>
		public virtual void DataWindowChildLoadInfo(IForestConnection zg1, object dwo = null, string as_column = "", string as_type = "", string as_redraw = "YES", string as_reset = "no")
		{
			foreach (n_dwobject dw in dwo is n_dwobject ? new List<n_dwobject> { (n_dwobject)dwo } : dwctrls)
				foreach (var column in dw.dwColumn)
					if ((as_column == string.Empty || column.ColumnName == as_column) && dw.Describe(column.ColumnName + ".dddw.name").Trim('?', '!') != string.Empty
						&& (dw.GetChild(column.ColumnName).RowCount == 0 || as_reset == "yes"))
						dw.DataWindowChildRemoteRetrieve(zg1 ?? zg, column.ColumnName);
		}

		public virtual xdic GetExcelImportConfig(n_dwobject dwo = null)
		{
			return new xdic();
		}

		/// <summary>The rows of an Excel file (or of the given spreadsheet) under its first row's titles; config maps a title to a column name, titles lists the accepted titles.</summary>
		public virtual List<xdic> ConvertExcelToJson(DevExpress.XtraSpreadsheet.SpreadsheetControl sp, string as_file, xdic config, string as_titles)
		{
			if (sp == null) sp = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
			if (!string.IsNullOrEmpty(as_file)) sp.LoadDocument(as_file);
			var sheet = sp.ActiveWorksheet;
			List<string> keys = new List<string>();
			for (int c = 0; Convert.ToString(sheet[0, c].Value) != string.Empty; c++)
			{
				string ls_title = Convert.ToString(sheet[0, c].Value).Trim();
				keys.Add(as_titles != null && !("," + as_titles + ",").Contains("," + ls_title + ",") ? null : (config?[ls_title] as string ?? ls_title));
			}
			List<xdic> list = new List<xdic>();
			for (int r = 1; keys.Count > 0 && Enumerable.Range(0, keys.Count).Any(c => Convert.ToString(sheet[r, c].Value) != string.Empty); r++)
			{
				xdic row = new xdic();
				for (int c = 0; c < keys.Count; c++)
					if (keys[c] != null) row[keys[c]] = Convert.ToString(sheet[r, c].Value);
				list.Add(row);
			}
			return list;
		}

		/// <summary>A right-menu or button command by its text; the windows handle their own.</summary>
		public virtual void RightMenuClicked(object sender, EventArgs e)
		{
		}

		/// <summary>A menu button: a click on it shows the items (PictureBox1_Click).</summary>
		public virtual Panel CreateQuickMenuPanel(string as_items, bool ab_vertical, string as_name = "")
		{
			Panel lp_panel = new Panel { Name = as_name, Width = 24 };
			PictureBox lp_menu = new PictureBox { Tag = as_items, Size = new Size(20, 20), BorderStyle = BorderStyle.FixedSingle };
			lp_menu.Click += (s, e) => PictureBox1_Click(s, e);
			lp_panel.Controls.Add(lp_menu);
			return lp_panel;
		}

		public virtual void PictureBox1_Click(object sender, EventArgs e)
		{
			CreateRightMenu(sender, (sender as PictureBox).Tag as string);
		}

		/// <summary>Shows a menu of the items at the mouse ("-" a line, "a->b&amp;c" a submenu a of b and c); a click goes to RightMenuClicked with the grid that asked.</summary>
		public virtual void CreateRightMenu(object sender, string as_items)
		{
			ContextMenuStrip lm_menu = new ContextMenuStrip();
			foreach (string ls_item in as_items.Split(','))
			{
				int li_sub = ls_item.IndexOf("->");
				if (li_sub < 0)
				{
					lm_menu.Items.Add(RightMenuItem(sender, ls_item));
					continue;
				}
				ToolStripMenuItem lm_item = new ToolStripMenuItem(ls_item.Substring(0, li_sub));
				foreach (string ls_sub in ls_item.Substring(li_sub + 2).Split('&'))
					lm_item.DropDownItems.Add(RightMenuItem(sender, ls_sub));
				lm_menu.Items.Add(lm_item);
			}
			lm_menu.Show(Cursor.Position);
		}

		ToolStripItem RightMenuItem(object sender, string as_item)
		{
			if (as_item == "-") return new ToolStripSeparator();
			ToolStripMenuItem lm_item = new ToolStripMenuItem(as_item) { Tag = sender };
			lm_item.Click += (s, e) => RightMenuClicked(s, e);
			return lm_item;
		}
	}
}
