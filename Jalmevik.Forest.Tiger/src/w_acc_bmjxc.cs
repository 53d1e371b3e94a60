/*
 * Builds the commodity purchase, sale and stock report over the account table. The constructor
 * registers a checkbox setting for how the sale price is taken. A radio choice between
 * tax-inclusive and tax-exclusive cost is stored in as_type and relabels the report headers. After
 * retrieval, ue_retrieveend reloads the query DataWindow from jquery to build a filter caption and
 * to set the cost headers from the query's type. Double-clicking a movement heading or one of its
 * sum columns maps it to an account.resume category. It then runs a detail query built from jquery
 * and shows the result in a modal detail window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
		//商品进销存(本期购进销售金额)
		
internal class w_acc_bmjxc : w_basic_zgreport
{
	/// <summary>
	/// Holds the text of the selected cost radio button; the initial value matches the default
	/// button created in SetFormLayout, so the two agree before any click.
	/// </summary>
	public string	as_type = "含税进价";
	public w_acc_bmjxc()
	{
        // Defines one checkbox option, code "hsfs", with default NO; in "value", a tab separates
        // each display text from its stored value and a slash separates the pairs. The list is
        // stored in the appconfig entry for this ClassName, which must already exist as a g.xdic,
        // or the as-cast yields null and the indexer throws.
        List<g.xdic> lst; lst = new List<g.xdic> {
        new g.xdic{
        {"code","hsfs"},
        {"title","售价取值方式"},
        {"type","checkbox"},
        {"text","库存售价"},
        {"value","库存售价\tYES/实际售价\tNO"},
        {"default","NO"},
        {"tips","默认取实际售价;勾选后取库存售价,相当于售价核算!"}
        }
        };
        
        (appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = lst;

	}
	
	public override void SetFormLayout()
	{
		//---------------------窗口初始化---------------------------------------
		base.SetFormLayout();
		// The free-text input, quick box and label are hidden because this report is driven only
		// by the query window and the radio group.
		txtInput.Visible=false;
		QuickBox.Visible=false;
		this.label1.Visible=false;
      GroupBox groupbox;
      groupbox = CreateHRedioBox("含税进价,无税进价", "含税进价", 10);
      panel1.Controls.Add(groupbox);

      // Centres the group vertically in panel1; for example, a panel 60 high and a group 40 high
      // give y = 10.
      groupbox.Location = new Point(50, (panel1.Height - groupbox.Height) / 2);
      groupbox.Text = "成本核算";
	}
	
	
	public override void ue_initializtion()
	{
		// These are assigned before base.ue_initializtion so they are already in place when the
		// base initialization runs.
		DSTable = "account";
		is_query_window= "dw_acc_bmjxc_query";
		base.ue_initializtion();
		// LibraryList is set before DataWindowObject because the object is loaded from the library
		// list.
		dw_report.LibraryList = this.is_LibraryList;
		dw_report.DataWindowObject = @"dw_acc_bmjxc";
		
		label1.Visible=false;
		QuickBox.Visible=false;
		// The report is moved up to y = 7 and made 32 pixels taller.
		dw_report.Location= new Point(5,1+6);
		dw_report.Height = dw_report.Height + 32;
	}
	
	//成本类型
	public override void radio_CheckedChanged(object sender, EventArgs e)
	{
		string type=string.Empty;
	    // Unchecking a button also raises CheckedChanged, so only the newly checked button is
	    // handled. The sender must be a RadioButton, or the cast yields null and this line throws.
	    if(!(sender as RadioButton).Checked) return;
	    dw_report.SetRedrawOff();
	    type =(sender as RadioButton).Text;
	    // Only the two known texts change anything; any other text leaves as_type and the headers
	    // as they were.
	    switch(type)
	    {
	    	case "无税进价":
	    		this.as_type=type;
	    		dw_report.Modify("t_6.text='无税成本'");
	    		dw_report.Modify("t_7.text='无税售价'");
	    		dw_report.Modify("t_8.text='无税成本'");
	    		dw_report.Modify("t_9.text='无税售价'");
	    		break;
	    	case "含税进价":
	    		as_type=type;
	    		dw_report.Modify("t_6.text='含税成本'");
	    		dw_report.Modify("t_7.text='售价金额'");
	    		dw_report.Modify("t_8.text='含税成本'");
	    		dw_report.Modify("t_9.text='售价金额'");
	    		break;
	    	default:
	    		break;
	    }
	    dw_report.SetRedrawOn();
	    
	}
	
	
	public override bool ModifyQueryData(g.xdic obj=null)
	{
		string err="";
		bool bo=false;
		
		// The method returns true whatever the base call reports.
		bo=base.ModifyQueryData(obj);
		if(obj==null) obj=new g.xdic();
		// as_type reaches the caller only through a dictionary the caller passed in.
		obj["type"]=as_type;

		return true;
	}
	
	public override void SetControlStyle(object obj, string as_redraw="YES")
	{
		base.SetControlStyle(obj, as_redraw);
		// The row focus indicator is turned off after the base styling has been applied.
		dw_report.SetRowFocusIndicator(RowFocusIndicator.Off);
	}
	
	public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid="", string as_redraw="YES")
	{
		string synnr=string.Empty;
		string itemList=string.Empty;
       // The base retrieval handling always runs with redraw "YES", whatever as_redraw was passed
       // in. A false result from it stops here.
       if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
       // With no report object loaded there is nothing to caption, so the method returns success.
       if (dw_report.LibraryList == string.Empty || dw_report.DataWindowObject == string.Empty) return true;
       try
       {
           dw_report.SetRedrawOff();
           // Reset followed by ImportJson leaves dw_query holding only the current jquery values,
           // which are read from row 1 below.
           dw_query.Reset();
				dw_query.ImportJson(jquery);
           
           // For each filter that is set, the code stores the lookup display text rather than the
           // raw code and appends it as its own line. organ and depart are tested in dw_query,
           // while provider and sort are tested in jquery.
           synnr = dw_query.IsItemNull(1, "organ") ? string.Empty : dw_query.GetItemString(1, "organ");
				if (synnr != string.Empty) 
				{
									synnr = dw_query.Describe("Evaluate('LookupDisplay(organ)', 1)");
									itemList +=  synnr + "\r\n";
				}
				synnr = dw_query.IsItemNull(1, "depart") ? string.Empty : dw_query.GetItemString(1, "depart");
				if (synnr != string.Empty) 
				{
					synnr = dw_query.Describe("Evaluate('LookupDisplay(depart)', 1)");
					itemList +=synnr+"\r\n";
				}

				synnr = jquery.GetString("provider");
				if (synnr != string.Empty) 
				{
									synnr = dw_query.Describe("Evaluate('LookupDisplay(provider)', 1)");
									itemList += synnr + "\r\n";
				}
				synnr = jquery.GetString("sort");
				if (synnr != string.Empty) 
				{
									synnr = dw_query.Describe("Evaluate('LookupDisplay(sort)', 1)");
									itemList += synnr + "\r\n";
				}
				// With organ and sort set, for example, the caption holds two lines.
				dw_report.Modify("t_filter.text='"+itemList+"'");
				//修改报表显示列名
				synnr=dw_query.IsItemNull(1,"type")?string.Empty:dw_query.GetItemString(1,"type");
				// Any type other than "无税进价", including an empty one, selects the tax-inclusive
				// header. Only t_6 and t_8 are reset here; t_7 and t_9 keep the texts set by the
				// radio handler.
				synnr=synnr=="无税进价"?"无税成本":"含税成本";
				dw_report.Modify("t_6.text='"+ synnr +"'");
				dw_report.Modify("t_8.text='"+ synnr +"'");
           

       }
       catch (Exception e)
       {
           // The exception is recorded in Errmsg and the method still returns true.
           Errmsg = e.Message;
       }
       finally
       {
           // This runs even after an exception, so the report always ends read-only with redraw
           // back on.
           dw_report.Modify("datawindow.Readonly='yes'");
           dw_report.SetRedrawOn();
       }
       return true;
	}
	
	public override void dw_report_DoubleClick(object sender, EventArgs e)
	{
		string itemType="";
       string itemType1="";
       ObjectAtPointer objectatpointer; objectatpointer = dw_report.ObjectUnderMouse;
       string gobName = objectatpointer.Gob.Name;
       String synnr = "",  synnrWhere = "",strAllItem=string.Empty;
       string distinct = "", gobValue = "";
 
       if (dw_report.DataWindowObject == string.Empty) return;
       if (!(dw_report.RowCount > 0)) return;
       if (jquery is null) return;
       if (gobName.ToUpper() == "DATAWINDOW") return;
       // For a text object, its displayed text becomes the key, so clicking the heading text or
       // the sum_…1/sum_…2 column resolves to the same case.
       itemType= dw_report.Describe(gobName+".type");
       if(itemType=="text") gobName= dw_report.Describe(gobName+ ".text");
       // Each heading or sum column maps to an account.resume value. "本期购进" and "本期销售" leave
       // itemType1 empty and are stopped below, and any unlisted object returns at once.
       switch(gobName)
       {
       	case "本期购进":
       	case "sum_gj1":
       	case "sum_gj2":
       	case "本期销售":
       	case "sum_xs1":
       	case "sum_xs2":
			break;
       	case "内部调入":
       	case "sum_dr1":
       	case "sum_dr2":
       		itemType1 = "内部调入";
			break;
       	case "本期报溢":
       	case "sum_by1":
       	case "sum_by2":
       		itemType1 = "报溢";
			break;
       	case "产成品":
       	case "sum_ccp1":
       	case "sum_ccp2":
       		itemType1 = "产成品";
			break;
       	case "换货入库":
       	case "sum_hhrk1":
       	case "sum_hhrk2":
       		itemType1 = "换货入库";
			break;
       	case "库存调高":
       	case "sum_kcdg1":
       	case "sum_kcdg2":
       		itemType1 = "库存调高";
			break;
       	case "本期盘盈":
       	case "sum_py1":
       	case "sum_py2":
       		itemType1 = "盘盈";
			break;
       	case "赠品入库":
       	case "sum_zprk1":
       	case "sum_zprk2":
       		itemType1 = "赠品入库";
			break;
       	case "成本调整":
       	case "sum_ccdz1":
       	case "sum_ccdz2":
       		itemType1 = "进货成本调整";
			break;
       	case "运费转入":
       	case "sum_yfzr1":
       	case "sum_yfzr2":
       		itemType1 = "运费转入";
			break;
       	case "批发退货":
       	case "sum_pfth1":
       	case "sum_pfth2":
       		itemType1 = "批发退货";
			break;
		case "成本差异结转":
		case "sum_cbcy1":
		case "sum_cbcy2":
			itemType1 = "成本差异结转";
			break;
       	case "本期退货":
       	case "sum_th1":
       	case "sum_th2":
			itemType1 = "退货";
			break;
       	case "内部调出":
       	case "sum_dc1":
       	case "sum_dc2":
       		itemType1 = "内部调出";
			break;
       	case "本期报损":
       	case "sum_bs1":
       	case "sum_bs2":
       		itemType1 = "报损";
			break;
       	case "加工耗用":
       	case "sum_jghy1":
       	case "sum_jghy2":
       		itemType1 = "加工耗用";
			break;
       	case "换货出库":
       	case "sum_hhck1":
       	case "sum_hhck2":
       		itemType1 = "换货出库";
			break;
       	case "库存调低":
       	case "sum_kcdd1":
       	case "sum_kcdd2":
       		itemType1 = "库存调低";
			break;
       	case "本期盈亏":
       	case "sum_pk1":
       	case "sum_pk2":
       		itemType1 = "盘亏";
			break;
       	case "赠品出库":
       	case "sum_zpck1":
       	case "sum_zpck2":
       		itemType1 = "赠品出库";
			break;
       	case "积分兑换":
       	case "sum_jfdh1":
       	case "sum_jfdh2":
       		itemType1 = "积分兑换";
			break;
       	case "sum_cbzr1":
       	case "sum_cbzr2":
       	case "成本转入":	
			itemType1="成本转入";
			break;
       	case "sum_cbzc1":
       	case "sum_cbzc2":
       	case "成本转出":
			itemType1="成本转出";
			break;
       	case "批发配送":
       	case "sum_pfps1":
       	case "sum_pfps2":
			itemType1="批发配送";
			break;
       	default:
			return;
    
       }
        
        if(itemType1==string.Empty) return;
       try
			{
				u_infobox.setinfo("正在检索数据......");
				// dw_4 is loaded with dw_repo_commmx only to obtain its SQL from is_sql; the
				// detail window shows the same object.
				dw_4.LibraryList = is_LibraryList;
				dw_4.DataWindowObject = "dw_repo_commmx";
				strAllItem = dw_4.is_sql;
				
				//--------------------------------第一步：加载查询条件-开始------------------
				foreach(System.Collections.Generic.KeyValuePair<string, object> item in jquery)
				{
	            	if(item.Value == null)continue;
					gobValue =item.Value.ToString().Replace("'", "''");
					if (gobValue == string.Empty) continue;
					switch(item.Key.ToLower())
					{
						case "startdate":
							synnrWhere += string.Format(" and account.busdate>='{0}' ",gobValue);
							break;
						case "enddate":
							synnrWhere += string.Format(" and account.busdate<='{0}' ",gobValue);
							break;
						case "sort":
							synnrWhere += string.Format(" and commodity.{0} like '{1}%' ",item.Key,gobValue);
							break;
						case "shop":
						case "operator":
						case "verifier":
						case "type":
						case "style":
						case "window":
						case "dwobject":
						case "op_code":
						case "op_name":
							break;
						default:
							synnrWhere += string.Format(" and account.{0} like '{1}%' ",item.Key,gobValue);
		                	break;
					}//end switch
				}//end for
				//--------------------------------第一步：加载查询条件-结束------------------
				//计算日期
				System.DateTime ldt_min=(jquery["startdate"]==null ?new System.DateTime(2000,1,1):jquery.GetDateTime("startdate"));
				System.DateTime ldt_max=(jquery["enddate"]==null ?System.DateTime.Today:jquery.GetDateTime("enddate"));
				distinct=ldt_min.ToString("yyyy-MM-dd")+" -- "+ldt_max.ToString("yyyy-MM-dd");
				distinct +="    ("+itemType1+")";
				
				// 加上类别<resume>的查询条件
				synnrWhere += string.Format(" and account.resume='{0}' and account.jyfs in ('经销','代销') ",itemType1);
				strAllItem=base_function.gf_add_where(strAllItem, synnrWhere);
				
				// The SQL runs through zg and the result text is handed to the detail window as
				// as_data.
				synnr=zg.GetSQLResult(strAllItem);
				//--------------------------------第四步：查询报表-开始------------------
				
				w_basic_showdetail w_showdetail=new w_basic_showdetail();
				w_showdetail.ParentWindow = this.WindowName;
				w_showdetail.CorpName = this.CorpName;
				w_showdetail.as_dateinfo = distinct ;
				w_showdetail.LibraryList =is_LibraryList;
				w_showdetail.DataWindowObject ="dw_repo_commmx";
				w_showdetail.zg = zg;
				w_showdetail.is_corpid = SYS.corpid;
				
				w_showdetail.as_data = synnr;
				w_showdetail.Width = 1020;
				w_showdetail.Height = 520;
				// ShowDialog blocks until the detail window is closed.
				w_showdetail.ShowDialog();
			}
			finally
			{
				// Runs in finally, so the progress message is cleared even if the query or the
				// window fails.
				u_infobox.setinfo("");
			}
	}

}
}
