/*
 * Builds a sales report over the account table that the user can regroup by many dimensions, drill
 * into, and enrich after retrieval. Choosing a report type in radio_CheckedChanged stores it in
 * is_type, reloads the report object and regroups its SQL by excluding columns; GetQueryData,
 * InitQuery and ModifyDefaultQueryData put that type into the query data as "type". AddCondition
 * turns each query item into an SQL filter fragment. After data returns, ModifyQueryResult merges
 * current stock, visitor counts, daily averages and last cost dates into dw_temp and hands the
 * merged data on. GetCommerAll records the total visitor count, which ue_retrieveend writes into
 * the t_comers text, and a double-click opens a detail window filtered by the clicked row.
 */
using System;
using System.Linq;
using Sybase.DataWindow;
using System.Web;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.Generic;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Sales report form built on w_basic_zgreport; its fields carry the current report type and
    /// post-retrieval results between the event handlers and overrides below.
    /// </summary>
    public class w_acc_sell : w_basic_zgreport
    {
        /// <summary>
        /// Current report type label; set by radio_CheckedChanged, sent as the "type" query item,
        /// and used to choose the drill-down and visitor-count handling.
        /// </summary>
        public string is_type = string.Empty;
        /// <summary>
        /// Comma-wrapped labels such as ",门店,部门," naming the group-by dimensions found in
        /// dw_report.is_groupfs; cleared when the type changes and rebuilt in ModifyQueryResult for
        /// every type except 明细.
        /// </summary>
        public string as_groupfs = string.Empty;
        public string as_dropcolumn = string.Empty;
        /// <summary>
        /// When true, ModifyQueryResult fills sum_day with sum_price divided by the inclusive day
        /// count. Only the 纳税方式 branch sets it back to false, so a branch that does not set it
        /// keeps the value left by an earlier type.
        /// </summary>
        public bool if_rjxs = false;
        public int as_sortlen = 20;
        /// <summary>
        /// Total visitor count for the current query; ModifyQueryResult zeroes it, GetCommerAll
        /// sets it, and ue_retrieveend shows it only when nonzero.
        /// </summary>
        public Int64 as_comers = 0;
        public w_acc_sell()
        {
            // Query item names offered in the advanced menu; AddCondition handles many of them
            // itself and passes the rest to the base class.
            this.AdvanceMenu = "organ,depart,provider,sort,mark,code,barcode,name,acceptid,type,operator,acctype,jyfs,xsfs,tax,price_statu,startdate,recdate";
            // The menu item list is comma-delimited, so the appended name is wrapped in commas to
            // stay a whole entry.
            this.is_MenuItems += ",m_mix_query,";
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal: ab'c becomes
        /// ab''c. A null input is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public override void ue_initializtion()
        {
            // The table name and query window are assigned before the base initialization, so they
            // are already set while it runs; the report object is chosen afterwards, with one
            // corpid getting a different layout.
            this.DSTable = "account";
            is_query_window = "dw_acc_sellmx_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
            if (SYS.corpid == "502179") this.dw_report.DataWindowObject = "dw_repo_acc_sale_dynamicgroup_costume";
            else this.dw_report.DataWindowObject = "dw_repo_acc_sale_dynamicgroup";
        }

        /// <summary>
        /// Switches the report to another grouping. sender is either a type string passed directly
        /// or a RadioButton whose Tag holds the type; the event also fires for the button being
        /// unchecked, which returns early. Each branch either lists columns to drop or lists the
        /// columns to keep, and the steps after the switch turn both forms into one list of
        /// excluded columns for DynamicSQLGroup.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {

            string ls_newtype = string.Empty;
            string dwobj = string.Empty;
            string ls_column = string.Empty;

            string ls_dropcolumn = string.Empty;
            string ls_sql = string.Empty;

            if (sender != null && sender is string) { ls_newtype = sender as string; }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                ls_newtype = (sender as RadioButton).Tag.ToString();
            }

            as_groupfs = string.Empty;
            is_type = ls_newtype;
            // Clearing and reassigning the same object reloads its definition, so x, width and
            // title changes made by Modify for a previous type do not carry over.
            dwobj = dw_report.DataWindowObject;
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = dwobj;
            // Redraw stays off through all the Modify calls and is turned back on at the end of
            // this method.
            dw_report.SetRedrawOff();
            SetControlStyle(dw_report, "NO");

            // Branches that fill ls_dropcolumn name columns to hide from the full grouping;
            // branches that fill ls_column name the only columns to keep. A type not listed here
            // leaves both empty and takes the drop path with just the extra columns appended
            // below.
            switch (ls_newtype)
            {
                case "明细":
                    ls_dropcolumn = "busdatem,weekday,nums,comer,sum_price_zj,sum_price_tj,main_provider,sum_day,compute_14,costprice,stock_amou,stock_cost,stock_price,busdatejh";
                    break;
                case "汇总":
                    ls_dropcolumn = "busdatem,weekday,busdate,nums,comer,acceptid,price_statu,main_provider,compute_14,costprice,price,stock_price,tax,incometax,busdatejh";
                    if_rjxs = true;
                    break;
                case "商品汇总":
                    ls_dropcolumn = "busdatem,weekday,busdate,organ,depart,nums,comer,acceptid,price_statu,acctype,provider,compute_14,tax,incometax,busdatejh";
                    if_rjxs = true;
                    break;
                case "商品排行":
                    ls_dropcolumn = "busdatem,weekday,busdate,organ,depart,nums,tax,comer,acceptid,price_statu,acctype,provider,sum_day,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,incometax,saletax,cost_sj,price_sj";
                    break;
                case "类别汇总":
                    // The category types move and widen the sort column and retitle the report.
                    dw_report.Modify("sort.x=200");
                    dw_report.Modify("sort.width=500");
                    dw_report.Modify("t_title.text='类别销售统计'");
                    ls_column = "nums,comer,comer_rate,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,compute_14,";
                    if_rjxs = true;
                    break;
                case "类别机构":
                    dw_report.Modify("sort.x=200");
                    dw_report.Modify("sort.width=500");
                    dw_report.Modify("t_title.text='类别销售统计'");
                    ls_column = "nums,comer,comer_rate,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,organ,compute_14,";
                    if_rjxs = true;
                    break;
                case "类别每月":
                    dw_report.Modify("sort.x=200");
                    dw_report.Modify("sort.width=500");
                    dw_report.Modify("t_title.text='类别销售统计'");
                    ls_column = "nums,busdatem,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,organ,tax,";
                    if_rjxs = true;
                    break;
                case "类别每日":
                    dw_report.Modify("sort.x=200");
                    dw_report.Modify("sort.width=500");
                    dw_report.Modify("t_title.text='类别销售统计'");
                    ls_column = "nums,busdate,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,organ,tax,";
                    if_rjxs = true;
                    break;
                case "类别税率":
                    dw_report.Modify("sort.x=200");
                    dw_report.Modify("sort.width=500");
                    dw_report.Modify("t_title.text='类别销售统计'");
                    ls_column = "nums,amount,ws_cost,sum_cost,ws_price,sum_price,sum_day,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,tax,";
                    if_rjxs = true;
                    break;
                case "部门汇总":
                    dw_report.Modify("depart.width=900");
                    dw_report.Modify("t_title.text='部门销售业绩统计'");
                    ls_column = "depart,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day,compute_14,";
                    if_rjxs = true;
                    break;
                case "部门类别":
                    dw_report.Modify("depart.width=900");
                    dw_report.Modify("t_title.text='部门销售业绩统计'");
                    ls_column = "depart,sort,nums,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day,";
                    if_rjxs = true;
                    break;
                case "供应商汇总":
                    dw_report.Modify("provider.x=200");
                    dw_report.Modify("provider.width=1100");
                    ls_column = "nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,provider,sum_day,";
                    if_rjxs = true;
                    break;
                case "门店汇总":
                    ls_column = "organ,comer,nums,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day,compute_14,";
                    if_rjxs = true;
                    break;
                case "门店每日":
                    ls_column = "weekday,organ,busdate,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,";
                    break;
                case "门店每月":
                    ls_column = "organ,busdatem,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,";
                    break;
                case "商品每日":
                    ls_column = "busdate,nums,comer,code,main_barcode,name,spec,unit,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,";
                    break;
                case "商场每日":
                    ls_column = "weekday,busdate,nums,comer,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,compute_14,";
                    break;
                case "纳税方式":
                    dw_report.Modify("acctype.x=200");
                    dw_report.Modify("acctype.width=1100");
                    ls_column = "tax,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,acctype,sum_day,";
                    if_rjxs = false;
                    break;
                case "客户销售统计":
                    ls_dropcolumn = "busdatem,weekday,busdate,organ,depart,nums,comer,acceptid,price_statu,provider,sum_day,compute_14,sum_price_zj,sum_price_tj,stock_amou,jyfs,acctype,ws_cost,ws_price,date_4,date_5,costprice,price,busdatejh";
                    break;
                case "品牌汇总":
                    dw_report.Modify("t_title.text='品牌销售统计'");
                    ls_column = "nums,amount,ws_cost,sum_cost,ws_price,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,mark,";
                    if_rjxs = true;
                    break;
                case "品牌商品":
                    dw_report.Modify("t_title.text='品牌-商品销售统计'");
                    ls_dropcolumn = "busdatem,weekday,busdate,tax,comer,comer_rate,price_statu,compute_14,acceptid,stock_amou,stock_costprice,stock_cost,busdatejh,jyfd,acctype,provider,";
                    if_rjxs = true;
                    break;
                case "品牌明细":
                    dw_report.Modify("t_title.text='品牌-商品销售明细'");
                    ls_dropcolumn = "busdatem,weekday,tax,comer,comer_rate,price_statu,compute_14,acceptid,stock_amou,stock_costprice,stock_cost,busdatejh,jyfd,acctype,provider,sum_day";
                    if_rjxs = true;
                    break;
            }
            // kd is dropped for every type but 明细, and comer_rate for every window except
            // w_acc_sortsell; in the keep-list path these additions have no effect, because
            // ls_dropcolumn is only read when ls_column is empty.
            if (ls_newtype != "明细") ls_dropcolumn += ",kd,";
            if (this.WindowName != "w_acc_sortsell") ls_dropcolumn += ",comer_rate";
            // Wrapping the list in commas makes IndexOf match whole names only: searching for
            // ",sort," cannot hit ",sort_x,". The doubled commas left by the appends above are
            // harmless.
            ls_dropcolumn = ls_dropcolumn == string.Empty ? string.Empty : "," + ls_dropcolumn + ",";
            if (ls_column == string.Empty)
            {
                // Drop path: keeps the config column names that appear in the drop list, in config
                // order, giving something like "busdatem,weekday,kd," with a trailing comma.
                ls_column =string.Join(",", dw_report.config.FindAll(row => ls_dropcolumn.IndexOf("," + row.GetString("name") + ",") >=0).Select((row)=>row.GetString("name")))+",";
            }
            else
            {
                // Keep path: compute_1 is always kept, and the result is the complement, every
                // config column not in the keep list, wrapped in commas. Either way ls_column ends
                // up holding the columns to exclude.
                ls_column = "," + ls_column + ",compute_1,";
                ls_column = "," + string.Join(",", dw_report.config.FindAll((row) => ls_column.IndexOf("," + row.GetString("name") + ",") < 0).Select((row)=>row.GetString("name"))) + ",";
            }
            // The excluded-column list goes to DynamicSQLGroup together with the report's stored
            // base SQL.
            ls_sql = dw_report.DynamicSQLGroup(dw_report.__is_sql, "", ls_column);
            dw_report.Modify("t_date.visible=1");
            dw_report.Modify("t_date.x=814");
            dw_report.Modify("compute_8.visible=1");
            dw_report.Modify("compute_8.x=338");
            // Child dropdown data is reloaded for the reset object, then one empty row is appended
            // before redraw resumes.
            this.DataWindowChildLoadInfo(null, dw_report, "", "local", "NO", "no");
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// Opens a modal detail window for the double-clicked row. Depending on is_type, the row's
        /// provider, code or sort value becomes the main filter, and the query's date range, store,
        /// department and provider are added to it before the chosen DataWindow's SQL is run.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            ObjectAtPointer tmpobj = dw_report.ObjectUnderMouse;
            int row = tmpobj.RowNumber;
            string colname = tmpobj.Gob.Name;

            string as_dict = string.Empty;
            string ls_where = string.Empty;
            string ls_cmd = "select";
            string ls_sql = string.Empty;
            string ls_data = string.Empty;
            string ls_code = string.Empty;
            DataStore ds = new DataStore();
            string ls_organ = string.Empty;
            DateTime ad_startdatejh = new DateTime(1990, 1, 1);
            string ls_sql2 = string.Empty;
            // Double-click does nothing in the shopex module.
            if (NoName.ModuleFileName.ToLower() == "shopex") return;

            // Only rows 1 through RowCount are accepted; anything else returns.
            if (!(row > 0)) return;
            if (row > dw_report.RowCount) return;
            if (colname == string.Empty) return;
            // A click on the DataWindow background reports the name "datawindow"; the current
            // column is used instead, and if that is also unusable the click is ignored.
            if (colname.ToLower() == "datawindow") colname = dw_report.is_CurrentColumn;
            if (colname.ToLower() == "datawindow" || colname == string.Empty) return;
            if (!dw_report.DataWindowObjectExists(colname)) return;
            // Only these types drill down; any other is_type returns without opening anything.
            // Provider and code match exactly, while sort matches as a prefix: 01 selects 01, 0102
            // and so on.
            switch (is_type)
            {
                case "供应商":
                case "门店供应商":
                case "供应商汇总":
                    as_dict = "dw_repo_sale_hz";
                    // A null or empty provider leaves nothing to filter on, so no window opens;
                    // the code and sort branches behave the same way.
                    if (!dw_report.IsItemNull(row, "provider")) ls_code = dw_report.GetItemString(row, "provider"); else ls_code = string.Empty;

                    if (ls_code == string.Empty) return;
                    ls_where += string.Format(" and account.provider='{0}' ", SqlText(ls_code));
                    break;
                case "汇总":
                case "商品汇总":
                    as_dict = "dw_repo_sale_mx";
                    if (!dw_report.IsItemNull(row, "code")) ls_code = dw_report.GetItemString(row, "code"); else ls_code = string.Empty;
                    if (ls_code == string.Empty) return;
                    ls_where += string.Format(" and account.code='{0}' ", SqlText(ls_code));
                    break;
                case "类别":
                    as_dict = "dw_repo_sale_hz";
                    if (!dw_report.IsItemNull(row, "sort")) ls_code = dw_report.GetItemString(row, "sort"); else ls_code = string.Empty;
                    if (ls_code == string.Empty) return;
                    ls_where += string.Format(" and commodity.sort like '{0}%' ", SqlText(ls_code));
                    break;
                default:
                    return;
            }

            // A missing date becomes the default that sits below the cutoff, so no bound is added
            // for it; the same check guards the end date.
            ad_startdatejh = jquery["startdate"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("startdate");
            if (ad_startdatejh >= DateTime.Parse("2000-01-01")) ls_where += string.Format(" and account.busdate>='{0}' ", ad_startdatejh.ToString("yyyy-MM-dd"));
            ad_startdatejh = jquery["enddate"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("enddate");
            if (ad_startdatejh >= DateTime.Parse("2000-01-01")) ls_where += string.Format(" and account.busdate<='{0}' ", ad_startdatejh.ToString("yyyy-MM-dd"));

            // The store filter selects departments whose organ code starts with the value, while
            // depart and provider filter account directly by prefix. Blank values add nothing.
            ls_organ = jquery.GetString("organ").Trim();
            if (ls_organ != string.Empty) ls_where += string.Format(" and account.depart in (select code from sys_depart where sys_depart.organ like '{0}%') ", SqlText(ls_organ));
            ls_organ = jquery.GetString("depart").Trim();
            if (ls_organ != string.Empty) ls_where += string.Format(" and account.depart like '{0}%' ", SqlText(ls_organ));
            ls_organ = jquery.GetString("provider").Trim();
            if (ls_organ != string.Empty) ls_where += string.Format(" and account.provider like '{0}%' ", SqlText(ls_organ));
            u_infobox.setinfo("正在检索数据......");
            ds.LibraryList = this.is_LibraryList;
            // ls_cmd is fixed to "select", so the DataWindow's own SELECT is read, the collected
            // conditions are added by gf_add_where, and the result text goes to the detail window.
            switch (ls_cmd)
            {
                case "proc":
                    ls_data = zg.GetProcResult(ls_sql);
                    break;
                case "select":
                    ds.DataWindowObject = as_dict;
                    ls_sql = ds.Describe("DataWindow.Table.Select");
                    ls_sql = base_function.gf_add_where(ls_sql, ls_where);
                    ls_data = zg.GetSQLResult(ls_sql);
                    break;
                default:
                    u_infobox.setinfo("");
                    break;
            }
            u_infobox.setinfo("");
            // The detail window gets the same DataWindow object and the result text, opens at a
            // fixed 850 by 620 size, and blocks until it is closed.
            w_basic_showdetail win = new w_basic_showdetail();
            win.LibraryList = this.is_LibraryList;
            win.DataWindowObject = as_dict;
            win.is_corpid = SYS.corpid;
            win.as_data = ls_data;
            win.as_info = ls_sql2;
            win.Width = 850;
            win.Height = 620;
            win.ShowDialog();
        }
        /// <summary>
        /// Extends the base query data with the current report type; a null result from the base
        /// becomes a new dictionary, so the returned data always contains "type".
        /// </summary>
        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            if (qs == null) qs = new g.xdic();
            qs["type"] = this.is_type;
            return qs;
        }

        public override void InitQuery(g.xdic qs)
        {
            base.InitQuery(qs);
            if (qs == null) qs = new g.xdic();
            qs["type"] = this.is_type;
        }
        /// <summary>
        /// Puts the type into the default query data; qs must be non-null because it is indexed
        /// without a check.
        /// </summary>
        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs["type"] = this.is_type;
        }

        /// <summary>
        /// Turns one query item and its value into an SQL fragment beginning with " and ", or into
        /// an empty string when either is empty or the value yields no filter. Values placed inside
        /// quotes go through SqlText, and items not handled here go to the base class.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            string ls_codelist = string.Empty;
            string ls_sql = string.Empty;
            List<g.xdic> ld_data;
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_where;
            switch (ls_item)
            {
                case "startdate":
                    ls_where = string.Format(" and account.busdate>='{0}' ", SqlText(ls_value));
                    break;
                case "enddate":
                    ls_where = string.Format(" and account.busdate<='{0}' ", SqlText(ls_value));
                    break;
                case "moredate":
                    // Only digits and commas survive. Empty entries are dropped and a leading 0 keeps
                    // the list valid even with stray commas: "日期:3,15" gives "in (0,3,15)".
                    ls_where = string.Format(" and day(account.busdate) in (0{0}) ", string.Concat(Regex.Replace(ls_value.Replace("日期:", ""), "[^0-9,]", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => "," + d)));
                    break;
                case "provider":
                    if (ls_value.Length >= 4 && ls_value.Contains(","))
                    {
                        ls_where = string.Format(" and '{1}' like concat('%,',account.{0},',%')", ls_item, "," + SqlText(ls_value) + ",", "");
                        // A comma list of at least four characters becomes an IN list: "P01,P02"
                        // gives account.provider in ('P01','P02').
                        ls_codelist = "'" + string.Join("','", SqlText(ls_value).Split(new char[] { ',' })) + "'";
                        ls_where = string.Format(" and account.{0} in ({1}) ", ls_item, ls_codelist);
                    }
                    else
                    {
                        // Without a comma, a value of four or more characters is used as the LIKE
                        // pattern itself, which matches exactly unless it contains wildcards; a
                        // shorter value gets "%" and matches by prefix, so "12" gives like '12%'.
                        ls_where = string.Format(" and account.{0} like '{1}' ", ls_item, ls_value.Length >= 4 ? SqlText(ls_value) : SqlText(ls_value) + "%");
                    }
                    break;
                case "client":
                case "contractid":
                    // The cutoff here is more than four characters: "1234" still becomes the
                    // prefix match '1234%', while "12345" is used as is.
                    ls_where = string.Format(" and account.{0} like '{1}' ", ls_item, ls_value.Length > 4 ? SqlText(ls_value) : SqlText(ls_value) + "%");
                    break;
                case "organ":
                    if (ls_value.Contains(","))
                    {
                        // Comma-separated stores become an IN list; a single store matches every
                        // store code that starts with it.
                        var codelist = "'" + string.Join("','", SqlText(ls_value).Split(new char[] { ',' })) + "'";
                        ls_where = string.Format(" and '{1},' like concat('%',account.{0},',%')", ls_item, SqlText(ls_value), "");
                        ls_where = string.Format(" and  account.organ in ({0}) ", codelist);
                    }
                    else
                    {
                        ls_where = string.Format(" and account.{0} like '{1}%'", ls_item, SqlText(ls_value));
                    }
                    break;
                case "barcode":
                    ls_where = string.Format(" and account.code in (select code from comm_barcode where barcode like '{1}%') ", ls_item, SqlText(ls_value));
                    break;
                case "depart":
                case "jyfs":
                case "acceptid":
                    ls_where = string.Format(" and account.{0} like '{1}%' ", ls_item, SqlText(ls_value));
                    break;
                case "price_statu":
                    // A negative value means no filter, zero matches exactly, and a positive value
                    // matches that status or higher: "3" gives account.price_statu>=3. The value
                    // is inserted without quotes, and a non-numeric value makes Convert.ToDecimal
                    // throw.
                    ls_where = Convert.ToDecimal(ls_value) < 0 ? string.Empty : (Convert.ToDecimal(ls_value) == 0 ? string.Format(" and account.{0}={1} ", ls_item, ls_value) : string.Format(" and account.{0}>={1} ", ls_item, ls_value));
                    break;
                case "acctype":
                    ls_where = string.Format(" and account.{0} like '{1}%' ", ls_item, SqlText(ls_value));
                    break;
                case "tax":
                    // Only a value that passes IsNumber is inserted, without quotes; anything else
                    // adds no filter.
                    ls_where = base_function.IsNumber(ls_value) ? string.Format(" and account.{0}={1} ", ls_item, ls_value) : string.Empty;
                    break;
                case "frame":
                    // Keeps rows whose code has a framecomm_info record for that frame value with
                    // a date range covering the sale's busdate.
                    ls_where = string.Format(" and exists(select 1 from framecomm_info where framecomm_info.frame='{1}' and framecomm_info.code=account.code and framecomm_info.startdate<=account.busdate and framecomm_info.enddate>=account.busdate) ", ls_item, SqlText(ls_value));
                    break;
                case "mark":
                    ls_where = string.Format(" and account.code in (select code  from commodity where mark='{0}' )", SqlText(ls_value));
                    break;
                case "derive":
                    ls_where = string.Format(" and account.provider in(select code from provider where derive like '{0}%') ", SqlText(ls_value));
                    break;
                case "sort":
                    // Prefix match on the category code using the value's own length: "0102" is
                    // compared with the first four characters of commodity.sort. The fragment
                    // refers to commodity, so the statement it is added to must include that
                    // table.
                    ls_where = string.Format(" and substring(commodity.sort,1,{1})='{0}' ", SqlText(ls_value), ls_value.Length);
                    break;
                case "billtype":
                    if (ls_value == "前台销售")
                    {
                        // Each billtype label maps to fixed billid patterns; "_" in LIKE matches
                        // any single character, so the first two characters are skipped before the
                        // letter pair is tested. One corpid also requires an empty client, and an
                        // unrecognised label leaves the filter empty.
                        if (is_corpid != "502341") ls_where = " and (account.billid='' or account.billid like '__xt%') ";
                        else ls_where = " and (account.billid='' or account.billid like '__xt%') and account.client=''";
                    }
                    else if (ls_value == "批发销售")
                    {
                        ls_where = " and account.billid<>'' and (account.billid like '__kx%' or account.billid like '__pf%' or account.billid like '__ct%') ";
                    }
                    else if (ls_value == "批发配送")
                    {
                        ls_where = " and account.billid<>'' and (account.billid like '__nt%' or account.billid like '__pt%') ";
                    }
                    else if (ls_value == "称码销售")
                    {
                        ls_where = " and account.code in (select code from sh_tld)";
                    }
                    else if (ls_value == "网上销售")
                    {
                        ls_where = " and account.client<>'' and account.client not in (select code from batch_client)";
                    }
                    else if (ls_value == "卡类折扣")
                    {
                        ls_where = " and account.price_statu in (8) ";
                    }
                    break;
                case "id":
                    // Collects commodity codes from three detail tables that carry this id; UNION
                    // ALL can repeat a code, which does not change the IN list. When no rows come
                    // back, no filter is added.
                    ls_sql = string.Format("select code from adjust_chi where id='{0}' union all select code from billdata_chi where id='{0}' union all select code from check_chi where id='{0}'", SqlText(ls_value));
                    ld_data = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    if (ld_data != null && ld_data.Count > 0)
                    {
                        ls_codelist = "'" + string.Join("','", ld_data.Select(row => SqlText(row.GetString("code")))) + "'";
                        ls_where = string.Format(" and account.code in ({0}) ", ls_codelist);
                    }
                    break;
                case "ent_nature":
                    ls_where = string.Format(" and account.provider in (select code from provider where ent_nature like '{0}%') ", SqlText(ls_value));
                    break;
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }
        /// <summary>
        /// Post-processes a retrieval before the base class sees it. For grouped types it maps the
        /// SQL group-by text to dimension labels, fetches current stock and, for some types,
        /// visitor counts keyed on the matching columns, and merges them into dw_temp; it then
        /// computes daily averages and last cost dates. If anything was merged, dw_temp's full data
        /// replaces obj; otherwise obj passes through unchanged.
        /// </summary>
        public override string ModifyQueryResult(IForestConnection zg1, object obj)
        {
            string curcolumn = string.Empty;
            string ls_where = string.Empty;
            string ls_data = string.Empty;
            bool bupdate = false;
            List<g.xdic> ld_stockdata = null;
            Int64 comers = 0;
            string startdate = string.Empty;
            string enddate = string.Empty;
            string ls_organ = string.Empty;
            string ls_sql = string.Empty;
            Int64 ldec_costrate = 1;

            // The group-by text is searched for each table column: a grouping on account.organ and
            // account.depart gives ",门店,部门," and curcolumn "organ,depart,". curcolumn lists the
            // key columns that the fetched rows are matched on.
            if (is_type != "明细")
            {
                as_groupfs = string.Empty;
                if (dw_report.is_groupfs.IndexOf("account.code") >= 0) as_groupfs += ",商品编号,";
                if (dw_report.is_groupfs.IndexOf("account.organ") >= 0) as_groupfs += ",门店,";
                if (dw_report.is_groupfs.IndexOf("account.provider") >= 0) as_groupfs += ",供应商,厂商,";
                if (dw_report.is_groupfs.IndexOf("account.acceptid") >= 0) as_groupfs += ",批次,";
                if (dw_report.is_groupfs.IndexOf("account.depart") >= 0) as_groupfs += ",部门,";
                // The trailing comma keeps longer column names that start with account.busdate
                // from counting as a date grouping.
                if (dw_report.is_groupfs.IndexOf("account.busdate,") >= 0) as_groupfs += ",日期,";
                if (dw_report.is_groupfs.IndexOf("commodity.sort") >= 0) as_groupfs += ",类别,";
                ld_stockdata = GetCurStockInfo(jquery, as_groupfs);
                if (as_groupfs.IndexOf(",商品编号,") >= 0) curcolumn += "code,";
                if (as_groupfs.IndexOf(",门店,") >= 0) curcolumn += "organ,";
                if (as_groupfs.IndexOf(",供应商,") >= 0 || as_groupfs.IndexOf(",厂商,") > 0) curcolumn += "provider,";
                if (as_groupfs.IndexOf(",批次,") >= 0) curcolumn += "acceptid,";
                if (as_groupfs.IndexOf(",部门,") >= 0) curcolumn += "depart,";
                if (as_groupfs.IndexOf(",日期,") >= 0) curcolumn += "busdate,";
                if (as_groupfs.IndexOf("类别,") >= 0) curcolumn += "sort,";
            }
            try
            {
                // Redraw is suspended for all the merges and restored in finally, even if one of
                // them throws.
                dw_temp.SetRedrawOff();

                #region 获取库存数量和成本
                if (ld_stockdata != null && ld_stockdata.Count > 0 && curcolumn != string.Empty)
                {
                    // Current stock amount, cost price and cost are copied into the rows whose
                    // curcolumn keys match.
                    dw_temp.UpdateFromJson(ld_stockdata, curcolumn, "stock_amou,stock_costprice,stock_cost", string.Empty, 1, 999999);
                    bupdate = true;
                }
                #endregion
                #region  获取来客数
                // Here ls_where holds the dimension label passed to GetCommerInfo, not an SQL
                // fragment; types without a label get no visitor counts.
                switch (is_type)
                {
                    case "供应商汇总":
                        ls_where = "供应商";
                        break;
                    case "门店汇总":
                    case "门店每日":
                    case "门店每月":
                    case "商场每日":
                        ls_where = "门店";
                        break;
                    case "类别":
                    case "类别汇总":
                    case "类别机构":
                    case "类别每月":
                        ls_where = "类别";
                        break;
                    case "部门汇总":
                    case "部门类别":
                        ls_where = "部门";
                        break;
                    default:
                        ls_where = string.Empty;
                        break;
                }
                // Reset on every retrieval so a count from an earlier query is not shown;
                // GetCommerAll sets it again when it gets a number.
                this.as_comers = 0;
                if (ls_where != string.Empty && NoName.ModuleFileName.ToLower() != "shopex")
                {
                    // The overall total is fetched first and passed to GetCommerInfo along with
                    // the label and grouping; the per-group comer and comer_rate values it returns
                    // are then merged.
                    comers = GetCommerAll(jquery);
                    ld_stockdata = GetCommerInfo(jquery, ls_where, as_groupfs, comers);
                    bupdate = true;
                    if (as_groupfs.IndexOf(",日期,") > 0) curcolumn += "busdate,";
                    if (as_groupfs.IndexOf(",类别,") > 0) curcolumn += "sort,";
                    dw_temp.UpdateFromJson(ld_stockdata, curcolumn, "comer,comer_rate", string.Empty, 0, 0);
                }
                #endregion
                #region 日均销售
                // Runs only when both date keys exist; otherwise sum_day keeps whatever the
                // retrieval returned.
                if (if_rjxs)
                {
                    if (jquery.ContainsKey("startdate") && jquery.ContainsKey("enddate"))
                    {
                        // A missing or unparseable start falls back to a fixed early date, and a
                        // missing or unparseable end falls back to today.
                        if (jquery["startdate"] != null && (jquery["startdate"] is DateTime || base_function.IsDateTime(jquery.GetString("startdate")))) startdate = jquery.GetDateTime("startdate").ToString("yyyy-MM-dd");
                        else startdate = "2000-01-01";
                        if (jquery["enddate"] != null && (jquery["enddate"] is DateTime || base_function.IsDateTime(jquery.GetString("enddate")))) enddate = jquery.GetDateTime("enddate").ToString("yyyy-MM-dd");
                        else enddate = System.DateTime.Now.ToString("yyyy-MM-dd");
                        DateTime d1 = Convert.ToDateTime(startdate);
                        DateTime d2 = Convert.ToDateTime(enddate);
                        // Inclusive day count, never below 1: start and end on the same day give
                        // 1, an end before the start also gives 1, and a 29-day difference gives
                        // 30, so a sum_price of 300 becomes a sum_day of 10.
                        ldec_costrate = (d2 - d1).Days;
                        if (ldec_costrate < 0) ldec_costrate = 0;
                        ldec_costrate += 1;
                        for (int i = 1; i <= dw_temp.RowCount; i++)
                        {
                            dw_temp.SetItemDouble(i, "sum_day", Math.Round(dw_temp.GetItemDouble(i, "sum_price") / ldec_costrate, 3));
                        }
                    }
                }
                #endregion
                #region 商品排行
                if (is_type == "商品排行")
                {
                    // No store, or an empty one, becomes "%" and matches every store.
                    ls_organ = SqlText(Convert.ToString(jquery["organ"]));
                    ls_organ += "%";
                    ls_sql = string.Format("select code,busdate as busdatejh from comm_lastcost where organ like '{0}'", ls_organ);
                    ld_stockdata = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    bupdate = true;
                    // Each code's last cost date from comm_lastcost is merged into busdatejh.
                    dw_temp.UpdateFromJson(ld_stockdata, "code", "busdatejh", string.Empty, 0, 0);
                }
                #endregion
                #region 提交修改
                if (bupdate)
                {
                    // The whole of dw_temp, merged columns included, replaces obj as text before
                    // the base class processes it.
                    ls_data = dw_temp.Describe("DataWindow.Data");
                    obj = ls_data;
                }
                #endregion
            }
            finally
            {
                dw_temp.SetRedrawOn();
            }
            ls_data = base.ModifyQueryResult(zg1, obj);
            return ls_data;
        }

        /// <summary>
        /// Sums shop_repo.cover over rows of type 门店, narrowed by a store prefix and the date keys
        /// in qs, and stores the total in as_comers. busdate1 and startdate both set a lower bound,
        /// and busdate2 and enddate an upper one; null and empty values are skipped, and date
        /// values are used only when ForestJson.IsDateTime accepts them.
        /// </summary>
        public Int64 GetCommerAll(g.xdic qs)
        {
            string ls_sql2 = string.Empty;
            string ls_where = string.Empty;
            string ls_result = string.Empty;
            Int64 comers = 0;
            ls_sql2 = string.Format(@"select	sum(shop_repo.cover) as comer
			from shop_repo where type='门店'");
            foreach (System.Collections.Generic.KeyValuePair<string, object> kv in qs)
            {
                if (kv.Key == string.Empty) continue;
                if (kv.Value == null) continue;
                if (kv.Value is string && kv.Value.ToString() == string.Empty) continue;
                switch (kv.Key)
                {
                    case "organ":
                        ls_where += string.Format(" and shop_repo.organ like '{1}%' ", kv.Key, SqlText(kv.Value.ToString()));
                        break;
                    case "busdate1":
                    case "startdate":
                        if (!ForestJson.IsDateTime(qs, kv.Key)) break;
                        ls_where += string.Format(" and shop_repo.busdate>='{1}' ", kv.Key, kv.Value);
                        break;
                    case "busdate2":
                    case "enddate":
                        if (!ForestJson.IsDateTime(qs, kv.Key)) break;
                        ls_where += string.Format(" and shop_repo.busdate<='{1}' ", kv.Key, kv.Value);
                        break;
                }
            }
            // gf_add_where is called only when at least one condition was collected.
            if (ls_where != string.Empty) ls_sql2 = base_function.gf_add_where(ls_sql2, ls_where);
            ls_result = zg.GetSQLResult(ls_sql2);
            // An empty or non-numeric result, such as SUM over no rows, returns 0; ModifyQueryResult
            // has already cleared as_comers.
            if (ls_result == string.Empty || !base_function.IsNumber(ls_result))
            {
                return 0;
            }
            comers = Int64.Parse(ls_result);
            this.as_comers = comers;
            return comers;
        }

        /// <summary>
        /// Once the base retrieve-end succeeds, writes the total visitor count into t_comers when
        /// the report has that object and the count is nonzero. A failure of that Modify is kept in
        /// Errmsg instead of being thrown, and in that branch the report is set read-only either
        /// way.
        /// </summary>
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            if (!base.ue_retrieveend(zgpipe, as_currentid)) return false;
            if (dw_report.DataWindowObjectExists("t_comers") && as_comers != 0)
            {
                try
                {
                    dw_report.Modify("t_comers.text='总来客数:" + as_comers.ToString() + "'");
                    dw_report.SetRedrawOn();
                }
                catch (Exception ex) { Errmsg = ex.Message; }
                finally
                {
                    dw_report.ReadOnly = "yes";
                }
            }
            return true;
        }
    }
}
