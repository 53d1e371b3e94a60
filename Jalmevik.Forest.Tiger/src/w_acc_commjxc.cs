/*
 * Commodity stock-movement report window built on w_basic_zgreport, with two radio groups. One
 * switches between two report DataWindows; the other chooses the cost basis, which is shown in the
 * report header and added to each query under "type". Double-clicking a movement cell on a detail
 * row drills down: the column decides which account.resume values to match, and the current query
 * filters plus the row's code become a WHERE clause on the detail DataWindow's SQL. The rows
 * fetched through zg are shown in a modal w_basic_showdetail window. as_type is the state shared
 * between the radio handler, ModifyQueryData and the header text.
 */
using System;
using System.Windows;
using System.Net.Mail;
using System.Net.NetworkInformation;
using Jalmevik;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_acc_commjxc: w_basic_zgreport
    {
        /// <summary>
        /// Starts at the default option of the second radio group and is replaced whenever either
        /// cost option is checked.
        /// </summary>
        public string as_type = "含税进价"; 
        public w_acc_commjxc()
        {
        }

        public override void SetFormLayout()
        {

            base.SetFormLayout();
            this.txtInput.Visible = false;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            // Options are passed as one comma-separated string with the default second; each
            // button's Text is what radio_CheckedChanged switches on, so renaming an option here
            // means changing the matching case there too.
            GroupBox gri = CreateHRedioBox("标准,全部", "标准",10, "");
            panel1.Controls.Add(gri);
            gri.Location = new System.Drawing.Point(50, (panel1.Height - gri.Height) / 2);
            gri.Text = "查询方式";
            GroupBox gri2 = CreateHRedioBox("含税进价,无税进价", "含税进价", 10, "");
            panel1.Controls.Add(gri2);
            // Placed 20 pixels right of the first group at its vertical offset, so the two line up
            // when they have the same height.
            gri2.Location = new System.Drawing.Point(gri.Right + 20, (panel1.Height - gri.Height) / 2);
            gri2.Text = "成本核算";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.DSTable = "commodity";
            this.is_query_window = "dw_acc_commjxc_acctype_query";
            // Starts on the report object that matches the default "标准" option.
            this.dw_report.DataWindowObject = "dw_repo_commodity_jxc";
            this.DataWindowClearDate = "NO";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;

            // CheckedChanged also fires for the button being unchecked; returning there means each
            // click acts once, for the newly checked button.
            if (!(sender as RadioButton).Checked) return;

            this.dw_report.SetRedrawOff();
            ls_type = (sender as RadioButton).Text;
            switch (ls_type)
            {
                case "标准":
                    this.dw_report.DataWindowObject = "dw_repo_commodity_jxc";
                    break;
                case "全部":
                    this.dw_report.DataWindowObject = "dw_acc_commjxc";
                    break;
                case "无税进价":
                case "含税进价":
                    this.as_type = ls_type;                                                      
                    break;
            }
            // Only a change of report object needs the style reset and the child lists reloaded;
            // the cost options leave the loaded DataWindow as it is.
            if (ls_type != "无税进价" && ls_type != "含税进价")
            {
                SetControlStyle(this.dw_report, "NO");
                DataWindowChildLoadInfo("local");
            }
            // The header text is refreshed on every change, so after a report switch the new
            // object still shows the current basis, for example "(无税进价)".
            this.dw_report.Modify("t_cost_fs.text='(" + this.as_type + ")'");
            this.dw_report.SetRedrawOn();
        }

        public override bool ModifyQueryData(g.xdic obj = null)
        {
            string is_data = string.Empty;
            bool rtn = false;

            rtn = base.ModifyQueryData(obj);
            if (obj == null) obj = new g.xdic();
            // The drill-down below skips a "type" key when it builds its filter, so this value
            // does not narrow the detail rows.
            obj["type"] = as_type;

            return true;
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string colname = string.Empty;
            string s_resume = string.Empty;
            string s_billid = string.Empty;
            string ls_busid = string.Empty;
            string ls_dwoname = string.Empty;

            string ls_code = string.Empty;
            string ls_where = string.Empty;
            string ls_sql = string.Empty;
            string ls_date = string.Empty;
            string ls_data = string.Empty;
            string is_data = string.Empty;
            object ls_obj = null;
            System.DateTime s, s1;

            // Drill-down needs a query that has already run (jquery set) and a click on a detail
            // row within range; anything else gets the base behaviour.
            if (this.jquery == null ||
                this.dw_report.CurrentBand != Sybase.DataWindow.BandType.Detail ||
                this.dw_report.il_CurrentRow <= 0 || this.dw_report.il_CurrentRow > this.dw_report.RowCount)
            {
                base.dw_report_DoubleClick(sender, e);
                return;
            }

            colname = this.dw_report.CurrentObject;
            // Each movement has an amou_ column and sum_…1/sum_…2 columns that map to the same
            // resume value; columns whose case sets nothing, such as amou_qc or amou_qm, end the
            // handler below.
            switch (colname)
            {
                case "amou_qc":
                case "sum_qc1":
                case "sum_qc2":
                    break;
                case "amou_gj":
                case "sum_gj1":
                case "sum_gj2":                  
                    s_resume = "进货"; 
                    break;
                case "amou_dr":
                case "sum_dr1":
                case "sum_dr2" :
                    s_resume = "内部调入";
                    break;
                case "amou_by":
                case "sum_by1":
                case "sum_by2" :
                    s_resume = "报溢";
                    break;
                case "amou_ccp":
                case "sum_ccp1":
                case "sum_ccp2" :                  
                    s_resume = "产成品";
                    break;
                case "amou_hhrk":
                case "sum_hhrk1":
                case "sum_hhrk2" :
                    s_resume = "换货入库";                  
                    break;
                case "amou_kcdg":
                case "sum_ckdg1" :
                case "sum_kcdg2" :
                    s_resume = "库存调高";                  
                    break;
                case "amou_py":
                case "sum_py1":
                case "sum_py2" :
                    s_resume = "盘盈";
                    break;
                case "amou_ccdz":
                case "sum_ccdz1":
                case "sum_cbdz2" :
                    s_resume = "进货成本调整";
                    break;
                case "amou_yfzr":
                case "sum_yfzr1":
                case "sum_yfzr2" :
                    s_resume = "运费转入";                                       
                    break;
                case "amou_pfth":
                case "sum_pfth1":
                case "sum_pfth2":
                    s_resume = "销售退货";
                    // This is the only choice that adds a second filter, requiring account rows
                    // that carry a non-empty bill id.
                    s_billid = " and account.billid is not null and account.billid<>'' ";                   
                    break;
                case "amou_cbcy":
                case "sum_cbcy1":
                case "sum_cbcy2":                  
                    s_resume = "成本差异结转";
                    break;
                case "amou_xs":
                case "sum_xs1":
                case "sum_xs2":
                case "sum_zyxs" :
                    // A value that already holds quoted names separated by commas is a list; it is
                    // matched with IN instead of equality further down.
                    s_resume = "'销售','销售退货'";
                    break;
                case "amou_th":
                case "sum_th1":
                case "sum_th2":
                    s_resume = "退货";
                    break;
                case "amou_dc":
                case "sum_dc1":
                case "sum_dc2":
                    s_resume = "内部调出";
                    break;
                case "amou_bs":
                case "sum_bs1":
                case "sum_bs2":
                    s_resume = "报损";
                    break;
                case "amou_jghy":
                case "sum_jghy1":
                case "sum_jghy2":
                    s_resume = "加工耗用";
                    break;
                case "amou_hhck":
                case "sum_hhck1":
                case "sum_hhck2":
                    s_resume = "换货出库";
                    break;
                case "amou_kcdd":
                case "sum_kcdd1":
                case "sum_kcdd2":
                    s_resume = "库存调低";
                    break;
                case "amou_pk":
                case "sum_pk1":
                case "sum_pk2":
                    s_resume = "盘亏";
                    break;
                case "amou_qm":
                case "sum_qm1":
                case "sum_qm2":
                    break;
                case "amou_zyxs":
                case "sum_zycb":
                case "sum_zyzk":
                case "sum_zyzkq":
                    break;
                case "amou_lyxs":
                case "sum_lyxs":
                case "sum_lycb":
                case "sum_lyzk":
                case "sum_lyzkq":
                    break;
                case "amou_zlxs":
                case "sum_zlxs":
                case "sum_zlcb":
                case "sum_zlzk":
                case "sum_zlzkq":
                    break;
                case "style":
                    break;
                case "amou_qc1":
                    break;
                case "amou_zprk":
                case "sum_zprk1":
                case "sum_zprk2":                
                    s_resume = "赠品入库";
                    break;
                case "amou_zpck":
                case "sum_zpck1":
                case "sum_zpck2":
                    s_resume = "赠品出库";
                    break;
                case "amou_jfdh":
                case "sum_jfdh1":
                case "sum_jfdh2":
                    s_resume = "积分兑换";
                    break;
                case "amou_sy":
                case "sum_sy":
                    s_resume = "'盘盈','盘亏','库存调高','库存调低','报溢','报损'";
                    break;
                case "amou_qtzj":
                case "sum_qtzj":
                    s_resume = "'产成品','换货入库','进货成本调整','运费转入','批发退货','成本差异结转','赠品入库','加工耗用','换货出库','积分兑换','赠品出库'";
                    break;
                case "批发配送":
                case "sum_pfps1":
                case "sum_pfps2":
                    s_resume = "批发配送";
                    break;
            }

            // An unmapped column, or a row with no code, stops the handler before any query is
            // built.
            if (s_resume == string.Empty) return;
            ls_code = string.Empty;
            if (!this.dw_report.IsItemNull(this.dw_report.il_CurrentRow, "code"))
            {
                ls_code = this.dw_report.GetItemString(this.dw_report.il_CurrentRow, "code");
            }
            if (ls_code == string.Empty) return;

            try
            {
                u_infobox.setinfo("正在检索数据......");
                dw_4.LibraryList = is_LibraryList;
                dw_4.DataWindowObject = "dw_repo_commmx";
                ls_sql = dw_4.is_sql;
                ls_where = string.Empty;
                // Every non-empty query value has its single quotes doubled before it is placed in
                // the SQL text.
                foreach (var kvp in jquery)  // Loop through All Keys
                {
                    if (kvp.Value == null) continue;
                    ls_data = kvp.Value.ToString().Replace("'", "''");
                    if(ls_data==string.Empty) continue;
                    switch (kvp.Key.ToLower())
                    {
                        case "startdate":
                            ls_where += string.Format(" and account.busdate>='{0}' ", ls_data);
                            break;
                        case "enddate":
                            ls_where += string.Format(" and account.busdate<='{0}' ", ls_data);
                            break;
                        case "sort":
                            // Uses the key as the column name, so a sort value of 01 gives "and
                            // commodity.sort like '01%'".
                            ls_where += string.Format(" and commodity.{0} like '{1}%' ", kvp.Key,ls_data);
                            break;
                        // These keys are not used as account columns and are left out of the
                        // detail filter.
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
                            // Any other key is treated as an account column and matched by prefix;
                            // for example, provider "A01" gives "and account.provider like
                            // 'A01%'".
                            ls_where += string.Format(" and account.{0} like '{1}%' ", kvp.Key, ls_data);
                            break;
                    }
                }
                // Missing dates fall back to a fixed early start and to today; they only feed the
                // period caption in the detail window, while the SQL uses the query's own dates.
                s = jquery["startdate"]==null? new DateTime(2000,1,1) : jquery.GetDateTime("startdate");
                s1 = jquery["enddate"]==null? DateTime.Today : jquery.GetDateTime("enddate");
                ls_date = s.ToString("yyyy-MM-dd") + " -- " + s1.ToString("yyyy-MM-dd");

                // IndexOf > 0 tells the quoted lists apart. For amou_sy the six names go into
                // account.resume in (...), while for amou_gj the single name is quoted and
                // compared with =; both forms also restrict jyfs to the same two values.
                if (s_resume.IndexOf(",") > 0)
                    ls_where += string.Format(" and account.resume in ({0})  and account.jyfs in ('经销','代销') ", s_resume);
                else
                    ls_where += string.Format(" and account.resume='{0}'  and account.jyfs in ('经销','代销') ", s_resume);
                // Each gf_add_where call adds another clause set to the same statement, so the
                // query filters, the optional bill filter and the row code all apply together.
                ls_sql = base_function.gf_add_where(ls_sql, ls_where);

                if (s_billid != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, s_billid);

                // The row code is added last and escaped the same way as the query values.
                ls_where = string.Format(" and account.code='{0}' ", ls_code.Replace("'", "''"));
                ls_sql = base_function.gf_add_where(ls_sql, ls_where);
               
                // The SQL runs through the window's connection, and its result is handed to the
                // detail window as data rather than as a query.
                is_data = zg.GetSQLResult(ls_sql);
                w_basic_showdetail win2 = new w_basic_showdetail();
                win2.ParentWindow = this.WindowName;
                win2.CorpName = this.CorpName;
                win2.as_dateinfo = ls_date;
                win2.LibraryList = is_LibraryList;
                win2.DataWindowObject = "dw_repo_commmx";
                win2.zg = this.zg;
                win2.is_corpid = SYS.corpid;
                win2.as_data = is_data;
                win2.Width = 1020;
                win2.Height = 520;
                // ShowDialog blocks until the detail window closes; only then does the finally
                // clear the status message.
                win2.ShowDialog();
                return;

            }
            finally
            {
                // Clears the progress message even when building or running the query throws.
                u_infobox.setinfo("");
            }
        }       
    }
}
