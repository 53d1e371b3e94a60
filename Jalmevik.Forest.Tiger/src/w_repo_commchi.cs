/*
 * Builds an account-table report that switches between the "明细" and "汇总" query modes.
 * radio_CheckedChanged stores the chosen mode in is_type and reloads the DataWindow object to
 * reset column visibility. In "汇总" mode it also hides the busdate column. GetQueryData then copies
 * is_type into the query dictionary under "type", and CheckQuery rejects date ranges longer than
 * one calendar month.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Sybase.DataWindow;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_commchi : w_basic_zgreport
    {
        /// <summary>
        /// The default matches the option that SetFormLayout preselects, so a query run before any
        /// radio change still sends "明细".
        /// </summary>
        public string is_type = "明细";
        public w_repo_commchi()
        {
        }
        public override void ue_initializtion()
        {
            // Assigned ahead of the base initialization, so any use of these values inside it sees
            // them rather than inherited defaults.
            this.DSTable = "account";
            is_query_window = "dw_acc_bmjxc_query";

          
            base.ue_initializtion();
            // LibraryList is set before DataWindowObject because the object name is looked up in
            // those libraries.
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_commchi";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;

            // The second argument is the option selected at start, kept equal to the default of
            // is_type.
            GroupBox rb = CreateHRedioBox("明细,汇总", "明细", 10, "");
            panel1.Controls.Add(rb);

            // Centres the group vertically in panel1; for example, a 40-pixel panel and a 30-pixel
            // group give a top of 5.
            rb.Location = new System.Drawing.Point(50, (panel1.Height - rb.Height) / 2);
            rb.Text = "查询方式";

        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;
            string ls_value = string.Empty;
            string ls_dw_show = string.Empty;
            string ls_dw_hide = string.Empty;
            string ls_column_name = string.Empty;
            string ls_show = string.Empty;

            // A string sender lets code pass a mode name directly; a RadioButton sender supplies
            // the mode through its Tag, not its Text.
            if (sender is string)
            {
                ls_type = sender as string;
            }
            else
            {
                // Switching radios raises CheckedChanged on both the old and the new button; only
                // the newly checked one gets past this.
                if (!((RadioButton)sender).Checked) return;
                ls_type = ((RadioButton)sender).Tag.ToString();
            }

            dw_report.SetRedrawOff();
            // Clearing the object and assigning it again reloads its definition, which undoes
            // columns hidden under the previous mode.
            ls_value = dw_report.DataWindowObject;
            dw_report.DataWindowObject = string.Empty;
            dw_report.DataWindowObject = ls_value;

            switch (ls_type)
            {
                case "明细":
                    is_type = ls_type;
                    break;
                case "汇总":
                    ls_dw_hide = "busdate";
                    is_type = ls_type;
                    break;
            }

            // Wrapping the list in commas makes the IndexOf test match whole names only:
            // ",busdate," does not match a column named busdate2.
            ls_dw_hide = ls_dw_hide == string.Empty ? string.Empty : "," + ls_dw_hide + ",";

            foreach (DataWindowColumn item in dw_report.dwColumn)
            {
                if (!item.Visible) continue;

                if (ls_dw_show != string.Empty)
                {
                    if (ls_dw_show.IndexOf("," + item.ColumnName + ",") < 0)
                    {
                        ls_column_name = item.ColumnName + ".visible=0";
                        dw_report.Modify(ls_column_name);
                    }
                }

                if (!(ls_dw_hide.IndexOf("," + item.ColumnName + ",") < 0))
                {
                    ls_column_name = item.ColumnName + ".visible=0";
                    dw_report.Modify(ls_column_name);
                }
            }
            
           dw_report.config=null;

           // The report is made read-only again after each reload, because reloading replaces the
           // object's settings.
           dw_report.Modify("datawindow.Readonly='yes'");

           DataWindowChildLoadInfo(null, dw_report, "", "local", "NO", "no");
           dw_report.SetRedrawOn();
        }

        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            // Passes the current mode along with the user's query fields.
            qs["type"] = is_type;
            return qs;
        }

        public override bool CheckQuery(ref string as_errmsg, g.xdic qs)
        {
            string sDate = string.Empty;
            string eDate = string.Empty;

            sDate = qs.GetString("startdate");
            eDate = qs.GetString("enddate");
            // Convert.ToDateTime throws on a string it cannot parse, so unparsable dates stop the
            // check with an exception.
            DateTime cur = Convert.ToDateTime(sDate);
            DateTime next = Convert.ToDateTime(eDate);

            // AddMonths clamps to the month's end, so a start on the 31st before a 30-day month
            // allows an end up to the 30th. An end equal to start plus one month passes, and a
            // rejected range returns false with as_errmsg unchanged.
            if (next > cur.AddMonths(1))
            {
                MsgBox.ShowError("该报表查询期间不能超过1个月!");
                return false;
            }
            return true;
        }
    }

}
