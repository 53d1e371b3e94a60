using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// The menu sheet without a browser: the menu rows of Program.mList as a tree of APP,
	/// FRAME and WINDOW rows (state 正常); a window row opens its class through OpenChildWindow.
	/// </summary>
	public class w_sys_app : wpfc_w_sheet
	{
		public TreeView tv_menu = new TreeView();

		public w_sys_app()
		{
			tv_menu.Dock = DockStyle.Fill;
			tv_menu.NodeMouseDoubleClick += (s, e) => OpenMenu(e.Node);
			tv_menu.KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Return) OpenMenu(tv_menu.SelectedNode);
			};
			this.Controls.Add(tv_menu);
			this.Text = "主菜单";
			this.is_MenuItems = string.Empty;
		}

		/// <summary>The menu rows are read in the background after login: the tree waits for them.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Timer lt_wait = new Timer();
			lt_wait.Interval = 100;
			lt_wait.Tick += (s, a) =>
			{
				if (ue_refresh()) lt_wait.Dispose();
			};
			lt_wait.Start();
		}

		/// <summary>Builds the tree again from the menu rows; false while they are not read yet.</summary>
		public override bool ue_refresh()
		{
			List<xdic> ll_rows = Program.mList;
			if (ll_rows == null)
				return false;
			ll_rows = ll_rows.FindAll(row => row.GetString("state") == "正常");
			tv_menu.BeginUpdate();
			tv_menu.Nodes.Clear();
			foreach (xdic app in ll_rows.Where(row => row.GetString("type") == "APP").OrderBy(row => row.GetString("app_code")))
			{
				TreeNode ln_app = tv_menu.Nodes.Add(app.GetString("name"));
				foreach (xdic frame in ll_rows.Where(row => row.GetString("type") == "FRAME" && row.GetString("app_code") == app.GetString("app_code")).OrderBy(row => row.GetString("subapp_id")))
				{
					TreeNode ln_frame = ln_app.Nodes.Add(frame.GetString("name"));
					foreach (xdic window in ll_rows.Where(row => row.GetString("type") == "WINDOW" && row.GetString("app_code") == app.GetString("app_code") && row.GetString("subapp_id") == frame.GetString("subapp_id")))
						ln_frame.Nodes.Add(window.GetString("name")).Tag = window;
				}
			}
			tv_menu.ExpandAll();
			tv_menu.EndUpdate();
			return true;
		}

		/// <summary>Opens a window row as w_surface does for a click in its page.</summary>
		public bool OpenMenu(TreeNode an_node)
		{
			xdic row = an_node?.Tag as xdic;
			if (row == null)
				return false;
			string ls_subapp_id = row.GetString("subapp_id") == "APP_0100" ? "APP_0100" : string.Empty;
			xdic ld_tag = new xdic("subapp_id", row.GetString("subapp_id"), "module", row.GetString("module"),
				"window", row.GetString("window"), "name", row.GetString("name"), "windowstate", row.GetString("windowstate"));
			return OpenChildWindow(row.GetString("window"), "M", row.GetString("name"), ls_subapp_id, ld_tag, false, null);
		}
	}
}
