/*
 * Shows a ranking report of damaged or lost goods. It can include stocktake shortages or show
 * write-offs alone. Each choice switches the report to its own report object, and when the form
 * loads, the write-off-only view is selected. After a query, ue_retrieveend writes the queried
 * date range into the t_date text. Both radio handling and that caption depend on the shared
 * report object and the query values in jquery.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

using Microsoft.VisualBasic;
using System.Xml.Serialization;

using System.Drawing.Printing;



namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 商场商品排行榜
    /// </summary>
    class w_repo_spsh_phb : w_basic_zgreport
    {
        /// <summary>
        /// 类型，可为“报损盘亏”
        /// </summary>
        public string is_type = "正常";

        /// <summary>
        /// 构造
        /// </summary>
        public w_repo_spsh_phb()
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            DSTable = "account";
            is_query_window = "dw_acc_jxctz_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            // This matches the object chosen for "报损", which is the option selected at start.
            dw_report.DataWindowObject = "dw_repo_spbs_phb_bs";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Passing a plain string selects the write-off view without a real radio click.
            radio_CheckedChanged("报损", null);
        }

        /// <summary>
        /// 设置界面布局
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.txtInput.Visible = false;
            QuickBox.Visible = false;
            this.label1.Visible = false;
            // The input box, quick box and label are hidden, so this radio group is the only
            // control on the panel.
            GroupBox rgqsxz = CreateHRedioBox("报损盘亏,报损", "报损", 10);
            panel1.Controls.Add(rgqsxz);
            rgqsxz.Location = new Point(50, (panel1.Height - rgqsxz.Height) / 2);
            rgqsxz.Text = "查询方式";
        }

        /// <summary>
        /// radio值发生改变时触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string tag = string.Empty;
            string ls_lib = string.Empty;
            string ls_visibleField = string.Empty;
            string modifys = string.Empty;
            if (sender is string)
            {
                tag = sender as string;
            }
            else
            {
                // Only the button that becomes checked is handled; its Tag gives the view name.
                if (!(sender as RadioButton).Checked) return;
                tag = (sender as RadioButton).Tag.ToString();
            }
            dw_report.SetRedrawOff();

            is_type = tag;

            switch (tag)
            {
                case "报损盘亏":
                    // Each view uses its own report object, so the object is replaced rather than
                    // reloaded.
                    dw_report.DataWindowObject = "dw_repo_spbs_phb";
                    break;
                case "报损":
                    dw_report.DataWindowObject = "dw_repo_spbs_phb_bs";
                    break;
            }
            // The read-only flag is applied again after each switch, because the new object
            // replaces the previous settings.
            dw_report.Modify("datawindow.Readonly='yes'");
            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// 查询完毕，进行报表布局的设置
        /// </summary>
        /// <param name="zgpipe"></param>
        /// <param name="as_currentid"></param>
        /// <param name="as_redraw"></param>
        /// <returns></returns>
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            bool b_res = false;
            // The base result is kept, but the date caption is still written even if the base
            // fails.
            b_res = base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
            // Only the first ten characters of each date's default string are kept; with a format
            // such as yyyy/MM/dd, this leaves just the date part.
            String ls_startdate = jquery.GetDateTime("startdate").ToString().Substring(0, 10);
            String ls_enddate = jquery.GetDateTime("enddate").ToString().Substring(0, 10);
            // The caption reads start, then "至", then end, for example "<start>至<end>".
            dw_report.Modify(string.Format("t_date.text='{0}至{1}'", ls_startdate, ls_enddate));
            return b_res;
        }

    }
}
