/*
 * Shows a payment report for providers whose columns change with the mode picked in a radio box:
 * "明细", "商品汇总" or "供应商汇总". A new choice reloads the report object and hides the columns named for
 * that mode. The mode is kept in is_type and added to the query as "type", so the query knows
 * which layout is on screen.
 */
using System;
using System.Windows.Forms;
using System.Media;
using g;
using System.Drawing;
namespace Jalmevik.Forest.Tiger
{
    class w_repo_provider_payment : w_basic_zgreport
    {
        /// <summary>
        /// Starts empty, so the first mode choice never matches it and always applies its layout.
        /// </summary>
        public string is_type = string.Empty;
        public w_repo_provider_payment()
        { 
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            label1.Visible = false;
            QuickBox.Visible = false;
            GroupBox rd = CreateHRedioBox("明细,商品汇总,供应商汇总", "明细", 10,"");
            panel1.Controls.Add(rd);
            rd.Location = new Point(QuickBox.Right - 30, (panel1.Height - rd.Height) / 2);
            rd.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            dw_report.DataWindowObject = "dw_repo_organ_payment";
            is_query_window = "dw_repo_organ_payment_query";
            DataWindowClearDate = "NO";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string s_type = string.Empty;
            string s_dw = string.Empty;
            string control = string.Empty;
            string s_modiyfy = string.Empty;
            string s_control = string.Empty;
            string s_keys = string.Empty;
            // A plain string sender lets code choose a mode without a RadioButton.
            if (sender != null && sender is string)
            {
                s_type = sender as string;
            }
            else
            {
                if (((System.Windows.Forms.RadioButton)sender).Checked == false) return;
                s_type = ((System.Windows.Forms.RadioButton)sender).Tag.ToString();
            }
            // Choosing the mode that is already on screen does nothing, so the grid is not rebuilt
            // for nothing.
            if (is_type == s_type) return;
            is_type = s_type;
            s_dw = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
             // Assigning an empty object and then the same one re-creates it, so columns hidden
             // for the previous mode show again.
             dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = s_dw;
            switch (s_type)
            {
                case "商品汇总":
                    // Comma-separated names of the columns this mode hides; "明细" names none, so
                    // every column stays visible.
                    s_keys = "busdate,depart,organ,provider,resume,posid,receipt";
                    
                    break;
                case "供应商汇总":
                    s_keys = "busdate,depart,organ,code,main_barcode,name,unit,sort,resume,posid,receipt";
                    break;
            }
            control = control == string.Empty ? string.Empty : ",compute_1," + control + ",";
            // Wrapping the list in commas makes the search below match whole names only: ",code,"
            // is found in the "供应商汇总" list, while it is not found in the "商品汇总" list, even though
            // that list holds other names.
            s_keys = s_keys == string.Empty ? string.Empty : "," + s_keys + ",";
            foreach (n_dwobject.DataWindowColumn column in dw_report.dwColumn)
            {
                // Only columns that are visible right now are checked against the list.
                if (column.Visible)
                {
                    if (control != string.Empty && control.IndexOf("," + column.ColumnName + ",") < 0)
                    {
                        s_modiyfy = column.ColumnName + ".visible=0";
                        dw_report.Modify(s_modiyfy);
                    }
                    if (!(s_keys.IndexOf("," + column.ColumnName + ",") < 0))
                    {
                        s_modiyfy = column.ColumnName + ".visible=0";
                        dw_report.Modify(s_modiyfy);
                    }
                }

            }
             
            DataWindowChildLoadInfo("local");
            // An empty row is added after the reload.
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
        }

        public override xdic  ue_open_query(string as_query_window, string as_filter = "", object as_data = null)
        {
            DateTime ldt_busdate = new DateTime(1999, 1, 1);
            xdic _qs = null;
            _qs=base.ue_open_query(as_query_window,as_filter,as_data);
            // A null result from the query window is passed on as null; any other result is
            // returned as it came from the base.
            if(_qs == null) return null;
            return _qs;
        }

        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            // The current mode goes out with the query as "type".
            qs["type"] = is_type;
            return qs;
        }
        
    }
}
