/*
 * Maintains the sys_frame storage-location codes of the signed-in corpid in the editable grid
 * dw_report. The constructor registers two application config entries, and ue_initializtion binds
 * the table, the DataWindow object and the blank-row rule. Typed codes are uppercased, checked for
 * duplicates in the grid and in the database, and limited to A-Z and 0-9. A side tree built from
 * sys_frame derives each code's parent from its prefix, and choosing a node filters the grid to
 * that prefix. On save, new rows that lack a corpid receive the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using static Jalmevik.NoName;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Text.RegularExpressions;


namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_sys_frame_set.
	/// </summary>
	internal class w_sys_frame_set : w_basic_zgreport
	{
		public w_sys_frame_set()
		{
			// Config entries for this class are stored under ApplicationConfig in the appconfig
			// entry keyed by ClassName.
			var appconfig=new List<xdic>(){
				{new xdic(){
					{"code","FRAME_FJ"},
					{"title","货位分级"},
					{"type","text"},
					{"value",""},
					{"default",""},
					{"tips","默认为2,4,6,8分级,请勿随意更改!"},
				}},
				{new xdic(){
					{"code","remark"},
					{"title","备注"},
					{"type","text"},
					{"value",""},
					{"default",""},
				}}
			};
			(this.appconfig[this.ClassName] as xdic)["ApplicationConfig"]=appconfig;
			
			// This is a placeholder condition that ue_initializtion replaces with the corpid
			// filter.
			is_sql_where="   and 1=1             ";
			is_MenuItems += ",m_new,m_save,m_import,m_delete,m_close,";
		}
		#region form method
		protected override void OnLoad(EventArgs e)
		{
			string sql = string.Empty;
			
			base.OnLoad(e);

			panelTree.Visible = true;
			ue_resize();
		}
		#endregion
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			// The download panel is added only when CenterID is empty, which is the same condition
			// under which ue_import runs.
			if(CenterID==string.Empty)
			{
				Panel panel = CreateQuickMenuPanel("下载通用类别",false,"");
				panel1.Controls.Add(panel);
				panel.BringToFront();
				panel.Dock = DockStyle.Right;
			}
		}
		#region ClassName类的相应方法
		/// <summary>
		/// 重载状态为新建状态的功能;
		/// 建立新的数据;
		/// </summary>
		public override bool ue_addtive()
		{
			bool lb_retval = false;
			int row = 0;
			// The base call sets up the new state first; the grid is then unlocked and the first
			// row with a blank code is reused, or a row is appended. The base call's result is
			// returned regardless of the row outcome.
			lb_retval = base.ue_addtive();
			dw_report.Modify("datawindow.Readonly='no'");
			row=dw_report.FindRow("isnull(code) or code=''",1,dw_report.RowCount);
			if(row==0) row=dw_report.InsertRow(0);
			// A negative result from FindRow or InsertRow leaves the caret where it was.
			if(row>0) 
			{
				dw_report.ScrollToRow(row);
				dw_report.SetColumn("code");
			}
			return lb_retval;
		}
		public override void ue_initializtion()
		{
			// The filter and DSTable are assigned before the base call, and the DataWindow
			// settings after it.
			is_sql_where=string.Format(" and sys_frame.corpid='{0}' ",SYS.corpid);
			DSTable = "sys_frame";
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_sys_frame_set";
			dw_report.is_FindStr = "(isnull(code) or code='')";//一行的code是空,则为空行
			dw_report.is_FirstColumn = "code";
		}
		/// <summary>
		/// 重载刷新数数据功能;
		/// 刷新数据
		/// </summary>
		public override bool ue_refresh()
		{
			if(!base.ue_refresh()) return false;
			//单据可编辑
			dw_report.Modify("datawindow.Readonly='no'");
			return true;
		}
		/// <summary>
		/// 重载dw_report数据窗口的ItemChanged事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string as_code = string.Empty;
			string zgw_sql = string.Empty;
			string value_string = string.Empty;
			double row = 0;

			//不能有重复编码;还有重复检查
			switch(e.ColumnName)
			{
					#region code
				case "code":
					// The code is trimmed and uppercased before any check, so " ab1 " is checked
					// as "AB1".
					as_code = e.Data.Trim().ToUpper();
					row = dw_report.FindRow("code='"+as_code+"'",1,dw_report.RowCount);
					if(row>0)
					{
						MsgBox.ShowError("该编码己经被使用，货位编码不允许重复!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					// Backslashes and quotes are escaped for the SQL literal. A count reply
					// starting with "0" means the code is free, so "0" passes and "2" is rejected.
					zgw_sql = "select count(*) from SYS_FRAME where code='"+as_code.Replace("\\","\\\\").Replace("'","''")+"';";
					value_string = zg.GetSQLResult(zgw_sql);
					if(!value_string.StartsWith("0"))
					{
						MsgBox.ShowError("该编码己经被使用，货位编码不允许重复!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					//输入字符检测
					Regex r=new Regex("[^A-Z0-9]");
					// After uppercasing, any character outside A-Z and 0-9 rejects the entry, so
					// "A-1" fails.
					if(r.IsMatch(as_code))
					{
						MsgBox.ShowError("输入字符异常，输入的字符只能是0-9和a-z(不区分大小写)!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					//需要强制变成大写
					if(e.Data!=as_code)
					{
						e.Action = ItemChangedAction.Reject;
						dw_report.SetItemString(dw_report.il_CurrentRow,"code",as_code);
						dw_report.SetColumn("name");	
					}
					break;
				#endregion
				default:
					base.dw_report_ItemChanged(sender,e);
					break;
			}
			// Reached only when no check returned early, so a rejected code leaves the save state
			// unchanged.
			ue_setMenu("m_save","enabled","true");
		}
		/// <summary>
		/// 定制导入功能;
		/// CenterID不为空时不允许导入;
		/// </summary>
		public override bool ue_import()
		{
			if(CenterID!=string.Empty) return false;
			//通用导入
			ue_import(dw_report,"","");
			return true;
		}
		/// <summary>
		/// 删除数据;
		/// </summary>
		public override bool ue_delete()
		{
			return base.ue_delete();
		}

		/// <summary>
		/// 重载保存数据功能;
		/// 保存数据
		/// </summary>
		public override bool ue_save()
		{
			// After the base save, the current row is clamped into 1..RowCount. With 5 rows, 0
			// becomes 5, and 7 becomes 5 with a scroll.
			if(!base.ue_save()) return false;
			
			if(dw_report.RowCount>0)
			{
				if(dw_report.il_CurrentRow<=0) dw_report.il_CurrentRow=dw_report.RowCount;
				if(dw_report.il_CurrentRow>dw_report.RowCount)
				{
					dw_report.il_CurrentRow=dw_report.RowCount;
					dw_report.ScrollToRow(dw_report.RowCount);
				}
				dw_report.SetColumn("name");
			}
			return true;
		}
		/// <summary>
		/// 保存时检查，需要填写的数据是否已经填写，是否正确
		/// 1,保存时检查数据合法性;
		/// 2,里面包含修改审核和删除审核;
		/// </summary>
		/// <returns>true：检查通过;false：检查不通过</returns>
		public override bool ue_CheckData(int ai_state)
		{
			string as_id = string.Empty;
			if(!base.ue_CheckData(ai_state)) return false;
			
			//检查数据
			switch(ai_state)
			{
				case 1://add
					// In add state, empty rows are dropped first, then any row with a null or
					// empty corpid receives the signed-in corpid.
					dw_report.DeleteEmptyRow("");
					for(int i=1;i<=dw_report.RowCount;i++)
					{
						as_id=dw_report.IsItemNull(i,"corpid")?string.Empty:dw_report.GetItemString(i,"corpid");
						if(as_id==string.Empty) dw_report.SetItemString(i,"corpid",SYS.corpid);
					}
					break;
				default:
					break;
			}
			return true;
		}
		public override string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			string sql = string.Empty;
			string t_sql = string.Empty;
			string exp = string.Empty;
			
			// Only the SQL fragment is returned; as_barcode and as_errmsg are left untouched. For
			// example, "A1" gives code like 'A1%' or name like '%A1%'.
			ab_choose = false;//单个查找还是选择
			as_info = as_info.Trim();
			if(as_info==string.Empty) 
			{
				t_sql=" and 1=1 ";
			}
			else t_sql=string.Format(" and (SYS_FRAME.code like '{0}%' or SYS_FRAME.name like '%{0}%') ",as_info.Replace("\\","\\\\").Replace("'","''"));
			return t_sql;
		}
		public override void SetDataObject(System.Windows.Forms.Control c)
		{
			base.SetDataObject (c);
				
            if (dw_report!=null && dw_report.IsValid)
            {
                is_MenuItems += ",m_sorttree,";
            }

			// The tree is shown only for styles "0" and "1" when the grid has a code column.
			if(dw_report.IsValid && dw_report.DataWindowColumnExists("code") && (dw_report.is_Style=="1" || dw_report.is_Style=="0"))
			{
				//如果是报表列表模式
				ShowSortTree();
			}
		}
		
		//重新设置对左边树形菜单显示
		public override void ShowSortTree()
		{
			xdic dic = new xdic();
			string sql = string.Empty;
			is_MenuItems += ",m_sorttree,";
			this.ue_showMenu();
			ObjectHandle retval = null;
			//载入;
			try
			{
				// The tree form is created by type name from the executing assembly. If creation
				// fails, the method returns without building the tree.
				retval=System.Activator.CreateInstance(null,"Jalmevik.Forest.Tiger.w_sort_tree_choose");
			}
			catch
			{
				return;
			}
			// A row's grade is '否' when a longer code in the same corp starts with it, otherwise
			// '是'. Its parent is the longest other code that prefixes it. For codes 01, 0101 and
			// 010101, the parent of 0101 is 01 (grade 否) and the parent of 010101 is 0101 (grade
			// 是).
			sql=string.Format(@"select
				(case when exists(select 1 from sys_frame c1 where c1.corpid=sys_frame.corpid and c1.code like concat(sys_frame.code,'_%'))  then '否' else '是'  end ) as grade,
				ifnull((select c2.code from sys_frame c2 where c2.corpid=sys_frame.corpid and c2.code<>sys_frame.code and sys_frame.code like concat(c2.code,'_%') order by length(c2.code)  desc limit 1),'') as parent,
				sys_frame.code as sort,
				null as kxts,
				sys_frame.*
			from sys_frame
			where state='正常' and sys_frame.corpid='{0}'",SYS.corpid);
			List<xdic> list = zg.GetSQLJSon(sql) as List<xdic>;
			object p1 = retval.Unwrap();
			panelTree.Visible=true;
			panelTree.Height = this.Height-80;
			panelTree.Width = 300;
			panelTree.SendToBack();
			panelTree.BorderStyle=BorderStyle.FixedSingle;
			// The tree form is embedded borderless inside panelTree and receives the query rows
			// through its Tag.
			System.Windows.Forms.Form k = p1 as System.Windows.Forms.Form;
			k.TopLevel=false;
			k.Parent=panelTree;
			k.Width = 300;
			k.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			k.WindowState = FormWindowState.Maximized;
			k.Dock = System.Windows.Forms.DockStyle.Fill;
			k.BringToFront();
			k.Height = panelTree.Height;
			k.ControlBox = false;
			k.Tag = list;
			k.Show();
			panelTree.Visible=true;
			ue_resize();
		}
		
		//重新设置对左边树形菜单显示
		public override void SortTreeSelectChanged(xdic dic)
		{
			string code = string.Empty;
			string filter = string.Empty;
			if(dic==null) return;
			code = ForestJson.GetItem(dic,"code");
			if(dw_report.DataWindowColumnExists("code"))
			{
				// The grid is filtered by prefix, so choosing 01 shows 01, 0101 and 010101.
				filter=string.Format("(code like '{0}%')",code);
				dw_report.SetRedrawOff();
				dw_report.SetFilter(filter);
				dw_report.Filter(); 
				dw_report.SetRedrawOn();
			}
		}
		#endregion
	}
}
