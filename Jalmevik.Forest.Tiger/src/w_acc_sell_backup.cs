/*
 * Drives a sales report over the account table joined to commodity. Picking a mode in the radio
 * box reloads the report object, hides the detail columns that mode does not want, and records the
 * titles of the columns left visible in as_groupfs. GetQuerySyntax reads as_groupfs to decide
 * which dimension columns are selected and grouped. AddCondition turns each query field into a
 * where fragment. After retrieval, ModifyQueryResult merges stock figures, visitor counts and a
 * per-day average into the rows, and ue_retrieveend shows the visitor total kept in as_comers. A
 * mode must therefore be applied before a query is built, as ue_initializtion does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Serialization;
using System.Globalization;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
	public class w_acc_sell_backup : w_basic_zgreport
	{
		
		/// <summary>
		/// Current report mode, one of the radio values such as "商品汇总". Set on each mode change, it
		/// steers drill-down and post-processing and is written into the query data as "type".
		/// </summary>
		public string is_type = string.Empty;
		/// <summary>
		/// Comma-wrapped list of the titles of the detail columns left visible, rebuilt on each
		/// mode change. GetQuerySyntax and ModifyQueryResult look up ",title," in it.
		/// </summary>
		public string as_groupfs = string.Empty;
		/// <summary>
		/// When true, ModifyQueryResult fills sum_day. Some modes set it and others leave it
		/// unchanged, so those modes keep whatever value was last set.
		/// </summary>
		public bool if_rjxs = false;
		/// <summary>
		/// Length of the category prefix that the sort column keeps; the query text refers to it as
		/// :as_sortlen.
		/// </summary>
		public int as_sortlen = 20;
		/// <summary>
		/// Total visitor count from GetCommerAll. It is cleared at the start of ModifyQueryResult
		/// and shown by ue_retrieveend only when nonzero.
		/// </summary>
		public long as_comers = 0L;

		public w_acc_sell_backup()
		{
			// init
			AdvanceMenu = "organ,depart,provider,sort,mark,code,barcode,name,acceptid,type,operator,acctype,jyfs,xsfs,tax,price_statu,startdate,recdate";
			is_MenuItems += ",m_mix_query,";
		}
		
		/// <summary>
		/// DSTable and the query window name are assigned before the base initialization runs; the
		/// report object is assigned after it.
		/// </summary>
		public override void ue_initializtion ()
		{
			DSTable = "account";
			is_query_window = "dw_acc_sellmx_query";
			base.ue_initializtion();
			
			this.dw_report.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_acc_sale";
			// The modes of the report, goods summary first as on the store side (w_shop_acc_sale).
			panel1.Controls.Add(CreateHRedioBox("商品汇总,明细,汇总,类别汇总,部门汇总,供应商汇总,门店汇总,门店每日,商场每日", "商品汇总", 10, "查询方式"));
			// Passing the mode name as a string applies the default mode without a radio event.
			radio_CheckedChanged("商品汇总", null);
		}
		
		/// <summary>
		/// The sender is either a mode name string or a RadioButton whose Tag holds the mode. An
		/// unchecked button is ignored, because a switch between buttons also fires for the button
		/// being cleared.
		/// </summary>
		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_value = string.Empty; // as string
			string ls_sql = string.Empty; // as string
			string ls_modi = string.Empty; // as string
			string ls_column = string.Empty; // as string
			string ls_columntitle = string.Empty; // as string
			bool lb_visible = false; // as boolean

			if(sender!=null && sender is string)
			{
				ls_value = sender as string;
			}
			else
			{
				if (!((RadioButton)sender).Checked) return;
				ls_value = ((RadioButton)sender).Tag.ToString();
			}
			as_groupfs = string.Empty;
			this.is_type = ls_value;
			// Reassigning the same report object reloads it, so visibility, position and title
			// changes made for the previous mode do not carry over.
			ls_sql = this.dw_report.DataWindowObject;
			this.dw_report.DataWindowObject = "";
			this.dw_report.DataWindowObject = ls_sql;
			this.dw_report.SetRedrawOff();

			SetControlStyle(this.dw_report,"NO");
			
			// 需要显示的列,默认日期不选中
			switch (ls_value)
			{
				case "明细":
					ls_modi = "weekday,nums,comer,sum_price_zj,sum_price_tj,main_provider,sum_day,compute_14,costprice,stock_amou,stock_cost,stock_price";
					break;
				case "汇总":
					ls_modi = "weekday,busdate,nums,comer,acceptid,price_statu,main_provider,sum_day,compute_14,costprice,price,stock_price,tax,incometax";
					break;
				case "商品汇总":
					ls_modi = "weekday,busdate,organ,depart,nums,comer,acceptid,price_statu,acctype,provider,sum_day,compute_14,tax,incometax";
					break;
				case "商品排行":
					ls_modi = "weekday,busdate,organ,depart,nums,comer,acceptid,price_statu,acctype,provider,sum_day,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,incometax,saletax,cost_sj,price_sj";
					break;
				case "类别汇总":
					this.dw_report.Modify("sort.x=200");
					this.dw_report.Modify("sort.width=500");
					this.dw_report.Modify("t_title.text='类别销售统计'");
					ls_columntitle = "nums,comer,comer_rate,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,compute_14,";
					if_rjxs = true;
					break;
				case "类别机构":
					this.dw_report.Modify("sort.x=200");
					this.dw_report.Modify("sort.width=500");
					this.dw_report.Modify("t_title.text='类别销售统计'");
					ls_columntitle = "nums,comer,comer_rate,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,organ,compute_14,";
					if_rjxs = true;
					break;
				case "类别税率":
					this.dw_report.Modify("sort.x=200");
					this.dw_report.Modify("sort.width=500");
					this.dw_report.Modify("t_title.text='类别销售统计'");
					ls_columntitle = "nums,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,tax,";
					if_rjxs = true;
					break;
				case "部门汇总":
					this.dw_report.Modify("depart.width=900");
					this.dw_report.Modify("t_title.text='部门销售业绩统计'");
					ls_columntitle = "depart,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day,compute_14,";
					if_rjxs = true;
					break;
				case "部门类别":
					this.dw_report.Modify("depart.width=900");
					this.dw_report.Modify("t_title.text='部门销售业绩统计'");
					ls_columntitle = "depart,sort,nums,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day,";
					if_rjxs = true;
					break;
				case "供应商汇总":
					dw_report.Modify("provider.x=200");
					dw_report.Modify("provider.width=1100");
					ls_columntitle = "nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,provider,sum_day,";
					if_rjxs = true;
					break;
				case "门店汇总":
					ls_columntitle = "organ,comer,nums,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day,compute_14,";
					if_rjxs = true;
					break;
				case "门店每日":
					ls_columntitle = "weekday,organ,busdate,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,";
					break;
				case "门店每月":
					ls_columntitle = "organ,busdate,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,";
					break;
				case "商场每日":
					ls_columntitle = "weekday,busdate,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,";
					break;
				case "纳税方式":
					dw_report.Modify("acctype.x=200");
					dw_report.Modify("acctype.width=1100");
					ls_columntitle = "tax,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,acctype,sum_day,";
					if_rjxs = false;
					break;
				case "客户销售统计":
					ls_modi = "weekday,busdate,organ,depart,nums,comer,acceptid,price_statu,provider,sum_day,compute_14,sum_price_zj,sum_price_tj,stock_amou,jyfs,acctype,ws_cost,ws_price,date_4,date_5,costprice,price";
					break;
			}// end switch

			// kd is hidden in every mode except 明细, and comer_rate is hidden unless this is the
			// w_acc_sortsell window.
			if (ls_value != "明细") ls_modi = ls_modi + ",kd,";
			if (this.WindowName != "w_acc_sortsell") ls_modi = ls_modi + ",comer_rate";

			// Both lists are wrapped in commas so the lookup of ",name," matches whole names only.
			// For example "depart,nums," becomes ",compute_1,depart,nums,,", which also keeps
			// compute_1 visible.
			ls_columntitle = ls_columntitle == string.Empty ? string.Empty : ",compute_1," + ls_columntitle + ",";
			ls_modi = ls_modi == string.Empty ? string.Empty : "," + ls_modi + ",";


			DataWindowColumn dwc;
			// Only column and compute objects in the detail band count here; row-number computes
			// whose expression is getrow() are skipped. Objects already hidden stay hidden and add
			// nothing to as_groupfs.
			for (int i = 0; i < dw_report.dwColumn.Count; i++)
			{
				dwc = dw_report.dwColumn[i];
				if (dwc.Type != "column" && dwc.Type != "compute") continue;
				if (dwc.Expression == "getrow()") continue;
				if (dwc.Band.ToLower() != "detail") continue;
				if (dwc.Visible)
				{
					lb_visible = true;
					if (ls_columntitle != string.Empty && ls_columntitle.IndexOf("," + dwc.ColumnName + ",") < 0)
					{
						ls_column = dwc.ColumnName + ".visible=0";
						this.dw_report.Modify(ls_column);
						lb_visible = false;
					}
					if (ls_modi.IndexOf("," + dwc.ColumnName + ",") >= 0)
					{
						ls_column = dwc.ColumnName + ".visible=0";
						this.dw_report.Modify(ls_column);
						lb_visible = false;
					}
					// A column that survives both lists adds its title. If only columns titled 门店
					// and 来客数 survive, as_groupfs is ",门店,来客数" here and ",,门店,来客数," after the wrap
					// below.
					as_groupfs = as_groupfs + (lb_visible ? "," + dwc.ColTitle : string.Empty);
				}

			}// end for

			as_groupfs = "," + as_groupfs + ",";
			// The date text and compute_8 are shown again at fixed x positions, since the reload
			// above reset them.
			dw_report.Modify("t_date.visible=1");
			dw_report.Modify("t_date.x=814");
			dw_report.Modify("compute_8.visible=1");
			dw_report.Modify("compute_8.x=338");
			DataWindowChildLoadInfo (null,this.dw_report,"","local","NO","no");
			// One empty row is inserted so the freshly laid-out report shows a blank line before
			// any retrieval.
			this.dw_report.InsertRow(0);
			this.dw_report.SetRedrawOn();
		}
		
		/// <summary>
		/// Opens a modal detail dialog for the double-clicked row. The dialog is filtered by that
		/// row's key and by the date, organ, depart and provider values of the current query.
		/// </summary>
		public override void dw_report_DoubleClick(object sender, EventArgs e)
		{
			// 打开对话框
			ObjectAtPointer loa_point = this.dw_report.ObjectUnderMouse;
			int liv_rtn = loa_point.RowNumber;
			string ls_objname = loa_point.Gob.Name; // 当前对象的名字
			string ls_sqlwhere = string.Empty; // 查询范围
			string ls_retrieve = "select"; // 模式
			string ls_sql = string.Empty;
			string ls_value = string.Empty;
			string w_name = "dw_repo_sale_mx"; // window name
			DataStore ds1 = new DataStore();
			string ls_sqlreturn = string.Empty;
			string ls_title = string.Empty;
			string as_code = string.Empty; // 商品
			DateTime ls_date = new DateTime(1990,1,1);

			// Drill-down is switched off entirely when the module file name is shopex.
			if (Jalmevik.NoName.ModuleFileName.ToLower() == "shopex") return;
			if (!(liv_rtn > 0)) return;
			if (liv_rtn > this.dw_report.RowCount) return;
			if (ls_objname == string.Empty) return;
			// A click on the report background falls back to the current column name. The code
			// returns if there is still no named object, or if that object does not exist in the
			// report.
			if (ls_objname.ToLower() == "datawindow") ls_objname = dw_report.is_CurrentColumn;
			if (ls_objname.ToLower() == "datawindow" || ls_objname == string.Empty) return;
			if (!dw_report.DataWindowObjectExists(ls_objname)) return;
			// Only these is_type values drill down, each keyed by one row value. An empty key, or
			// any other mode, returns without opening anything.
			switch (is_type)
			{
				case "供应商":
				case "门店供应商":
				case "供应商汇总":
					w_name = "dw_repo_sale_hz";
					ls_value = this.dw_report.IsItemNull(liv_rtn,"provider") ? string.Empty : this.dw_report.GetItemString(liv_rtn,"provider");
					if (ls_value == string.Empty) return;
					ls_sqlwhere += string.Format(" and account.provider='{0}' ",SqlText(ls_value));
					break;
				case "汇总":
				case "商品汇总":
					w_name = "dw_repo_sale_mx";
					as_code = this.dw_report.IsItemNull(liv_rtn,"code") ? string.Empty : this.dw_report.GetItemString(liv_rtn,"code");
					if (as_code == string.Empty) return;
					ls_sqlwhere += string.Format(" and account.code='{0}' ",SqlText(as_code));
					break;
				case "类别":
					w_name = "dw_repo_sale_hz";
					ls_value = this.dw_report.IsItemNull(liv_rtn,"sort") ? string.Empty : this.dw_report.GetItemString(liv_rtn,"sort");
					if (ls_value == string.Empty) return;
					// Category matching is by prefix, so a row for a category also pulls in its
					// subcategories.
					ls_sqlwhere += string.Format(" and commodity.sort like '{0}%' ",SqlText(ls_value));
					break;
				default:
					return; // 不显示
			}// end switch

			// A missing date falls back to 1990-01-01. Because only dates from 2000-01-01 on add a
			// bound, a missing date gives no bound at all.
			ls_date = jquery["startdate"] == null ? new DateTime(1990,1,1) : jquery.GetDateTime("startdate");
			if (ls_date >= Convert.ToDateTime("2000-01-01")) ls_sqlwhere += string.Format(" and account.busdate>='{0}' ",ls_date.ToString("yyyy-MM-dd"));
			ls_date = jquery["enddate"] == null ? new DateTime(1990,1,1) : jquery.GetDateTime("enddate");
			if (ls_date >= Convert.ToDateTime("2000-01-01")) ls_sqlwhere += string.Format(" and account.busdate<='{0}' ",ls_date.ToString("yyyy-MM-dd"));
			ls_value = jquery.GetString("organ").Trim();
			// The organ filter goes through the departments that belong to organs matching the
			// prefix, rather than through account.organ.
			if (ls_value != string.Empty) ls_sqlwhere += string.Format(" and account.depart in (select code from sys_depart where sys_depart.organ like '{0}%') ",SqlText(ls_value));
			ls_value = jquery.GetString("depart").Trim();
			if (ls_value != string.Empty) ls_sqlwhere += string.Format(" and account.depart like '{0}%' ",SqlText(ls_value));
			ls_value = jquery.GetString("provider").Trim();
			if (ls_value != string.Empty) ls_sqlwhere += string.Format(" and account.provider like '{0}%' ",SqlText(ls_value));
			u_infobox.setinfo("正在检索数据......");
			
			ds1.LibraryList = is_LibraryList;
			// ls_retrieve is set to "select" above, so the SELECT of the detail object w_name is
			// taken, the collected where text is appended with gf_add_where, and the result string
			// is handed to the dialog.
			switch (ls_retrieve)
			{
				case "proc":
					ls_sqlreturn = zg.GetProcResult(ls_sql);
					break;
				case "select":
					ds1.DataWindowObject = w_name;
					ls_sql = ds1.Describe("DataWindow.Table.Select");
					ls_sql = base_function.gf_add_where(ls_sql,ls_sqlwhere);
					ls_sqlreturn = zg.GetSQLResult(ls_sql);
					break;
				default:
					u_infobox.setinfo("");
					break;
			}// end switch

			u_infobox.setinfo("");
			

			w_basic_showdetail w_show = new w_basic_showdetail();
			w_show.LibraryList = is_LibraryList;
			w_show.DataWindowObject = w_name;
			w_show.is_corpid = SYS.corpid;
			w_show.as_data = ls_sqlreturn;
			w_show.as_info = ls_title;
			w_show.Width = 850;
			w_show.Height = 620;
			w_show.ShowDialog();
		}

		
		/// <summary>
		/// Builds a SELECT over account joined to commodity, limited to rows whose resume is 销售 or
		/// 销售退货. Entries typed "column" are dimensions, while entries without a type are aggregates
		/// or nulls and are always selected. A dimension whose title is in as_groupfs is selected
		/// and grouped; any other dimension becomes "null as name", so every mode returns the same
		/// column names. For example, with ",门店," in as_groupfs this yields "account.organ as
		/// organ," plus "account.organ," in the group by; without it, it yields "null as organ,".
		/// </summary>
		public override string GetQuerySyntax(n_dwobject dwt)
		{
			string ls_sql = string.Empty;
			StringBuilder lsb_col = new StringBuilder();
			StringBuilder lsb_groupby = new StringBuilder();

			List<g.xdic> ld_col = new List<g.xdic>();
			ld_col.Add(new g.xdic("name","busdate","title","日期","Syntax","account.busdate","type","column"));
			ld_col.Add(new g.xdic("name","organ","title","门店","Syntax","account.organ","type","column"));
			ld_col.Add(new g.xdic("name","depart","title","部门","Syntax","account.depart","type","column"));
			ld_col.Add(new g.xdic("name","code","title","商品编号","Syntax","account.code","type","column"));
			ld_col.Add(new g.xdic("name","main_barcode","title","主条码","Syntax","commodity.main_barcode","type","column"));
			ld_col.Add(new g.xdic("name","name","title","商品名称","Syntax","commodity.name","type","column"));
			ld_col.Add(new g.xdic("name","spec","title","规格","Syntax","commodity.spec","type","column"));
			ld_col.Add(new g.xdic("name","conversion","title","件包装","Syntax","commodity.conversion","type","column"));
			ld_col.Add(new g.xdic("name","unit","title","单位","Syntax","commodity.unit","type","column"));
			// Cuts the category code to its first as_sortlen characters, so rows group at that
			// category level.
			ld_col.Add(new g.xdic("name","sort","title","类别","Syntax","substring(commodity.sort,1,:as_sortlen)","type","column"));
			ld_col.Add(new g.xdic("name","costprice","title","当前进价","Syntax","commodity.costprice","type","column"));
			ld_col.Add(new g.xdic("name","price","title","当前售价","Syntax","commodity.price","type","column"));
			ld_col.Add(new g.xdic("name","nums","title","品项数","Syntax","count(distinct account.code)"));
			ld_col.Add(new g.xdic("name","amount","title","销售数量","Syntax","sum(account.amount)"));
			ld_col.Add(new g.xdic("name","sum_cost","title","销售成本","Syntax","sum(account.sum_cost)"));
			ld_col.Add(new g.xdic("name","sum_price","title","销售金额","Syntax","sum(account.sum_price)"));
			ld_col.Add(new g.xdic("name","price_statu","title","是否特价","Syntax","account.price_statu","type","column"));
			// Special-price and regular sales split sum_price on price_statu=1. The other branch
			// yields null, which sum ignores.
			ld_col.Add(new g.xdic("name","sum_price_tj","title","特价销售","Syntax","sum(case when account.price_statu=1 then account.sum_price else null end)"));
			ld_col.Add(new g.xdic("name","sum_price_zj","title","正价销售","Syntax","sum(case when account.price_statu=1 then null else account.sum_price end)"));
			ld_col.Add(new g.xdic("name","spec_costprice","title","特供价","Syntax","null"));
			ld_col.Add(new g.xdic("name","spec_price","title","商品特价","Syntax","null"));
			ld_col.Add(new g.xdic("name","provider","title","供应商","Syntax","account.provider","type","column"));
			ld_col.Add(new g.xdic("name","main_provider","title","主供应商","Syntax","commodity.provider","type","column"));
			ld_col.Add(new g.xdic("name","acceptid","title","批次","Syntax","account.acceptid","type","column"));
			ld_col.Add(new g.xdic("name","comer","title","来客数","Syntax","null"));
			ld_col.Add(new g.xdic("name","sum_day","title","在销天数","Syntax","null"));
			ld_col.Add(new g.xdic("name","stock_amou","title","存货数","Syntax","null"));
			ld_col.Add(new g.xdic("name","jyfs","title","经营方式","Syntax","account.jyfs","type","column"));
			ld_col.Add(new g.xdic("name","acctype","title","纳税方式","Syntax","account.acctype","type","column"));
			ld_col.Add(new g.xdic("name","ws_cost","title","无税成本","Syntax","sum(account.sum_cost / (1 + account.tax * 0.01))"));
			// Tax-free sales divide by 1 plus the commodity sale tax percent, or by account.tax
			// when that is null. For example, 113 at 13 gives 100.
			ld_col.Add(new g.xdic("name","ws_price","title","无税销售","Syntax","sum(account.sum_price /(1 + (case when commodity.saletax is null then account.tax else commodity.saletax end) * 0.01))"));
			ld_col.Add(new g.xdic("name","sum_disc","title","销售折让","Syntax","sum(account.icdisc)"));
			ld_col.Add(new g.xdic("name","stock_cost","title","库存成本","Syntax","null"));
			ld_col.Add(new g.xdic("name","mark","title","品牌","Syntax"," commodity.mark ","type","column"));
			ld_col.Add(new g.xdic("name","remark","title","备注","Syntax","null"));
			ld_col.Add(new g.xdic("name","client","title","客户","Syntax","account.client","type","column"));
			ld_col.Add(new g.xdic("name","stts","title","stts","Syntax","null"));
			ld_col.Add(new g.xdic("name","zzts","title","周转天数","Syntax","null"));
			ld_col.Add(new g.xdic("name","saleplan","title","saleplan","Syntax","null"));
			ld_col.Add(new g.xdic("name","profitplan","title","profitplan","Syntax","null"));
			ld_col.Add(new g.xdic("name","sum_cost_tj","title","sum_cost_tj","Syntax","sum(case when account.price_statu=1 then account.sum_cost else null end)"));
			ld_col.Add(new g.xdic("name","incometax","title","进项税","Syntax","commodity.incometax","type","column"));
			ld_col.Add(new g.xdic("name","saletax","title","销项税","Syntax","ifnull(commodity.saletax,commodity.incometax)","type","column"));
			ld_col.Add(new g.xdic("name","comer_rate","title","comer_rate","Syntax","null"));
			ld_col.Add(new g.xdic("name","kd","title","KD","Syntax","account.kd","type","column"));
			ld_col.Add(new g.xdic("name","stock_price","title","stock_price","Syntax","null"));
			ld_col.Add(new g.xdic("name","tax","title","帐表税率","Syntax","account.tax","type","column"));
			ld_col.Add(new g.xdic("name","style","title","进销状态","Syntax","commodity.style","type","column"));
			ld_col.Add(new g.xdic("name","memprice","title","当前会员价","Syntax","commodity.memprice","type","column"));
			

			
			foreach (var iV in ld_col)
			{
				if (iV.GetString("type") == "column")
				{
					if (as_groupfs.IndexOf("," + iV.GetString("title") + ",") >= 0)
					{
						lsb_col.AppendLine(iV.GetString("Syntax") + " as " + iV.GetString("name") + ",");
						if (iV.GetString("type") == "column") lsb_groupby.AppendLine(iV.GetString("Syntax") + ",");
					}
					else
					{
						lsb_col.AppendLine("null as " + iV.GetString("name") + ",");
					}
				}
				else
				{
					lsb_col.AppendLine(iV.GetString("Syntax") + " as " + iV.GetString("name") + ",");
				}
			}// end foreach

			// Every appended entry ends with a comma plus the line end that AppendLine adds (CR/LF,
			// LF under Mono), and cutting both drops the last tail. If none of the group columns is
			// chosen, lsb_groupby is empty and this length goes negative, which throws.
			lsb_col.Length = lsb_col.Length - 1 - Environment.NewLine.Length;
			lsb_groupby.Length = lsb_groupby.Length - 1 - Environment.NewLine.Length;
			ls_sql = "select " + lsb_col.ToString() + "\r\n" +
			"from account,commodity where account.code=commodity.code " +
			"and account.resume in ('销售','销售退货') \r\ngroup by " + lsb_groupby.ToString();

			return ls_sql;
		}
		
		
		/// <summary>
		/// Adds the current mode as "type" to the query data and creates a dictionary when the base
		/// returns null.
		/// </summary>
		public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
		{
			qs = base.GetQueryData(qs,QueryWindow);
			if (qs == null) qs = new g.xdic();
			qs["type"] = is_type;
			return qs;
		}
		
		public override void InitQuery(g.xdic qs)
		{
			base.InitQuery(qs);
			if (qs == null) qs = new g.xdic();
			qs["type"] = is_type;
		}

		/// <summary>
		/// qs is used without a null check here.
		/// </summary>
		public override void  ModifyDefaultQueryData(g.xdic qs)
		{
			base.ModifyDefaultQueryData(qs);
			qs["type"] = is_type;
		}
		
		/// <summary>
		/// Maps one query field and its value to a where fragment that starts with " and ". An
		/// empty field or value gives an empty fragment, and text values pass through SqlText
		/// before being quoted.
		/// </summary>
		public override string AddCondition(string ls_item ,string ls_value)
		{
			string ls_where = string.Empty;
			decimal ldec_tax;
			if (ls_item == string.Empty || ls_value == string.Empty) return ls_where;
			switch (ls_item)
			{
				case "startdate":
					ls_where = string.Format(" and account.busdate>='{0}' ",SqlText(ls_value));
					break;
				case "enddate":
					ls_where = string.Format(" and account.busdate<='{0}' ",SqlText(ls_value));
					break;
				case "moredate":
					// Only digits and commas are kept from the list of days. Each day is prefixed
					// with a comma after a leading 0, so "1,15" gives "in (0,1,15)" and an empty
					// list still gives valid SQL "in (0)".
					ls_where = string.Format(" and day(account.busdate) in (0{0}) ",string.Join("",Regex.Replace(ls_value.Replace("日期:",""),"[^0-9,]","").Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries).Select(s => "," + s)));
					break;
				case "provider":
					// A value of 4 or more characters that contains a comma is a list of exact
					// codes. "P001,P002" becomes "',P001,P002,' like
					// concat('%,',account.provider,',%')". Otherwise a value of 4 or more
					// characters is matched with like as given, and a shorter one as a prefix, so
					// "P0" gives like 'P0%'.
					if (ls_value.Length >= 4 && ls_value.Contains(",")) ls_where = string.Format(" and '{1}' like concat('%,',account.{0},',%')",ls_item,SqlText("," + ls_value + ","));
					else ls_where = string.Format(" and account.{0} like '{1}' ",ls_item,SqlText(ls_value.Length >= 4 ? ls_value : ls_value + "%"));
					break;
				case "client":
				case "contractid":
					ls_where = string.Format(" and account.{0} like '{1}' ",ls_item,SqlText(ls_value.Length >= 4 ? ls_value : ls_value + "%"));
					break;
				case "organ":
				case "depart":
				case "jyfs":
					ls_where = string.Format(" and account.{0} like '{1}%' ",ls_item,SqlText(ls_value));
					break;
				case "price_statu":
					// A negative value means no filter. A non-numeric value makes
					// Convert.ToDecimal throw a FormatException.
					ls_where = Convert.ToDecimal(ls_value) >= 0.0M ? string.Format(" and account.price_statu={0} ",ls_value) : string.Empty;
					break;
				case "acctype":
					ls_where = string.Format(" and account.{0} like '{1}%' ",ls_item,SqlText(ls_value));
					break;
				case "tax":
					// The tax value is parsed and printed with the invariant culture, so the SQL
					// always uses '.' as the decimal point. A value that does not parse adds no
					// condition.
					if (decimal.TryParse(ls_value, NumberStyles.Float, CultureInfo.InvariantCulture, out ldec_tax)) ls_where = string.Format(" and account.{0}={1} ",ls_item,ldec_tax.ToString(CultureInfo.InvariantCulture));
					break;
				case "frame":
					// Keeps sales of goods that belonged to the given frame on the day they were
					// sold.
					ls_where = string.Format(" and exists(select 1 from framecomm_info where framecomm_info.frame='{1}' and framecomm_info.code=account.code and framecomm_info.startdate<=account.busdate and framecomm_info.enddate>=account.busdate) ",ls_item,SqlText(ls_value));
					break;
				case "mark":
					ls_where = string.Format(" and account.code in (select code  from commodity where mark='{0}' )",SqlText(ls_value));
					break;
				case "derive":
					ls_where = string.Format(" and account.provider in(select code from provider where derive like '{0}%') ",SqlText(ls_value));
					break;
				case "billtype":
					// The bill type is recognised from the third and fourth characters of billid
					// through '__xx%' patterns. An empty billid counts as a front sale, and an
					// unknown bill type adds no condition.
					if (ls_value == "前台销售")
					{
						ls_where = " and (account.billid='' or account.billid like '__xt%') ";
					}
					else if (ls_value == "批发销售")
					{
						ls_where = " and account.billid<>'' and (account.billid like '__kx%' or account.billid like '__pf%' or account.billid like '__ct%') ";
					}
					else if (ls_value == "批发配送")
					{
						ls_where = " and account.billid<>'' and account.billid like '__pt%'";
					}
					else if (ls_value == "称码销售")
					{
						ls_where = " and account.code in (select code from sh_tld)";
					}
					break;
				default:
					// Every other field is left to the base window.
					ls_where = base.AddCondition(ls_item ,ls_value);
					break;
			}
			return ls_where;
		}
		
		/// <summary>
		/// Edits the retrieved rows held in dw_temp and, when anything was merged, replaces obj
		/// with dw_temp's data before passing it on to the base.
		/// </summary>
		public override string ModifyQueryResult(IForestConnection zg1, object obj)
		{
			string ls_bjsql = string.Empty;
			string ls_modifysql = string.Empty;

			string ls_detail = string.Empty;// 明细显示
			bool lb_update = false;

			List<g.xdic> ld = new List<g.xdic>();
			long ld_comers = 0L;
			string ls_start = string.Empty;
			string ls_end = string.Empty;
			long ll_sumday = 1;
			as_comers = 0L;
			
			// For every mode except 明细, stock figures are fetched. The key columns used to match
			// them to rows are taken from the visible titles in as_groupfs.
			if (is_type != "明细")
			{
				ld = GetCurStockInfo(jquery,as_groupfs);
				// as_groupfs starts with ",," after a mode change, so a real title match is never
				// at index 0 and the test "> 0" is enough.
				if (as_groupfs.IndexOf(",商品编号,") > 0) ls_detail = ls_detail + "code,";
				if (as_groupfs.IndexOf(",门店,") > 0) ls_detail = ls_detail + "organ,";
				if (as_groupfs.IndexOf(",供应商,") > 0 || as_groupfs.IndexOf(",厂商,") > 0) ls_detail = ls_detail + "provider,";
				if (as_groupfs.IndexOf(",批次,") > 0) ls_detail = ls_detail + "acceptid,";
				if (as_groupfs.IndexOf(",部门,") > 0) ls_detail = ls_detail + "depart,";
				if (as_groupfs.IndexOf(",日期,") > 0) ls_detail = ls_detail + "busdate,";
			}
			
			try
			{
				dw_temp.SetRedrawOff();
				if (ld != null && ld.Count > 0)
				{
					// Fills stock_amou, stock_cost and stock_price into the rows whose key columns
					// match.
					dw_temp.UpdateFromJson(ld,ls_detail,"stock_amou,stock_cost,stock_price",string.Empty,1,999999);
					lb_update = true;
				}
				// Maps the mode to the dimension along which visitor counts are fetched; any mode
				// not listed gets no visitor counts.
				switch (is_type)
				{
					case "供应商汇总":
						ls_bjsql = "供应商";
						break;
					case "门店汇总":
					case "门店每日":
					case "门店每月":
					case "商场每日":
						ls_bjsql = "门店";
						break;
					case "类别":
					case "类别汇总":
					case "类别机构":
						ls_bjsql = "类别";
						break;
					case "部门汇总":
					case "部门类别":
						ls_bjsql = "部门";
						break;
				}// end switch

				// 没有此列的，放在下面的修改里面。
				if (ls_bjsql != string.Empty)
				{
					// The overall visitor total is fetched first and passed in, and it also sets
					// as_comers for ue_retrieveend.
					ld_comers = GetCommerAll(jquery);
					ld = GetCommerInfo(jquery,ls_bjsql,as_groupfs,ld_comers);
					lb_update = true;
					if (as_groupfs.IndexOf(",日期,") > 0) ls_detail = ls_detail + "busdate,";
					if (as_groupfs.IndexOf(",类别,") > 0) ls_detail = ls_detail + "sort,";
					dw_temp.UpdateFromJson(ld,ls_detail,"comer,comer_rate",string.Empty,0,0);
				}
				
				// sum_day is sum_price divided by the days in the range, counted inclusively. A
				// start on the 1st and an end on the 10th give 9+1 = 10 days, so 1234.5 becomes
				// 123.45. A missing start counts from 2000-01-01 and a missing end up to today,
				// while an end before the start counts as 1 day.
				if (if_rjxs)
				{
					if (jquery.ContainsKey("startdate") && jquery.ContainsKey("enddate"))
					{
						
						ls_start = jquery["startdate"] != null && (jquery["startdate"] is DateTime || base_function.IsDateTime(jquery.GetString("startdate"))) ? jquery.GetDateTime("startdate").ToString("yyyy-MM-dd") : "2000-01-01";
						ls_end = jquery["enddate"] != null && (jquery["enddate"] is DateTime || base_function.IsDateTime(jquery.GetString("enddate"))) ? jquery.GetDateTime("enddate").ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd");
						DateTime dt1 = Convert.ToDateTime(ls_start);
						DateTime dt2 = Convert.ToDateTime(ls_end);
						ll_sumday = (dt2 - dt1).Days; // 做差;
						if (ll_sumday < 0) ll_sumday = 0;
						ll_sumday ++;
						
						for (int i = 1; i <= dw_temp.RowCount; i++)
						{
							dw_temp.SetItemDouble(i,"sum_day",Math.Round(dw_temp.GetItemDouble(i,"sum_price") / ll_sumday,3));
						}

					}
				}// end get date

				// With nothing merged, obj is passed to the base unchanged.
				if (lb_update)
				{
					ls_modifysql = dw_temp.Describe("DataWindow.Data");
					obj = ls_modifysql;
				}
			}
			finally
			{
				// Redraw is turned back on even when the merge throws.
				dw_temp.SetRedrawOn();
			}
			
			
			ls_modifysql = base.ModifyQueryResult(zg1, obj);
			return ls_modifysql;
		}

		/// <summary>
		/// Sums shop_repo.cover over rows of type 门店, filtered by organ prefix and by whichever
		/// date keys hold valid dates. It returns the total and also stores it in as_comers.
		/// </summary>
		public long GetCommerAll(g.xdic qs)
		{
			string ls_sql = string.Empty;
			string ls_where = string.Empty;
			string ls_data = string.Empty;
			long ll_rtn = 0L;

			ls_sql = string.Format("select\tsum(shop_repo.cover) as comer\r\n" +
			"\t\t\tfrom shop_repo where type='门店'");

			
			foreach (var kv in qs)
			{
				if (kv.Key == string.Empty) continue;
				if (kv.Value == null) continue;
				if (kv.Value is string && kv.Value.ToString() == string.Empty) continue;
				switch (kv.Key)
				{
					case "organ":
						ls_where += string.Format(" and shop_repo.organ like '{1}%' ",kv.Key,SqlText(kv.Value.ToString()));
						break;
					// startdate and busdate1 both add a lower bound, so when both are present both
					// conditions apply. The same holds for enddate and busdate2.
					case "startdate":
					case "busdate1":
						if (!ForestJson.IsDateTime(qs,kv.Key)) continue;
						ls_where += string.Format(" and shop_repo.busdate>='{1}' ",kv.Key,kv.Value);
						break;
					case "enddate":
					case "busdate2":
						if (!ForestJson.IsDateTime(qs,kv.Key)) continue;
						ls_where += string.Format(" and shop_repo.busdate<='{1}' ",kv.Key,kv.Value);
						break;
				}// end switch
			}// end for each
			
			if (ls_where != string.Empty) ls_sql = base_function.gf_add_where(ls_sql,ls_where);
			
			ls_data = zg.GetSQLResult(ls_sql);
			if (ls_data == string.Empty || !base_function.IsNumber(ls_data))
			{
				// A non-numeric or empty result returns 0 and clears as_comers.
				as_comers = 0L;
				return 0;
			}
			ll_rtn = Convert.ToInt64(ls_data);
			as_comers = ll_rtn;
			return ll_rtn;
		}

		/// <summary>
		/// The base is always called with redraw "YES", whatever as_redraw holds. The visitor total
		/// is written only when the report has t_comers and the total is nonzero; an error is kept
		/// in Errmsg and the report is then set read-only.
		/// </summary>
		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
			if (dw_report.DataWindowObjectExists("t_comers") && as_comers != 0L)
			{
				try
				{
					dw_report.Modify("t_comers.text='总来客数:" + as_comers.ToString() + "'");
					dw_report.SetRedrawOn();
				}
				catch (Exception ex)
				{
					Errmsg = ex.Message;
				}
				finally
				{
					dw_report.ReadOnly = "yes";
				}
			}
			return true;
		}

		/// <summary>
		/// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal:
		/// O'Neil becomes O''Neil and a\b becomes a\\b. A null value stays null.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
		}

	}
}
