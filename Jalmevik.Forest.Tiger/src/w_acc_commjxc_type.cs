/*
 * Runs a report window over the account table that adds two radio groups to panel1 and reacts to
 * them through radio_CheckedChanged. A 明细/汇总 choice reloads the report object, hides the columns
 * that mode does not show and records the mode in is_type. A type choice stores a comma-terminated
 * list of resume values in is_style and filters the rows already loaded. GetQueryData then passes
 * is_type and is_style on as the "type" and "style" query keys.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using g;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 类型明细表
    /// </summary>
    class w_acc_commjxc_type : w_basic_zgreport
    {
        /// <summary>
        /// Report mode sent as the "type" query key; its default matches the preselected 明细 radio
        /// button.
        /// </summary>
        public String is_type = "明细";
        /// <summary>
        /// Sent as the "style" query key; once a type is chosen, it holds a comma-terminated list
        /// of resume values used by the row filter.
        /// </summary>
        public String is_style = "盘点";
        /// <summary>
        /// 构造函数
        /// </summary>
        public w_acc_commjxc_type()
        {
        }

        public override void ue_initializtion()
        {
            // The table and query window are assigned before the base initialization, and the
            // library list and report object after it.
            this.DSTable = "account";
            is_query_window = "dw_acc_commjxc_query";
            base.ue_initializtion();

            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_commjxc_type";
        }

        /// <summary>
        /// 设置查询窗界面样式
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;

            GroupBox grp3 = CreateHRedioBox("明细,汇总", "明细", 10, "");
            this.panel1.Controls.Add(grp3);
            // Centres the group vertically in panel1; for example, a panel 60 high and a group 40
            // high give y = 10.
            grp3.Location = new Point(50, (panel1.Height - grp3.Height) / 2);
            grp3.Text = "查询方式";

            GroupBox grp4 = CreateHRedioBox("全部,盘点,调拨,退货,验收,销售,库存修正,损溢", "全部", 10, "");
            this.panel1.Controls.Add(grp4);
            // Places the second group to the right of the first; for example, a first group 200
            // wide, starting at x 50, puts this one at x 280, leaving 30 pixels between them.
            grp4.Location = new Point(grp3.Width + 80, (panel1.Height - grp4.Height) / 2);
            grp4.Text = "明细类型";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            String command = "";
            String ls_hiddencol = "";
            String ls_col = "";
            String modify = "";
            String ls_Clwhere = "";
            // A string sender lets code trigger an option by its name without a radio button.
            if (sender is String)
            {
                command = sender as String;
            }
            else
            {
                // Both the button being unchecked and the one being checked raise the event, so
                // only the newly checked button is handled.
                if (!(sender as RadioButton).Checked) return;
                command = (sender as RadioButton).Tag.ToString();
            }
            if (command == "明细" || command == "汇总")
            {
                this.dw_report.SetRedrawOff();
                // Reassigning the same object reloads its definition, so columns hidden by an
                // earlier mode become visible again before the new set is hidden.
                String dwblank = this.dw_report.DataWindowObject;
                this.dw_report.DataWindowObject = "";
                this.dw_report.DataWindowObject = dwblank;
                switch (command)
                {
                    case "明细":
                        this.is_type = command;
                        break;
                    case "汇总":
                        ls_hiddencol = "busdate,resume,billid,provider";
                        this.is_type = command;
                        break;
                }
                // Wrapping the list in commas makes the lookups match whole column names; for
                // example, ",busdate,resume,billid,provider," contains ",resume," but not
                // ",resum,". An empty list hides nothing.
                ls_hiddencol = ls_hiddencol == "" ? "" : "," + ls_hiddencol + ",";
                foreach (DataWindowColumn col in this.dw_report.dwColumn)
                {
                    if (col.Visible)
                    {
                        if (ls_col != "" && ls_col.IndexOf("," + col.ColumnName + ",") < 0)
                        {
                            modify = col.ColumnName + ".visible=0";
                            this.dw_report.Modify(modify);
                        }
                        if (ls_hiddencol.IndexOf("," + col.ColumnName + ",") >= 0)
                        {
                            modify = col.ColumnName + ".visible=0";
                            this.dw_report.Modify(modify);
                        }
                    }
                }
                this.dw_report.config = null;
                // Makes the reloaded report read-only before its child data is loaded.
                this.dw_report.Modify("datawindow.Readonly='yes'");
                this.DataWindowChildLoadInfo(null, this.dw_report, "", "local", "NO", "no");
                this.dw_report.SetRedrawOn();
            }
            else
            {
                switch (command)
                {
                    case "盘点":
                        is_style = "盘盈,盘亏,";
                        break;
                    case "调拨":
                        ls_hiddencol = "busdate,depart,provider";
                        is_style = "内部调入,内部调出,";
                        break;
                    case "退货":
                        ls_hiddencol = "busdate,depart,provider";
                        is_style = "退货,";
                        break;
                    case "验收":
                        ls_hiddencol = "busdate,depart,provider";
                        is_style = "进货,";
                        break;
                    case "销售":
                        ls_hiddencol = "busdate,depart,provider";
                        is_style = "销售,销售退货,";
                        break;
                    case "库存修正":
                        ls_hiddencol = "busdate,depart,provider";
                        is_style = "库存调低,库存调高,";
                        break;
                    case "损溢":
                        ls_hiddencol = "busdate,depart,provider";
                        is_style = "报损,报溢,";
                        break;
                    default:
                        is_style = "";
                        break;
                }
                // The filter matches when ",<resume>," occurs inside ",<is_style>"; e.g.
                // is_style "退货," gives ",退货," which contains ",退货,". An empty is_style ("全部") makes
                // the second clause true, so every row shows.
                ls_Clwhere = string.Format("(',{0}' like '%,' + resume + ',%') or '{0}'='' ", is_style);
                // Redraw stays off while the filter is set and applied, so the report repaints
                // only once.
                this.dw_report.SetRedrawOff();
                this.dw_report.SetFilter(ls_Clwhere);
                this.dw_report.Filter();
                this.dw_report.SetRedrawOn();
            }
        }

        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {
            // Overwrites only these two keys and returns the same dictionary it received.
            qs["type"] = is_type;
            qs["style"] = is_style;
            return qs;
        }
    }
}
