using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;
using System.Linq;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Report window that can be grouped by store, department, supplier, category or commodity. The
    /// radio choice swaps the report layout. An optional comparison mode merges a second period
    /// into the same grid. Double-clicking a figure opens the account lines behind it.
    /// </summary>
    class w_repo_shopml : w_basic_zgreport
    {
        /// <summary>
        /// Grouping text last picked in radio_CheckedChanged (one of the five mode labels). It is
        /// written into the query under "style" and selects which filter key a double-click fills.
        /// It stays empty until a mode radio is checked.
        /// </summary>
        private string is_type = string.Empty;
        /// <summary>
        /// Holds "正常" or "对比统计" from the radio handler. Only "对比统计" changes behaviour: it makes
        /// GetQueryResultxxxxx fetch a second period and makes a double-click use the comparison
        /// dates.
        /// </summary>
        private string __cxfs = string.Empty;
        public w_repo_shopml()
            : base()
        {
        }

        #region 打开界面

        /// <summary>
        /// Hides the base input controls and puts a horizontal radio group with the five modes,
        /// "门店" preselected, into panel1.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;

            GroupBox grp = CreateHRedioBox("门店,部门,供应商,类别,商品", "门店", 15, "");
            panel1.Controls.Add(grp);
            // Placed after being added so both heights are known. It is centred vertically: a
            // panel 50 high and a group 30 high give y = 10.
            grp.Location = new Point(100, (panel1.Height - grp.Height) / 2);
            grp.Text = "查询方式";
        }

        #endregion

        /// <summary>
        /// These assignments come after the base call, so they replace any values the base set for
        /// the same members. The store-style layout is the starting layout.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();

            DSTable = "commodity";
            is_query_window = "dw_repo_shopml_query";
            dw_report.DataWindowObject = "dw_repo_shopml";
            DataWindowClearDate = "NO";
        }

        /// <summary>
        /// CheckedChanged fires for the radio being unchecked as well as for the one being checked,
        /// so only the checked sender is handled. The two texts below only record the statistics
        /// mode and leave the layout alone.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string cxfs = string.Empty;
            if (!(sender as RadioButton).Checked) return;
            cxfs = (sender as RadioButton).Text;

            if (cxfs == "正常" || cxfs == "对比统计")
            {
                __cxfs = cxfs;
                return;
            }


            // Redraw is suspended while the DataWindow object, style, child data and title change,
            // and it is switched back on at the end.
            dw_report.SetRedrawOff();

            // Only commodity mode gets the commodity layout and the commodity right-click menu.
            // Every other mode shares dw_repo_shopml. The purchase and sales drill-downs on
            // double-click work only in dw_repo_shopml_comm.
            switch (cxfs)
            {
                case "商品":
                    dw_report.DataWindowObject = "dw_repo_shopml_comm";
                    dw_report.RightMenu = "复制,查找,-,升序,降序,-,删除,导出,-,查看资料,显示库存,商品台帐,-,更多操作->自定义显示风格&设置列背景色&SQL高级检索&-&设置为我的显示风格&恢复系统默认风格";
                    break;
                default:
                    dw_report.DataWindowObject = "dw_repo_shopml";
                    dw_report.RightMenu = "复制,选择,查找,-,升序,降序,-,删除,导出,-,更多操作->自定义显示风格&设置列背景色&SQL高级检索&-&设置为我的显示风格&恢复系统默认风格";
                    break;
            }

            // Recorded after the layout is chosen. ModifyQueryData and dw_report_DoubleClick read
            // it later.
            is_type = cxfs;

            SetControlStyle(dw_report, "NO");

            DataWindowChildLoadInfo("local");
            // The mode label is prefixed to the title, so store mode shows "门店综合毛利分析".
            dw_report.Modify("t_title.text='" + cxfs + "综合毛利分析'");

            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Writes the current mode under "style" in the dictionary it is given, after the base
        /// processing, and always reports success. The double-click filter builder skips the
        /// "style" key.
        /// </summary>
        public override bool ModifyQueryData(xdic obj = null)
        {
            string ls_where = string.Empty;
            base.ModifyQueryData(obj);
            if (obj == null) obj = new xdic();

            obj["style"] = is_type;

            return true;
        }

        /// <summary>
        /// Runs up_repo_bmjxc for the current period and, in comparison mode, for a second period.
        /// Rows are tagged groupid "1" or "2", and placeholder rows are added so every item appears
        /// in both groups. The rows are then loaded into the report sorted by item, name and group.
        /// Returns false when qs is not an xdic or when any step throws.
        /// </summary>
        public bool GetQueryResultxxxxx(IForestConnection zg1, object qs, string as_curentid = "")
        {
            List<xdic> list_New = null;
            List<xdic> list_Hours = null;
            List<xdic> list_query = new List<xdic>();

            xdic dic_query = null;

            dic_query = qs as xdic;
            if (dic_query == null) return false;

            try
            {
                u_infobox.setinfo("正在连接服务器查询数据，请稍候......");


                try
                {
                    // Sets a detail colour expression whose condition 1<>1 is never true, so every
                    // row gets the same colour. The comparison branch later replaces it. A failed
                    // Modify is ignored.
                    dw_report.Modify("DataWindow.Detail.color='536870912~tif(1<>1,rgb(233,233,233),536870912)'");
                }
                catch
                {

                }

                // Falls back to the window's own zg connection when no connection is passed.
                if (zg1 == null) zg1 = zg;

                list_New = zg1.GetProcJson("up_repo_bmjxc", dic_query);            //本期

                if (__cxfs == "对比统计")
                {
                    // Works on a clone, so swapping in the comparison dates does not replace
                    // startdate and enddate of the current-period query.
                    xdic list_xdic = ForestJson.Clone(dic_query);
                    // Open-ended ranges get fixed bounds so the span below can always be computed.
                    if (list_xdic["startdate"] == null)
                        list_xdic["startdate"] = "2000-01-01";
                    if (list_xdic["enddate"] == null)
                        list_xdic["enddate"] = "2099-12-31";
                    //计算day
                    DateTime dt1 = list_xdic.GetDateTime("startdate");
                    DateTime dt2 = list_xdic.GetDateTime("enddate");
                    // ts.Days is the whole-day length of the current range, end minus start. It is
                    // used to build a missing end of the comparison range.
                    TimeSpan ts = dt2 - dt1;

                    // The comparison query runs only if at least one of db_start or db_end is
                    // given. Otherwise list_Hours stays null and the rest of the method works as
                    // in normal mode.
                    if (list_xdic["db_start"] != null || list_xdic["db_end"] != null)
                    {

                        if (list_xdic["db_start"] == null && list_xdic["db_end"] != null)
                        {
                            // Keeps the same span. With ts.Days = 30 and only db_end given,
                            // db_start becomes 30 days before db_end. If both are given they are
                            // used as entered, even if the lengths differ.
                            list_xdic["db_start"] = list_xdic.GetDateTime("db_end").AddDays(0 - ts.Days);
                        }
                        if (list_xdic["db_start"] != null && list_xdic["db_end"] == null)
                        {
                            list_xdic["db_end"] = list_xdic.GetDateTime("db_start").AddDays(ts.Days);
                        }

                        list_xdic["startdate"] = list_xdic["db_start"];
                        list_xdic["enddate"] = list_xdic["db_end"];


                        // Written back so the placeholder rows built for the current list below
                        // can read the comparison start from dic_query.
                        dic_query["db_start"] = list_xdic["startdate"];
                        dic_query["db_end"] = list_xdic["enddate"];

                        list_Hours = zg1.GetProcJson("up_repo_bmjxc", list_xdic);     //较上期

                        // Each comparison row gets groupid "2" and the comparison start as
                        // busdate. An item missing from the current result gets a group-1
                        // placeholder that holds only busdate, groupid and item.
                        foreach (xdic dic in list_Hours)
                        {
                            dic["busdate"] = list_xdic.GetDateTime("startdate");
                            dic["groupid"] = "2";

                            string ls_code = dic.GetString("item");
                            if (!list_New.Exists((row) => row.GetString("item") == ls_code))
                            {
                                xdic dic2 = new xdic();
                                dic2["busdate"] = dic_query["startdate"];
                                dic2["groupid"] = "1";
                                dic2["item"] = ls_code;
                                list_query.Add(dic2);
                            }
                        }

                        try
                        {
                            // In comparison mode, even-numbered rows are shaded.
                            dw_report.Modify("DataWindow.Detail.color='536870912~tif(mod(getrow(),2)=0,rgb(233,233,233),536870912)'");
                        }
                        catch
                        {

                        }
                    }
                }

                // Tags current rows with groupid "1". Example: current items A and B, comparison
                // items B and C. This loop adds a group-2 placeholder for A, the loop above added
                // a group-1 placeholder for C, and after sorting the grid shows A1, A2, B1, B2,
                // C1, C2.
                foreach (xdic dic in list_New)
                {
                    dic["busdate"] = dic_query.GetDateTime("startdate");
                    dic["groupid"] = "1";

                    if (list_Hours != null)
                    {
                        string ls_code = dic.GetString("item");
                        if (!list_Hours.Exists((row) => row.GetString("item") == ls_code))
                        {
                            xdic dic1 = new xdic();
                            dic1["busdate"] = dic_query["db_start"];
                            dic1["groupid"] = "2";
                            dic1["item"] = ls_code;
                            list_query.Add(dic1);
                        }
                    }
                }

                if (list_Hours != null)
                    list_New.AddRange(list_Hours);

                // Placeholders are appended last because the sort below interleaves the groups
                // anyway.
                list_New.AddRange(list_query);


                // Called before the import so any change it makes to the list reaches the grid.
                ModifyQueryResult(zg1, list_New);

                dw_report.SetRedrawOff();
                dw_report.Reset();

                dw_report.ImportJson(list_New);

                dw_report.SetSort("item A,name A,groupid A");
                dw_report.Sort();

                // Clears the modification flags, so the imported rows are not treated as pending
                // edits.
                dw_report.ResetUpdateStatus();
                dw_report.SetRedrawOn();

                ue_retrieveend(zg1, as_curentid, "NO");

                SetReportTotalInfo();
            }
            catch (Exception ex)
            {
                // Shows the connection's error text when it has one and the exception message
                // otherwise.
                MsgBox.ShowError("数据查询失败:" + (zg1.ErrorMessage == string.Empty ? ex.Message : zg1.ErrorMessage));
                return false;
            }
            finally
            {
                // Clears the status line on both the success path and the error path.
                u_infobox.setinfo("");
            }

            return true;
        }

        /// <summary>
        /// Opens a modal detail of account lines for the clicked cell or header. The grouping key
        /// of the row and the figure's transaction kind become SQL filters on account.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string ls_colname = string.Empty;
            string ls_resume = string.Empty;

            ObjectAtPointer opt = dw_report.ObjectUnderMouse;
            string ls_match = opt.Gob.Name;

            string ls_data = string.Empty;
            string ls_code = string.Empty;
            string ls_title = string.Empty;
            string ls_sql = string.Empty;
            string ls_wherevalue = string.Empty;

            string ls_where = string.Empty;
            string ls_window = "dw_repo_commmx";

            if (dw_report.DataWindowObject == string.Empty) return;
            if (dw_report.RowCount <= 0) return;

            if (jquery == null) return;

            // A click on empty DataWindow space falls back to the current object. If that is still
            // the DataWindow, nothing happens.
            if (ls_match.ToUpper() == "DATAWINDOW") ls_match = dw_report.CurrentObject;
            if (ls_match.ToUpper() == "DATAWINDOW" || ls_match == string.Empty) return;

            // ls_colname receives the object's type, not a column name. Text objects are replaced
            // by their caption, so a header such as "本期销售" reaches the same case labels as the
            // column names.
            ls_colname = dw_report.Describe(ls_match + ".type");
            if (ls_colname == "text") ls_match = dw_report.Describe(ls_match + ".text");

            xdic dic_query;


            // A clone, so the filters added below do not change the stored query.
            dic_query = ForestJson.Clone(jquery);
            if (dw_report.il_CurrentRow <= 0
                  || dw_report.il_CurrentRow > dw_report.RowCount) return;

            // The first four modes read the row's "provider" column into a mode-specific key, and
            // commodity mode reads "code". A null value becomes an empty string, which the where
            // builder skips, so that filter is dropped.
            switch (is_type)
            {
                case "门店":

                    dic_query["organ"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");

                    break;
                case "部门":

                    dic_query["depart"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");

                    break;
                case "供应商":

                    dic_query["provider"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");

                    break;
                case "类别":

                    dic_query["sort"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");

                    break;
                case "商品":

                    dic_query["code"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "code") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "code");

                    break;
                default:
                    break;
            }


            // In comparison mode the detail covers the comparison period. If only one of db_start
            // or db_end exists, the other bound becomes null and is skipped later.
            if (__cxfs == "对比统计" && (dic_query["db_start"] != null || dic_query["db_end"] != null))
            {
                dic_query["startdate"] = dic_query["db_start"];
                dic_query["enddate"] = dic_query["db_end"];
            }

            // Maps the clicked column or caption to the account.resume value or values to filter
            // on. Any name not listed does nothing. A quoted comma list means several kinds; a
            // bare word means one kind.
            switch (ls_match)
            {
                case "date_8":

                    ls_resume = "'库存调高','库存调低','报溢','报损','盘盈','盘亏','成本差异结转'";
                    break;

                case "本期购进":
                case "sum_gj":
                case "sum_gj1":
                case "sum_gj2":
                    // Purchase details are available only in the commodity layout.
                    if (dw_report.DataWindowObject != "dw_repo_shopml_comm") return;

                    ls_resume = "'进货','成本转入'";
                    break;

                case "code":

                case "本期销售":
                case "sum_xs1":
                case "sum_xs2":
                    if (dw_report.DataWindowObject != "dw_repo_shopml_comm") return;
                    if (!dw_report.DataWindowColumnExists("code")) return;

                    ls_code = dw_report.IsItemNull(dw_report.il_CurrentRow, "code") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "code");
                    if (ls_code == string.Empty) return;

                    // Single quotes in the code are doubled so the value stays inside the SQL
                    // literal.
                    ls_sql = string.Format("select id from commodity_chi where code='{0}'", ls_code.Replace("'", "''"));

                    List<xdic> commList = this.zg.GetSQLJSon(ls_sql) as List<xdic>;
                    // The clicked code is added to its child ids. Child ids 101 and 102 for code C
                    // give "101,102,C", which the code case below turns into an IN list.
                    commList.Add(new g.xdic("id", ls_code));

                    dic_query["code"] = string.Join(",", commList.Select((row) => row.GetString("id")));

                    ls_resume = "'销售','销售退货'";
                    // Sales figures open the sales summary object instead of dw_repo_commmx.
                    ls_window = "dw_repo_salehz";
                    break;
                case "内部调入":
                case "sum_dr":
                case "sum_dr1":
                case "sum_dr2":

                    ls_resume = "内部调入";
                    break;

                case "本期报溢":
                case "sum_by1":
                case "sum_by2":

                    ls_resume = "报溢";
                    break;

                case "产成品":
                case "sum_ccp1":
                case "sum_ccp2":

                    ls_resume = "产成品";
                    break;

                case "换货入库":
                case "sum_hhrk1":
                case "sum_hhrk2":

                    ls_resume = "换货入库";
                    break;

                case "库存调高":
                case "sum_kcdg1":
                case "sum_kcdg2":

                    ls_resume = "库存调高";
                    break;

                case "本期盘盈":
                case "sum_py1":
                case "sum_py2":

                    ls_resume = "盘盈";
                    break;

                case "赠品入库":
                case "sum_zprk1":
                case "sum_zprk2":

                    ls_resume = "赠品入库";
                    break;

                case "成本调整":

                case "sum_cbdz":
                case "sum_ccdz1":
                case "sum_ccdz2":

                    ls_resume = "进货成本调整";
                    break;

                case "运费转入":
                case "sum_yfzr1":
                case "sum_yfzr2":

                    ls_resume = "运费转入";
                    break;

                case "批发退货":
                case "sum_pfth1":
                case "sum_pfth2":

                    ls_resume = "批发退货";
                    break;

                case "成本差异结转":
                case "sum_cbcy1":
                case "sum_cbcy2":

                    ls_resume = "成本差异结转";
                    break;

                case "本期退货":
                case "sum_th":
                case "sum_th1":
                case "sum_th2":

                    ls_resume = "退货";
                    break;

                case "内部调出":
                case "sum_dc":
                case "sum_dc1":
                case "sum_dc2":

                    ls_resume = "内部调出";
                    break;

                case "本期报损":
                case "sum_bs1":
                case "sum_bs2":

                    ls_resume = "报损";
                    break;

                case "加工耗用":
                case "sum_jghy1":
                case "sum_jghy2":

                    ls_resume = "加工耗用";
                    break;

                case "换货出库":
                case "sum_hhck1":
                case "sum_hhck2":

                    ls_resume = "换货出库";
                    break;

                case "库存调低":
                case "sum_kcdd1":
                case "sum_kcdd2":

                    ls_resume = "库存调低";
                    break;

                case "本期盈亏":
                case "sum_pk1":
                case "sum_pk2":

                    ls_resume = "盘亏";
                    break;

                case "赠品出库":
                case "sum_zpck1":
                case "sum_zpck2":

                    ls_resume = "赠品出库";
                    break;

                case "积分兑换":
                case "sum_jfdh1":
                case "sum_jfdh2":

                    ls_resume = "积分兑换";
                    break;

                case "批发配送":
                case "sum_pfps1":
                case "sum_pfps2":

                    ls_resume = "批发配送";
                    break;

                default:
                    return;
            }

            if (ls_resume == string.Empty)
                return;
            try
            {
                u_infobox.setinfo("正在检索数据......");

                // dw_4 is loaded with the target object so that is_sql gives that object's base
                // SELECT.
                dw_4.LibraryList = is_LibraryList;
                dw_4.DataWindowObject = ls_window;

                // A click on the code column in commodity mode uses a fixed aggregate query
                // grouped by account.code instead of dw_4's SQL.
                if (is_type == "商品" && ls_match.ToString() == "code")
                    ls_sql = "SELECT ACCOUNT.CORPID,ACCOUNT.DEPART,ACCOUNT.BILLID,ACCOUNT.CODE,(CASE WHEN IFNULL(ACCOUNT.BARCODE,'')= '' THEN COMMODITY.MAIN_BARCODE ELSE ACCOUNT.BARCODE END) as BARCODE," +
                "concat(COMMODITY.NAME, (CASE WHEN COMMODITY.SPEC IS NULL THEN '' ELSE COMMODITY.SPEC END))	AS NAME_SPEC,    COMMODITY.UNIT,COMMODITY.MARK,sum(ACCOUNT.AMOUNT) as AMOUNT,sum(ACCOUNT.SUM_COST) as sum_cost," +
                "sum(round(account.sum_cost / (1.00 + account.tax * 0.01), 2)) as ws_cost,sum(ACCOUNT.SUM_PRICE) AS SUM_PRICE,    sum(ACCOUNT.SUM_DISC) AS SUM_DISC,sum(account.ICDISC) as ICDISC,'' AS ACCEPTID," +
                "concat('[', rtrim(ACCOUNT.PROVIDER), ']', provider.name) AS PROVIDER1,    '' as remark,commodity.price,commodity.season,account.cost_statu,account.price_statu,account.busdate,account.resume,account.state,commodity.sort,(select keepday from billdata_chi bc where bc.CODE = account.CODE and bc.id = ACCOUNT.acceptid) as keepday,(select makedate from billdata_chi bc where bc.CODE = account.CODE and bc.id = ACCOUNT.acceptid) as makedate " +
                "FROM ACCOUNT, COMMODITY, provider WHERE ACCOUNT.CORPID = COMMODITY.CORPID    AND COMMODITY.CODE = ACCOUNT.CODE    AND ACCOUNT.CORPID = PROVIDER.CORPID    and account.provider = provider.code group by account.code order by account.code";
                else
                    ls_sql = dw_4.is_sql;

                // Builds the where text. Null or empty values are skipped. Dates bound
                // account.busdate. sort matches a commodity prefix. The listed control keys are
                // ignored. code becomes a list. Any other key becomes a prefix match on the
                // account column of that name.
                foreach (KeyValuePair<string, object> kv in dic_query)
                {
                    if (kv.Value == null) continue;
                    ls_wherevalue = kv.Value.ToString().Replace("'", "''");
                    if (ls_wherevalue == string.Empty) continue;
                    switch (kv.Key.ToLower())
                    {
                        case "startdate":
                            ls_where += string.Format(" and account.busdate>='{0}' ", ls_wherevalue);
                            break;
                        case "enddate":
                            ls_where += string.Format(" and account.busdate<='{0}' ", ls_wherevalue);
                            break;
                        case "sort":
                            ls_where += string.Format(" and commodity.{0} like '{1}%' ", kv.Key, ls_wherevalue);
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
                        case "sortlen":
                            break;
                        case "code":
                            // "A,B" becomes "'A','B'".
                            string barcode = "'" + string.Join("','", ls_wherevalue.Split(',')) + "'";
                            // Code, client and barcode are each tested for equality only when
                            // ls_colname equals "商品". Otherwise account.code is matched against
                            // the IN list.
                            if (ls_colname == "商品" && ls_match.ToString() == "code")
                                ls_where += string.Format("and (account.code={0} or account.client={0} or account.barcode={0}) ", barcode);
                            else
                                ls_where += string.Format("and account.code in ({1}) ", kv.Key, barcode);
                            break;

                        default:
                            ls_where += string.Format(" and account.{0} like '{1}%' ", kv.Key, ls_wherevalue);
                            break;
                    }
                }

                // An unquoted list is used for the title here. The quoted form used in the SQL is
                // set just below.
                if (is_type == "商品" && ls_match.ToString() == "code")
                    ls_resume = "销售,销售退货";


                // The title dates come from the stored query, not the comparison dates swapped in
                // above. The start defaults to 2000-01-01 and the end to today.
                DateTime dt1 = jquery["startdate"] == null ? new DateTime(2000, 1, 1) : jquery.GetDateTime("startdate");
                DateTime dt2 = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");

                ls_title = dt1.ToString("yyyy-MM-dd") + " -- " + dt2.ToString("yyyy-MM-dd") + "(" + ls_resume.Replace("'", "") + ")";

                if (is_type == "商品" && ls_match.ToString() == "code")
                    ls_resume = "'销售','销售退货'";

                // A comma after the first character means a list. "'进货','成本转入'" goes into IN (…),
                // while "报溢" is compared with =. Both forms also restrict jyfs to the two listed
                // values.
                if (ls_resume.IndexOf(",") > 0)
                {
                    ls_where += string.Format(" and account.resume in ({0})  and account.jyfs in ('经销','代销') ", ls_resume);
                }
                else
                {
                    ls_where += string.Format(" and account.resume='{0}'  and account.jyfs in ('经销','代销') ", ls_resume);
                }

                // gf_add_where merges the accumulated conditions into the chosen base SQL.
                ls_sql = base_function.gf_add_where(ls_sql, ls_where);

                // The raw result string is passed to the detail window as as_data. ShowDialog
                // blocks until it closes, and then the finally block clears the status line.
                ls_data = this.zg.GetSQLResult(ls_sql);

                w_basic_showdetail w = new w_basic_showdetail();
                w.ParentWindow = this.WindowName;
                w.CorpName = this.CorpName;
                w.as_dateinfo = ls_title;
                w.LibraryList = is_LibraryList;
                w.DataWindowObject = ls_window;

                w.zg = this.zg;
                w.is_corpid = SYS.corpid;
                w.as_data = ls_data;
                w.Width = 1020;
                w.Height = 520;
                w.ShowDialog();
            }
            finally
            {
                u_infobox.setinfo("");
            }
        }
    }
}
