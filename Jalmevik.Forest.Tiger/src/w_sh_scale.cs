/*
 * Edits rows of the sh_scale table in a grid on top of w_basic_reedit. Focus on the serverid
 * column filters its drop-down to the current organ, and the first edit of a new row defaults
 * corpid. Double-clicking moresort picks a value from a chooser dialog, and the row button resets
 * that row's lastdate in the database through zg. The button handler is attached in the
 * constructor; the other handlers are overrides that call the base, except where moresort returns
 * early.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Microsoft.VisualBasic;

namespace Jalmevik.Forest.Tiger
{
    class w_sh_scale : w_basic_reedit
    {
        public w_sh_scale()
        {
            // Subscribed once per window instance, so each click on a row button runs
            // dw_report_ButtonClicked below.
            dw_report.ButtonClicked += new ButtonClickedEventHandler(this.dw_report_ButtonClicked);
        }
        public override void dw_report_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            base.dw_report_ItemFocusChanged(sender, e);
            if (e.ColumnName == "serverid")
            {
                DataWindowChild dwc = dw_report.GetChild("serverid");
                // For example, organ_code "A1" gives the filter branch_id='A1', leaving only that
                // branch's entries in the drop-down.
                dwc.SetFilter(string.Format("branch_id='{0}'", SYS.organ_code));
                dwc.Filter();
            } 
        }
        public override void ue_initializtion()
        {
            // Set before the base initialization; 1=1 is always true, so the clause adds no
            // restriction.
            is_sql_where = "   and 1=1             ";
            base.ue_initializtion();   
            DSTable = "sh_scale";
            dw_report.DataWindowObject = "dw_sh_scale_set";
        }
        public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_value = string.Empty;

            // Only a row still in New status, inserted but not yet modified, gets the default. A
            // corpid value already present is kept.
            if (dw_report.GetRowStatus(e.RowNumber, DataBuffer.Primary) == RowStatus.New)
            {
                ls_value = dw_report.IsItemNull(e.RowNumber, "corpid") ? string.Empty : dw_report.GetItemString(e.RowNumber, "corpid");
                if (ls_value == string.Empty)
                    dw_report.SetItemString(e.RowNumber, "corpid", SYS.corpid);
            }
            base.dw_report_ItemChanged(sender, e);
        }
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string ls_value = string.Empty;
            int li_row = 0;
            ObjectAtPointer oap = dw_report.ObjectUnderMouse;
            string ls_object = oap.Gob.Name;
            string ls_sql = string.Empty;

            //*设置双击后弹出的更多分类的属性
            li_row = oap.RowNumber;
            #region
            // Lower-casing makes the object-name match case-insensitive.
            if (ls_object.ToLower() == "moresort")
            {
                if (li_row > 0)
                {
                    ls_sql = string.Format("select code,name from code_list where class='ZH' and state='正常' order by code");
                    ls_value = dw_report.IsItemNull(li_row, "moresort") ? string.Empty : dw_report.GetItemString(li_row, "moresort");
                    // If the result is not a List<g.xdic>, the as cast yields null and the dialog
                    // receives a null list.
                    object dao = zg.GetSQLJSon(ls_sql);
                    List<g.xdic> lxd = dao as List<g.xdic>;
                    g.xdic dic = new g.xdic();
                    dic["Result"] = ls_value;
                    dic["list"] = lxd;
                    
                    w_basic_choose win = new w_basic_choose();
                    win.is_corpid = SYS.corpid;
                    win.Tag = dic;
                    win.is_LibraryList = is_LibraryList;
                    win.dwobject = "dw_organ_choose";
                    // Cancelling the dialog leaves the cell untouched.
                    if (win.ShowDialog() != DialogResult.OK) return;
                    ls_value = win.Tag.ToString();
                    dw_report.SetItemString(li_row, "moresort", ls_value);

                    // Enables saving because the cell was just changed in code.
                    ue_setMenu("m_save", "enabled", "true");
                }           
                
                
                // Returning here keeps the base double-click handler from running for moresort,
                // even when no row was hit.
                return;
            } 
            #endregion          
            base.dw_report_DoubleClick(sender, e);
        }
        void dw_report_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            int row = e.Row;
            string ls_sql = string.Empty;
            decimal li_code = 0;
            // Ignores clicks outside the row range.
            if (row <= 0 || row > dw_report.RowCount) return;
            li_code = dw_report.IsItemNull(row, "code") ? 0 : dw_report.GetItemDecimal(row, "code");
            // A null code reads as 0, so rows without a positive code are skipped.
            if (li_code <= 0) return;
            // The decimal code is appended as text; for example, code 12 gives "... where
            // code=12".
            ls_sql = "update sh_scale set lastdate='2000-01-01' where code=" + li_code;
            if (zg.ExecuteSQLTransaction(ls_sql))
            {
                MsgBox.Show("资料刷新成功!");
            }
            else
            {
                // On failure the message includes zg.ErrorMessage.
                MsgBox.Show("资料刷新失败:" + zg.ErrorMessage);
                return;
            }   
        }        
    }
}
