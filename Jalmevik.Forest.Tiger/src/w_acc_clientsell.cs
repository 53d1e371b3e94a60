/*
 * Queries customer sales bills from sell_fath in five radio-selected views: detail, commodity
 * total, client total, daily total and client daily total. Each view change reloads the report
 * DataWindow and hides every visible column that is not in that view's list. The chosen view is
 * kept in is_type and added to the query data as "type". AddCondition turns single query fields
 * into SQL fragments on sell_fath, with sell_chi subqueries for barcode and provider, and falls
 * back to the base class for other fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest.Tiger
{
		/*
	    客户销售单查询
		 */

        internal class w_acc_clientsell:w_basic_zgreport
{
	/// <summary>
	/// Set from the start, because ue_initializtion calls radio_CheckedChanged with "明细".
	/// </summary>
	public string is_type=string.Empty;
	public w_acc_clientsell()
	{
	}
	
	public override void SetFormLayout()
	{
		//---------------------窗口初始化---------------------------------------
		base.SetFormLayout();
		QuickBox.Visible=false;
		this.label1.Visible=false;
       GroupBox groupbox;
       groupbox = CreateHRedioBox("明细,商品汇总,客户汇总,每日汇总,客户每日汇总", "明细", 10);
       panel1.Controls.Add(groupbox);

       groupbox.Location = new System.Drawing.Point(60, (panel1.Height - groupbox.Height) / 2);
       groupbox.Text = "查询方式";
	}
	
	
	public override void ue_initializtion()
	{
		DSTable = "sell_fath";
		is_query_window= "dw_repo_clientsell_query";
		base.ue_initializtion();
		dw_report.LibraryList = this.is_LibraryList;
		dw_report.DataWindowObject = "dw_repo_clientsell";
		
		// Passes the view name as a string with a null EventArgs; the string branch of the handler
		// accepts this.
		radio_CheckedChanged(@"明细", null);
	}
	
	public override void radio_CheckedChanged(object sender, EventArgs e)
	{
		string ls_type = string.Empty;
		string ls_object = string.Empty;
		string ls_column = string.Empty;
		string ls_editcolumn = string.Empty;
		string ls_describe = string.Empty;
		string ls_temp = string.Empty;
		
		//-------------第一部分：验证单选按钮来源---------------------------
		if (sender != null && sender is string)
			ls_type = sender as string;
		else
		{
			if (!(sender as RadioButton).Checked) return;//只执行一次
			ls_type = ((sender as RadioButton).Tag.ToString());
		}
		//-------------第二部分：保存数据并刷新报表---------------------------
		ls_object = dw_report.DataWindowObject;
		dw_report.SetRedrawOff();
		// Clearing and reassigning the same object reloads its definition, which restores any
		// columns hidden by a previous view before the new hiding is applied.
		dw_report.DataWindowObject = "";
		dw_report.DataWindowObject = ls_object;
		is_type=ls_type;
		switch(ls_type)
		{
			case "明细":
				ls_column = "organ,depart,client,busdate,billid,billtype,code,main_barcode,name,spec,conversion,unit,sort,mark,costprice,price,price1,amount,sum_cost,sum_price,main_provider,remark,seller";
				break;
			case "商品汇总":
				ls_column = "organ,depart,code,main_barcode,name,spec,conversion,unit,sort,mark,costprice,price,price1,amount,sum_cost,sum_price,main_provider";
				break;
			case "客户汇总":
				ls_column = "organ,client,amount,sum_cost,sum_price";
				break;
			case "每日汇总":
				ls_column = "busdate,organ,amount,sum_cost,sum_price";
				break;
			case "客户每日汇总":
				ls_column = "busdate,organ,client,amount,sum_cost,sum_price";
				break;
			default:
				break;
		}
		// data_1 to data_6, mlv and compute_1 stay visible in every view. Commas wrap the list so
		// IndexOf(",name,") matches whole names only: ",client," is found, but a column named
		// "cli" would not be.
		ls_column += ",data_1,data_2,data_3,data_4,data_5,data_6,mlv";
		ls_column = ls_column == string.Empty ? string.Empty : ",compute_1," + ls_column + ",";
		ls_editcolumn = ls_editcolumn == string.Empty ? string.Empty : "," + ls_editcolumn + ",";	
		
		foreach (DataWindowColumn dwc in dw_report.dwColumn) {
	                if (dwc.Visible) {
	                    // A visible column missing from the view list is hidden; for "客户汇总" this
	                    // leaves organ, client, amount, sum_cost, sum_price and the always-kept
	                    // columns.
	                    if ((ls_column!=string.Empty) && ls_column.IndexOf("," + dwc.ColumnName + ",") < 0) {
	                        ls_temp = dwc.ColumnName + ".visible=0";
	                        dw_report.Modify(ls_temp);
	                    }
	                    if (ls_editcolumn.IndexOf("," + dwc.ColumnName + ",") >= 0)
	                    {
	                        ls_temp = dwc.ColumnName + ".visible=0";
	                        dw_report.Modify(ls_temp);
	                    }
                }
            }
		DataWindowChildLoadInfo("local");
        // After reloading, child data is loaded locally and an empty row is inserted.
        dw_report.InsertRow(0);
		dw_report.SetRedrawOn();
	}
	
	public override bool ModifyQueryData(g.xdic obj=null)
	{
		string err="";
		base.ModifyQueryData(obj);
		if(obj==null) obj=new g.xdic();
		obj["type"]=is_type;

		return true;
	}
	
	public override string AddCondition(string ls_item, string ls_value)
	{
               string gobValue=string.Empty;
               string synstrWhere=string.Empty;
		gobValue = ls_value.Replace("　", " ").Trim();//处理中文的空格
          if (ls_item == string.Empty || gobValue == string.Empty) return synstrWhere;
          string sqlValue = gobValue.Replace("'", "''");
          // remark is a contains match, and the listed keys are prefix matches on the sell_fath
          // column of the same name. barcode matches any sell_chi line containing the value.
          // provider matches bills with a line whose code has a provider_price row for that
          // provider in state '正常'.
          switch(ls_item.ToLower())
          {
          		case "remark":
          			synstrWhere = string.Format(" and sell_fath.remark like '%{0}%' ", sqlValue);
          			break;
			case "posid": 
			case "receid": 
			case "seller": 
			case "client": 
			case "organ": 
			synstrWhere = string.Format(" and sell_fath.{1} like '{0}%' ", sqlValue,ls_item);
			break;
			case "barcode":
				synstrWhere =string.Format(
				" and exists(select 1 from sell_chi where sell_chi.id=sell_fath.id and sell_chi.barcode like '%{0}%')",sqlValue);
				break;
			case "provider":
				synstrWhere =string.Format(
				" and exists(select 1 from provider_price,sell_chi where "
				+" provider_price.provider='{0}' and provider_price.state='正常' "
				+" and sell_chi.code=provider_price.code and sell_chi.id=sell_fath.id)",sqlValue);
				break;
			default:
				// The trimmed value goes to the base class with its quotes not doubled.
				synstrWhere=base.AddCondition(ls_item,gobValue);
				break;
		}
		return synstrWhere;
	}
}
}
