/*
 * Shows account reports, with a list of accounts on the left that filters the report on the right.
 * The account list is filled from its own SQL, with a first row of "%" for all accounts. Picking a
 * row filters the report by account code, and the radio box above the report switches between the
 * ledger object and the balance object. Double-clicking a bill column opens the bill.
 */
using System;
using System.Windows.Forms;
using System.Media;
using System.Drawing;
namespace Jalmevik.Forest.Tiger
{
    class w_repo_finance:w_basic_list
    {
        public w_repo_finance()
        {
            is_main_dw = "dw_report";
            RemoveObjectList = ",dw_tree,";
        }
         
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Each option's text is also its button Tag, matched in radio_CheckedChanged.
            GroupBox rd = CreateHRedioBox("帐户台帐查询,帐户余额统计,帐户综合统计", "帐户台帐查询", 10,"");
            dw_report.Parent.Controls.Add(rd);
            rd.Location = new Point(dw_report.Location.X, 5);
            rd.Text = "";
            // The report moves down to start 5 pixels below the radio box, so the two never
            // overlap.
            dw_report.Location = new Point(dw_report.Location.X,rd.Bottom + 5);
            this.splitContainer1.SplitterDistance = 100;
        }

        public override void ue_initializtion()
        {
            DSTable = "account_bank";
            is_query_window = "dw_repo_banktz_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_banktz";
            dw_tree.DataWindowObject = "dw_sys_finance_list";

        }
         public override void LoadDataWindowData(object obj)
         {
             string s_sql = string.Empty;
             string s_table = string.Empty;
             s_sql = dw_tree.is_sql;
             // The tree's SQL runs as a query and its result comes back as text, which is later
             // imported into the tree.
             s_table = zg.GetSQLResult(s_sql);


             dw_tree.Reset();
             // Row 1 is a fixed "所有帐户" row whose organ and code are "%", so picking it filters
             // nothing; the imported accounts follow it from row 2.
             dw_tree.InsertRow(0);
             dw_tree.SetItemString(1, "organ", "%");
             dw_tree.SetItemString(1, "code", "%");
             dw_tree.SetItemString(1, "name", "所有帐户");
             dw_tree.ImportString(s_table, Sybase.DataWindow.FileSaveAsType.Text);
             // Clears the report's change flags so that reloading the list does not leave the
             // report marked as edited.
             dw_report.ResetUpdateStatus();
         }

         public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
         { 
            string l_code = string.Empty;

            try
            {
                if (dw_tree.RowCount <= 0) return;
                if (e.RowNumber <= 0) return;
                l_code = dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "code").Trim();
                // A null or blank code becomes "%", which the LIKE filter below treats as matching
                // every account.
                if (l_code == string.Empty) l_code = "%";

                 
                    dw_report.SetRedrawOff();
                    dw_report.SetFilter("account_code like '" + l_code + "'");
                    dw_report.Filter();
           
                    // After filtering, the sort stored in the object's own definition is read back
                    // and applied again.
                    string sortstr = dw_report.Describe("DataWindow.Table.Sort");
                    dw_report.SetSort(sortstr);
                    dw_report.Sort();
               
                    dw_report.SetRedrawOn();

            }
            catch { }
            finally
            { 
               
            }

         }

         public override void radio_CheckedChanged(object sender, EventArgs e)
         {
             string s = string.Empty;
             if (((System.Windows.Forms.RadioButton)sender).Checked == false) return;
             dw_report.SetRedrawOff();
          
             s = ((System.Windows.Forms.RadioButton)sender).Tag.ToString();
             switch (s)
             {
                 case "帐户台帐查询":
                     // The object is only reassigned when it differs, because assigning it
                     // re-creates the grid.
                     if (dw_report.DataWindowObject != "dw_repo_banktz")
                     {
                         dw_report.DataWindowObject = "dw_repo_banktz";
                     }
                     break;
                 case "帐户余额统计":
                     if (dw_report.DataWindowObject != "dw_repo_bankjxc")
                     {
                         dw_report.DataWindowObject = "dw_repo_bankjxc";
                     }
                     break;
             }
             SetControlStyle(dw_report, "NO");
             DataWindowChildLoadInfo("local");
             dw_report.SetRedrawOn();
         }

         public override void dw_report_DoubleClick(object sender, EventArgs e)
         {
             // Double-clicking the "resume" or "billid" column runs the "显示票据" menu action.
             if (dw_report.CurrentObject == "resume" || dw_report.CurrentObject == "billid") RightMenuClicked("显示票据",null);
         }
    }
}
