/*
 * Sets up a report window over the account table that shows the dw_shopsell_check DataWindow with
 * the quick-search label and box hidden, and keeps the row focus indicator off whenever styling is
 * applied.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
     class w_shopsell_check : w_basic_zgreport
    {
        public w_shopsell_check()
        { }

        #region //窗体初始化
        public override void ue_initializtion()
        {
            DSTable = "account";
            is_query_window = "dw_shopsell_check_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_shopsell_check";
            label1.Visible = false; 
            QuickBox.Visible = false;
            // Moving the report up and adding 32 pixels to its height lets it use the area the
            // hidden controls would occupy.
            dw_report.Location = new Point(5,7);            
            dw_report.Height += 32;
        }
        #endregion

        public override void SetControlStyle(Object obj, string as_redraw = "YES")
        {
            base.SetControlStyle(obj, as_redraw);
            // This runs after the base styling, so the indicator stays off whatever the base call
            // sets.
            dw_report.SetRowFocusIndicator(RowFocusIndicator.Off);
        }
    }    
}
