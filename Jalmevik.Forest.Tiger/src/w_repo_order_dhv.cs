/*
 * Backs a report window over order data with four modes: 明细, 商品汇总, 订单汇总 and 供应商汇总. Picking a mode
 * stores it in is_type, reloads the report object, hides the visible detail columns in that mode's
 * group-by list, and adds one empty row. GetQueryData then sends is_type with every query, so the
 * last mode picked shapes the next query. is_type starts as 订单汇总.
 */
namespace Jalmevik.Forest.Tiger
{
    using Sybase.DataWindow;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using g;

    internal class w_repo_order_dhv : w_basic_zgreport
    {
        public string ls_Filter1 = string.Empty;
        public string is_type = "订单汇总";
        public w_repo_order_dhv()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            // These names are the mode strings that radio_CheckedChanged switches on. A name
            // without a matching case there hides no columns.
            GroupBox _Radio = CreateHRedioBox("明细,商品汇总,订单汇总,供应商汇总", "订单汇总", 10);
            this.panel1.Controls.Add(_Radio);
            // The box sits at the left edge because QuickBox and label1 have just been hidden. It
            // is centred vertically in panel1.
            _Radio.Location = new Point(16, (panel1.Height - _Radio.Height) / 2);
            _Radio.Text = "查询方式";
        }
        public override void ue_initializtion()
        {
            this.DSTable = "billdata_fath";
            is_query_window = "dw_repo_order_dhv_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_order_dhv";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string type = string.Empty;
            string ls_dw_report = string.Empty,
                expression = string.Empty,
                ls_aggregate = string.Empty,
                ls_content = string.Empty,
                ls_groupby = string.Empty,
                ls_addcolumn = string.Empty;

            // A string sender sets the mode directly, with no Checked test. Any other sender is
            // taken to be a RadioButton. CheckedChanged fires both for the button losing the check
            // and for the one gaining it, so returning on the unchecked one makes each switch run
            // once.
            if (sender != null && sender is string)
            {
                type = sender as string;
                
            }
            else
            {
                if (!(sender as RadioButton).Checked)
                    return;
                type = (sender as RadioButton).Tag.ToString();
            }

            this.is_type = type;
            ls_dw_report = this.dw_report.DataWindowObject;
            // Reassigning the object discards visibility changes made for the previous mode before
            // new ones are applied.
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_dw_report;
            this.dw_report.SetRedrawOff();
            SetControlStyle(this.dw_report, "NO");
            // Each mode maps to the columns it hides. For example, 商品汇总 hides orderid and
            // acceptid, while 明细 hides nothing.
            switch (type)
            {
                case "明细":
                    ls_groupby = "";
                    break;
                case "商品汇总":
                    ls_groupby = "orderid,acceptid";
                    break;
                case "订单汇总":
                    ls_groupby = "order_count,code,name,spec,unit,sort";
                    break;
                case "供应商汇总":
                    ls_groupby = "orderid,code,name,spec,unit,acceptid,sort";
                    break;
                default:
                    break;
            }
            // ls_content stays empty here, so only the group-by columns affect visibility.
            ls_content = ls_content == string.Empty ? string.Empty : ",compute_1," + ls_content + ",";
            // Names are wrapped in commas so that matching is exact: ",code," does not match a
            // column named code2.
            ls_groupby = ls_groupby == string.Empty ? string.Empty : "," + ls_groupby + ",";

            // Only detail-band columns and computes are considered. The getrow() row-number
            // compute is left visible in every mode.
            foreach (DataWindowColumn column in this.dw_report.dwColumn)
            {
                if (column.Type != "column" && column.Type != "compute") continue;
                if (column.Expression == "getrow()") continue;
                if (column.Band.ToLower() != "detail") continue;

                if (column.Visible)
                {
                    if (ls_content != string.Empty && ls_content.IndexOf("," + column.ColumnName + ",") < 0)
                    {
                        expression = column.ColumnName + ".visible=0";
                        this.dw_report.Modify(expression);
                    }

                    // Visible detail columns listed in the group-by set for the chosen mode are
                    // hidden.
                    if (!(ls_groupby.IndexOf("," + column.ColumnName + ",") < 0))
                    {
                        expression = column.ColumnName + ".visible=0";
                        this.dw_report.Modify(expression);
                    }
                }
            }
            DataWindowChildLoadInfo(null, this.dw_report);
            // Adds an empty row to the freshly reset report.
            this.dw_report.InsertRow(0);
            this.dw_report.SetRedrawOn();
        }


        /// <summary>
        /// The base result may be null. A fresh xdic is then used, so cxfs is always set on the
        /// returned query data.
        /// </summary>
        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            if (qs == null)
                qs = new xdic();
            // The chosen mode is passed to the query as cxfs.
            qs["cxfs"] = this.is_type;
            return qs;
        }
    }
}
