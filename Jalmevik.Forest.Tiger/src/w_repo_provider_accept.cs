/*
 * Builds a supplier receiving report whose layout changes with the chosen view mode.
 * radio_CheckedChanged reloads the dw_repo_provider_accept object into dw_temp when the mode
 * changes. It then moves and hides detail columns there and recreates dw_report from dw_temp's
 * syntax. as_type keeps the current mode and decides both the double-click drill-down and the
 * post-processing in ModifyQueryResult. AddCondition turns each query field into an " and ..." SQL
 * fragment over account, commodity and related tables.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using System.Data;
using System.Windows.Forms;
using Sybase.DataWindow;

using u_infobox = System.u_infobox;
namespace Jalmevik.Forest.Tiger
{
    class w_repo_provider_accept : w_basic_zgreport
    {
        public w_repo_provider_accept()
        {
        }

        //--显示类型。
        public string as_type = "汇总";
        /// <summary>
        /// Display names of the grouping fields for the current mode, comma-separated.
        /// radio_CheckedChanged replaces the value on every call.
        /// </summary>
        public string as_groupfs = "供应商,供应商名称,经营方式";
        public override void ue_initializtion()
        {
            /// 查询窗口。
            DSTable = "account";
            // DSTable and the query window are set before the base initialization runs, so they
            // are already in place during it.
            is_query_window = "dw_repo_provider_accept_query";

            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_provider_accept";
            // Applies the default mode at start-up. as_type already equals that mode, so dw_temp
            // is loaded here only if it has no object yet.
            radio_CheckedChanged(as_type, null);
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // The quick input, its box and its label are hidden, and the radio group takes their
            // place at x=50.
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;

            // Eight modes, with 汇总 selected at first to match the initial as_type.
            GroupBox ToolHBox = CreateHRedioBox("明细,商品汇总,商品对帐单,票据汇总,汇总,分门店汇总,每日汇总,每月汇总", "汇总", 10, "");
            panel1.Controls.Add(ToolHBox);
            ToolHBox.Location = new Point(50, (panel1.Height - ToolHBox.Height) / 2);
            ToolHBox.Text = "查询方式";
        }
        /// <summary>
        /// The mode name arrives either as a string from code or as the text of a RadioButton. Any
        /// other sender leaves the name empty, so no case matches, ls_value stays empty and no
        /// column is hidden.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_sender = string.Empty;
            string ls_sql = string.Empty;
            string ls_value = string.Empty;
            string ls_item = string.Empty;
            string ls_modify = string.Empty;
            string ls_dwsytax = string.Empty;
            if (sender is string)
            {
                ls_sender = sender as string;
            }
            else if (sender is RadioButton)
            {
                ls_sender = (sender as RadioButton).Text;
            }
            /// 预防处理。
            dw_report.DataWindowObject = "dw_repo_provider_accept";

            try
            {
                dw_report.SetRedrawOff();
                dw_temp.SetRedrawOff();

                ls_item = dw_report.DataWindowObject;
                // Clearing and reassigning dw_temp's object reloads it, discarding the moves,
                // hidden columns and formats left by the previous mode. For example, the yyyy-mm
                // date format of 每月汇总 is gone after switching to 汇总. Re-selecting the same mode
                // keeps dw_temp as it is.
                if (ls_sender != as_type || dw_temp.DataWindowObject == string.Empty)
                {
                    dw_temp.LibraryList = is_LibraryList;
                    dw_temp.DataWindowObject = "";
                    dw_temp.DataWindowObject = ls_item;
                    
                    as_type = ls_sender;
                }
                // These are the defaults for every call. Each case below overrides as_groupfs, and
                // only 每日汇总 and 分门店汇总 change the sort.
                as_groupfs = ",日期,门店,部门,票据号,商品编号,主条码,条码,商品名称,规格,单位,来客数,批次,摘要,";
                dw_report.iSort = "busdate,code,provider";

                switch (ls_sender)
                {
                    case "汇总":
                        ls_modify = "provider.x=165";
                        dw_temp.Modify(ls_modify);
                        ls_modify = "provider_name.x= 490";
                        dw_temp.Modify(ls_modify);
                        // ls_value lists the detail columns that stay visible in this mode. Before
                        // that, provider and provider_name are moved to fixed x positions.
                        ls_value = "compute_1,provider,provider_name,jyfs,num,jh_amou,jh_cost,jh_wscost,jh_price,th_cost,th_wscost,tz_wscost,wshj,tz_cost,date_1,zbh,mark,stock_cost";
                        as_groupfs = "供应商,供应商名称,经营方式";
                        break;
                    case "明细":
                        ls_value = "compute_1,busdate,depart,billid,code,barcode,name,spec,unit,amount,date_2,sum_cost,sum_price,provider,provider_name,jyfs,zbh,resume,acceptid";
                        as_groupfs = ",日期,门店,部门,票据号,商品编号,条码,商品名称,规格,单位,来客数,批次,摘要,";
                        break;
                    case "商品汇总":
                        ls_value = "compute_1,code,barcode,name,spec,unit,jh_amou,jh_cost,jh_wscost,jh_price,th_cost,th_wscost,tz_wscost,wshj,,tz_cost,date_1";
                        as_groupfs = ",商品编号,主条码,商品名称,规格,单位,";
                        break;
                    case "商品对帐单":
                        ls_value = "compute_1,code,barcode,name,spec,unit,amount,date_2,sum_cost,sum_price,provider,provider_name";
                        as_groupfs = ",商品编号,主条码,商品名称,规格,单位,供应商";
                        break;
                    case "票据汇总":
                        ls_value = "compute_1,busdate,billid,amount,sum_cost,sum_price,provider,provider_name,jyfs,resume";
                        as_groupfs = ",日期,门店,票据号,摘要,";
                        break;
                    case "每日汇总":
                        ls_modify = "provider.x=620";
                        dw_temp.Modify(ls_modify);
                        ls_modify = "provider_name.x= 940";
                        dw_temp.Modify(ls_modify);
                        ls_value = "compute_1,busdate,num,jh_amou,jh_cost,jh_wscost,jh_price,th_cost,th_wscost,tz_wscost,wshj,tz_cost,provider,provider_name,jyfs,date_1";
                        as_groupfs = ",日期,";
                        dw_report.iSort = "provider,busdate,code";
                        break;
                    case "分门店汇总":
                        ls_modify = "organ.x=100";
                        dw_temp.Modify(ls_modify);
                        ls_modify = "provider.x=620";
                        dw_temp.Modify(ls_modify);
                        ls_modify = "provider_name.x= 940";
                        dw_temp.Modify(ls_modify);
                        ls_value = "compute_1,organ,num,jh_amou,jh_cost,jh_wscost,jh_price,th_cost,th_wscost,tz_wscost,wshj,tz_cost,provider,provider_name,jyfs,date_1";
                        as_groupfs = ",门店,供应商,";
                        dw_report.iSort = "organ,provider,";
                        break;
                    case "每月汇总":
                        ls_modify = "provider.x=620";                        
                        dw_temp.Modify(ls_modify);
                        ls_modify = "provider_name.x= 940";
                        dw_temp.Modify(ls_modify);
                        ls_modify = "busdate.Format='yyyy-mm'";
                        dw_temp.Modify(ls_modify);
                        ls_value = "compute_1,busdate,num,jh_amou,jh_cost,jh_wscost,jh_price,th_cost,th_wscost,tz_wscost,wshj,tz_cost,provider,provider_name,jyfs,date_1";
                        as_groupfs = ",日期,每月,";
                        break;
                }

                // Only detail-band columns are considered. The list and the name are both wrapped
                // in commas, so only whole names match. Searching for ",provider," in
                // ",compute_1,provider,provider_name," finds provider and never matches
                // provider_name by its prefix.
                foreach (DataWindowColumn lw in dw_temp.dwColumn)
                {
                    if(lw.Band!="detail") continue;

                    if(ls_value!=string.Empty && ("," + ls_value +",").IndexOf("," + lw.ColumnName+",") < 0)
                    {
                        try
                        {
                            // A failing Modify on one column is ignored, so the remaining columns
                            // are still processed.
                            dw_temp.Modify(lw.ColumnName + ".visible=0");
                        }
                        catch{}
                    }
                    else if( ls_modify != string.Empty && (","+ls_modify+",").IndexOf(","+lw.ColumnName+",") >= 0 && lw.ColumnName!="compute_1")
                    {
                        try
                        {
                            dw_temp.Modify(lw.ColumnName + ".visible=0");
                        }
                        catch{}
                    }
                }
                // dw_report is recreated from the full syntax of the reshaped dw_temp, so it
                // carries exactly the columns and positions set above.
                ls_dwsytax = dw_temp.Describe("DataWindow.Syntax");
                dw_report.Create(ls_dwsytax);
                
                //刷新子查询。		
                DataWindowChildLoadInfo("local");
            }
            catch (Exception ex)
            {
                // Any error is shown to the user. The finally block still turns redraw back on for
                // both DataWindows.
                System.MsgBox.ShowError(ex.Message);
            }
            finally
            {
                dw_temp.SetRedrawOn();
                dw_report.SetRedrawOn();
            }
        }
        /// <summary>
        /// An alternative mode handler that swaps whole DataWindow objects instead of reshaping
        /// one. The sender must be a RadioButton whose Tag holds the mode, and nothing happens
        /// unless it is checked. An object is loaded, and child data reloaded, only when it differs
        /// from the current one.
        /// </summary>
        public void radio_CheckedChangedxxx(object sender, EventArgs e)
        {
            string ls_type = string.Empty, ls_sql = string.Empty;
            bool lb_redraw = false;


            if (!(sender as RadioButton).Checked)
                return;

            dw_report.SetRedrawOff();
            ls_type = (sender as RadioButton).Tag.ToString();
            switch (ls_type)
            {
                case "明细":
                    if (dw_report.DataWindowObject != "dw_repo_provider_accept_mx")
                    {
                        dw_report.DataWindowObject = "dw_repo_provider_accept_mx";
                        dw_report.Modify("datawindow.Readonly='yes'");
                        lb_redraw = true;
                    }
                    break;
                case "商品汇总":
                    if (dw_report.DataWindowObject != "dw_repo_accept_commhz")
                    {
                        dw_report.DataWindowObject = "dw_repo_accept_commhz";
                        // For the commodity and bill summaries, the object's SQL is narrowed to
                        // three resume values and stored back in is_sql.
                        ls_sql = base_function.gf_add_where(dw_report.is_sql, " and account.resume in ('进货','退货','进货成本调整') ");
                        dw_report.is_sql = ls_sql;
                        dw_report.Modify("datawindow.Readonly='yes'");
                        lb_redraw = true;
                    }
                    break;
                case "票据汇总":
                    if (dw_report.DataWindowObject != "dw_repo_accept_billhz")
                    {
                        dw_report.DataWindowObject = "dw_repo_accept_billhz";
                        ls_sql = base_function.gf_add_where(dw_report.is_sql, " and account.resume in ('进货','退货','进货成本调整') ");
                        dw_report.is_sql = ls_sql;
                        dw_report.Modify("datawindow.Readonly='yes'");
                        lb_redraw = true;
                    }
                    break;
                case "汇总":
                    if (dw_report.DataWindowObject != "dw_repo_provider_accept_hz")
                    {
                        dw_report.DataWindowObject = "dw_repo_provider_accept_hz";
                        dw_report.Modify("datawindow.Readonly='yes'");
                        lb_redraw = true;
                    }
                    break;
                case "每日汇总":
                    if (dw_report.DataWindowObject != "dw_repo_provider_accept_mrhz")
                    {
                        dw_report.DataWindowObject = "dw_repo_provider_accept_mrhz";
                        dw_report.Modify("datawindow.Readonly='yes'");
                        lb_redraw = true;
                    }
                    break;
            }

            if (lb_redraw)
            {
                DataWindowChildLoadInfo("local");
            }
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Maps one query field and its value to an SQL fragment starting with " and ". An empty
        /// value returns only blanks, and single quotes are doubled first. An unknown field also
        /// returns only blanks, so the query is unchanged.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            string ls_check = string.Empty;
            string ls_valid = string.Empty;

            if (ls_value.ToString() == string.Empty) return ("   ");
            ls_value = ls_value.Replace("'", "''");

            switch (ls_item)
            {
                case "code":
                    // A value of eight or more characters that IsNumber accepts is first tried as
                    // a barcode suffix. The count query runs, and unless its text starts with "0"
                    // the filter goes through comm_barcode. For example, 69012345 with three
                    // matching barcodes gives the barcode filter; with none it falls back to a
                    // code prefix match.
                    if ((ls_value.Length >= 8 && base_function.IsNumber(ls_value))) //可能是条码。
                    {
                        ls_check = string.Format("select count(*) from comm_barcode where barcode like '%{0}'", ls_value);
                        ls_valid = zg.GetString(ls_check);
                        if (!ls_valid.StartsWith("0"))
                        {
                            ls_where = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=account.code) ", ls_value);
                        }
                        else
                        {
                            ls_where = string.Format(" and account.code like '{0}%' ", ls_value);
                        }
                    }
                    else
                    {
                        ls_where = string.Format(" and account.code like '{0}%' ", ls_value);
                    }
                    break;

                case "barcode":
                    ls_where = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=account.code) ", ls_value);
                    break;

                case "name":
                    ls_where = string.Format(" and commodity.name like '%{0}%' ", ls_value);
                    break;

                case "shop":
                case "organ":
                    // shop and organ filter the same way, through departments whose organ equals
                    // the value.
                    ls_where = string.Format(" and exists(select 1 from sys_depart where sys_depart.organ='{0}' and sys_depart.code=account.depart) ", ls_value);
                    break;

                case "depart":
                    ls_where = string.Format(" and account.depart like '{0}%' ", ls_value);
                    break;

                case "sort":
                    // A comma-separated value becomes OR'ed prefix matches, and blank parts are
                    // skipped. "01,,02" gives " and ( commodity.sort like '01%'  or
                    // commodity.sort like '02%' ) ".
                    if (ls_value.IndexOf(",") >= 0)//商品小类串。
                    {
                        string[] values = ls_value.Split(new char[] { ',' });
                        ls_check = string.Empty;
                        foreach (string s in values)
                        {
                            if (s.Trim() == string.Empty) continue;
                            if (ls_check != string.Empty) ls_check += " or ";
                            ls_check += string.Format(" commodity.sort like '{0}%' ", s);
                        }
                        ls_where = " and (" + ls_check + ") ";
                    }
                    else//商品小类。
                    {
                        ls_where = string.Format(" and commodity.sort like '{0}%' ", ls_value);
                    }
                    break;

                case "provider":
                    // Unlike most fields, provider must match exactly.
                    ls_where = string.Format(" and account.provider='{0}' ", ls_value);
                    break;

                case "jyfs":
                    ls_where = string.Format(" and account.jyfs like '{0}%' ", ls_value);
                    break;

                case "acctype":
                    ls_where = string.Format(" and account.acctype like '{0}%' ", ls_value);
                    break;

                case "nature":
                    ls_where = string.Format(" and commodity.nature like '{0}%' ", ls_value);
                    break;

                case "startdate":
                case "busdate1":
                    // Both names give an inclusive lower date bound; enddate and busdate2 give an
                    // inclusive upper bound.
                    ls_where = string.Format(" and account.busdate>='{0}' ", ls_value);
                    break;

                case "enddate":
                case "busdate2":
                    ls_where = string.Format(" and account.busdate<='{0}' ", ls_value);
                    break;

                case "billid":
                    ls_where = string.Format(" and account.billid like '{0}%' ", ls_value);
                    break;

                case "derive":
                    ls_where = string.Format(" and provider.derive like '{0}%' ", ls_value);
                    break;

                case "manager":
                    // manager and remark are checked on the bill header joined by billid. manager
                    // must match exactly, and remark may appear anywhere in the text.
                    ls_where = string.Format(" and exists(select 1 from billdata_fath where account.billid=billdata_fath.id and billdata_fath.manager='{0}') ", ls_value);
                    break;

                case "remark":
                    ls_where = string.Format(" and exists(select 1 from billdata_fath where account.billid=billdata_fath.id and billdata_fath.remark like '%{0}%') ", ls_value);
                    break;

                default:
                    ls_where = "  ";
                    break;
            }
            return ls_where;
        }

        //--打开明细窗口。		
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            // Drill-down works only in 汇总 mode, and only for a data row under the pointer that has
            // a provider. The detail query uses that provider plus busdate1 and busdate2 as
            // inclusive bounds. Each bound applies only when it is on or after 2000-01-01; a
            // missing value becomes 1990-01-01 and is dropped.
            int ll_rownumber;
            string ls_columnname = string.Empty;
            string ls_condition = string.Empty;
            string ls_dwobject = string.Empty;
            string action = "select";

            string as_sql = string.Empty;
            string as_info = string.Empty;
            string ls_provider = string.Empty;
            DataStore lw_1 = new DataStore();

            string as_data = string.Empty;
            string ls_text = string.Empty;
            DateTime ld_date = new DateTime(1990, 1, 1);

            ObjectAtPointer currentObject = dw_report.ObjectUnderMouse;
            ll_rownumber = currentObject.RowNumber;
            ls_columnname = currentObject.Gob.Name;

            // The row comes from the object under the pointer and must lie within 1..RowCount.
            if (ll_rownumber <= 0) return;
            if (ll_rownumber > dw_report.RowCount) return;

            if (ls_columnname == string.Empty) return;
            if (jquery == null) return;
            // A click on the DataWindow background itself is ignored.
            if (ls_columnname.ToLower() == "datawindow") return;

            switch (as_type)
            {
                case "汇总":
                    ls_dwobject = "dw_repo_provider_accept_mx";
                    ls_provider = dw_report.IsItemNull(ll_rownumber, "provider") ? string.Empty : dw_report.GetItemString(ll_rownumber, "provider");
                    break;
                default:
                    return;
            }
            if (ls_provider == string.Empty) return;

            ls_condition += string.Format(" and account.provider='{0}' ", ls_provider.Replace("'", "''"));

            ld_date = jquery["busdate1"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("busdate1");
            if (ld_date >= DateTime.Parse("2000-01-01")) ls_condition += string.Format(" and account.busdate>='{0}' ", ld_date.ToString("yyyy-MM-dd"));
            ld_date = jquery["busdate2"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("busdate2");
            if (ld_date >= DateTime.Parse("2000-01-01")) ls_condition += string.Format(" and account.busdate<='{0}' ", ld_date.ToString("yyyy-MM-dd"));

            /// 获取信息。
            u_infobox.setinfo("正在检索数据......");
            lw_1.LibraryList = is_LibraryList;
            switch (action)
            {
                case "proc":
                    as_data = zg.GetProcResult(as_sql);
                    break;
                case "select":
                    // The detail object is loaded into a DataStore only to read its select
                    // statement. The provider and date conditions are added to that statement
                    // before zg runs it.
                    lw_1.DataWindowObject = ls_dwobject;
                    as_sql = lw_1.Describe("DataWindow.Table.Select");
                    as_sql = base_function.gf_add_where(as_sql, ls_condition);
                    as_data = zg.GetSQLResult(as_sql);
                    break;
                default:
                    u_infobox.setinfo("");
                    break;
            }
            u_infobox.setinfo("");

            /// 弹出窗口。
            w_basic_showdetail lw_2 = new w_basic_showdetail();

            // The dialog receives the library list, the object name and the raw result text.
            // as_info stays empty.
            lw_2.LibraryList = is_LibraryList;
            lw_2.is_corpid = SYS.corpid;
            lw_2.DataWindowObject = ls_dwobject;
            lw_2.as_data = as_data;
            lw_2.as_info = as_info;

            lw_2.Width = 850;
            lw_2.Height = 520;
            lw_2.ShowDialog();
        }

        //--对返回数据的修改。
        public override string ModifyQueryResult(IForestConnection zg1, object obj)
        {
            string ls_result = string.Empty;
            List<g.xdic> json = null;

            // In 汇总 mode, stock figures from GetCurStockInfo for the supplier grouping are merged
            // into dw_temp by provider. dw_temp's data text then replaces the incoming result
            // before the base post-processing. Other modes pass the result through unchanged.
            if (as_type == "汇总")
            {
                json = GetCurStockInfo(jquery, "供应商");
                dw_temp.UpdateFromJson(json, "provider", "");
                ls_result = dw_temp.Describe("DataWindow.Data");
                obj = ls_result;
            }

            ls_result = base.ModifyQueryResult(zg1, obj);

            return ls_result;
        }
    }
}
