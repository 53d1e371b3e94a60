/*
 * Shows a commodity sales report on top of the shared report base. The constructor stores three
 * user settings for this class. SetFormLayout adds a product-range radio group and a grouping
 * radio group, and radio_CheckedChanged handles both by their text: a range choice filters the
 * loaded rows on jyfs, and a grouping choice records is_type and clears the data. isFilter keeps
 * the last range filter so ue_retrieveend can apply it again after every retrieve.
 * SetQuickQueryString turns one quick-search text into a single query column by probing the
 * database in a fixed order.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Jalmevik.Forest.Tiger
{
	///<summary>

	///销售明细商品

	///</summary>

	class w_repo_sellcomm:w_basic_zgreport
	{
		/// <summary>
		/// Last jyfs filter chosen in the range group; an empty value clears filtering.
		/// ue_retrieveend reapplies it after each retrieve.
		/// </summary>
		public string isFilter = string.Empty;
		/// <summary>
		/// Current grouping text, written into query data by ModifyQueryData.
		/// </summary>
		public string is_type=string.Empty;	
		public w_repo_sellcomm(){
			
			List<g.xdic>     __config = null;
			__config = new List<g.xdic>();
			// Each entry's value string lists options separated by "/", with a label and a value
			// split by a tab. The list is then stored under "ApplicationConfig" in this class's
			// appconfig entry.
			__config.Add(new g.xdic { {"code","DisplayFS"},{"title","显示数据"},{"type","listbox"},{"value","所有销售\t所有销售/收银销售\t收银销售/"},{"default","所有销售"},{"tips","是否显示批发销售数据"} });
			
			__config.Add(new g.xdic { {"code","ChangeCode"},{"title","组装商品转码"},{"type","checkbox"},{"text","组装商品转码"},{"value","组装商品转码\tYES/组装商品转码\tNO"},{"default","NO"},
				{"tips","组装商品销售是否转换为子码销售."}
			});
						
			__config.Add(new g.xdic { {"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""} });
							          
			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = __config;
		}
		public override void SetFormLayout() {
			base.SetFormLayout();
			// The option texts match the cases in radio_CheckedChanged. The group sits 40 px right
			// of QuickBox and is centred vertically in panel1.
			GroupBox grp = CreateHRedioBox("全部,自营,联营,租赁","全部",10,"");
            panel1.Controls.Add(grp);
			grp.Location = new Point(QuickBox.Right+40,(panel1.Height-grp.Height)/2);
			grp.Text = "商品范围";
			GroupBox grp1 = CreateHRedioBox("部门商品汇总,商品汇总","部门商品汇总",10,"");
            panel1.Controls.Add(grp1);
			grp1.Location = new Point(grp.Right+15,(panel1.Height-grp1.Height)/2);
			grp1.Text = "汇总方式";
			// Set to the grouping group's default so ModifyQueryData sends a valid type before any
			// click.
			is_type = "部门商品汇总";
		}
		public override void ue_initializtion(){
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_repo_sellcomm_query";
                  // Corp id "502179" gets its own layout object; every other corp uses
                  // dw_repo_sellcomm.
                  if(SYS.corpid == "502179")
                  {
                         dw_report.DataWindowObject = "dw_repo_sellcomm_costume";
                  }
                  else
                  {
                      dw_report.DataWindowObject = "dw_repo_sellcomm";
                  }
			DataWindowClearDate = "NO";
		}
		
		/// <summary>
		/// Doubles backslashes and single quotes so the value stays inside a quoted SQL literal
		/// (O'Neil becomes O''Neil); null passes through. % and _ are not changed, so they still
		/// act as LIKE wildcards.
		/// </summary>
		private static string EscapeSqlText(string as_value) {
			if (as_value == null) return as_value;
			return as_value.Replace("\\","\\\\").Replace("'","''");
		}
		
		/// <summary>
		/// The first probe that finds rows sets exactly one column and returns. A 12+ character
		/// input is tried as a barcode prefix and then falls straight to the name and code-prefix
		/// probes. An 8-digit number tries an exact code, then a barcode suffix, then a provider
		/// code, then name, then code prefix. When nothing matches, the report is emptied and the
		/// method returns false.
		/// </summary>
		public override bool SetQuickQueryString(IForestConnection zgp,n_dwobject dw_quick,string as_data,ref string as_errmsg) {
			bool result = false;
			string lsSQL=string.Empty;
			string lsRet=string.Empty;
			
			result = base.SetQuickQueryString(zgp,dw_quick,as_data,ref as_errmsg);
			if (result==false) return result;
			
			// Both dates are forced to today before any column is chosen.
			dw_quick.SetItemDateTime(1,"startdate",DateTime.Today);
			dw_quick.SetItemDateTime(1,"enddate",DateTime.Today);
			if ( as_data.Length >= 12 ) {
				lsSQL = string.Format("select count(*) from comm_barcode where barcode like '{0}%'",EscapeSqlText(as_data));
				lsRet  = zgp.GetSQLResult(lsSQL);
				// GetSQLResult returns the count as text, so "0" means no match.
				if(!lsRet.StartsWith("0")) {
					// The trailing % makes the query match barcodes that start with the input.
					dw_quick.SetItemString(1,"barcode",as_data+"%");
					return result;
				}
			}
			else if (base_function.IsNumber(as_data)) {
				//8位查商品编码，5位以上查商品条码，否则查供应商
				if ( as_data.Length == 8 ) {
					lsSQL = string.Format("select count(*) from commodity where code='{0}'",EscapeSqlText(as_data));
					lsRet  = zgp.GetSQLResult(lsSQL);
					if(!lsRet.StartsWith("0")) {
						dw_quick.SetItemString(1,"code",as_data);
						return result;
					}
				}
				// Also reached by an 8-digit number that was not an exact commodity code.
				if ( as_data.Length >= 5 ) {
					lsSQL = string.Format("select count(*) from comm_barcode where barcode like '%{0}'",EscapeSqlText(as_data));
					lsRet  = zgp.GetSQLResult(lsSQL);
					if(!lsRet.StartsWith("0")) {
						dw_quick.SetItemString(1,"barcode","%"+as_data);
						return result;
					}
				}
				
				// Any numeric input not matched above, including ones shorter than 5 digits, is
				// tried as a provider code.
				lsSQL = string.Format("select count(*) from provider where code='{0}'",EscapeSqlText(as_data));
				lsRet  = zgp.GetSQLResult(lsSQL);
				if(!lsRet.StartsWith("0")) {
					dw_quick.SetItemString(1,"provider",as_data);
					return result;
				}
			}
			// Reached by non-numeric input and by any input the earlier probes did not match.
			lsSQL = string.Format("select count(*) from commodity where name like '%{0}%'",EscapeSqlText(as_data));
			lsRet  = zgp.GetSQLResult(lsSQL);
			if(!lsRet.StartsWith("0")) {
				dw_quick.SetItemString(1,"name",as_data);
			} else {
				lsSQL = string.Format("select count(*) from commodity where code like '{0}%'",EscapeSqlText(as_data));
				lsRet  = zgp.GetSQLResult(lsSQL);
				if(!lsRet.StartsWith("0")) {
					dw_quick.SetItemString(1,"code",as_data);
				} else {
					// No match anywhere: the report is reduced to one blank row and false tells
					// the caller not to query.
					dw_report.Reset();
					dw_report.InsertRow(0);
					result = false;
				}
			}
			return result;
		}
		
		public override void radio_CheckedChanged(object sender, EventArgs e) {
			string ls_org=string.Empty;
			string lsFilter=string.Empty;
			string ls_Object=string.Empty;
			
			//是否是要触发该事件的Button
			if ( (sender as RadioButton).Checked == false ) return;  //如果取消选择就不触发事件
			
			ls_Object = dw_report.DataWindowObject;
			dw_report.SetRedrawOff();
			ls_org = (sender as RadioButton).Text;
			switch (ls_org) {
				case "全部":
					break;
				case "自营":
					// "自营" covers four jyfs values at once.
					lsFilter =string.Format("jyfs in ('经销','代销','自营','采购')");
					break;
				case "联营":
				case "租赁":
					// The option text itself is the jyfs value.
					lsFilter =string.Format("jyfs='{0}'",ls_org);
					break;
				case "部门商品汇总":
					is_type = ls_org;
					// Clearing and reassigning the object reloads the layout, which shows the
					// depart column again after "商品汇总" hid it.
					dw_report.DataWindowObject = "";
					dw_report.DataWindowObject = ls_Object;
					break;
				case "商品汇总":
					is_type = ls_org;
					// Hides the depart column in place without reloading the layout.
					dw_report.Modify("depart.visible=0");
					break;
			}
			// Range choices filter the rows already loaded. Grouping choices drop the data
			// instead, because the grouping is only applied by a new query.
			if (ls_org != "部门商品汇总" && ls_org != "商品汇总") {
				// "全部" leaves lsFilter empty, which clears any earlier filter.
				isFilter = lsFilter;
				dw_report.SetFilter(lsFilter);
				dw_report.Filter();
			}else{
	            DataWindowChildLoadInfo(null, dw_report, "", "local", "NO", "no");
				dw_report.Reset();
				dw_report.InsertRow(0);
			}
			
			dw_report.SetRedrawOn();
		}
		
		/// <summary>
		/// Reapplies isFilter only after the base retrieve succeeds, so newly retrieved rows follow
		/// the current range choice.
		/// </summary>
		public  override bool ue_retrieveend(IForestConnection zgpipe,string as_currentid="",string as_redraw="YES") {
			bool result = false;
			result = base.ue_retrieveend(zgpipe,as_currentid,as_redraw);
			if (result==false) return result;
			dw_report.SetRedrawOff();
			dw_report.SetFilter(isFilter);
			dw_report.Filter();
			dw_report.SetRedrawOn();
			return result;
		}
		
		
		/// <summary>
		/// Dates default to today only for date fields that exist and are visible.
		/// </summary>
		public override void ModifyDefaultQueryData(g.xdic qs) {
			if (dw_query.DataWindowObjectExists("startdate") && dw_query.GetProperty("startdate.visible")=="1")
				qs["startdate"] = DateTime.Today;
			if (dw_query.DataWindowObjectExists("enddate") && dw_query.GetProperty("enddate.visible")=="1")
				qs["enddate"] = DateTime.Today;
		}
		
		
		/// <summary>
		/// Adds the grouping to the caller's dictionary. With no dictionary passed, the value goes
		/// into a local one and is lost. It always returns true.
		/// </summary>
		public override bool ModifyQueryData(g.xdic obj = null) {
            string __sql = string.Empty;
            if (obj == null) obj = new g.xdic();
			obj["type"] = is_type;
			return true;
		}


	}
}
