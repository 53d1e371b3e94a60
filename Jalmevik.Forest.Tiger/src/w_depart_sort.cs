/*
 * Maintains a table that maps each organization's departments to category codes. Focusing a row in
 * dw_tree stores that organization's code in is_organ and filters dw_report to its rows. The
 * item-change checks and the department drop-down filter both read is_organ. Loading imports both
 * grids from SQL results and then runs the focus handler for the first organization. A right-click
 * command runs two SQL statements in one transaction: one copies department natures into
 * depart_sort, the other creates sell_data rows for that organization's commodities from the
 * category mappings.
 */
#define Studio

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	class w_depart_sort : w_basic_list
	{
		/// <summary>
		/// Code of the organization focused in dw_tree. It stays empty until a row is focused, and
		/// while it is empty every edit to depart or sort is rejected.
		/// </summary>
		public string is_organ = string.Empty;
    private System.ComponentModel.IContainer components = null;
		public w_depart_sort()
		{
      // An empty CenterID adds the full set of editing menu items; any other value removes new,
      // save and delete.
      if (CenterID == string.Empty)
      {
        is_MenuItems += ",m_new,m_delete,m_save,m_saveas,m_import,m_print,m_close,";
      }
      else
      {
        RemoveMenuItems += ",m_new,m_save,m_delete,";
      }

      // Builds this window's configuration options, a checkbox that defaults to NO and a free-text
      // remark, and stores them under this class's appconfig entry as ApplicationConfig.
      List<g.xdic> prop = new List<g.xdic>();

      prop.Add(new g.xdic("code", "AutoSellData", "title", "商品自动下部门", "type", "checkbox", "text", "商品自动下部门", "value", "商品自动下部门\tYES/商品自动下部门\tNO", "default", "NO", "tips", ""));

      prop.Add(new g.xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", ""));

			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = prop;
		}
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			this.panel1.Visible = true;
			this.label1.Visible = false;
			this.QuickBox.Visible = false;
			this.dw_report.Top = this.panel1.Bottom + 10;
		}
		protected override void OnLoad(EventArgs e)
		{
			string ls_syntax = string.Empty;
			base.OnLoad(e);
			try
			{
				// IsAppEvent stays set while loading, and the finally block clears it even when a
				// query or import throws.
				this.IsAppEvent = true;
				this.dw_report.SetRedrawOff();
				this.dw_tree.SetRedrawOff();
				this.dw_tree.Reset();
				ls_syntax = zg.GetSQLResult(this.dw_tree.is_sql);
				this.dw_tree.ImportString(ls_syntax, FileSaveAsType.Text);
				ls_syntax = zg.GetSQLResult(this.dw_report.is_sql);
				// The report import is skipped when the query returns an empty string; the tree
				// import has no such guard.
				if(ls_syntax!=string.Empty)this.dw_report.ImportString(ls_syntax, FileSaveAsType.Text);
				// Clearing update status keeps the imported rows from counting as pending changes.
				this.dw_report.ResetUpdateStatus();
				this.dw_tree.ResetUpdateStatus();
				// Importing sets neither is_organ nor the report filter, so the focus handler is
				// called directly with row 1.
				if (this.dw_tree.RowCount > 0)
				{
					RowFocusChangedEventArgs i_row = new RowFocusChangedEventArgs(1);
					this.dw_tree_RowFocusChanged(this.dw_tree, i_row);
				}
				ue_setMenu("m_delete", "enabled", "true");
			}
			catch (Exception exp)
			{
				System.MsgBox.ShowError(exp.Message);
			}
			finally
			{
				this.IsAppEvent = false;
				this.dw_report.Visible = true;
				this.dw_report.BringToFront();
				this.dw_report.SetRedrawOn();
				this.dw_tree.SetRedrawOn();
			}
		}
		public override void ue_initializtion()
		{
			this.DSTable = "depart_sort";
      this.dw_report.LibraryList = is_LibraryList;
      this.dw_tree.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_depart_sort";
			this.dw_tree.DataWindowObject = "dw_shop_all";
			DataWindowClearDate = "NO";
			// Same expression ue_addtive uses to find rows whose depart or sort is null or empty.
			this.dw_report.is_FindStr = "(isnull(depart) or depart = '' or isnull(sort) or sort = '')";
			this.dw_report.is_FirstColumn = "depart";
			this.RemoveObjectList += ",dw_tree,";			
			this.is_main_dw = "dw_report";
			this.dw_tree.SetRowFocusIndicator(RowFocusIndicator.HandPointIndicator);
			dw_tree.RightMoreMenu = "SQL高级检索,-,根据部门类别对照表下部门";
		}
		public override bool ue_addtive()
		{
			bool li_result = false;
			int rtn = 0;
			// Where CenterID is set, adding is allowed only when IsDataManage is "YES".
			if (IsDataManage != "YES" && CenterID != string.Empty)
			{
				return false;
			}
			li_result = base.ue_addtive();
			this.dw_report.Modify("datawindow.Readonly='no'");
			// An incomplete row is reused before a new one is added. For example, if row 3 has an
			// empty sort, rtn is 3 and no row is inserted. FindRow returns 0 when nothing matches,
			// and InsertRow(0) then appends a row.
			rtn = this.dw_report.FindRow("isnull(depart) or depart='' or isnull(sort) or sort=''", 1, this.dw_report.RowCount);
			if (rtn == 0) rtn = this.dw_report.InsertRow(0);
			if (rtn > 0)
			{
				this.dw_report.ScrollToRow(rtn);
				this.dw_report.SetColumn("depart");
			}
			return li_result;
		}
		public override bool ue_refresh()
		{
      if (!base.ue_refresh()) return false;
			this.ue_setMenu("m_new", "visible", "true");
			this.ue_setMenu("m_delete", "visible", "true");
			this.ue_setMenu("m_save", "visible", "true");
			this.ue_setMenu("m_import", "visible", "true");
			this.dw_report.Modify("datawindow.Readonly='no'");
      return true;
		}
		public override bool ue_import()
		{			
			if (CenterID != string.Empty) return false;			
			this.ue_import(dw_report,"","");
			return true;
		}
		public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			DataWindowChild ldc = null;
			int rtn = 0;
			string ls_organ = string.Empty;
			string ls_depart = string.Empty;
			string ls_sort = string.Empty;
			// A depart edit continues to the checks after the switch. A sort edit only runs its
			// duplicate warning. Edits to any other column are accepted unchanged.
			switch (e.ColumnName)
			{
				case "depart":
					if (this.is_organ == string.Empty)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
				case "sort":
					if (this.is_organ == string.Empty)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ls_depart = this.dw_report.IsItemNull(e.RowNumber, "depart") ? string.Empty : this.dw_report.GetItemString(e.RowNumber, "depart");
					// This check runs only when depart is longer than one character. A duplicate
					// category shows an error, but the edit is not rejected.
					if (ls_depart.Length > 1)
					{
						rtn = this.dw_report.FindRow("organ ='" + this.is_organ + "' and sort='" + e.Data + "'", 1, this.dw_report.RowCount);
						if (rtn > 0)
						{
							System.MsgBox.ShowError("该机构己录入的此类别的对应关系！");
						}
					}
					return;
				default:
					return;
			}
			// The new department must exist in the drop-down's child rows; a FindRow result of 0
			// or less means it does not.
			ldc = this.dw_report.GetChild("depart");

			rtn = ldc.FindRow("code='" + e.Data + "'", 1, ldc.RowCount);
			if (rtn <= 0)
			{
				e.Action = ItemChangedAction.Reject;
        System.MsgBox.ShowError("无效的部门！");
				return;
			}
			ls_organ = ldc.GetItemString(rtn, "organ");
			if(ls_organ!=is_organ)
			{
				e.Action = ItemChangedAction.Reject;
        System.MsgBox.ShowError("录入的部门非本店部门！");
				return;
			}
			ls_sort = this.dw_report.IsItemNull(e.RowNumber, "sort") ? string.Empty : this.dw_report.GetItemString(e.RowNumber, "sort");
			// The pair check runs only when sort is longer than one character. It rejects the edit
			// when another row already has this department with the same category.
			if (ls_sort.Length > 1)
			{
				rtn = this.dw_report.FindRow("depart ='" + e.Data + "' and sort='" + ls_sort +"'", 1, this.dw_report.RowCount);
				if (rtn > 0)
				{
					e.Action = ItemChangedAction.Reject;
          System.MsgBox.ShowError("部门类别不允许重复！");
					return;
				}
			}
			// Copying organ from the drop-down row gives new rows the organization code that the
			// report filter matches.
			this.dw_report.SetItemString(e.RowNumber, "organ", ls_organ);
			return;
		}
		public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
			string ls_column = "organ", ls_code = string.Empty;
			int il_row = e.RowNumber;
      if (sender == null) return;
			this.dw_tree.il_CurrentRow=e.RowNumber;
			// il_CurrentRow is stored before this check, so it holds the row number even when the
			// tree is empty.
			if (this.dw_tree.RowCount < 1) return;
			ls_code = this.dw_tree.IsItemNull(il_row, "code") ? string.Empty : this.dw_tree.GetItemString(il_row, "code");
			this.is_organ = ls_code;

			this.dw_report.SetRedrawOff();
			// A null code yields the filter organ='', which shows only rows with an empty organ.
			this.dw_report.SetFilter(ls_column + "='" + ls_code + "'");
			this.dw_report.Filter();
			this.dw_report.SetRedrawOn();
			// Delete is enabled only when the filtered report has rows and CenterID is empty.
			if (this.dw_report.RowCount > 0 && CenterID == string.Empty)
			{
				this.ue_setMenu("m_delete", "Enabled", "true");
				this.dw_report.ScrollToRow(1);
			}
			else
			{
				this.ue_setMenu("m_delete", "Enabled", "false");
			}
		}
		public override void dw_report_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			DataWindowChild ldc = null;
			switch (e.ColumnName)
			{
				case "depart":
				  ldc = this.dw_report.GetChild("depart");
				  // Limits the department drop-down to the focused organization before the user
				  // picks a value.
				  ldc.SetFilter("organ='" + this.is_organ + "'");
				  ldc.Filter();				
					break;
			}
		}
		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_menuname = string.Empty;
			string ls_organ = string.Empty;
			string ls_sql = string.Empty;
			int rtn = 0;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Callers may pass the menu name as a string or as a menu item. Any other sender
			// leaves the name empty and falls through to the base handler.
			if (sender is string)
			{
				ls_menuname = sender as string;
			}
			else if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem menu = sender as ToolStripMenuItem;
				ls_menuname = menu.Text;
			}
			switch (ls_menuname)
			{
				case "根据部门类别对照表下部门":
          if (CenterID != string.Empty) return;
					rtn=dw_tree.il_CurrentRow;
					// The stored tree row must lie between 1 and RowCount.
					if (rtn <= 0 || rtn > dw_tree.RowCount) return;
					ls_organ=dw_tree.IsItemNull(rtn,"code")?string.Empty:dw_tree.GetItemString(rtn,"code");
					if (ls_organ == string.Empty) return;
          // This statement has no {0} placeholder, so it ignores ls_organ. It copies nature from
          // sys_depart onto every depart_sort row whose department matches.
          ls_sql = string.Format(@"UPDATE depart_sort INNER JOIN sys_depart ON sys_depart.CODE=depart_sort.depart
	SET depart_sort.nature=sys_depart.nature;", ls_organ);
					sb.AppendLine(ls_sql);
          // For the chosen organization, each commodity without a sell_data row gets one, provided
          // some depart_sort row with state '正常' and nature M1, M2, M4 or S2 has a sort that
          // prefixes the commodity's sort. Its depart comes from the longest matching prefix: with
          // mappings "01" and "0102", a commodity sorted "010203" gets the "0102" department. The
          // code is escaped by doubling backslashes and quotes before it is substituted.
          ls_sql = string.Format(@"insert into sell_data(corpid,organ,depart,code,price,memprice,kd)
			select 
				commodity.corpid,
				sys_organ.code as organ,
				(select depart_sort.depart from depart_sort where depart_sort.organ=sys_organ.code
					 and commodity.sort like concat(depart_sort.sort,'%')
					 and depart_sort.nature in ('M1','M2','M4','S2') 
					 and depart_sort.state='正常' order by length(depart_sort.sort) desc limit 1) as depart,
				commodity.code,
				commodity.price,
				commodity.memprice,
				uuid()
			from sys_organ,commodity
			where sys_organ.code='{0}'
				and exists(select 1 from depart_sort where depart_sort.organ=sys_organ.code
					and commodity.sort like concat(depart_sort.sort,'%')
					and depart_sort.nature in ('M1','M2','M4','S2') 
					and depart_sort.state='正常')
				and not exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.organ=sys_organ.code);", ls_organ.Replace("\\", "\\\\").Replace("'", "''"));
					sb.AppendLine(ls_sql);

					u_infobox.setinfo("正在下放" + ls_organ + "部门资料...");
					try
					{
            // Both statements run in one transaction call. A false result shows zg.ErrorMessage in
            // place of the success message.
            if (!zg.ExecuteSQLTransaction(sb.ToString()))
            {
              System.MsgBox.ShowError(zg.ErrorMessage);
            }
            else
            {
              System.MsgBox.Show("门店部门商品资料设置成功!");
            }
					}
					finally
					{
						// The status text is cleared even if the SQL call throws.
						u_infobox.setinfo("");
					}
					break;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}

    /// <summary>
    /// Disposes the designer container when present, then defers to the base window.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer setup that creates the component container and sets a default size and caption.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(800, 450);
      this.Text = "w_depart_sort";
    }
	}
}
