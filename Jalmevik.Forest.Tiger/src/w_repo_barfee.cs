/*
 * A variant of the barcode print report that runs the base initialization with the barprn query
 * window and then switches to its own. When the window name is exactly `w_repo_barfee`, the label
 * and quick box are hidden and a "费用生成" button is added. `startdate` is removed from both the
 * opened query values and the initial query. Every refresh leaves the report editable.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using Microsoft.Win32;

namespace Jalmevik.Forest.Tiger
{
    public class w_repo_barfee : w_repo_barprn
    {
        public w_repo_barfee()
        {
        }

        public override void ue_initializtion()
        {
            is_query_window = "dw_repo_barprn_query";
            // The base initialization sees the barprn query name. The reassignment after it makes
            // later queries open the barfee query window.
            base.ue_initializtion();
            is_query_window = "dw_repo_barfee_query";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Windows of other names that reuse this class keep the base layout.
            if (this.WindowName == "w_repo_barfee")
            {
                this.label1.Visible = false;
                this.QuickBox.Visible = false;
                GroupBox gb;
                gb = CreateHButton("费用生成", 5, 0);
                gb.Parent = this.panel1;
                gb.Location = new Point(100, (this.panel1.Height - gb.Height) / 2);
                gb.Text = "";
            }
        }

        public override g.xdic ue_open_query(string as_query_window, string as_filter = "", object as_data = null)
        {
            g.xdic jdata = null;
            jdata = base.ue_open_query(as_query_window, as_filter, as_data);
            if (jdata != null)
            {
                // Only non-null results lose the `startdate` entry.
                jdata.Remove("startdate");
            }
            return jdata;
        }

        public override bool ue_refresh()
        {
            bool rc = base.ue_refresh();
            this.dw_report.SetRedrawOff();
            // Clears read-only mode after every refresh so report cells can be edited.
            dw_report.Modify("dataWindow.Readonly='no'");
            this.dw_report.SetRedrawOn();
            return rc;
        }

        public override void InitQuery(g.xdic qs)
        {
            // A null query becomes an empty dictionary, so neither the base call nor `Remove`
            // receives null.
            if (qs == null) qs = new g.xdic();
            base.InitQuery(qs);
            qs.Remove("startdate");
        }

    }

}
