/*
 * Shows an all-sales report with the filter panel hidden and the grid moved up near the top. It
 * reuses the receiver query window and overrides how query items become SQL conditions: organ
 * becomes a substring match on sell_data.organ, the two business-date items add no condition, and
 * all other items go to the base class.
 */
using System;
using System.Windows.Forms;
using Jalmevik;

using System.Web;

using System.Runtime.InteropServices.ComTypes;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_sellall : w_basic_zgreport
    {
        public w_repo_sellall():base()
        {
        }
        #region  重载函数

        /// <summary>
        /// 通用设置窗口布局
        /// 
        /// 通用技巧，在配置里加相应的设置
        /// 
        /// 
        /// </summary>
        public override void SetFormLayout()
        {
            //基础窗口布局
            base.SetFormLayout();
            //================
            this.panel1.Visible = false;
            // With panel1 hidden, the grid moves up into the freed space.
            dw_report.Top = 5;
        }

        /// <summary>
        /// 窗口初始化自定义的初始化操作
        /// 
        /// 重载的函数可以存在对话框等界面操作
        /// 保证界面能正常打开
        /// </summary>
        public override void ue_initializtion()
        {
            //修正基础窗口的初始化函数
            base.ue_initializtion();
            //===================
            is_query_window = "dw_repo_receiver_query";

            dw_report.DataWindowObject = "dw_repo_sellall" ;
        }

        //新增查询条件的处理
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_newcond = string.Empty;
            string ss1 = string.Empty;
            // Full-width spaces become normal spaces before trimming, so a value made only of such
            // spaces counts as empty and gives no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_newcond;
            switch (ls_item.ToLower())
            {
                case "organ":
                    ls_newcond = string.Format(" and sell_data.organ like '%{0}%' ", EscapeSql(ls_value));
                    break;
                case "busdate1":
                case "busdate2":
                    // Returns blanks rather than going to the base class, so these two items add
                    // no SQL text.
                    ls_newcond = "          ";
                    break;
                default:
                    ls_newcond = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_newcond;
        }

        #endregion

        /// <summary>
        /// Doubles backslashes and single quotes before the value is placed inside a quoted like
        /// pattern; null stays null.
        /// </summary>
        static string EscapeSql(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }


    }




}
