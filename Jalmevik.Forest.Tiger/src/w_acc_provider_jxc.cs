/*
 * Supplier stock-movement report with two layouts chosen by radio buttons and a double-click
 * drill-down into account detail. Double-clicking a total or its header label maps that column to
 * one or more account.resume values. The saved query parameters in jquery become extra where
 * conditions, and the clicked row's provider is added. The detail query then runs and its result
 * is shown in a modal w_basic_showdetail window. After each retrieval the title is rebuilt from
 * the query's style field and the grid is set read-only.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web.Security;

namespace Jalmevik.Forest.Tiger
{
    class w_acc_provider_jxc : w_basic_zgreport
    {
        public w_acc_provider_jxc()
        {
        }

        public override  void SetFormLayout()
        {
            base.SetFormLayout();
            // The text input, the quick box and its label are hidden, so the radio group sits at a
            // fixed x of 50 instead of after QuickBox.
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;
            GroupBox cb = CreateHRedioBox("标准,格式二", "标准", 10, "");
            panel1.Controls.Add(cb);
            cb.Location = new System.Drawing.Point(50, (panel1.Height - cb.Height) / 2);
            cb.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            // These assignments follow the base initialization, so they override whatever it set
            // for the table, query window and report object.
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_acc_provider_jxc_query";
            dw_report.DataWindowObject = "dw_acc_shopjxc";
            DataWindowClearDate = "NO";
            dw_report.Modify("t_title.text='厂商进销存统计'");
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string sqltext = string.Empty;
            // CheckedChanged fires both for the button being cleared and for the one being set;
            // acting only on the checked one swaps the layout once per switch.
            if (!  ( ( RadioButton ) sender ).Checked) return;
            dw_report.SetRedrawOff();
            sqltext = ((RadioButton)sender).Text;
            
            // Any other button text leaves the current DataWindow object in place but still
            // restyles it and reloads its children.
            switch (sqltext)
            {
                case "标准":
                    dw_report.DataWindowObject = "dw_acc_shopjxc";
                    break;
                case "格式二":
                    dw_report.DataWindowObject = "dw_acc_shopjxc_xl";
                    break;
            }
            // Styling passes NO for redraw because redraw stays off until the swap finishes below.
            SetControlStyle(dw_report, "NO");
            DataWindowChildLoadInfo("local");
            
            dw_report.SetRedrawOn();
        }

        public override void dw_report_DoubleClick(object sender,EventArgs e)
        {
            string ObjectType = string.Empty;
            string stylename = string.Empty;

            Sybase.DataWindow.ObjectAtPointer objectAt = dw_report.ObjectUnderMouse;
            string objectname = objectAt.Gob.Name;

            string chartname = string.Empty;
            string er=string.Empty;
            string filtsql=string.Empty;
            string ls_where=string.Empty;
            string provider=string.Empty;
            
            
            // There is nothing to drill into without a report object, rows, or saved query
            // parameters.
            if (dw_report.DataWindowObject == string.Empty) return;

            if (dw_report.RowCount <= 0) return;

            if (jquery == null) return;

            // A click on the bare DataWindow in the detail band is resolved to the column that
            // currently has focus.
            if (objectname.ToUpper() == "DATAWINDOW" && objectAt.Band.Type == BandType.Detail) objectname = dw_report.CurrentObject;

            ObjectType = dw_report.Describe(objectname + ".type");

            // For a text object, its displayed caption becomes the key, which is why the switch
            // below lists header captions such as 本期购进 next to column names.
            if (ObjectType == "text"){
                objectname = dw_report.Describe(objectname + ".text");
            }

            // The second layout keeps the supplier in the provider column and the standard one
            // keeps it in item; an empty value cancels the drill-down.
            if (dw_report.DataWindowObject == "dw_acc_shopjxc_xl")
            {
                provider = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");
                if (provider == string.Empty) return;
            }
            else
            {
                provider = dw_report.IsItemNull(dw_report.il_CurrentRow, "item") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "item");
                if (provider == string.Empty) return;
            }

            // Maps the clicked object to the resume value used to filter account rows; date_2 and
            // date_1 give ready-quoted lists, for example date_1 yields '盘盈','盘亏'.
            switch (objectname)
            {
                case "date_2":
                    stylename = "'报溢','产成品','换货入库','库存调高','赠品入库','运费转入','批发退货','成本差异结转','报损','加工耗用','换货出库','库存调低','赠品出库','积分兑换','批发配送'";
                    break;
                case "date_1":
                    stylename = "'盘盈','盘亏'";
                    break;
                // Purchase and sales totals leave stylename empty, so they reach the return below
                // and open nothing.
                case "本期购进":
                case "sum_gj":
                case "sum_gj1":
                case "sum_gj2":
                case "本期销售":
                case "sum_xs1":
                case "sum_xs2":
                    break;
                case "内部调入":
                case "sum_dr":
                case "sum_dr1":
                case "sum_dr2":
                    stylename = "内部调入";
                    break;
                case "本期报溢":
                case "sum_by1":
                case "sum_by2":
                    stylename = "报溢";
                    break;
                case "产成品":
                case "sum_ccp1":
                case "sum_ccp2":
                    stylename = "产成品";
                    break;
                case "换货入库":
                case "sum_hhrk1":
                case "sum_hhrk2":
                    stylename = "换货入库";
                    break;
                case "库存调高":
                case "sum_kcdg1":
                case "sum_kcdg2":
                    stylename = "库存调高";
                    break;
                case "本期盘盈":
                case "sum_py1":
                case "sum_py2":
                    stylename = "盘盈";
                    break;
                case "赠品入库":
                case "sum_zprk1":
                case "sum_zprk2":
                    stylename = "赠品入库";
                    break;
                case "成本调整":
                case "sum_cbdz":
                case "sum_ccdz1":
                case "sum_ccdz2":
                    stylename = "进货成本调整";
                    break;
                case "运费转入":
                case "sum_yfzr1":
                case "sum_yfzr2":
                    stylename = "运费转入";
                    break;
                case "批发退货":
                case "sum_pfth1":
                case "sum_pfth2":
                    stylename = "批发退货";
                    break;
                case "成本差异结转":
                case "sum_cbcy1":
                case "sum_cbcy2":
                    stylename = "成本差异结转";
                    break;
                case "本期退货":
                case "sum_th":
                case "sum_th1":
                case "sum_th2":
                    stylename = "退货";
                    break;
                case "内部调出":
                case "sum_dc":
                case "sum_dc1":
                case "sum_dc2":
                    stylename = "内部调出";
                    break;
                case "本期报损":
                case "sum_bs1":
                case "sum_bs2":
                    stylename = "报损";
                    break;
                case "加工耗用":
                case "sum_jghy1":
                case "sum_jghy2":
                    stylename = "加工耗用";
                    break;
                case "换货出库":
                case "sum_hhck1":
                case "sum_hhck2":
                    stylename = "换货出库";
                    break;
                case "库存调低":
                case "sum_kcdd1":
                case "sum_kcdd2":
                    stylename = "库存调低";
                    break;
                case "本期盈亏":
                case "sum_pk1":
                case "sum_pk2":
                    stylename = "盘亏";
                    break;
                case "赠品出库":
                case "sum_zpck1":
                case "sum_zpck2":
                    stylename = "赠品出库";
                    break;
                case "积分兑换":
                case "sum_jfdh1":
                case "sum_jfdh2":
                    // 积分兑换 filters on its own resume value, so its total opens only its own
                    // detail rows.
                    stylename = "积分兑换";
                    break;
                case "批发配送":
                case "sum_pfps1":
                case "sum_pfps2":
                    stylename = "批发配送";
                    break;
                // Objects not listed here open nothing.
                default:
                    return;
            }

            if (stylename == string.Empty) return;

            try
            {
                u_infobox.setinfo("正在检索数据......");

                // dw_4 is bound only to read the SQL of dw_repo_commmx, which becomes the base of
                // the detail query.
                dw_4.LibraryList = is_LibraryList;
                dw_4.DataWindowObject = "dw_repo_commmx";

                string ls_sql1 = dw_4.is_sql;

                 // Each non-null, non-empty parameter has its single quotes doubled before it is
                 // inserted into the SQL text.
                 foreach (KeyValuePair<string, object> p in jquery)
                    {
                        if (p.Value == null) continue;

                        filtsql = p.Value.ToString().Replace("'", "''");

                        if (filtsql == string.Empty) continue;

                        switch (p.Key.ToLower())
                        {
                            // Both date bounds are inclusive on account.busdate.
                            case "startdate":
                                ls_where += string.Format(" and account.busdate>='{0}' ", filtsql);
                                break;
                            case "enddate":
                                ls_where += string.Format(" and account.busdate<='{0}' ", filtsql);
                                break;
                            case "sort":
                                // sort matches commodity.sort by prefix; a value of 01 adds and
                                // commodity.sort like '01%'.
                                ls_where += string.Format(" and commodity.{0} like '{1}%' ", p.Key, filtsql);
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
                            // These keys add no condition to the detail query.
                            case "sortlen":
                                break;
                            default:
                                // Any other key is used as an account column name and matched by
                                // prefix, so a parameter whose name is not an account column ends
                                // up in the SQL as is.
                                ls_where += string.Format(" and account.{0} like '{1}%' ", p.Key, filtsql);
                                break;
                        }



                    }

                // Missing bounds fall back to 2000-01-01 and today; these values only feed the
                // caption er, not the where clause.
                DateTime ld_startdate = (jquery["startdate"] == null ? new DateTime(2000, 1, 1) : jquery.GetDateTime("startdate"));
                DateTime ld_enddate = (jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate"));

             

                    // The caption joins both dates in yyyy-MM-dd form with the resume names,
                    // quotes stripped, so a date_1 click ends in (盘盈,盘亏).
                    er = ld_startdate.ToString("yyyy-MM-dd")+ " -- "+ld_enddate.ToString("yyyy-MM-dd")+ "    (" + stylename.Replace("'", "") + ")";

                    // A comma beyond the first character means a pre-quoted list, which goes into
                    // IN; a single name is quoted here. Both forms are limited to 经销 and 代销 rows.
                    if (stylename.IndexOf(",") > 0)
                    {
                        ls_where += string.Format(" and account.resume in ({0})  and account.jyfs in ('经销','代销') ", stylename);
                    }
                    else
                    {
                        ls_where += string.Format(" and account.resume='{0}'  and account.jyfs in ('经销','代销') ", stylename);
                    }

                    // The clicked row's provider, with quotes doubled, narrows the detail to that
                    // supplier.
                    ls_where += " and account.provider='"+ provider.Replace("'", "''") +"' ";

                    ls_sql1 = base_function.gf_add_where(ls_sql1, ls_where);

             

                // The string returned by GetSQLResult is handed to the detail window as its data
                // through as_data.
                chartname = zg.GetSQLResult(ls_sql1);
       
                w_basic_showdetail lw = new w_basic_showdetail();

                lw.ParentWindow = WindowName;
                lw.CorpName = CorpName;
                
                lw.as_dateinfo = er;
                lw.LibraryList = is_LibraryList;
                lw.DataWindowObject = "dw_repo_commmx";
                lw.zg = zg;
                lw.is_corpid = SYS.corpid;
                lw.as_data = chartname;
                lw.Width = 1020;
                lw.Height = 520;
                lw.ShowDialog();

            }
            finally
            {
                // The progress message is cleared even if the query or the dialog throws.
                u_infobox.setinfo("");
            }
        }
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            string ls_querystyle = string.Empty;
            string ls_find = string.Empty;

            // The base is always called with YES for redraw, whatever the caller passed; a failed
            // base retrieval stops here with false.
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;

            // Without a library or report object there is no title to set, and the retrieval still
            // counts as successful.
            if (dw_report.LibraryList == string.Empty || dw_report.DataWindowObject == string.Empty) return true;

            try
            {
                dw_report.SetRedrawOff();
                dw_query.Reset();
                // dw_query is reloaded from jquery so the title reflects the parameters of the
                // query just run; a null style falls back to 供应商.
                dw_query.ImportJson(jquery);
                ls_querystyle = dw_query.IsItemNull(1, "style") ? "供应商" : dw_query.GetItemString(1, "style");
                dw_report.Modify("t_title.text='" + ls_querystyle + "进销存统计'");
            }
            catch (Exception e)
            {
                // Errors while setting the title are kept in Errmsg and do not fail the retrieval.
                Errmsg = e.Message;
            }
            finally
            {
                // Whatever happened, the report ends read-only with redraw restored.
                dw_report.Modify("datawindow.Readonly='yes'");
                dw_report.SetRedrawOn();
            }
            
            return true;
        }

    }
}
