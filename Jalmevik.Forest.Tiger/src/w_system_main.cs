using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// The main frame: an MDI container with the toolbar that sends its commands to the active
	/// sheet and a status bar with the store and the operator. The sheets open through
	/// OpenChildWindow of the concrete frame.
	/// </summary>
	public abstract class w_system_main : Form
	{
		public ToolStrip toolStrip;
		public StatusStrip statusStrip;
		protected wpfc_w_sheet wm;
		protected int iWidth;
		protected int iHeight;

		public sys_profile SYS
		{
			get { return Program.SYS; }
		}

		public w_system_main()
		{
			this.IsMdiContainer = true;
			this.WindowState = FormWindowState.Maximized;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Size = new System.Drawing.Size(1024, 700);
			LoadComponent();
		}

		protected virtual void LoadComponent()
		{
			toolStrip = new ToolStrip();
			toolStrip.Dock = DockStyle.Top;
			AddTool("m_tree", "目录", s => s.ue_showtree());
			AddTool("m_open", "打开", s => s.ue_openfile());
			AddTool("m_query", "查询", s => s.ue_query());
			AddTool("m_advance_query", "高级查询", s => s.ue_advance_query());
			AddTool("m_new", "新增", s => s.ue_addtive());
			AddTool("m_delete", "删除", s => s.ue_delete());
			AddTool("m_save", "保存", s => s.ue_save());
			AddTool("m_saveas", "另存", s => s.ue_saveas());
			AddTool("m_verify", "审核", s => s.ue_verify());
			AddTool("m_cancel", "取消审核", s => s.ue_cancel());
			AddTool("m_stop", "终止", s => s.ue_stop());
			AddTool("m_postpone", "延期", s => s.ue_postpone());
			AddTool("m_retrans", "重传", s => (s as w_basic_zgdatum)?.ue_retrans() ?? false); // 调拨失败重发's resend of the marked bills
			AddTool("m_sort", "排序", s => s.ue_sort());
			AddTool("m_custom", "定制", s => s.ue_costom());
			AddTool("m_filter", "过滤", s => s.ue_filter());
			AddTool("m_import", "导入", s => s.ue_import());
			AddTool("m_savexls", "导出", s => s.ue_savexls());
			AddTool("m_first", "首页", s => s.ue_first());
			AddTool("m_prov", "上页", s => s.ue_prov());
			AddTool("m_next", "下页", s => s.ue_next());
			AddTool("m_end", "末页", s => s.ue_end());
			AddTool("m_preview", "预览", s => s.ue_printview());
			AddTool("m_print", "打印", s => s.ue_print());
			AddTool("m_refresh", "刷新", s => s.ue_refresh());
			AddTool("m_close", "关闭", s => s.ue_close());
			AddTool("m_option", "选项", s => (s as w_basic_window)?.ue_option() ?? false); // 工具->选项: the sheet's 窗口参数

			statusStrip = new StatusStrip();
			statusStrip.Items.Add(new ToolStripStatusLabel("[" + Program.OrganInfo?.GetString("code") + "]" + Program.OrganInfo?.GetString("name")));
			statusStrip.Items.Add(new ToolStripStatusLabel("操作员:" + Program.UserInfo?.GetString("name")));
			statusStrip.Items.Add(new ToolStripStatusLabel(DateTime.Today.ToString("yyyy-MM-dd")));

			this.Controls.Add(toolStrip);
			this.Controls.Add(statusStrip);
		}

		private void AddTool(string as_name, string as_text, Func<wpfc_w_sheet, bool> af_command)
		{
			ToolStripButton item = new ToolStripButton(as_text);
			item.Name = as_name;
			item.Tag = as_text;
			item.Click += (s, e) =>
			{
				wpfc_w_sheet sheet = this.ActiveMdiChild as wpfc_w_sheet;
				if (sheet != null)
					af_command(sheet);
			};
			toolStrip.Items.Add(item);
		}

		/// <summary>Applies a toolbar state of the active sheet (see wpfc_w_sheet.ue_setMenu).</summary>
		public void SetMenu(string as_menu, string as_property, string as_value)
		{
			ToolStripItem item = toolStrip.Items[as_menu];
			if (item == null)
				return;
			switch (as_property)
			{
				case "enabled": item.Enabled = as_value.ToLower() == "true"; break;
				case "visible": item.Visible = as_value.ToLower() == "true" && !IsRemoved(this.ActiveMdiChild as wpfc_w_sheet, as_menu); break;
				case "text": item.Text = as_value; break;
			}
		}

		/// <summary>The active sheet puts its own buttons on the toolbar (none without a sheet).</summary>
		protected override void OnMdiChildActivate(EventArgs e)
		{
			base.OnMdiChildActivate(e);
			wpfc_w_sheet sheet = this.ActiveMdiChild as wpfc_w_sheet;
			if (sheet == null)
			{
				foreach (ToolStripItem item in toolStrip.Items)
					item.Visible = false;
				return;
			}
			sheet.ue_RemoveMenu();
			sheet.ue_showMenu();
		}

		/// <summary>A button the sheet takes off (its RemoveMenuItems) stays off.</summary>
		private bool IsRemoved(wpfc_w_sheet sheet, string as_menu)
		{
			return ("," + (sheet as w_basic_window)?.RemoveMenuItems + ",").IndexOf("," + as_menu + ",") >= 0;
		}

		/// <summary>Shows the buttons named in the sheet's is_MenuItems (and 选项) less those it removes, with the states it set (ue_setMenu), then the sheet's own commands (CreateMenuList), whose click is the sheet's RightMenuClicked.</summary>
		public void ShowMenu(wpfc_w_sheet sheet)
		{
			string ls_items = "," + sheet.is_MenuItems + ",";
			foreach (ToolStripItem item in toolStrip.Items.OfType<ToolStripMenuItem>().ToList())
				toolStrip.Items.Remove(item); // the commands of the sheet shown before
			foreach (ToolStripItem item in toolStrip.Items)
			{
				item.Visible = (ls_items.IndexOf("," + item.Name + ",") >= 0 || item.Name == "m_option" && sheet is w_basic_window) && !IsRemoved(sheet, item.Name);
				item.Enabled = true;
				item.Text = item.Tag as string;
			}
			foreach (g.xdic ls_menu in (sheet as w_basic_window)?.CreateMenuList(string.Empty) ?? new List<g.xdic>())
			{
				string ls_name = ls_menu.GetString("name");
				if (ls_items.IndexOf("," + ls_name + ",") >= 0 || toolStrip.Items.Find(ls_name, false).Any(i => !(i is ToolStripMenuItem) || i.Text == ls_menu.GetString("title")) || IsRemoved(sheet, ls_name)) continue; // a command named as another of the sheet's with its own title (尺码颜色设置 beside 添加商品图片) is its own
				ToolStripMenuItem lm_item = new ToolStripMenuItem(ls_menu.GetString("title")) { Name = ls_name };
				lm_item.Click += (s, e) => sheet.RightMenuClicked(s, e);
				toolStrip.Items.Add(lm_item);
			}
			foreach (var state in sheet.MenuState)
			{
				int dp = state.Key.LastIndexOf('.');
				SetMenu(state.Key.Substring(0, dp), state.Key.Substring(dp + 1), state.Value as string);
			}
		}

		/// <summary>After a print style changes, every open sheet sets its print style again.</summary>
		public void GetSystemPrintStyle()
		{
			foreach (Form child in this.MdiChildren)
				(child as wpfc_w_sheet)?.ue_set_printstyle();
		}

		public abstract bool OpenChildWindow(string WindowName, string ws, string FormTitle, string as_where = "", object as_tag = null, bool ab_multiple = false, Form iw_parent = null);
	}
}
