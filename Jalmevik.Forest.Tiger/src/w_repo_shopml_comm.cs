/*
 * Builds a gross-margin report with two layouts, "商品" and "格式二", chosen by a radio group.
 * radio_CheckedChanged swaps the DataWindow object and stores the option text in is_type.
 * ModifyQueryData forwards is_type as "style", and the double-click drill-down uses it to pick the
 * query key for the clicked row's provider value. Double-clicking a movement column maps it to
 * account.resume bill types, and a WHERE clause built from a copy of jquery is added to dw_4's
 * SQL. The results open in a detail window, and a check box switches between hiding columns and
 * re-importing rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_shopml_comm : w_basic_zgreport
    {
        /// <summary>
        /// Empty until the first radio event, since only radio_CheckedChanged assigns it.
        /// </summary>
        string is_type = string.Empty;

        public w_repo_shopml_comm()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;

            GroupBox rb = CreateHRedioBox("商品,格式二", "商品", 15, "");
            panel1.Controls.Add(rb);

            rb.Location = new System.Drawing.Point(50, (panel1.Height - rb.Height) / 2);
            rb.Text = "查询方式";

            // The check box group sits 10 pixels right of the radio group and is centred
            // vertically in panel1.
            GroupBox rb1 = CreateHCheckBox("过滤无销售商品", "过滤无销售商品", 5, "", 0, 16);
            panel1.Controls.Add(rb1);
            rb1.Location = new System.Drawing.Point(rb.Right + 10, (panel1.Height - rb1.Height) / 2);
            rb1.Text = "过滤";

        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            is_query_window = "dw_repo_shopml_query";

            dw_report.DataWindowObject = "dw_repo_shopml_comm";
            // Assigned after the base initialization, so this value replaces any the base set.
            this.DataWindowClearDate = "NO";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string as_value = string.Empty;

            if (!((RadioButton)sender).Checked) return;
            dw_report.SetRedrawOff();

            // The option text itself, not the Tag, selects the layout and becomes is_type.
            as_value = ((RadioButton)sender).Text;

            switch (as_value)
            {
                case "商品":
                    // "商品" selects dw_repo_shopml_comm; every other option, here "格式二", selects
                    // dw_repo_shopml.
                    dw_report.DataWindowObject = "dw_repo_shopml_comm";
                    break;
                default:
                    dw_report.DataWindowObject = "dw_repo_shopml";
                     break;
            }

            is_type = as_value;
            // Style and child data are applied again because assigning DataWindowObject replaced
            // the previous object's definition.
            SetControlStyle(dw_report, "NO");
            DataWindowChildLoadInfo("local");

            // The title is built from the option text, so "商品" gives "商品综合毛利分析".
            dw_report.Modify("t_title.text='" + as_value + "综合毛利分析'");
            dw_report.SetRedrawOn();


        } 

        public override bool ModifyQueryData(g.xdic obj=null)
        {
            string ls_warehouse = string.Empty;

            base.ModifyQueryData(obj);

            if (obj == null) obj = new g.xdic();
            // Adds the layout under "style"; the drill-down below skips a "style" key, so it never
            // becomes a SQL condition.
            obj["style"] = is_type;

            return true;
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string errmsg = string.Empty;
            string ls_column_name = string.Empty;
            string ls_column_type = string.Empty;
            ObjectAtPointer op;
            string result = string.Empty;
            string dateinfo = string.Empty;

            string ls_value = string.Empty;
            string ls_where = string.Empty;;
            string bill = string.Empty;


            op = dw_report.ObjectUnderMouse;
            ls_column_name = op.Gob.Name;

            // The drill-down needs a loaded object, at least one row, and a previous query in
            // jquery.
            if (dw_report.DataWindowObject == string.Empty) return;
            if (dw_report.RowCount <= 0) return;
            if (jquery == null) return;

            // When the pointer reports the DataWindow itself rather than an object, the current
            // object is used instead. If that also fails to resolve, the handler stops.
            if (ls_column_name.ToUpper() == "DATAWINDOW") ls_column_name = dw_report.CurrentObject;
            if (ls_column_name.ToUpper()=="DATAWINDOW" || ls_column_name == string.Empty) return;


            // Header text objects are replaced by their displayed caption. That is why the switch
            // below lists both captions such as "本期购进" and column names such as "sum_gj1".
            ls_column_type = dw_report.Describe(ls_column_name + ".type");
            if (ls_column_type == "text") ls_column_name = dw_report.Describe(ls_column_name + ".text");

            // Works on a copy so the drill-down keys do not change jquery, which the report's own
            // query uses.
            g.xdic drillquery = ForestJson.Clone(this.jquery);
            //如果单击的是表头，就跳过
            if (!(dw_report.il_CurrentRow > 0 && dw_report.il_CurrentRow <= dw_report.RowCount)) return;

            // Each case reads the "provider" column of the current row under a different key. Of
            // this form's options only "商品" matches, writing it to "code"; "格式二" adds no key.
            switch (this.is_type)
            {
                case "门店":
                    drillquery["organ"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? 
                        string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");
                    break;
                case "部门":
                    drillquery["depart"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? 
                        string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");
                    break;
                case "供应商":
                    drillquery["provider"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? 
                        string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");
                    break;
                case "类别":
                    drillquery["sort"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? 
                        string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");
                    break;
                case "商品":
                    drillquery["code"] = dw_report.IsItemNull(dw_report.il_CurrentRow, "provider") ? 
                        string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "provider");
                    break;
            }


            // Maps the clicked name to account.resume values. Names not listed return at default.
            // Purchase and sales names ("本期购进", "sum_gj…", "本期销售", "sum_xs…") leave bill empty and
            // return at the check below.
            switch (ls_column_name)
            {
                case "date_8":
                    // The only multi-value case: a comma list of quoted names, later used with IN
                    // instead of '='.
                    bill = "'库存调高','库存调低','报溢','报损','盘盈','盘亏','成本差异结转'";
                    break;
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
                    bill = "内部调入";
                    break;
                case "本期报溢":
                case "sum_by1":
                case "sum_by2":
                    bill = "报溢";
                    break;
                case "产成品":
                case "sum_ccp1":
                case "sum_ccp2":
                    bill = "产成品";
                    break;
                case "换货入库":
                case "sum_hhrk1":
                case "sum_hhrk2":
                    bill = "换货入库";
                    break;
                case "库存调高":
                case "sum_kcdg1":
                case "sum_kcdg2":
                    bill = "库存调高";
                    break;
                case "本期盘盈":
                case "sum_py1":
                case "sum_py2":
                    bill = "盘盈";
                    break;
                case "赠品入库":
                case "sum_zprk1":
                case "sum_zprk2":
                    bill = "赠品入库";
                    break;
                case "成本调整":
                case "sum_cbdz":
                case "sum_ccdz1":
                case "sum_ccdz2":
                    // The bill value differs from the caption here; likewise "本期盈亏" below maps to
                    // "盘亏".
                    bill = "进货成本调整";
                    break;
                case "运费转入":
                case "sum_yfzr1":
                case "sum_yfzr2":
                    bill = "运费转入";
                    break;
                case "批发退货":
                case "sum_pfth1":
                case "sum_pfth2":
                    bill = "批发退货";
                    break;
                case "成本差异结转":
                case "sum_cbcy1":
                case "sum_cbcy2":
                    bill = "成本差异结转";
                    break;
                case "本期退货":
                case "sum_th":
                case "sum_th1":
                case "sum_th2":
                    bill = "退货";
                    break;
                case "内部调出":
                case "sum_dc":
                case "sum_dc1":
                case "sum_dc2":
                    bill = "内部调出";
                    break;
                case "本期报损":
                case "sum_bs1":
                case "sum_bs2":
                    bill = "报损";
                    break;
                case "加工耗用":
                case "sum_jghy1":
                case "sum_jghy2":
                    bill = "加工耗用";
                    break;
                case "换货出库":
                case "sum_hhck1":
                case "sum_hhck2":
                    bill = "换货出库";
                    break;
                case "库存调低":
                case "sum_kcdd1":
                case "sum_kcdd2":
                    bill = "库存调低";
                    break;
                case "本期盈亏":
                case "sum_pk1":
                case "sum_pk2":
                    bill = "盘亏";
                    break;
                case "赠品出库":
                case "sum_zpck1":
                case "sum_zpck2":
                    bill = "赠品出库";
                    break;
                case "积分兑换":
                case "sum_jfdh1":
                case "sum_jfdh2":
                    bill = "积分兑换";
                    break;
                case "批发配送":
                case "sum_pfps1":
                case "sum_pfps2":
                    bill = "批发配送";
                    break;

                default:
                    return;
            }

            if (bill == string.Empty) return;

            try
            {
                // The status text is cleared in finally, so it goes away even if the query or
                // dialog throws.
                u_infobox.setinfo("正在检索数据......");

                dw_4.LibraryList = this.is_LibraryList;
                dw_4.DataWindowObject = "dw_repo_commmx";
                // errmsg holds the SQL text of dw_repo_commmx here, which the drill-down
                // conditions are added to.
                errmsg = dw_4.is_sql;

                //获取查询条件
                foreach (KeyValuePair<string, object> item in drillquery)
                {
                    // Null and empty values add no condition; the others are escaped for
                    // single-quoted literals.
                    if (item.Value == null) continue;
                    ls_value = item.Value.ToString().Replace("\\", "\\\\").Replace("'", "''");
                    if (ls_value == string.Empty) continue;

                    switch (item.Key.ToLower())
                    {
                        case "startdate":
                            // Both date bounds are inclusive on account.busdate.
                            ls_where += string.Format(" and account.busdate>='{0}' ", ls_value);
                            break;
                        case "enddate":
                            ls_where += string.Format(" and account.busdate<='{0}' ", ls_value);
                            break;
                        case "sort":
                            // Prefix match on commodity.sort, so "01" also matches "0102".
                            ls_where += string.Format(" and commodity.{0} like '{1}%' ", item.Key,ls_value);
                            break;
                        // Keys that describe the query itself rather than account columns are
                        // skipped, including "style" from ModifyQueryData.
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
                        default:
                            // The key is written unquoted as a column name, so only keys that pass
                            // IsColumnName are used; they become prefix matches on account.<key>.
                            if (!IsColumnName(item.Key)) break;
                            ls_where  += string.Format(" and account.{0} like '{1}%' ", item.Key, ls_value);
                            break;
                    }
                }

                // A missing start falls back to a fixed early date and a missing end to today.
                // These values are used only for the dateinfo caption.
                DateTime ldt1 = jquery["startdate"] == null ? new DateTime(2000, 1, 1) :jquery.GetDateTime("startdate");
                DateTime ldt2 = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");
                // The caption takes the form "start -- end    (bill)", with quotes removed so a
                // multi-value bill shows as a plain comma list.
                dateinfo = ldt1.ToString("yyyy-MM-dd") + " -- " + ldt2.ToString("yyyy-MM-dd") + "    (" + bill.Replace("'","") + ")";

                // The multi-value list begins with a quote, so its first comma is at an index
                // above zero; a single bill name contains no comma.
                if (bill.IndexOf(",") > 0)
                {
                    // Both branches also restrict account.jyfs to the two listed modes.
                    ls_where += string.Format(" and account.resume in ({0})  and account.jyfs in ('经销','代销') ", bill);
                }
                else
                {
                    ls_where += string.Format(" and account.resume='{0}'  and account.jyfs in ('经销','代销') ", bill);
                }

                errmsg =base_function .gf_add_where(errmsg , ls_where);
                // The combined SQL runs through zg, and the result string is handed to the dialog
                // as as_data.
                result = zg.GetSQLResult(errmsg);

                w_basic_showdetail w = new w_basic_showdetail();
                w.ParentWindow = this.WindowName;
                w.CorpName = this.CorpName;
                w.as_dateinfo = dateinfo;
                w.LibraryList = this.is_LibraryList;
                w.DataWindowObject = "dw_repo_commmx";
                w.zg = zg;
                w.is_corpid = SYS.corpid;
                w.as_data = result;
                w.Width = 1020;
                w.Height = 520;
                w.ShowDialog();

            }
            finally
            {
                u_infobox.setinfo("");
            }
        }

        /// <summary>
        /// Returns true only for non-empty names made of letters, digits or '_': "op_code" passes,
        /// "a.b", "x y" and "" fail. char.IsLetterOrDigit also accepts non-Latin letters such as
        /// CJK characters.
        /// </summary>
        private static bool IsColumnName(string name)
        {
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_') return false;
            }
            return name.Length > 0;
        }

        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            bool lb_check = false;
            string s_date = string.Empty;
            string ls_date = string.Empty;

            // A sender that is not a CheckBox leaves ls_text empty, so the event falls through to
            // the base handler.
            if (sender is CheckBox)
            {
                ls_text = ((CheckBox)sender).Text;
                lb_check = ((CheckBox)sender).Checked;
            }

            switch (ls_text)
            {
                case "过滤无销售商品":
                    if (lb_check)
                    {
                        // When checked, hiding is delegated to SetColumnVisible with no column
                        // list.
                        SetColumnVisible(null, "");
                    }
                    else
                    {
                        // When unchecked, the rows are exported and imported back with redraw off,
                        // so the report is rebuilt from its current data without a new query. The
                        // t_date text is read and written back unchanged around this step.
                        List<g.xdic> json = dw_report.ExportJson(1, dw_report.RowCount, "", "");
                        dw_report.SetRedrawOff();
                        s_date = dw_report.Describe("t_date.text");
                        dw_report.Modify("t_date.text='" + s_date + "'");
                        dw_report.ImportJson(json);
                        dw_report.SetRedrawOn();
                    }
                    break;

                default:
                    // Other check box captions are left to the base class.
                    base.chk1_CheckedChanged(sender, e);
                    break;
            }
        }

    }

}
