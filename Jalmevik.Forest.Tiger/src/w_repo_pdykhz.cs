/*
 * Hides the quick-search controls and adds a checkbox group. The checkbox state is kept in
 * as_type: it toggles the organ and depart columns, and ModifyQueryData sends it as the "type"
 * query value. Double-clicking a cell or header maps that column to an account resume value. The
 * handler then builds a WHERE filter from the last query values in jquery, runs dw_repo_commmx's
 * SQL with that filter, and shows the rows in a modal w_basic_showdetail. Toggling the checkbox
 * clears the rows, so the report must be queried again after a change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_pdykhz : w_basic_zgreport
    {
        /// <summary>
        /// Starts equal to the value the checked branch of chk1_CheckedChanged sets. The unchecked
        /// branch sets an empty string instead.
        /// </summary>
        public string as_type = "分门店显示";
        public w_repo_pdykhz()
        {

        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            this.txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;

            // Builds the group holding the 分门店显示 checkbox; its caption is replaced with 显示选项
            // further down.
            GroupBox chk = CreateHCheckBox("分门店显示", "",5,"",0,16);

            this.panel1.Controls.Add(chk);

            // Centres the group vertically in panel1: with a panel 50 high and a group 30 high,
            // the top lands at 10.
            chk.Location = new System.Drawing.Point(40, (panel1.Height - chk.Height) / 2);
            chk.Width += 20;
            chk.Text = "显示选项";
        }
        public override void ue_initializtion()
        {
            // Both values are set before base.ue_initializtion runs, so they are already in place
            // during the base setup.
            this.DSTable = "account";
            this.is_query_window = "dw_acc_bmjxc_query";

            base.ue_initializtion();

            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_pdykhz";

            label1.Visible = false;
            QuickBox.Visible = false;

            // With the quick-search label and box hidden, the report is moved near the top-left
            // corner and made 32 pixels taller.
            dw_report.Location = new System.Drawing.Point(5, 7);
            dw_report.Height = dw_report.Height + 32;
        }
        public override bool ModifyQueryData(g.xdic obj = null)
        {
            string ls_dw = string.Empty;
            bool lb_return = false;

            lb_return = base.ModifyQueryData(obj);

            if (obj == null) obj = new g.xdic();
            // Passes the current checkbox choice to the query under the key "type".
            obj["type"] = this.as_type;

            return true;
        }
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string cxlb = string.Empty;
            string ls_type = string.Empty;

            Sybase.DataWindow.ObjectAtPointer ob = dw_report.ObjectUnderMouse;
            string name = ob.Gob.Name;
            string err = string.Empty;

            string sql = string.Empty;
            string ls_style = string.Empty;
            string conn = string.Empty;
            string value = string.Empty;
            string ls_filter = string.Empty;

            int ll_row = 0;

            string ls_find = string.Empty;

            // Each guard returns silently in one of these cases: no report object, no rows, no
            // previous query, a click on the DataWindow background, or a click outside any row
            // (RowNumber 0).
            if (dw_report.DataWindowObject == string.Empty) return;
            if (!(dw_report.RowCount > 0)) return;

            if (jquery == null) return;
            if (name.ToUpper() == "DATAWINDOW") return;

            ll_row = dw_report.ObjectUnderMouse.RowNumber;
            if (!(ll_row > 0)) return;

            // For a text object such as a header, its displayed text replaces the object name.
            // Clicking the header 内部调入 and clicking the column sum_dr1 therefore reach the same
            // case.
            ls_style = dw_report.Describe(name + ".type");
            if (ls_style == "text")
                name = dw_report.Describe(name + ".text");

            // Maps the clicked column or header to the resume value stored on account rows. Any
            // name not listed leaves without opening details.
            switch (name)
            {
                case "本期购进":
                case "sum_gj1":
                case "sum_gj2":
                case "本期销售":
                case "sum_xs1":
                case "sum_xs2":
                    // These six names get an empty type, and the check after the switch turns that
                    // into a return, so they open no detail.
                    ls_type = "";
                    break;
                case "内部调入":
                case "sum_dr1":
                case "sum_dr2":
                    ls_type = "内部调入";
                    break;
                case "本期报溢":
                case "sum_by1":
                case "sum_by2":
                    ls_type = "报溢";
                    break;
                case "产成品":
                case "sum_ccp1":
                case "sum_ccp2":
                    ls_type = "产成品";
                    break;
                case "换货入库":
                case "sum_hhrk1":
                case "sum_hhrk2":
                    ls_type = "换货入库";
                    break;
                case "库存调高":
                case "sum_kcdg1":
                case "sum_kcdg2":
                    ls_type = "库存调高";
                    break;
                case "本期盘盈":
                case "sum_py1":
                case "sum_py2":
                    ls_type = "盘盈";
                    break;
                case "赠品入库":
                case "sum_zprk1":
                case "sum_zprk2":
                    ls_type = "赠品入库";
                    break;
                case "成本调整":
                case "sum_ccdz1":
                case "sum_ccdz2":
                    ls_type = "进货成本调整";
                    break;
                case "运费转入":
                case "sum_yfzr1":
                case "sum_yfzr2":
                    ls_type = "运费转入";
                    break;
                case "批发退货":
                case "sum_pfth1":
                case "sum_pfth2":
                    ls_type = "批发退货";
                    break;
                case "成本差异结转":
                case "sum_cbcy1":
                case "sum_cbcy2":
                    ls_type = "成本差异结转";
                    break;
                case "本期退货":
                case "sum_th1":
                case "sum_th2":
                    ls_type = "退货";
                    break;
                case "内部调出":
                case "sum_dc1":
                case "sum_dc2":
                    ls_type = "内部调出";
                    break;
                case "本期报损":
                case "sum_bs1":
                case "sum_bs2":
                    ls_type = "报损";
                    break;
                case "加工耗用":
                case "sum_jghy1":
                case "sum_jghy2":
                    ls_type = "加工耗用";
                    break;
                case "换货出库":
                case "sum_hhck1":
                case "sum_hhck2":
                    ls_type = "换货出库";
                    break;
                case "库存调低":
                case "sum_kcdd1":
                case "sum_kcdd2":
                    ls_type = "库存调低";
                    break;
                case "本期盈亏":
                case "sum_pk1":
                case "sum_pk2":
                    ls_type = "盘亏";
                    break;
                case "赠品出库":
                case "sum_zpck1":
                case "sum_zpck2":
                    ls_type = "赠品出库";
                    break;
                case "积分兑换":
                case "sum_jfdh1":
                case "sum_jfdh2":
                    ls_type = "赠品出库";
                    break;
                case "批发配送":
                case "sum_pfps1":
                case "sum_pfps2":
                    ls_type = "批发配送";
                    break;
                default:
                    return;
            }

            if (ls_type == string.Empty) return;

            try
            {
                u_infobox.setinfo("正在检索数据......");
                // The detail DataWindow is loaded first so that its is_sql holds the base SELECT
                // that the filter is added to.
                dw_4.LibraryList = this.is_LibraryList;
                dw_4.DataWindowObject = "dw_repo_commmx";
                sql = dw_4.is_sql;

                // Turns each non-empty query value into an AND clause. Single quotes are doubled,
                // so a'b becomes a''b and stays inside its SQL literal.
                foreach (KeyValuePair<string, object> item in jquery)
                {
                    if (item.Value == null) continue;
                    value = item.Value.ToString().Replace("'", "''");
                    if (value == string.Empty) continue;

                    switch (item.Key.ToLower())
                    {
                        // Both date bounds are inclusive and compare against account.busdate.
                        case "startdate":
                            ls_filter += string.Format(" and account.busdate>='{0}' ", value);
                            break;
                        case "enddate":
                            ls_filter += string.Format(" and account.busdate<='{0}' ", value);
                            break;
                        case "sort":
                            // The value matches as a prefix on the commodity column named by the
                            // key. For example, sort 01 gives commodity.sort like '01%'.
                            ls_filter += string.Format(" and commodity.{0} like '{1}%' ", item.Key, value);
                            break;

                        // Keys used by the form itself are skipped. Any other key made only of
                        // word characters becomes a prefix match on the account column of the same
                        // name.
                        default:
                            //account
                            if (!string.Equals(item.Key, "shop", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "operator", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "verifier", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "type", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "style", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "window", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "dwobject", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "op_code", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(item.Key, "op_name", StringComparison.OrdinalIgnoreCase) &&
                                System.Text.RegularExpressions.Regex.IsMatch(item.Key, @"^\w+$"))
                            {
                                ls_filter += string.Format(" and account.{0} like '{1}%' ", item.Key, value);
                            }
                            break;
                    }
                }

                // Missing dates fall back to a fixed early date and to today, but only for the
                // caption. The filter above adds no date clause for them.
                DateTime ld1 = jquery["startdate"] == null ? new DateTime(2000, 1, 1) : jquery.GetDateTime("startdate");
                DateTime ld2 = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");

                // The caption reads start -- end, then four spaces, then the type in brackets,
                // with both dates written as yyyy-MM-dd.
                ls_find = ld1.ToString("yyyy-MM-dd") + " -- " + ld2.ToString("yyyy-MM-dd") + "    (" + ls_type + ")";

                // Limits the rows to the chosen resume type and to the two listed jyfs values.
                ls_filter += string.Format(" and account.resume='{0}' and account.jyfs in ('经销','代销') ", ls_type);

                sql = base_function.gf_add_where(sql, ls_filter);

                // The result is handed unchanged to the detail window as as_data.
                value = zg.GetSQLResult(sql);

                // The window is opened modally, so the handler waits here until the detail window
                // closes.
                w_basic_showdetail i = new w_basic_showdetail();
                i.ParentWindow = this.WindowName;
                i.CorpName = this.CorpName;
                i.as_dateinfo = ls_find;
                i.LibraryList = this.is_LibraryList;
                i.DataWindowObject = "dw_repo_commmx";
                i.zg = zg;
                i.is_corpid = SYS.corpid;
                i.as_data = value;
                i.Width = 1020;
                i.Height = 520;
                i.ShowDialog();

            }
            finally
            {
                // Runs even if the query or the dialog throws, so the progress text is not left on
                // screen.
                u_infobox.setinfo("");
            }

        }
        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox ob;
            bool lb;

            // Any sender that is not a CheckBox is ignored.
            ob = sender as CheckBox;
            if (ob == null) return;
            lb = ob.Checked;

            // Redraw stays off across the Modify calls so the report repaints only once.
            dw_report.SetRedrawOff();

            switch (lb)
            {
                case false:
                    dw_report.Modify("organ.visible=0");
                    dw_report.Modify("depart.visible=0");

                    this.as_type = "";
                    break;
                default:
                    dw_report.Modify("organ.visible=1");
                    dw_report.Modify("depart.visible=1");
                    // The shown columns are placed at the fixed x positions 153 and 702.
                    dw_report.Modify("organ.x=153");
                    dw_report.Modify("depart.x=702");

                    this.as_type = "分门店显示";
                    break;
            }

            // Reset discards the rows retrieved with the previous layout and type, so a new query
            // is needed to fill the report.
            dw_report.Reset();
            dw_report.SetRedrawOn();
        }
    }
}
