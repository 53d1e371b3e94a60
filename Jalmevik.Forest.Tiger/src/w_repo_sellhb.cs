/*
 * Shows a sales comparison report that can be grouped by mall, department, supplier or category.
 * The chosen grouping is kept in is_cxfs. Each time the user clicks a radio button, that field is
 * updated and the report is reloaded. ModifyQueryData passes the grouping to the query as "cxfs".
 * After a query returns, ue_retrieveend uses the grouping and the matching query value to decide
 * whether the trailer band is shown.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Drawing;


using Microsoft.VisualBasic;



namespace Jalmevik.Forest.Tiger
{
    #region w_repo_sellhb
    /// <summary>
    /// 商场销售环比
    /// </summary>
    class w_repo_sellhb : w_basic_zgreport
    {
        /// <summary>
        /// Holds the text of the selected radio option and starts as "商场", the option selected by
        /// default.
        /// </summary>
        public string is_cxfs = "商场";
        /// <summary>
        /// 构造
        /// </summary>
        public w_repo_sellhb()
        {
        }

        /// <summary>
        /// 界面布局设置
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            this.label1.Visible = false;
            GroupBox rg_cxfs = CreateHRedioBox("商场,部门,供应商,类别", "商场", 10);
            panel1.Controls.Add(rg_cxfs);
            // The group is placed 20 pixels to the right of QuickBox, which stays laid out even
            // though it is hidden.
            rg_cxfs.Location = new Point(QuickBox.Right + 20, (panel1.Height - rg_cxfs.Height) / 2);
            rg_cxfs.Text = "查询方式";
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_repo_sellhb_query";
            dw_report.DataWindowObject = "dw_repo_sellhb";
        }

        /// <summary>
        /// 子类实现此方法用于在查询开始前，对自己定义参数数据对象中的特定信息项进行赋值
        /// </summary>
        /// <param name="qs"></param>
        /// <returns></returns>
        public override bool ModifyQueryData(g.xdic qs)
        {
            base.ModifyQueryData(qs);
            // This runs after the base call, so the current grouping replaces any "cxfs" value the
            // base may have set.
            qs["cxfs"] = is_cxfs;
            return true;
        }

        /// <summary>
        /// radio控件选择发生变化时，执行此处理过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string tag = string.Empty;
            string ls_lib = string.Empty;
            // Only the button that becomes checked is handled, and its displayed text becomes the
            // grouping.
            if (!(sender as RadioButton).Checked) return;
            tag = (sender as RadioButton).Text;
            dw_report.SetRedrawOff();
            ls_lib = dw_report.DataWindowObject;
            // Re-assigning the same object reloads it, and Reset then clears any rows from the
            // previous grouping.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_lib;
            dw_report.Reset();
            is_cxfs = tag;
            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// 查询完成
        /// </summary>
        /// <param name="zgpipe"></param>
        /// <param name="as_currentid"></param>
        /// <param name="as_redraw"></param>
        /// <returns></returns>
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            string ls_text = string.Empty;
            // Redraw is always requested from the base here, and nothing below runs if the base
            // reports failure.
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
            if (dw_report.LibraryList == string.Empty || dw_report.DataWindowObject == string.Empty) return true;
            dw_report.SetRedrawOff();
            // The first trailer band is given a height of 92 before the grouping is checked.
            dw_report.Modify("DataWindow.Trailer.1.Height=92");
            #region
            switch (is_cxfs)
            {
                #region "商场"
                case "商场":
                    // In mall mode the text is a fixed non-empty value, so the trailer is always
                    // hidden below.
                    ls_text = "xxx";
                    break;
                #endregion
                #region "部门"
                case "部门":
                    // A missing query value gives an empty string, which keeps the trailer
                    // visible.
                    ls_text = jquery["depart"] == null ? string.Empty : jquery.GetString("depart");
                    break;
                #endregion
                #region "供应商"
                case "供应商":
                    ls_text = jquery["provider"] == null ? string.Empty : jquery.GetString("provider");
                    break;
                #endregion
                #region "类别"
                case "类别":
                    ls_text = jquery["sort"] == null ? string.Empty : jquery.GetString("sort");
                    break;
                    #endregion
            }
            #endregion
            // For example, with "部门" chosen and a department entered in the query, the trailer
            // height drops to 0.
            if (ls_text != string.Empty) dw_report.Modify("DataWindow.Trailer.1.Height=0");
            // The report is made read-only after every successful query.
            dw_report.Modify("datawindow.Readonly='yes'");
            dw_report.SetRedrawOn();
            return true;
        }
    }
    #endregion
}
