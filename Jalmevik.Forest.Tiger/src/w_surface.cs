/*
 * Registers option descriptors for this form in the shared appconfig when it is built, then offers
 * two runtime services to the hosted web page. The polling method sends a list of application rows
 * to the connection's GetAlertNum and turns each returned id and num into an update_badge script
 * call in the browser. The invoke entry point parses a JSON request and opens a child window.
 * Polling uses a freshly cloned background connection on each pass, and calls from script are
 * routed through Invoke so the window opens on the form's UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Media;
using System.Threading;
using Sybase.DataWindow;
using Jalmevik.Forest;
using g;


namespace Jalmevik.Forest.Tiger
{
	class w_surface : MISWebBrowserForm
	{
		public w_surface()
		{
			try
			{
				List<xdic> dics = new List<xdic>();
				// Each descriptor's value holds options separated by '/', and each option has two
				// tab-separated parts.
				dics.Add(new xdic("code", "ShowPrintDialog", //编码
					"title", "显示打印对话框", //标题
					"type", "checkbox", //类型有   checkbox,listbox,text
					"text", "显示打印对话框", //选项内容
					"value", "显示打印对话框\tYES/显示打印对话框\tNO", //options
					"default", "YES",
					"tips", ""
				)); //提示内容

				dics.Add(new xdic("code", "TFilterType", //编码
					 "title", "特价过滤方式", //标题
					 "type", "listbox", //类型有   checkbox,listbox,text
					 "value",
						 "期间特价\t期间特价/当前特价\t当前特价/所有特价\t所有特价",
					 "default", "期间特价",
					 "tips", "当前特价是指今天正在执行的特价,期间特价是指与特价期有冲突的特价,所有特价是指结束日期大于等于今天的!"
					 )
				);

				dics.Add(new xdic("code", "AutoLockScreen", //编码
					 "title", "系统自动锁屏", //标题
					 "type", "checkbox", //类型有   checkbox,listbox,text
					 "text", "系统自动锁屏", //选项内容
					 "value", "系统自动锁屏\tYES/系统自动锁屏\tNO",
					 "default", "NO",
					 "tips", ""
					 )
				);

				dics.Add(new xdic("code", "SYNC_UNIQUE", //编码
					 "title", "门店通讯设置", //标题
					 "type", "checkbox", //类型有   checkbox,listbox,text
					 "text", "仅一个门店进行通讯", //选项内容
					 "value", "仅一个门店进行通讯\tYES/仅一个门店进行通讯\tNO",
					 "default", "NO",
					 "tips", ""
					 )
				);

				dics.Add(new xdic("code", "PerOnlyLogin", //编码
					 "title", "账号唯一登录设置", //标题
					 "type", "checkbox", //类型有   checkbox,listbox,text
					 "text", "账号仅能登录一次", //选项内容
					 "value", "账号仅能登录一次\tYES/账号仅能登录一次\tNO",
					 "default", "NO",
					 "tips", ""
					 )
				);

				dics.Add(new xdic("code", "LockScreenTime", //编码
					 "title", "系统锁屏时间", //标题
					 "type", "text", //类型有   checkbox,listbox,text
					 "value", "",
					 "default", ""
					 )
				);

				dics.Add(new xdic("code", "remark", //编码
					 "title", "备注", //标题
					 "type", "text", //类型有   checkbox,listbox,text
					 "value", "",
					 "default", ""
					 )
				);


				List<xdic> configxdics = dics;
				// The enterprise and http shell classes, and any class whose name starts with
				// w_enter_main, store under "w_" plus the lowercased module file name; every other
				// class stores under its own ClassName.
				string cfgAPPNAME = ClassName == "w_enterprise" || ClassName == "w_http_app" || ClassName.StartsWith("w_enter_main") ? "w_" + Jalmevik.NoName.ModuleFileName.ToLower() : ClassName;//企业版菜单业务模块小写时正确加载

				// A missing entry, or one that is not an xdic, is replaced by an empty xdic so the
				// cast on the next line cannot yield null.
				if (appconfig[cfgAPPNAME] == null || !(appconfig[cfgAPPNAME] is xdic)) appconfig[cfgAPPNAME] = new xdic();

				(appconfig[cfgAPPNAME] as xdic)["ApplicationConfig"] = configxdics;
			}
			catch
			{

			}
		}
		/// <summary>
		/// While this is true the polling loop still connects and sleeps, but skips the alert
		/// query.
		/// </summary>
		public bool IsWorking = false;

		public DataStore dw_module = null;

		/// <summary>
		/// Reads and writes the static Program.mList, so every instance shares one list.
		/// </summary>
		public System.Collections.Generic.List<xdic> mList
		{
			get { return Program.mList; }
			set { Program.mList = value; }
		}

		public virtual void GetAlterNum()
		{
			// The empty string selects the filtered mList path and never equals "ONE", so this
			// polls forever.
			GetAlterNum1("");
		}

		public virtual void GetAlterNum1(object obj1)
		{
			string datestr = string.Empty;
			string sql = string.Empty;
			string vars = string.Empty;
			string vars1 = string.Empty;
			IForestConnection zg1 = null;
			string row1String = string.Empty;
			string id1 = string.Empty;
			int padge = 0;
			string s = string.Empty;
			String lastHoursTime = string.Empty;
			String stype = string.Empty;

			object[] rs = null;
			// For a string, rows are the APP_0100 WINDOW rows whose state is 正常, and the string is
			// kept because "ONE" requests a single pass; a list or array is used as given.
			if (obj1 is string)
			{
				lastHoursTime = obj1 as string;
				rs = this.mList.Where<xdic>(row => row.GetString("subapp_id") == "APP_0100" && row.GetString("type").ToUpper() == "WINDOW" && row.GetString("state") == "正常").ToArray();
			}
			else if (obj1 is List<xdic>)
			{
				rs = (obj1 as List<xdic>).ToArray();
				stype = "xdic";
			}
			else if (obj1 is object[])
			{
				rs = obj1 as object[];
			}
			while (true)
			{
				try
				{
					// The connection is cloned on every pass and closed in the finally block.
					zg1 = this.zg.Clone() as IForestConnection;
					zg1.IsBackground = true;
					if (!zg1.Connect())
					{

					}
					else
					{
						if (!IsWorking)
						{
							try
							{
								if (rs.Length > 0)
								{
									//消息提示 xx.GetAlertNum(app) 传递格式  app=>(app可以传XDIC或list(xdic))
									//返回值为  list.xdic
									// 1) id   目标应用ID
									// 2) num  数量
									// 3) high_light 是否高亮显示(1:高亮,其他:不高亮),***缺省为 1***
									object o2 = zg1.GetAlertNum(this.op_code, rs);
									if (o2 is object[])
									{
										rs = o2 as object[];
									}
									else if (o2 is List<object>)
									{
										rs = (o2 as List<object>).ToArray();
									}
									else if (o2 is List<xdic>)
									{
										rs = (o2 as List<xdic>).ToArray();
									}

									foreach (object row1 in rs)
									{
										xdic row = row1 as xdic;
										if (row == null) continue;
										row1String = row["id"] as string;
										padge = row.GetInt32("num");
										// For example, a row with id APP_0101 and num 3 runs
										// update_badge('APP_0101',3).
										s = string.Format("update_badge('{0}',{1})", row1String, padge);
										this.Browser.ExecuteScript(s);
									}

								}
							}
							catch
							{
							}
						}
					}

					// Returning here still runs the finally block, so the cloned connection is
					// closed.
					if (lastHoursTime == "ONE") return;
				}
				catch
				{
				}
				finally
				{
					zg1.Close();
				}
				if (lastHoursTime == "ONE") return;
				// The loop waits 300000 ms, which is five minutes, between passes.
				System.Threading.Thread.Sleep(300000);
			}

		}

		delegate string d1(string s, string x);
		d1 browserInvoke = null;
		/// <summary>
		/// The delegate is created once; Invoke blocks the caller until invokeMethod has finished
		/// on the UI thread.
		/// </summary>
		public string InvokeMethod(string target, string args)
		{
			if (browserInvoke == null)
			{
				browserInvoke = new d1(invokeMethod);
			}
			return this.Invoke(browserInvoke, new object[] { target, args }) as string;
		}

		private string invokeMethod(string target, string args)
		{
			bool ret = false;
			string window = string.Empty;
			string caption = string.Empty;
			string openType = "M";
			string id = string.Empty;
			string subapp_id = string.Empty;
			xdic row;
			// Empty args return an empty string; bad JSON, or a window field that is an empty
			// string, returns "Error".
			if (args == string.Empty) return string.Empty;
			try
			{
				row = xjson.to_object(args) as xdic;
				window = row["window"] as string;
				if (window == string.Empty) return ("Error");
				caption = row["name"] as string;
				id = row["id"] as string;
				subapp_id = row["subapp_id"] as string;
				// When the JSON has no id, target is used, and the result is also stored as the
				// row's module.
				if (id == null || id == string.Empty) id = target;
				row["module"] = id;
			}
			catch (Exception)
			{
				return "Error";
			};
			// For example, id APP_010001 gives APP_0100; any subapp_id other than APP_0100 is then
			// cleared.
			if (subapp_id == null && id != null && id.Length > 5) subapp_id = id.Substring(0, id.Length - 2);
			if (subapp_id != "APP_0100") subapp_id = string.Empty;
			ret = this.OpenChildWindow(window, openType, caption, subapp_id, row, false, null);
			return string.Empty;
		}
	}
}
