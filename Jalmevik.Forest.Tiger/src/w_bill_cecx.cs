/*
 * Drives the data-entry window for the over-quota promotion bill, a variant of the
 * price-adjustment bill. The constructor registers the bill's settings. ue_initializtion sets the
 * bill's tables and procedures, then calls the base and binds the header, detail, footer and tree
 * views. ue_addtive fills defaults on each new bill. dw_2_ItemChanged fills each detail line's
 * cost and provider from the special-cost table, which it queries after the base handler accepts a
 * new product code.
 */
using System;
using Jalmevik;
using System.Data;

using System.Web;

using System.Windows.Forms;
using System.Data.Odbc;

using System.Collections.Generic;
using g;

using System.Linq;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
namespace Jalmevik.Forest.Tiger
{
	class w_bill_cecx:w_bill_adjust
	{
		/// <summary>
		/// 促销单的自定义属性
		/// </summary>
		public w_bill_cecx()
		{
			//定义配置表
			List<xdic> lxdic = new List<xdic>();
			// The value lists the two choices separated by "/", each holding a label and the
			// stored value after a tab; NO is the default.
			lxdic.Add (new xdic {{"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},{"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}});
			lxdic.Add (new xdic {{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}});
			
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = lxdic;
		}
		
		public override void ue_initializtion()
		{
			//调用基类
			is_bill_code = "bill_153";
			is_bill_type = "商品超额促销单";
			// This throws if the organ code is shorter than two characters. A configured message
			// shorter than two characters is used whole.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
			is_verify_proc = "up_agio_verify";
			
			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";
			
			is_query_window = "dw_basic_bill_query";
			
			// Everything above is set before the base runs; is_MenuItems is appended after it, so
			// the two menu entries are added to whatever value it holds by then.
			base.ue_initializtion();
			is_MenuItems += ",m_stop,m_postpone,";//增加菜单权限 < m_stop,暂停促销单> <m_postpone,顺延促销单>
			
			//超额促销单的审核和复核
			is_treasurer_proc = "up_agio_treasurer";
			
			//数据窗口
			dw_1.DataWindowObject = "dw_bill_cecx_fath";
			dw_2.DataWindowObject = "dw_bill_cecx_chi";
			dw_3.DataWindowObject = "dw_bill_cecx_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_cecx_fath_tree";
			
			//复制数据窗口
			dw_1.ShareData(dw_tree);
			// The footer and tree share dw_1's rows, so the one row inserted next appears in all
			// three views.
			dw_1.ShareData(dw_3);
			
			//新增数据窗口第一行
			dw_1.InsertRow (0);
		}
		
		public override bool ue_addtive()
		{
			string organ = "";
			//调用基类
			if(!base.ue_addtive())
				return false;
			
			organ = UserInfo.GetString("organ");
			if (OrganInfo.GetString("centerid")!=string.Empty && organ == string.Empty)
				organ = OrganInfo.GetString("OrganList");
			
			// The organ list is wrapped in commas and any doubled comma is collapsed, e.g.
			// "A01,A02" becomes ",A01,A02," and ",A01" becomes ",A01,".
			if (organ!= string.Empty)
				organ = ("," + organ + ",").Replace(",,",",");
			
			dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", organ);//影响门店
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
			// A new bill runs for a week by default, e.g. today through the same weekday next
			// week.
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
			
			return true;
		}
		
		public override bool ue_CheckData(int ai_state)
		{
			//调用基类
			return base.ue_CheckData(ai_state);
		}
		
		private static string EscapeSql(string value)
		{
			// Backslashes and single quotes are doubled, so O'Neil becomes O''Neil; null is
			// returned as is.
			return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
		}
		
		public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e)
		{
			DateTime ldt_end = new DateTime(1900,01,01);
			DateTime ldt_start = new DateTime(1900,01,01);
			String
				sql_cmd,
				ls_code,
				ls_provide;

			string
				ls_id;
			double
				ldb_spec_costprice;
			
			// Detail edits are refused until a header row exists and has an id.
			if(dw_1.il_CurrentRow<1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			
			ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow,"id")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"id");
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			
			switch (e.ColumnName)
			{
				case "code":
					base.dw_2_ItemChanged(sender,e);		//调用基类
					if (e.Action == ItemChangedAction.Reject)
						return;
					
					// The two fallbacks differ on purpose: a missing end date (1900) is always
					// earlier than the start, so the lookup below is skipped whenever enddate is
					// null.
					ldt_start = dw_1.IsItemNull(dw_1.il_CurrentRow,"startdate")?new DateTime(1901,01,01):dw_1.GetItemDateTime(dw_1.il_CurrentRow,"startdate");
					ldt_end = dw_1.IsItemNull(dw_1.il_CurrentRow,"enddate")?new DateTime(1900,01,01):dw_1.GetItemDateTime(dw_1.il_CurrentRow,"enddate");
					
					e.Action = ItemChangedAction.RejectAndAllowFocusChange;
					dw_2.SetItemString(e.RowNumber,"corpid",SYS.corpid);
					dw_2.SetItemString(e.RowNumber,"id",ls_id);
					dw_2.AcceptText();
					
					double
						ldb_old;
					ldb_old = dw_2.GetItemDouble(e.RowNumber,"price_old");
					// A new code clears the new prices and discount, so they must be entered again
					// for that product.
					dw_2.SetItemNull(e.RowNumber,"price_new");
					dw_2.SetItemNull(e.RowNumber,"agio");
					
					ldb_old = dw_2.GetItemDouble(e.RowNumber,"memp_old");
					dw_2.SetItemNull(e.RowNumber,"memp_new");
					
					ls_code = dw_2.IsItemNull(e.RowNumber,"code")?string.Empty:dw_2.GetItemString(e.RowNumber,"code");
					if (ldt_end>=ldt_start && ls_code != string.Empty)
					{
						// Picks the lowest positive special cost for this product and organ among
						// records that start within five days and have not yet ended.
						sql_cmd = string.Format(@"select provider ,spec_costprice from specicost_info 
						where startdate<=date_add(now(),interval 5 day) 
							and enddate>=date_format(now(),'%Y-%m-%d') 
							and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1",EscapeSql(ls_code),EscapeSql(SYS.organ_code));
						
						List<xdic>
							ltxiem = zg.GetSQLJSon (sql_cmd) as List<xdic>;

						if (ltxiem.Count > 0)
						{
							ls_provide = ForestJson.GetItem (ltxiem[0],"provider");
							// When the record has no provider, cost_new keeps its earlier value
							// instead of being cleared.
							if(ls_provide != string.Empty)
							{
								dw_2.SetItemString(e.RowNumber, "provider", ls_provide);
								ldb_spec_costprice = ForestJson.GetItemDouble (ltxiem[0],"spec_costprice");
								dw_2.SetItemDouble(e.RowNumber,"cost_new",ldb_spec_costprice);
							}					
						}
						else
						{
							dw_2.SetItemNull(e.RowNumber,"cost_new");
						}
					}
					else
					{
						dw_2.SetItemNull(e.RowNumber,"cost_new");
					}
					
					break;
				default:
					base.dw_2_ItemChanged(sender,e);		//调用基类
					break;
			}
			// Runs after every column change that is not rejected earlier in this method.
			ue_refresh();
			
		}

		public override void ue_DataWindowButtonClicked()
		{
			ue_DataWindowButtonClicked("organ");
		}

		public override string GetButtonClickType(string as_name)
		{
			// Maps a column's button to the lookup type it opens, e.g. moreitem opens the organ
			// picker; other names pass through unchanged.
			switch(as_name)
			{
				case "type":
					as_name = "vip_type";break; //MIS:货号类型
				case "moreitem":
					as_name = "organ";break; //MIS:影响门店
			}
			return as_name;
		}

	}
}
