/*
 * Runs a batch balance report over account_client with a 明细/汇总 mode switch. SetFormLayout adds the
 * radio group and seeds cxfs with 汇总. radio_CheckedChanged reloads dw_report's object and hides
 * the columns the chosen mode drops. GetQueryData passes cxfs into the query arguments, so the
 * retrieval matches the layout shown.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Drawing;

namespace Jalmevik.Forest.Tiger
{
    class w_batch_balance : w_basic_zgreport
    {
        public w_batch_balance()
        {
        }

        public override void SetFormLayout()
        {
            // 重载该函数时，该函数后个设置不能移动到别处，不能随意插入其他设置

            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            GroupBox gbox = CreateHRedioBox("明细,汇总", "汇总", 10, "");
            this.panel1.Controls.Add(gbox);
            gbox.Location = new Point(6, (this.panel1.Height - gbox.Height) / 2);
            gbox.Text = "查询方式";
            // cxfs must match the radio checked by default, so the first query runs in summary
            // mode before any click.
            cxfs = "汇总";
        }
        
        public override void ue_initializtion()
        {
            this.DSTable = "account_client";
            this.is_query_window = "dw_batch_balance_query";
            this.dw_report.LibraryList = this.is_LibraryList;
            base.ue_initializtion();
            // The report object is assigned only after the base initialisation has run with the
            // DSTable and is_query_window set above.
            this.dw_report.DataWindowObject = "dw_repo_balance_batch";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            String ls_cxfs = string.Empty;
            String ls_dwobject;
            String ls_column = string.Empty;
            String ls_modify = string.Empty;
            String ls_dropcolumn = string.Empty;

            // sender is either a mode string passed by code or the RadioButton that changed; for a
            // button only the newly checked one goes on, since the one being unchecked raises the
            // event too.
            if (sender != null && sender is string)
            {
                ls_cxfs = sender as string;
            }
            else
            {
                if ( !(sender as RadioButton).Checked)
                    return ;

                ls_cxfs = (sender as RadioButton).Tag.ToString();
            }
            cxfs = ls_cxfs;
            // Reassigning the same object through an empty name resets every column to its
            // designed visibility, so columns hidden by the previous mode reappear before this
            // mode hides its own.
            ls_dwobject = this.dw_report.DataWindowObject;
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_dwobject;
            this.dw_report.SetRedrawOff();

            this.SetControlStyle(this.dw_report, "NO");
            switch (ls_cxfs)
            {
                case "明细":
                    ls_dropcolumn = "";
                    break;
                case "汇总":
                    ls_dropcolumn = "busdate,billid,receid,billtype,remark";
                    break;
            }
            // The list is wrapped in commas so IndexOf matches whole names: for 汇总
            // ',busdate,billid,receid,billtype,remark,' contains ',billid,' but not ',bill,'. For
            // 明细 it stays empty and no column is hidden.
            ls_dropcolumn = (ls_dropcolumn == string.Empty) ? string.Empty : "," + ls_dropcolumn + ",";
            foreach (DataWindowColumn item in this.dw_report.dwColumn)
            {
                if (!item.Visible)
                    continue;
                if (ls_column != string.Empty && ls_column.IndexOf("," + item.ColumnName + ",") < 0)
                {
                    ls_modify = item.ColumnName + ".visible=0";
                    this.dw_report.Modify(ls_modify);
                }

                if (ls_dropcolumn.IndexOf("," + item.ColumnName + ",") < 0)
                    continue;

                ls_modify = item.ColumnName + ".visible=0";
                this.dw_report.Modify(ls_modify);
            }

            // Child dropdowns are reloaded for the rebuilt object and one blank row is inserted,
            // so the report is not empty before a query.
            base.DataWindowChildLoadInfo(null, this.dw_report, "", "local", "NO", "no");
            dw_report.InsertRow(0);

            this.dw_report.SetRedrawOn();
        }

        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            // Adds the current mode to the query arguments under cxfs.
            qs["cxfs"] = cxfs;
            return qs;
        }
    }
}
