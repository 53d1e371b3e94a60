/*
 * Two purchase report windows. w_repo_accept rebuilds the layout of dw_report for the chosen
 * grouping mode: it loads the same DataWindow object into dw_temp, hides the columns that mode
 * does not use, and recreates dw_report from the resulting syntax, while the mode is also sent
 * with the query as "type". w_repo_accept_bak loads one detail DataWindow restricted in SQL to
 * several resume values and switches between them with a client-side filter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 进货
    /// </summary>
    class w_repo_accept : w_basic_zgreport
    {
        /// <summary>
        /// Tag of the checked grouping radio; sent as qs["type"] and limits the subtotal checkbox
        /// to detail mode.
        /// </summary>
        public string is_type = "明细";
        public w_repo_accept()
        {
        }

        public override void ue_initializtion()
        {
            DSTable = "account";
            is_query_window = "dw_repo_accept_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_commodity_accept";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            GroupBox grp;

            grp = CreateHRedioBox("明细,汇总,商品汇总,分门店汇总","明细",10,"");
            panel1.Controls.Add(grp);
            grp.Location = new Point(50, (panel1.Height - grp.Height) / 2);
            grp.Text = "查询方式";
            GroupBox grp1 = CreateHCheckBox("隐藏小计", "", 5, "", 0, 16);
        }

        /// <summary>
        /// 汇总方式改变的时候，需要把相应的东西隐藏或者显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            // Unlike the captions in the other window, the mode is read from the radio's Tag.
            string objv = string.Empty;
            string ls_modify = string.Empty;
            string ls_visiblecol = string.Empty;
            string ls_hiddencol = string.Empty;
            string ls_syntax = string.Empty;

            if (sender is string)
                objv = sender as string;
            else
            {
                if (!(sender as RadioButton).Checked) return;
                objv = (sender as RadioButton).Tag.ToString();
            }

            dw_report.SetRedrawOff();
            dw_temp.SetRedrawOff();

            ls_hiddencol = dw_report.DataWindowObject;

            // Emptying the object and then reassigning the report's object name gives dw_temp a
            // fresh copy, undoing the columns hidden for the previous mode.
            dw_temp.DataWindowObject = string.Empty;

            dw_temp.DataWindowObject = ls_hiddencol;//把所有的列再打开
            ls_hiddencol = string.Empty;

            is_type = objv;
            switch (objv)
            {
                case "明细":
                    // Detail mode shows the level-1 trailer at height 88 and summary mode shows
                    // the level-2 trailer; the checkbox handler toggles the same level-1 height.
                    dw_report.Modify("DataWindow.Trailer.1.Height=88");
                    ls_hiddencol = @"organ,sum_reced,sum_adjust,sum_cost";
                    break;
                case "商品汇总":
                    ls_hiddencol = @"busdate,organ,depart,sum_cost,sum_reced,sum_adjust,billid,acceptid,jyfs,tax,makedate,validate,tax,provider,manager,remark";
                    break;
                case "汇总":
                    dw_report.Modify("DataWindow.Trailer.2.Height=88");
                    ls_hiddencol = @"busdate,sum_cost,sum_reced,sum_adjust,billid,acceptid,jyfs,tax,makedate,validate,tax,sum_cost,manager,remark";
                    break;
                case "分门店汇总":
                    ls_hiddencol = @"busdate,depart,sum_cost,sum_reced,sum_adjust,billid,acceptid,jyfs,tax,makedate,validate,tax,provider,manager,remark";
                    break;
            }
            // The list is wrapped in commas so IndexOf matches whole names only, e.g. ",organ," is
            // not found inside a name like "organ_code".
            ls_hiddencol = ls_hiddencol == string.Empty ? string.Empty : "," + ls_hiddencol + ",";
            foreach (DataWindowColumn dcw in dw_temp.dwColumn)
            {
                if (dcw.Visible)
                {
                    if (ls_visiblecol != string.Empty && ls_visiblecol.IndexOf("," + dcw.ColumnName + ",") < 0)
                    {
                        ls_modify = dcw.ColumnName + ".visible=0";
                        dw_temp.Modify(ls_modify);
                    }
                    if (ls_hiddencol.IndexOf("," + dcw.ColumnName + ",") >= 0)
                    {
                        ls_modify = dcw.ColumnName + ".visible=0";
                        dw_temp.Modify(ls_modify);
                    }
                }
            }

            // dw_report is rebuilt from dw_temp's syntax, made read-only again, and its child
            // DataWindow data is reloaded.
            ls_syntax = dw_temp.Describe("DataWindow.Syntax");

            dw_temp.SetRedrawOn();

            dw_report.Create(ls_syntax);
            dw_report.Modify("datawindow.Readonly='yes'");

            DataWindowChildLoadInfo("local");

            dw_report.SetRedrawOn();

        }

        /// <summary>
        /// Always sends the current mode as "type"; the ",商品库存," parameter is added only for the
        /// three supplier grouping names.
        /// </summary>
        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            qs["type"] = is_type;
            /*报表编号,特殊参数.如需要计算商品库存,参数加入 "商品库存" */
            if (is_type == "供应商汇总" || is_type == "供应商+门店" || is_type == "供应商+部门")
            {
                qs["parm"] = ",商品库存,";
            }
            //保留前台规定的类型和汇总方式
            return qs;
        }

        /// <summary>
        /// 既然不需要统一的格式了，那么要隐藏小计项就方便了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            int y_trailer = 0;
            if (!(sender is CheckBox)) return;
            if (is_type != "明细") return;
            try
            {
                dw_report.SetRedrawOff();
                y_trailer = (sender as CheckBox).Checked ? 0 : 88;
                dw_report.Modify("DataWindow.Trailer.1.Height=" + y_trailer.ToString());
            }
            catch { }
            finally { dw_report.SetRedrawOn(); }
        }

    }
    /// <summary>
    /// 报表,进货
    /// </summary>
    class w_repo_accept_bak : w_repo_account
    {
        public string is_filter = string.Empty;
        /// <summary>
        /// The default radio caption, the account SQL condition and the starting filter all select
        /// the 进货 rows.
        /// </summary>
        public w_repo_accept_bak()
        {
            is_default = "进货明细";
            as_where = " and account.resume = '进货' ";
            is_filter = "resume in ('进货','进货成本调整')";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            dw_report.DataWindowObject = "dw_repo_accept_mx";
            // Loaded rows are limited in SQL to six resume values; each radio filter then shows a
            // subset of them.
            dw_report.is_sql = base_function.gf_add_where(dw_report.is_sql, " and account.resume in ('进货','退货','报损','内部调入','内部调出','进货成本调整') ");
        }

        /// <summary>
        /// Maps a radio caption to a resume filter; an unrecognized caption keeps the previous
        /// filter.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string objv = string.Empty;
            if (!(sender as RadioButton).Checked)
                return;
            objv = (sender as RadioButton).Text;
            switch (objv)
            {
                case "进货明细":
                    is_filter = "resume in ('进货','进货成本调整')";
                    break;
                case "退货明细":
                    is_filter = "resume='退货'";
                    break;
                case "报损明细":
                    is_filter = "resume='报损'";
                    break;
                case "调拨明细":
                    is_filter = "resume in ('内部调入','内部调出')";
                    break;
            }
            dw_report.SetRedrawOff();
            dw_report.SetFilter(is_filter);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Reapplies the current is_filter to dw_report and always returns true.
        /// </summary>
        public override bool SetColumnVisible(IForestConnection zg1, string as_organ_code)
        {
            dw_report.SetRedrawOff();
            dw_report.SetFilter(is_filter);
            dw_report.Filter();
            dw_report.SetRedrawOn();
            return true;
        }
    }
}
