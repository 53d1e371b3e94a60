/*
 * Edits payment-channel token rows through the grid dw_sys_token over the account table. Import
 * reads an Excel file, maps its column titles to field names through a title template, and
 * replaces the grid contents. Save posts all rows to RegisterPay, a context-menu item posts the
 * current row to ChangePayChannel, and entering a corpid in QuickBox loads that corp's tokens from
 * ReadServiceToken. Each request carries corpid and organ and is signed with the AppSecrect system
 * config value. A reply counts as success only when its ReturnCode is "OK"; otherwise its
 * __error_message is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static Jalmevik.NoName;
using g;
namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_sys_token_set.
	/// </summary>
	internal class w_sys_token_set : w_basic_zgreport
	{
		public w_sys_token_set()
		{
			is_MenuItems += ",m_new,m_save,m_import,m_delete,m_close,";
		}

		#region ClassName类的相应方法
		public override void ue_initializtion()
		{
			// DSTable and the query window are set before the base initialization, and the grid
			// object is bound after it.
			DSTable = "account";
			is_query_window="dw_acc_sell_query";
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_sys_token";
		}
		/// <summary>
		/// 重载刷新数数据功能;
		/// 刷新数据
		/// </summary>
		public override bool ue_refresh()
		{
			if(!base.ue_refresh()) return false;
			dw_report.Modify("datawindow.Readonly='no'");
			return true;
		}
		public override bool ue_import()
		{
			string as_filter = string.Empty;
			string as_path = string.Empty;
			List<xdic> list = null;
			string format="生活圈";
			List<xdic> template=null;
			OpenFileDialog dlg = new OpenFileDialog(); 
			
			// The dialog falls back to the desktop when CurrentDirectory is empty or no longer
			// exists.
			if(Program.CurrentDirectory == string.Empty || !System.IO.Directory.Exists(Program.CurrentDirectory))
			{
				dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			}
			else
			{
				dlg.InitialDirectory = Program.CurrentDirectory;
			}
			
			if(ImportFilter == string.Empty) as_filter = "Excel文件)|*.xls;*.xlsx"; else as_filter = ImportFilter;
		   
			dlg.Filter = as_filter; //重要
			// Cancelling the dialog returns false and leaves the grid untouched.
			if(dlg.ShowDialog(this) != DialogResult.OK) return false;
			as_path = dlg.FileName;
			if(as_path == string.Empty) return false;
			 
			// 从文件加载转换数据
			list=ConvertExcelToJson(null,as_path,null,"corpid,商户号,门店代码,appid");
			// A null or empty conversion result returns false before the grid is changed.
			if(list==null || list.Count<=0) return false;
			//模板
			switch(format)
			{
				case "生活圈":
					// Several titles map to one field name, so files with different headers load
					// into the same field; for example, both 商户号 and APPID fill AppID.
					template=new List<xdic>(){
						{new xdic{{"name","CORPID"},{"title","用户CORPID"},{"default",""}}},
						{new xdic{{"name","CORPID"},{"title","用户代码"},{"default",""}}},
						{new xdic{{"name","ORGAN"},{"title","门店号"},{"default",""}}},
						{new xdic{{"name","ORGAN"},{"title","门店"},{"default",""}}},
						{new xdic{{"name","TYPE"},{"title","接口类型"},{"default","生活圈"}}},
						{new xdic{{"name","TYPE"},{"title","平台"},{"default","生活圈"}}},
						{new xdic{{"name","PartnerID"},{"title","付呗商户号(非必须)"},{"default",""}}},
						{new xdic{{"name","SecretKey"},{"title","支付密钥"},{"default",""}}},
						{new xdic{{"name","SecretKey"},{"title","app_secret"},{"default",""}}},
						{new xdic{{"name","SecretKey"},{"title","AppSecrect"},{"default",""}}},
						{new xdic{{"name","AppID"},{"title","APPID"},{"default",""}}},
						{new xdic{{"name","AppID"},{"title","商户号"},{"default",""}}},
						{new xdic{{"name","AppID"},{"title","APP_ID"},{"default",""}}},
						{new xdic{{"name","STORE_ID"},{"title","门店ID"},{"default",""}}},
						{new xdic{{"name","STORE_ID"},{"title","付呗门店号"},{"default",""}}},
						{new xdic{{"name","STORE_ID"},{"title","Store id"},{"default",""}}},
						{new xdic{{"name","STORE_ID"},{"title","Storeid"},{"default",""}}},
						{new xdic{{"name","AgentID"},{"title",""},{"default",""}}},
						{new xdic{{"name","OpenID"},{"title",""},{"default",""}}},
						{new xdic{{"name","LogID"},{"title","登录用户"},{"default",""}}},
						{new xdic{{"name","LogID"},{"title","登录帐号"},{"default",""}}},
						{new xdic{{"name","LogPass"},{"title","登录密码"},{"default",""}}},
						{new xdic{{"name","PRIVATE_KEY"},{"title",""},{"default",""}}},
						{new xdic{{"name","PUBLIC_KEY"},{"title",""},{"default",""}}},
						{new xdic{{"name","Parm"},{"title",""},{"default",""}}},
						{new xdic{{"name","STATE"},{"title","正常"},{"default","正常"}}},
						{new xdic{{"name","LRC"},{"title",""},{"default",""}}},
					};
					break;
			}
			
			//检测格式
			string tag=string.Empty;
			foreach(xdic one in list)
			{
				

				// Header keys are read from the first row and applied to every row.
				var keys=list.First().Keys.ToList();
				foreach(string key in keys)
				{
					// Titles are compared case-insensitively, and the first template entry that
					// matches wins. A header "appid" copies its value into AppID, and the original
					// key is kept as well.
					tag=template.FirstOrDefault(row=>row.GetString("title").ToLower()==key.ToLower())?.GetString("name");
					if(!string.IsNullOrEmpty(tag))
					{
						one[tag]=one[key];
					}
				}
			}
			if(list.Count>0)
			{
				dw_report.SetRedrawOff();
				// Reset runs before ImportJson so that an import replaces the grid rather than
				// appending to it.
				dw_report.Reset();
				dw_report.ImportJson(list);
				dw_report.SetRedrawOn();
			}
			ue_setMenu("m_save","enabled","true");
			
			return true;
		}

		public override bool ue_save()
		{
			List<xdic> list = null;
			string url=string.Empty;
			string AppSecrect=string.Empty;
			string json=string.Empty;
			// Every row is exported, not only the changed ones.
			list=dw_report.ExportJson(1,dw_report.RowCount,"","");

			url=ServerInfo.ServiceHost+"/v4_1/lion/RegisterPay";

			xdic m=new xdic();
			m["corpid"]=SYS.corpid;
			m["organ"]=SYS.organ_code;
			m["data"]=list;
			AppSecrect=Program.GetSystemConfig("AppSecrect","message","");
			// Without a signing key, the method stops before any request is sent.
			if(string.IsNullOrEmpty(AppSecrect))
			{
				MsgBox.ShowError("系统未正确配置签名密钥!");
				return false;
			}
			ForestJson.GenerateSign(m,AppSecrect);
			json=n_httpobject.GetWebMethodResult(url,"POST",null,xjson.to_string(m));
			// 解析返回数据
			m=xjson.to_object(json) as xdic;
			// Update flags are reset and save is disabled only after the server replies OK.
			if(m.GetString("ReturnCode")!="OK")
			{
				MsgBox.ShowError(m.GetString("__error_message"));
				return false;
			}
			MsgBox.Show("支付参数配置成功!");
			dw_report.ResetUpdateStatus();
			ue_setMenu("m_save","enabled","false");
			return true;
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string as_value = string.Empty;
			List<xdic> list=null;
			int row=0;
			string url=string.Empty;
			string AppSecrect=string.Empty;
			string json=string.Empty;
			// The menu item's text selects the action; any other sender yields empty text and
			// falls through to the base handler.
			if(sender is ToolStripMenuItem) as_value=(sender as ToolStripMenuItem).Text;
			switch(as_value)
			{
				case "支付通道切换":
					row=dw_report.ObjectUnderMouse.RowNumber;
					row=dw_report.il_CurrentRow;
					if(row<=0) return;
					list=dw_report.ExportJson(row,row,"","");
					var first=list.FirstOrDefault();
					List<xdic> master=new List<xdic>();
					list=new List<xdic>();
				
					// Fields from the selected row are merged into each master entry without
					// overwriting keys the entry already has.
					foreach(var item in master)
					{
						foreach(var one in (Dictionary<string,object>)first)
						{
							if(item.ContainsKey(one.Key)) continue;
							item[one.Key]=one.Value;
						}
					}
					url=ServerInfo.ServiceHost+"/v4_1/lion/ChangePayChannel";
			
					xdic m=new xdic();
					m["corpid"]=SYS.corpid;
					m["organ"]=SYS.organ_code;
					m["data"]=master;
					AppSecrect=Program.GetSystemConfig("AppSecrect","message","");
					if(string.IsNullOrEmpty(AppSecrect))
					{
						MsgBox.ShowError("系统未正确配置签名密钥!");
						return;
					}
					ForestJson.GenerateSign(m,AppSecrect);
					json=n_httpobject.GetWebMethodResult(url,"POST",null,xjson.to_string(m));
					// 解析返回数据
					first=xjson.to_object(json) as xdic;
					if(first.GetString("ReturnCode")!="OK")
					{
						MsgBox.ShowError(first.GetString("__error_message"));
						return;
					}
					MsgBox.Show("支付通道切换成功!");
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
		}

		public override void QuickBox_EditChanged(object sender, KeyEventArgs e)
		{
			string as_corpid = string.Empty;
			string url = string.Empty;
			string AppSecrect=string.Empty;
			string result = string.Empty;
			string json = string.Empty;
			xdic m=null;
			
			// The handler runs only on Enter or Tab, or when called with no key event while
			// QuickBox has text.
			if((e==null && QuickBox.Text==string.Empty) || (e!=null && e.KeyCode!=Keys.Enter && e.KeyCode != Keys.Tab))
			{
				return;
			}
			
			// IsAppEvent stays true until after the do-while(false) block, whose breaks all lead
			// to the reset below.
			IsAppEvent = true;
			do
			{
				// If ue_CloseQuery returns false, no lookup is made.
				if(!ue_CloseQuery()) break;

				//如果是编辑中保存超时或取消退出;
				if(QuickBox.Text==string.Empty) break; 
				
				// The typed corpid is trimmed, its quotes are doubled, and it is sent as __corpid;
				// the box is cleared for the next entry.
				as_corpid = QuickBox.Text.Trim().Replace("'","''");
				QuickBox.Text = string.Empty;
				AppSecrect=Program.GetSystemConfig("AppSecrect","message","");
				
				url=ServerInfo.ServiceHost+"/v4_1/lion/ReadServiceToken";
				
				m=new xdic();
				m["corpid"]=SYS.corpid;
				m["organ"]=SYS.organ_code;
				m["password"]="YOUR_SERVICE_PASSWORD";
				m["__corpid"]=as_corpid;
				ForestJson.GenerateSign(m,AppSecrect);
				json=xjson.to_string(m);
				result=n_httpobject.GetWebMethodResult(url,"POST",null,json);
				m=xjson.to_object(result) as xdic;
				if(m.GetString("ReturnCode")=="OK")
				{
					dw_report.SetRedrawOff();
					dw_report.Reset();
					// The returned sys_token rows replace the grid, and their update flags are
					// cleared so they do not count as edits.
					dw_report.ImportJson(m["sys_token"]);
					dw_report.ResetUpdateStatus();
					dw_report.SetRedrawOn();
				}
				else //否则显示查询条件窗口
				{
					MsgBox.ShowError(m.GetString("__error_message"));
				}
				QuickBox.Focus();
				this.ActiveControl=QuickBox;
			}while(false);

			IsAppEvent = false;
		}
		#endregion
	}
}
