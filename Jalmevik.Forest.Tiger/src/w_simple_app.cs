/*
 * Browser window that fills its menu by passing the menu JSON from Program.OrganInfo["MenuJSon"]
 * to the page's load_menu script. If the JSON is missing at load, a frame-load handler reads
 * menus.json from disk and a background thread polls for the JSON. Otherwise it opens
 * dist\index.htm and sends the JSON once the frame loads. Each activation retries a missing menu,
 * and set_context_menu builds the browser's right-click menu.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Web;
namespace Jalmevik.Forest.Tiger
{
	class w_simple_app : w_surface
	{
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Last menu JSON read; a length under 20 is treated as not yet available.
		/// </summary>
		private string menus = string.Empty;

		public w_simple_app()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			string ls_data = Jalmevik.NoName.ApplicationPath + "\\menus.json";
			string ls_config = string.Empty;
			string ls_result = string.Empty;
			string al_vari = string.Empty;
			string newUrl = string.Empty;
			int li_loop = 0;
			base.OnLoad(e);



			//加载菜单;
			menus = ForestJson.GetItem(Program.OrganInfo, "MenuJSon");
			// Reads the menu JSON once more after 200 ms if it is shorter than 20 characters; the
			// file fallback below, and each activation of the window, handle it if it is still missing.
			if (menus.Length < 20)
			{
				Thread.Sleep(200);
				menus = ForestJson.GetItem(Program.OrganInfo, "MenuJSon");
			}

			// The relative path "menus.json" resolves against the current working directory.
			if (menus.Length < 20 && File.Exists("menus.json") == true)
			{
				this.Browser.BrowserFrameLoadEnd += ((object s, EventArgs ev) =>
				{
					menus = File.ReadAllText("menus.json", Encoding.Default);
					// JavaScriptStringEncode escapes quotes and line breaks so the JSON fits
					// inside the single-quoted script literal.
					Browser.ExecuteScript("load_menu('" + HttpUtility.JavaScriptStringEncode(menus) + "')");
					Browser.SetPopupMenuVisible(false);
				});
				Thread thread_json = new Thread(new ThreadStart(() =>
				{
					string json = string.Empty;
					li_loop = 0;
					// Up to 900 tries 200 ms apart, about three minutes, before giving up.
					while (li_loop < 900)
					{
						json = ForestJson.GetItem(Program.OrganInfo, "MenuJSon");
						if (json.Length > 20)
						{
							ls_result = Program.OrganInfo["ModuleText"] as string;
							try
							{
								Browser.ExecuteScript("load_menu('" + HttpUtility.JavaScriptStringEncode(json) + "')");
								Browser.SetPopupMenuVisible(false);
							}
							catch (Exception e1)
							{
								g.xerr.save_exception(e1);
							}
							GetAlterNum1("ONE");
							return;
						}
						li_loop++;
						Thread.Sleep(200);
					}
				}));
				thread_json.IsBackground = true;
				thread_json.Start();
			}
			else
			{
				newUrl = Jalmevik.NoName.ApplicationPath + "\\dist\\index.htm";
				newUrl = "file:///" + newUrl.Replace("\\", "/");
				Browser.OpenUrl(newUrl);
				this.Browser.BrowserFrameLoadEnd += ((object s, EventArgs ev) =>
				{
					Browser.ExecuteScript("load_menu('" + HttpUtility.JavaScriptStringEncode(menus) + "')");
					Browser.SetPopupMenuVisible(false);
				});
			}
		}


		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// A menu JSON that had not arrived when the window loaded is read again each time the
			// window is activated, until it is there.
			if (menus.Length < 20)
			{
				menus = ForestJson.GetItem(Program.OrganInfo, "MenuJSon");
				if (menus.Length >= 20)
				{
					Browser.ExecuteScript("load_menu('" + HttpUtility.JavaScriptStringEncode(menus) + "')");
					Browser.SetPopupMenuVisible(false);
				}
			}
			this.ue_refresh();
		}


		protected override void OnBrowserInit(g.CefWebBrowserSettings settings)
		{
			base.OnBrowserInit(settings);
			// If ApplicationPath is absolute, Path.Combine returns the second argument alone and
			// ignores the executable's folder.
			settings.DefaultUrl = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), Jalmevik.NoName.ApplicationPath + "\\w_simple_html\\home.htm");
		}

		public void set_context_menu(string type, string x, string data)
		{
			// The browser's existing context menu is reused if present, and its items are cleared
			// on every call.
			ContextMenu lm = Browser.ContextMenu;
			if (lm == null)
			{
				lm = new ContextMenu();
			}
			lm.MenuItems.Clear();
			// Type "E" shows one item, labelled as add when x is "M" and as remove otherwise,
			// which shows data in a message box; any other type hides the popup menu.
			if (type == "E")
			{
				MenuItem m = new MenuItem(x == "M" ? "添加快捷方式" : "移除快捷方式");
				m.Click += (s1, e1) =>
				{
					g.xmsgbox.info(data);
				};
				lm.MenuItems.Add(m);
				Browser.SetPopupMenu(lm);
			}
			else
			{
				Browser.SetPopupMenuVisible(false);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region 设计器

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// w_simple_app
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1085, 473);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "w_http_app";
			this.Text = "w_sys_app";
			this.ResumeLayout(false);

		}

		#endregion
	}
}
