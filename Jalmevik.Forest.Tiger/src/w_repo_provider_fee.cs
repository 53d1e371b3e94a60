/*
 * Shows a supplier fee report whose columns depend on a query mode. Both the radio group and
 * initialization call radio_CheckedChanged. It records the mode in is_type, reloads the
 * dw_repo_provider_fee object to undo earlier changes, and then hides or moves columns for that
 * mode. GetQueryData and InitQuery both put is_type into the query dictionary as "type", so the
 * current mode goes with every query.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using Sybase.DataWindow;


namespace Jalmevik.Forest.Tiger
{
    //供应商费用报表。
    public class w_repo_provider_fee : w_basic_zgreport
    {
        /// <summary>
        /// Starts empty so the first call from initialization is not skipped by the same-mode
        /// check.
        /// </summary>
        public string is_type = string.Empty;

        public w_repo_provider_fee()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            label1.Visible = false;
            QuickBox.Visible = false;

            GroupBox ToolHBox = CreateHRedioBox("费用项目,供应商汇总,供应商明细,供应商门店明细,费用明细,票据明细,供应商每月", "费用项目", 10, "");
            panel1.Controls.Add(ToolHBox);
            // Positioned relative to the hidden QuickBox, 30 pixels left of its right edge.
            ToolHBox.Location = new Point(QuickBox.Right - 30, (panel1.Height - ToolHBox.Height) / 2);
            ToolHBox.Text = "查询方式";
        }
        public override void ue_initializtion()
        {
            is_query_window = "dw_repo_provider_fee_query";
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_provider_fee";
            radio_CheckedChanged("费用项目", null);
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_value = string.Empty;
            string ls_columns = string.Empty;
            string ls_mynumber = string.Empty;
            string ls_lockname = string.Empty;
            string ls_item = string.Empty;

            string ls_type = "费用项目";


            // A string sender names the mode directly. Otherwise the sender must be a RadioButton:
            // an unchecked one is ignored, and the Tag of a checked one gives the mode.
            if (sender != null && sender is string)
            {
                ls_type = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                ls_type = (sender as RadioButton).Tag.ToString();
            }
            // Re-selecting the current mode returns at once and keeps the existing layout.
            if (is_type == ls_type) return;

            is_type = ls_type;
            ls_item = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();

            // Clearing and reassigning the object reloads it, dropping the hidden columns, sparse
            // settings and formats of the previous mode.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_item;
            switch (ls_type)
            {
                case "费用项目"://缺省的查询方式。
                    // ls_columns lists the columns to hide. ls_value, when set, lists the only
                    // columns to keep.
                    ls_columns = "busdate,billid,period,provider,contractid,organ,baldate,balid";
                    break;
                case "供应商汇总":
                    ls_columns = "busdate,billid,period,organ,resume,baldate,balid";
                    break;
                case "供应商明细":
                    ls_columns = "busdate,billid,period,organ";
                    dw_report.Modify("DataWindow.Sparse='provider'");
                    break;
                case "供应商门店明细":
                    ls_columns = "busdate,billid,period,baldate,balid";
                    dw_report.Modify("DataWindow.Sparse='organ'");
                    break;
                case "费用明细":
                    ls_columns = "busdate,billid,period,organ,baldate,balid";
                    dw_report.Modify("resume.x=200");
                    dw_report.Modify("DataWindow.Trailer.1.Height=88");
                    break;
                case "票据明细":
                    ls_columns = "organ";
                    dw_report.Modify("DataWindow.Sparse='billid'");
                    break;
                case "纳税方式":
                    dw_report.Modify("acctype.x=200");
                    dw_report.Modify("acctype.width=1100");
                    dw_report.Modify("DataWindow.Trailer.1.Height=88");
                    ls_value = "nums,comer,amount,ws_cost,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,acctype,sum_day,baldate,balid";
                    break;
                case "供应商每月":
                    ls_columns = "billid,period,organ,resume,baldate,balid";
                    dw_report.Modify("busdate.Format='yyyy-mm'");
                    dw_report.Modify("provider.x=200");
                    break;
                case "费用项目,供应商汇总,供应商明细，供应商门店明细,费用明细":
                    //可以不做任何修改。
                    break;
            }
            // Both lists are wrapped in commas for whole-name matching, and compute_1 is added to
            // the keep list. For example, 票据明细 gives ",organ,", which hides only organ.
            ls_value = ls_value == string.Empty ? string.Empty : ",compute_1," + ls_value + ",";
            ls_columns = ls_columns == string.Empty ? string.Empty : "," + ls_columns + ",";

            foreach (DataWindowColumn dwc in dw_report.dwColumn)
            {
                // Columns already hidden in the object are skipped.
                if (!(dwc.Visible)) continue;
                if (ls_value != string.Empty && ls_value.IndexOf("," + dwc.ColumnName + ",") < 0)
                {
                    ls_lockname = dwc.ColumnName + ".visible=0";
                    dw_report.Modify(ls_lockname);
                }
                if (ls_columns.IndexOf("," + dwc.ColumnName + ",") >= 0)
                {
                    ls_lockname = dwc.ColumnName + ".visible=0";
                    dw_report.Modify(ls_lockname);
                }
            }

            DataWindowChildLoadInfo("local");
            // Child data is loaded and one empty row is appended before redraw is restored.
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
        }

        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            qs["type"] = is_type;
            return qs;
        }

        public override void InitQuery(g.xdic qs)
        {
            // A null dictionary is replaced only locally, so in that case the caller never sees
            // the "type" entry. A dictionary that is passed in is the same object and does receive
            // it.
            if (qs == null) qs = new g.xdic();
            base.InitQuery(qs);
            qs["type"] = is_type;
        }
    }
}
