/*
 * Runs a billing report on billdata_fath that can be viewed in four modes: 明细, 汇总, 课别汇总 and 票据汇总.
 * Picking a mode reloads the report's DataWindow object and hides every visible column that is not
 * in that mode's column list. The chosen mode is kept in is_type, and ModifyQueryData writes it
 * into the query dictionary under "type". ue_initializtion applies the 汇总 layout once by calling
 * radio_CheckedChanged with the mode name as a plain string.
 */
using System;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_billdraw : w_basic_zgreport
    {
        /// <summary>
        /// Name of the current view mode. radio_CheckedChanged sets it on every layout pass, and
        /// ModifyQueryData reads it.
        /// </summary>
        public string is_type = string.Empty;
        public w_repo_billdraw()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            // The default 汇总 matches the layout that ue_initializtion applies through
            // radio_CheckedChanged.
            GroupBox gbox = CreateHRedioBox("明细,汇总,课别汇总,票据汇总", "汇总", 10);
            panel1.Controls.Add(gbox);
            gbox.Location = new System.Drawing.Point(60, (panel1.Height - gbox.Height) / 2);
            gbox.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            DSTable = "billdata_fath";
            is_query_window = "dw_bill_lose_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = is_LibraryList ;
            this.dw_report.DataWindowObject = "dw_repo_billdraw";

            // The mode name is passed as the sender string instead of a RadioButton, so the string
            // branch of radio_CheckedChanged handles it.
            this.radio_CheckedChanged("汇总", null);
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_radio_name = string.Empty;
            string ls_temp = string.Empty;
            string ls_column = string.Empty;
            string ls_modify = string.Empty;
            string ls_object = string.Empty;
            string ls_visible = string.Empty;
            string ls_x = string.Empty;
            // The sender is either a mode name (from ue_initializtion) or a RadioButton.
            // CheckedChanged fires both for the button losing its check and for the one gaining
            // it, so unchecked events return early.
            if (sender != null && sender is string)
            {
                ls_radio_name = sender as string;
            }
            else
            {

                RadioButton radio = sender as RadioButton;
                if (radio.Checked == false)
                    return;

                ls_radio_name = radio.Tag.ToString();
            }

            ls_object = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            // Clearing the object and assigning it again reloads its definition, which undoes the
            // visible=0 changes from the previous mode before this mode's columns are hidden.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_object;
            is_type = ls_radio_name;
            switch (ls_radio_name)
            {
                case "明细":
                    ls_column = "busdate,organ,export,import,billid,code,barcode,name,spec,unit,sort,provider,bill_amou,bill_cost,bill_price,cost_export,cost_import,spend,cost_spend,sort1,";
                    break;
                case "汇总":
                    ls_column = "code,barcode,name,spec,unit,sort,bill_amou,bill_cost,bill_price,cost_export,cost_import,cost_spend,";
                    break;
                case "票据汇总":
                    ls_column = "busdate,organ,export,import,billid,nums,bill_amou,bill_cost,bill_price,cost_export,cost_import,spend,cost_spend,";
                    break;
                case "课别汇总":
                    ls_column = "code,barcode,name,spec,unit,bill_amou,bill_cost,bill_price,sort1,";
                    break;
            }
            // The list is wrapped in commas so that IndexOf(","+name+",") matches whole names
            // only. For example, in 课别汇总 the column sort is hidden, because ",sort," does not
            // occur in the list even though ",sort1," does.
            ls_temp = ls_column == string.Empty ? string.Empty : ",compute_1," + ls_column + ",";
            ls_x = ls_x == string.Empty ? string.Empty : "," + ls_x + ",";
            foreach (DataWindowColumn dwc in dw_report.dwColumn)
            {
                if (dwc.Visible)
                {
                    // A column is kept if its name contains "compute_". If the mode is unknown,
                    // ls_temp is empty and no column is hidden.
                    if (ls_temp != string.Empty && 
                        ls_temp.IndexOf("," + dwc.ColumnName + ",") < 0 &&
                        dwc.ColumnName.IndexOf("compute_") < 0)
                    {
                        ls_modify = dwc.ColumnName + ".visible=0";
                        dw_report.Modify(ls_modify);
                    }

                    if (ls_x.IndexOf("," + dwc.ColumnName + ",") >= 0)
                    {
                        ls_modify = dwc.ColumnName + ".visible=0";
                        dw_report.Modify(ls_modify);
                    }
                }
            }
            DataWindowChildLoadInfo("local");
            // Row 0 appends one blank row at the end, so the freshly reloaded report is not shown
            // empty.
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// Writes the current mode under "type" into the given query dictionary and always returns
        /// true.
        /// </summary>
        public override bool ModifyQueryData(xdic obj = null)
        {
            string tempstr = string.Empty;
            if (obj == null)
                obj = new xdic();
            obj["type"] = is_type;
            return true;
        }
    }
}
