/*
 * Shows stock transfer-request data, with a choice of detail, summary, or store-plus-item summary.
 * When the form loads, it builds the detail layout and then runs the stored procedure
 * up_set_sendapply_info, showing its error if the call fails. Clicking a radio button reloads the
 * report, changes which columns are visible and maps the choice to is_type. That value is then
 * written into the report SQL in place of :as_type. AddCondition adds filters for bill,
 * organization and department.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.VisualBasic;
using System.Text.RegularExpressions;


namespace Jalmevik.Forest.Tiger
{
    #region w_repo_sendapply_data
    class w_repo_sendapply_data : w_basic_zgreport
    {
        public String is_sql = string.Empty;
        public String is_Filter = string.Empty;
        /// <summary>
        /// is_fs holds the radio text as chosen, while is_type holds the value that is put into the
        /// SQL.
        /// </summary>
        public string is_fs = "全部";
        public string is_type = "汇总";

        /// <summary>
        /// 构造
        /// </summary>
        public w_repo_sendapply_data()
        {
            // The flag is set in the constructor, so it is in place before any initialization
            // runs.
            DataWindowClearDate = "NO";
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            DSTable = "commodity";
            is_query_window = "dw_datum_commodity_fd_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_sendapply_data";
        }

        /// <summary>
        /// 设置界面布局
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            GroupBox rg_report = CreateHRedioBox("明细,汇总,门店+商品汇总", "明细", 10);
            panel1.Controls.Add(rg_report);
            rg_report.Location = new Point(QuickBox.Right + 20, (panel1.Height - rg_report.Height) / 2);
            rg_report.Text = "查询方式";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The detail layout is built first, and the stored procedure runs afterwards.
            radio_CheckedChanged("明细", null);

            String ls_sql = "execute up_set_sendapply_info";
            // If the procedure fails, only a message is shown and the form stays open.
            if (!zg.ExecuteProc(ls_sql))
            {
                System.MsgBox.ShowError(zg.ErrorMessage);
            }
        }

        /// <summary>
        /// 查询条件
        /// </summary>
        /// <param name="ls_item"></param>
        /// <param name="ls_value"></param>
        /// <returns></returns>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            string wheres = string.Empty;
            // The full-width space is turned into an ASCII space, and single quotes are doubled
            // below, before the value goes into SQL.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_where;
            string ls_safe = ls_value.Replace("'", "''");
            switch (ls_item.ToLower())
            {
                case "billid":
                // "billid" and "id" give the same filter: items that appear on the given transfer
                // request.
                case "id":
                    ls_where = string.Format(" and commodity.code in(select code from sendapply_chi where id='{0}') ", ls_safe);
                    break;
                case "organ":
                    ls_where = string.Format(" and sendapply_data.organ='{0}' ", ls_safe);
                    break;
                case "depart":
                    // The subquery is tied to the outer row's organ, so a department matches only
                    // where that item was sold at the same store.
                    ls_where = string.Format(" and commodity.code in(select code from sell_data where depart='{0}' and organ =sendapply_data.organ) ", ls_safe);
                    break;
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }

        /// <summary>
        /// radio控件值发生改变时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string tag = string.Empty;
            string ls_lib = string.Empty;
            if (sender != null && sender is string)
            {
                tag = sender as string;
            }
            else
            {
                // Events from buttons being cleared are ignored, so only the newly checked option
                // is used.
                if (!(sender as RadioButton).Checked) return;
                tag = (sender as RadioButton).Tag.ToString();
            }
            dw_report.SetRedrawOff();
            ls_lib = dw_report.DataWindowObject;
            // Clearing and re-assigning the current object reloads its definition before the
            // visibility changes below.
            dw_report.DataWindowObject = string.Empty;
            dw_report.DataWindowObject = ls_lib;
            is_fs = tag;
            switch (tag)
            {
                case "明细":
                    dw_report.Modify("stock_ps.visible=false");
                    dw_report.Reset();
                    is_type = "明细";
                    break;
                case "汇总":
                    dw_report.Modify("organ.visible=false");
                    dw_report.Modify("stock_fd.visible=false");
                    dw_report.Reset();
                    is_type = "汇总";
                    break;
                case "门店+商品汇总":
                    dw_report.Modify("organ.visible=true");
                    dw_report.Modify("stock_fd.visible=false");
                    dw_report.Reset();
                    // The combined option is passed to SQL as "商品汇总", not as its radio text.
                    is_type = "商品汇总";
                    break;
            }
            DataWindowChildLoadInfo("local");
            // Replaces :as_type in any letter case with is_type, not the raw tag.
            dw_report.is_sql = System.Text.RegularExpressions.Regex.Replace(dw_report.is_sql, ":as_type", "'" + is_type + "'", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            dw_report.SetRedrawOn();
        }
    }
    #endregion
}
