/*
 * Builds a three-level navigation tree from the rows in mList and gives it to the embedded browser
 * page as JSON. OnLoad waits for mList, then takes the APP rows in state 正常. Under each APP it
 * hangs that app's FRAME rows as "menu", and under each FRAME its WINDOW rows, each with an icon
 * path and a "data" dictionary. The tree is serialized when the browser raises BrowserFrameLoadEnd
 * and is passed to the page's load_menu function.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using g;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    partial class w_http_app : w_surface
    {
		
		public w_http_app()
        {
        }

		protected override void OnLoad(System.EventArgs e)
        {
			string ls_file = NoName.ApplicationPath + "\\menus.json";
			string ls_menu = string.Empty;
			string rtn = string.Empty;
			string ls_modulefilename = string.Empty;
			string ls_data = string.Empty;
			string ls_app_code = string.Empty;
			string ls_subapp_id = string.Empty;

			base.OnLoad(e);
			
			ls_modulefilename = NoName.ModuleFileName;
			// Polls on the calling thread in 100 ms steps until mList is non-null, because every
			// query below reads it.
			while(mList==null) {
				System.Threading.Thread.Sleep(100);
			}

			var exl_amod_list =   from row in mList
                                where (row.GetString("type") == "APP" && row.GetString("state") == "正常")
                                orderby row.GetString("APP_CODE")
                                select row;
            foreach (var app_row in exl_amod_list)
            {
                var rev_ls_app_code = app_row.GetString("app_code");
				app_row["id"] = rev_ls_app_code;

                var subApps =   from row in mList
                                    where (row.GetString("app_code") == rev_ls_app_code && row.GetString("type") == "FRAME" && row.GetString("state") == "正常")
                                    orderby row.GetString("subapp_id")
                                    select row;

                foreach (var subApp in subApps)
                {
                    var app_code_subapp_id = subApp.GetString("subapp_id");
					
					var menus =   from row in mList
                                    where (row.GetString("app_code") == rev_ls_app_code && row.GetString("subapp_id") == app_code_subapp_id && row.GetString("type") == "WINDOW" && row.GetString("state") == "正常")
									select row;
                    // A FRAME with no WINDOW rows is skipped and gets no "menu" key, but it stays
                    // in its app's list. Count() enumerates the query here, and the later
                    // serialization enumerates it again.
                    if (menus==null || menus.Count()<1) continue;
					foreach(var menu in menus) {
						ls_app_code	= menu.GetString("name");
						// The existence check uses a path relative to the working directory, while
						// the stored path is relative to the web page. For a name Orders, an
						// existing Res\Items\Orders.png gives "../Res/Items/Orders.png"; otherwise
						// the shared item01.png is used.
						ls_data = "Res\\Items\\" + ls_app_code + ".png";
						if (System.IO.File.Exists(ls_data)) {
							ls_data = "../Res/Items/" + ls_app_code + ".png";
						}
						else
						{
							ls_data = "../Res/Items/item01.png";
						}
						menu["icon"] = ls_data;

						menu["data"] = new xdic("subapp_id", app_code_subapp_id, 
							"module", menu.GetString("module"),
							"window", menu.GetString("window"),
							"name", menu.GetString("name"),
							"windowstate", menu.GetString("windowstate")
						);
					}
					subApp["menu"] = menus;
                }
                app_row["menu"] = subApps;
			}
			ls_menu = xjson.to_string(exl_amod_list);
			xdic xd = new xdic();
			xd["menu"] = exl_amod_list;
			this.Browser.BrowserFrameLoadEnd += delegate 
			{
				string s1 = xjson.to_string(xd);
				// Backslashes are doubled before quotes are escaped so the JSON survives inside a
				// single-quoted script string. In the other order, the backslash added before each
				// quote would itself be doubled.
				this.Browser.ExecuteScript("load_menu('" + s1.Replace("\\", "\\\\").Replace("'", "\\'") + "')");
			};
			CreateBackgroundThread(GetAlterNum1, "", true);
		}

		protected override void OnActivated(EventArgs e)
        {
			base.OnActivated(e);
			ue_refresh(); //刷新菜单的导航数据
		}

		protected override void OnBrowserInit(g.CefWebBrowserSettings settings)
        {
			base.OnBrowserInit(settings);
			// Path.Combine returns the second part unchanged when ApplicationPath is absolute; a
			// relative ApplicationPath is resolved under the executable's folder.
			settings.DefaultUrl= Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),NoName.ApplicationPath + "\\embedweb\\home.htm");
		}

		public void set_context_menu(string type,string x,string data){
			ContextMenu mnu=Browser.ContextMenu;
			MenuItem item;
			if (mnu==null) {
				mnu=new ContextMenu();
			}
			// Clearing first keeps repeated calls from stacking items. Type "E" shows one add or
			// remove shortcut item, chosen by x == "M"; any other type hides the popup.
			mnu.MenuItems.Clear();
			if (type=="E") {
				item = new MenuItem(
					(x=="M")?"添加快捷方式":"移除快捷方式"
					);
				item.Click += (s1, e1) =>
				{
					xmsgbox.info(data);
				};
				mnu.MenuItems.Add(item);
				Browser.SetPopupMenu(mnu);
			}
			else {
				Browser.SetPopupMenuVisible(false);
			}
		}

	}
}
