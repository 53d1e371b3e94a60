/*
 * Modal picker that shows the keys still free and returns the one the user double-clicks. The
 * caller puts tab-separated rows in Tag before ShowDialog, and OnLoad imports them into dw_1 using
 * the dw_keymap layout. A double-click on a data row replaces Tag with an xdic holding keycode and
 * keytag and closes the dialog with OK, so the caller should read Tag only after an OK result.
 */
using System;
using System.Windows.Forms;
using g;

using Sybase.DataWindow;


namespace Jalmevik.Forest.Tiger
{
    public partial class w_keymap_choose : Jalmevik.Forest.Tiger.wpfc_w_master
    {
	    #region ----- Construction -----
	
	    public w_keymap_choose()
	    {
		    InitializeComponent();
            this.dw_1.ib_dbClip = false;
            this.dw_1.DoubleClick += new System.EventHandler(this.dw_1_DoubleClick);
        }
	
	    #endregion ----- End Construction -----
	
	    #region ----- (Script) -----

        protected override void OnLoad(EventArgs e)
        {
            string ls_SQL = string.Empty;
            string ls_result = string.Empty;

            base.OnLoad( e);
            if (this.is_LibraryList == string.Empty) this.is_LibraryList = "app_keeper.dll";
            this.dw_1.LibraryList = this.is_LibraryList;
            this.dw_1.DataWindowObject = "dw_keymap";
            this.dw_1.SetRedrawOff();
            // Tag still holds the caller's text here; w_keymap_table fills it with the result of
            // its code_sys query.
            ls_result = this.Tag as string;
            this.dw_1.ImportString(ls_result, FileSaveAsType.Text);
            this.dw_1.SetRedrawOn();
        }

        #endregion

        #region ----- 事件(Event) -----
        private void dw_1_DoubleClick(object sender, EventArgs e)
        {
            int li_row = 0;
            decimal ldc_keycode;
            ldc_keycode = 0;
            string ls_keytag = string.Empty;

            ObjectAtPointer ls_ObjectAt = this.dw_1.ObjectUnderMouse;
            string objtype = ls_ObjectAt.Gob.Name;
            // A double-click on the empty background reports the DataWindow itself rather than a
            // row object, so it is ignored.
            if (objtype.ToUpper() == "DATAWINDOW") return;
            li_row = ls_ObjectAt.RowNumber;
            if (li_row <= 0 || li_row > this.dw_1.RowCount) return;
            // Null cells fall back to 0 and an empty string, so the returned xdic always carries
            // both keys.
            ldc_keycode = (this.dw_1.IsItemNull(li_row, "asc_code")) ? 0 : this.dw_1.GetItemDecimal(li_row, "asc_code");
            ls_keytag = (this.dw_1.IsItemNull(li_row, "Key_tag")) ? string.Empty : this.dw_1.GetItemString(li_row, "Key_tag");
            this.Tag = new xdic("keycode", ldc_keycode, "keytag", ls_keytag);
            // Setting DialogResult on a modal form closes it and returns OK from ShowDialog.
            this.DialogResult = DialogResult.OK;
        }

        #endregion
    }
}
