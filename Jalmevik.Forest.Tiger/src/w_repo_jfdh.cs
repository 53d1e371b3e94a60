/*
 * Builds the points-redemption report as a form over the base report class, offering a detail or
 * summary view. SetFormLayout adds the view selector, and ue_initializtion binds the report and
 * forces the detail layout once. radio_CheckedChanged reloads the report object, hides every
 * column not listed for the chosen view and stores that view in is_type. AddCondition turns each
 * query field into an SQL filter on sell_fath or sell_chi. AddOperatorPurCondition later puts
 * is_type into the base operator filter.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.VisualBasic;
using System.Xml.Serialization;

using System.Drawing.Printing;



namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 积分兑换报表
    /// </summary>
    class w_repo_jfdh : w_basic_zgreport
    {
        /// <summary>
        /// 查询方式，可为“明细”或“汇总”
        /// </summary>
        public string is_type = string.Empty;

        /// <summary>
        /// 构造
        /// </summary>
        public w_repo_jfdh()
        {
        }

        /// <summary>
        /// 设置界面布局
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            QuickBox.Visible = false;
            this.label1.Visible = false;
            // The first argument lists the radio options separated by commas; "明细" is the one
            // selected at start.
            GroupBox rgPrice = CreateHRedioBox("明细,汇总", "明细", 10);
            panel1.Controls.Add(rgPrice);
            rgPrice.Location = new Point(60, (panel1.Height - rgPrice.Height) / 2);
            rgPrice.Text = "查询方式";
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            // DSTable and the query window name are set before the base call, so they are already
            // in place when it runs.
            DSTable = "sell_fath";
            is_query_window = "dw_repo_jfdh_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_jfdh";
            // A plain string is passed as sender so the detail layout is built without a real
            // radio click.
            radio_CheckedChanged("明细", null);
        }

        /// <summary>
        /// radio控件选定值发生改变时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string tag = string.Empty;
            string ls_lib = string.Empty;
            string ls_visibleField = string.Empty;
            string modifys = string.Empty;
            string ls_dwobject = string.Empty;
            string ls_notvisible = string.Empty;
            // A string sender is taken directly as the view name; otherwise the sender is cast to
            // a RadioButton.
            if (sender != null && sender is string)
            {
                tag = sender as string;
            }
            else
            {
                // CheckedChanged fires on the button being cleared as well as the one being set,
                // so only the newly checked one is handled.
                if (!(sender as RadioButton).Checked) return;
                tag = (sender as RadioButton).Tag.ToString();
            }
            ls_lib = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            // Clearing and re-assigning the same object reloads its definition, so the visibility
            // pass below starts from the object itself rather than from columns hidden by the
            // previous view.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_lib;
            is_type = tag;
            switch (tag)
            {
                case "明细":
                    ls_visibleField = "id,busdate,organ,vipno,code,barcode,name,spec,unit,amount,sum_integral,sum_cost,sum_sell,operator,verifier,remark";
                    break;
                case "汇总":
                    ls_visibleField = "organ,code,main_barcode,name,spec,unit,amount,sum_integral,sum_cost,sum_sell";
                    break;
            }
            // The date columns stay visible in both views.
            ls_visibleField += ",date_1,date_2,date_3,date_4";
            // Wrapping the list in commas lets the test below match whole names only: ",code," is
            // found in the summary list, but it does not match inside ",main_barcode,", so a
            // column named barcode is hidden there.
            ls_visibleField = ls_visibleField == string.Empty ? string.Empty : ",compute_1," + ls_visibleField + ",";
            ls_notvisible = ls_notvisible == string.Empty ? string.Empty : "," + ls_notvisible + ",";
            foreach (DataWindowColumn dwc in dw_report.dwColumn)
            {
                // Only columns that are currently visible are checked, and any of them missing
                // from the list for the view is hidden.
                if (dwc.Visible)
                {
                    if (ls_visibleField != string.Empty && ls_visibleField.IndexOf("," + dwc.ColumnName + ",") < 0)
                    {
                        modifys = dwc.ColumnName + ".visible=0";
                        dw_report.Modify(modifys);
                    }
                    if (ls_notvisible.IndexOf("," + dwc.ColumnName + ",") >= 0)
                    {
                        modifys = dwc.ColumnName + ".visible=0";
                        dw_report.Modify(modifys);
                    }
                }
            }
            DataWindowChildLoadInfo("local");
            // An empty row is inserted after the child lists are loaded, so the blank report shows
            // its layout before any query.
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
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


            // The full-width space is turned into an ASCII space before trimming, so a value of
            // only such spaces counts as empty and adds no filter.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_where;
            // Single quotes are doubled before the value is placed inside the quoted SQL literal.
            string ls_safe = ls_value.Replace("'", "''");
            switch (ls_item.ToLower())
            {
                case "id":
                    ls_where = string.Format(" and sell_fath.id like '{0}%' ", ls_safe);
                    break;
                case "code":
                    ls_where = string.Format(" and sell_chi.code like '{0}%' ", ls_safe);
                    break;
                case "name":
                    // A name is matched anywhere in the commodity name, while code, sort and
                    // provider match as prefixes.
                    ls_where = string.Format(" and sell_chi.code in (select code from commodity where name like '%{0}%') ", ls_safe);
                    break;
                case "sort":
                    ls_where = string.Format(" and sell_chi.code in (select code from commodity where sort like '{0}%') ", ls_safe);
                    break;
                case "provider":
                    ls_where = string.Format(" and sell_chi.code in (select code from commodity where provider like '{0}%') ", ls_safe);
                    break;
                case "remark":
                    ls_where = string.Format(" and sell_fath.{1} like '%{0}%' ", ls_safe,ls_item);
                    break;
                case "vipno":
                    ls_where = string.Format(" and sell_fath.vipno like '{0}%' ", ls_safe);
                    break;
                case "posid":
                case "receid":
                case "operator":
                case "verifier":
                    ls_where = string.Format(" and sell_fath.{1} like '{0}%' ", ls_safe, ls_item);
                    break;
                // Business-date bounds are compared inclusively against the raw text.
                case "busdate1":
                    ls_where = string.Format(" and sell_fath.busdate>='{0}' ", ls_safe);
                    break;
                case "recdate1":
                    ls_where = string.Format(" and sell_fath.recdate>='{0}' ", ls_safe);
                    break;
                case "busdate2":
                    ls_where = string.Format(" and sell_fath.busdate<='{0}' ", ls_safe);
                    break;
                case "recdate2":
                    // The upper record-date bound is a strict "less than the next day", so records
                    // at any time on the end day are included.
                    ls_where = string.Format(" and sell_fath.recdate<date_add('{0}',interval 1 day) ", ls_safe);
                    break;
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_where = string.Empty;
            ls_where = base.AddOperatorPurCondition(as_sql, as_operator);
            // The :as_type placeholder becomes the quoted view name; for example, the detail view
            // gives '明细'.
            ls_where = ls_where.Replace(":as_type", "'" + is_type + "'");
            return ls_where;
        }
        public override bool ue_refresh()
        {
            base.ue_refresh();
            // After every refresh, the delete menu item is enabled again.
            ue_setMenu("m_delete", "enabled", "true");
            return true;
        }
    }
}
