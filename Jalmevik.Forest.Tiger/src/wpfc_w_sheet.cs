using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// The tab sheet every menu window derives from: its store and caption, the toolbar
	/// commands the main frame sends it (zgface) and the way it opens other windows.
	/// </summary>
	public class wpfc_w_sheet : wpfc_w_master, zgface
	{
		public string OrganCode = string.Empty;
		public string FormTitle = string.Empty;
		public string as_options = string.Empty;
		public string is_sql_where = string.Empty;
		/// <summary>The toolbar buttons this sheet shows while it is active (m_query,m_save,...).</summary>
		public string is_MenuItems = "m_query,m_savexls,m_print,m_close";
		/// <summary>Toolbar states this sheet asked for ("m_save.enabled" → "true"), applied while it is active.</summary>
		internal g.xdic MenuState = new g.xdic();

		/// <summary>The last query conditions; before the first query, those a caller hands over in the tag: new xdic("jquery", qs).</summary>
		public g.xdic jquery
		{
			get { return __jquery ?? (this.Tag as g.xdic)?["jquery"] as g.xdic; }
			set { __jquery = value; }
		}
		private g.xdic __jquery = null;

		/// <summary>Opens a window by class name through the main frame, as a sheet of the same frame.</summary>
		public virtual bool OpenChildWindow(string WindowName, string ws, string FormTitle, string as_where = "", object as_tag = null, bool ab_multiple = false, Form iw_parent = null)
		{
			w_system_main lw_frame = this.MdiParent as w_system_main;
			if (lw_frame == null)
				return false;
			return lw_frame.OpenChildWindow(WindowName, ws, FormTitle, as_where, as_tag, ab_multiple, iw_parent ?? lw_frame);
		}

		/// <summary>Opens a window the caller made and filled as a sheet of the same frame.</summary>
		public virtual bool OpenChildWindow(wpfc_w_sheet aw_sheet, string ws, string FormTitle, string as_where = "")
		{
			aw_sheet.MdiParent = this.MdiParent;
			if (FormTitle != string.Empty) aw_sheet.Text = aw_sheet.FormTitle = FormTitle;
			aw_sheet.Show();
			return true;
		}

		/// <summary>Sets a toolbar button of the frame (m_save, m_delete ...): enabled, visible or text.</summary>
		public void ue_setMenu(string as_menu, string as_property, string as_value)
		{
			string ls_property = as_property.ToLower() == "enable" ? "enabled" : as_property.ToLower();
			MenuState[as_menu + "." + ls_property] = as_value;
			w_system_main lw_frame = this.MdiParent as w_system_main;
			if (lw_frame != null && lw_frame.ActiveMdiChild == this)
				lw_frame.SetMenu(as_menu, ls_property, as_value);
		}

		/// <summary>Takes buttons off this sheet's toolbar (",m_new,m_delete,").</summary>
		public void RemoveMenu(string as_menus)
		{
			string[] ls_remove = as_menus.Split(',');
			is_MenuItems = string.Join(",", is_MenuItems.Split(',').Where(menu => menu != string.Empty && !ls_remove.Contains(menu)));
		}

		/// <summary>Hook before the toolbar is shown: a sheet takes off the buttons it does not use.</summary>
		public virtual bool ue_RemoveMenu()
		{
			return true;
		}

		/// <summary>Puts this sheet's buttons on the frame's toolbar; overrides adjust is_MenuItems first.</summary>
		public virtual bool ue_showMenu()
		{
			(this.MdiParent as w_system_main)?.ShowMenu(this);
			return true;
		}

		/// <summary>Runs a job off the UI thread; a background thread ends with the program.</summary>
		public void CreateBackgroundThread(ParameterizedThreadStart ao_job, object ao_arg, bool ab_background)
		{
			Thread th = new Thread(ao_job);
			th.IsBackground = ab_background;
			th.Start(ao_arg);
		}

		public virtual void QuickFindRow(object obj)
		{
		}

		#region 菜单按钮方法
		public virtual bool ue_query() { return true; }
		public virtual bool ue_addtive() { return true; }
		public virtual bool ue_delete() { return true; }
		public virtual bool ue_save() { return true; }
		public virtual bool ue_saveas() { return true; }
		public virtual bool ue_sort() { return true; }
		public virtual bool ue_costom() { return true; }
		public virtual bool ue_print() { return true; }
		public virtual bool ue_printview() { return true; }
		public virtual bool ue_first() { return true; }
		public virtual bool ue_prov() { return true; }
		public virtual bool ue_next() { return true; }
		public virtual bool ue_end() { return true; }
		public virtual bool ue_close()
		{
			this.Close();
			return true;
		}
		public virtual bool ue_refresh() { return true; }
		public virtual bool ue_openfile() { return true; }
		public virtual bool ue_verify() { return true; }
		public virtual bool ue_cancel() { return true; }
		public virtual bool ue_stop() { return true; }
		public virtual bool ue_postpone() { return true; }
		public virtual bool ue_filter() { return true; }
		public virtual bool ue_import() { return true; }
		public virtual bool ue_preview() { return true; }
		public virtual bool ue_prnsetup() { return true; }
		public virtual bool ue_savexls() { return true; }
		public virtual bool ue_help() { return true; }
		public virtual bool TreeAdd() { return true; }
		public virtual bool TreeAddAll() { return true; }
		public virtual bool TreeRemove() { return true; }
		public virtual bool TreeRemoveAll() { return true; }
		public virtual bool ue_key_F7() { return true; }
		public virtual bool ue_key_F8() { return true; }
		public virtual bool ue_key_F9() { return true; }
		public virtual bool uf_refresh() { return true; }
		public virtual bool ue_today() { return true; }
		public virtual bool ue_noprint() { return true; }
		public virtual bool ue_showtree() { return true; }
		public virtual bool ue_advance_query() { return true; }
		public virtual bool ue_set_printstyle() { return true; }
		public virtual bool ue_batch() { return true; }
		/// <summary>批量设置 on the grid sender: a column (the one clicked stands first) and a value, given to each line whose BatchSetDataWindowData takes it.</summary>
		public virtual bool ue_batch(object sender)
		{
			n_dwobject ldw_batch = sender as n_dwobject;
			string ls_current = ldw_batch.is_CurrentColumn;
			bool lb_set = false;
			var ll_columns = ldw_batch.dwColumn.Where(c => c.Visible && c.Type == "column").OrderBy(c => c.ColumnName != ls_current);
			w_basic_choice lw_column = new w_basic_choice { Tag = new g.xdic { { "title", "批量设置" }, { "text", "设置列:" },
				{ "list", ll_columns.Select(c => new g.xdic { { "text", c.ColTitle != string.Empty ? c.ColTitle : c.ColumnName }, { "column", c.ColumnName } }).ToList() } } };
			if (lw_column.ShowDialog() != DialogResult.OK) return false;
			g.xdic lx_column = lw_column.Tag as g.xdic;
			w_basic_quick lw_value = new w_basic_quick { Text = "批量设置", Tag = lx_column.GetString("text") + ":" };
			if (lw_value.ShowDialog() != DialogResult.OK) return false;
			for (int i = 1; i <= ldw_batch.RowCount; i++)
				lb_set = BatchSetDataWindowData(i, lx_column.GetString("column"), lw_value.Tag as string) || lb_set;
			return lb_set;
		}
		/// <summary>A value given to many rows at once; subclasses say which columns allow it.</summary>
		public virtual bool BatchSetDataWindowData(int ai_row, string as_column, string as_data) { return false; }
		#endregion
	}
}
