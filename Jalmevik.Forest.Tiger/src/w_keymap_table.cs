/*
 * Dialog for editing which key code triggers each key function on one POS id. The caller passes an
 * xdic in Tag with posid and corpid, and OnLoad lists every function whose state is not -1,
 * left-joined to that POS's keymap rows. The user assigns keys by pressing them, by
 * double-clicking a row to pick from w_keymap_choose, through the keycode dropdown, or by copying
 * another set through Inherit. Every edit enables SaveButton, which also serves as the
 * unsaved-changes flag: saving rewrites all keymap rows for the POS in one transaction and
 * disables it again, and OK saves first when it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;

using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using ItemChangedEventHandler = Sybase.DataWindow.ItemChangedEventHandler;
using System.IO;

namespace Jalmevik.Forest.Tiger
{
	public partial class w_keymap_table : Jalmevik.Forest.Tiger.wpfc_w_master
	{
		#region ----- Construction -----
		
		/// <summary>
		/// Cached result of the POS list query used by InheritButton_Click; it is filled on the
		/// first click and reused after that.
		/// </summary>
		public List<xdic> js = null;
        public xdic dic = null;
		public string ls_sql = string.Empty;
        public string ls_posid = string.Empty;
        public string ls_corpid = string.Empty;
        public string dwSyntax = string.Empty;

		public w_keymap_table()
		{
			this.InitializeComponent();
            this.dw_1.ib_dbClip = false;
            this.KeyPreview = true;
            this.cmdCancel.Click+=new System.EventHandler(this.cmbCancel_Click);
            this.SaveButton.Click+=new System.EventHandler(this.SaveButton_Click);
            this.butPrint.Click+=new System.EventHandler(this.ButPrint_Click);
			this.InheritButton.Click+=new System.EventHandler(this.InheritButton_Click);
            this.dw_1.ItemChanged+= new ItemChangedEventHandler(this.dw_1_ItemChanged);
            this.cmbEnter.Click+=new System.EventHandler(this.cmbEnter_Click);
            this.dw_1.DoubleClick += new System.EventHandler(this.dw_1_DoubleClick);
            this.dw_1.RightMenuClick += new System.EventHandler(this.RightMenuClicked);
        }
		#endregion
		
		#region ----- (Script) -----

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal;
        /// for example O'B\x becomes O''B\\x. A null value is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        protected override void OnLoad(EventArgs e)
        {
            string ls_result = string.Empty;
            string ls_code = string.Empty;

            base.OnLoad(e);
            if (this.is_LibraryList == string.Empty) this.is_LibraryList = "app_keeper.dll";
            this.dw_1.LibraryList = this.is_LibraryList;
            this.dw_1.DataWindowObject = "dw_pos_keymap";
            this.dw_1.SetRedrawOff();
            // Only an xdic Tag is taken, and posid and corpid are read from it straight after.
            if (this.Tag is xdic)
            {
                dic = this.Tag as xdic;
            }
            ls_posid = dic.GetString("posid");
            ls_corpid = dic.GetString("corpid");
            this.ls_sql = string.Format("select count(*) from keymap where posid='{0}'", SqlText(ls_posid));
            ls_result = zg.GetSQLResult(this.ls_sql);
            // Any non-empty result from the count query disables Save until something is edited.
            if (ls_result != string.Empty)
            {
                this.SaveButton.Enabled = false;
            }
            this.dwctrls.Add(dw_1);
            base.DataWindowChildLoadInfo(zg, "", "", "server", "NO", "no");
            DataWindowChild child = null;
            try
            {
                child = this.dw_1.GetChild("keycode");
            }
            catch { }
            // GetChild failures are swallowed. When the keycode dropdown exists, InsertRow(1) puts
            // an empty row at its top.
            if (child != null) child.InsertRow(1);
            // The left join keeps functions that have no mapping yet, with null keycode and
            // keytag. Function code '13' is always shown as keycode 13 with the tag Enter,
            // whatever keymap holds.
            this.ls_sql = string.Format(@"SELECT 
				'{0}' as posid,
				key_function.code,
				key_function.program,
				key_function.notes,
				(case when key_function.code='13' then 13 else keymap.keycode end) as keycode,
				(case when key_function.code='13' then 'Enter' else keymap.keytag end) as keytag,
				key_function.type,
				0 as state,				
				now(),
				'{1}' as corpid
				FROM key_function left join keymap on keymap.posid='{0}' and key_function.code=keymap.code
				where key_function.state<>-1
				order by key_function.notes", SqlText(ls_posid), SqlText(ls_corpid));
            ls_result = zg.GetSQLResult(this.ls_sql);
            if (ls_result != string.Empty)
            {
                this.dw_1.ImportString(ls_result, FileSaveAsType.Text);
                // Clearing the update flags makes the freshly loaded rows count as unchanged.
                this.dw_1.ResetUpdateStatus();
            }
            this.dw_1.SetRedrawOn();
            this.dw_1.RightMenu="清除,-,复制,-,升序,降序,-,查找,导出,打印,Excel导出";
        }

		private void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
			string ls_codes = string.Empty;
			string ls_where = string.Empty;
			
			DataWindowChild idw_term=null;
			try{
			idw_term = this.dw_1.GetChild("keycode");}catch{}
			
			if(idw_term!=null)
			{
				List<xdic> juser = this.dw_1.ExportJson(1,this.dw_1.RowCount,"",e.RowNumber.ToString());				
				// Each exported row's keycode goes into a comma list, and codes of 0 or below are
				// written as 0. With codes 65, -1 and 112 the filter becomes option1 not
				// in(65,0,112), which hides those keys in the dropdown.
				ls_codes = string.Join(",",from xdic d in juser select(d.GetInt32("keycode")<=0?"0":d.GetString("keycode")));
				if(ls_codes==string.Empty) return;
				ls_where="option1 not in("+ls_codes+")";
				idw_term.SetFilter(ls_where);
				idw_term.Filter();
			}
		}
		
		
		private void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			string ls_codes = string.Empty;
			string ls_where = string.Empty;
			
			// Only focus moving into the keycode column rebuilds the dropdown filter, using the
			// same list as dw_1_RowFocusChanged.
			if(e.ColumnName!="keycode") return;
			DataWindowChild idw_term=null;
			try{
			idw_term = this.dw_1.GetChild("keycode");}catch{}
			
			if(idw_term!=null)
			{
				List<xdic> juser = this.dw_1.ExportJson(1,this.dw_1.RowCount,"",e.RowNumber.ToString());				
				ls_codes = string.Join(",",from xdic d in juser select(d.GetInt32("keycode")<=0?"0":d.GetString("keycode")));
				if(ls_codes==string.Empty) return;
				ls_where="option1 not in("+ls_codes+")";
				idw_term.SetFilter(ls_where);
				idw_term.Filter();
			}
		}
		
		private void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
            string ls_tag = string.Empty;
            int ll_row = 0;

            // A keycode chosen in the dropdown is looked up by option1 in the child, and the
            // child's name becomes the row's keytag. When the name is empty, keytag is cleared,
            // and state is only reset to 0 when a name is found.
            if (e.ColumnName == "keycode")
            {
                DataWindowChild idw_term = this.dw_1.GetChild("keycode");
                if (e.Data == null || e.Data == string.Empty)
                {
                    this.dw_1.SetItemNull(e.RowNumber, "keytag");
                }
                else
                {
                    ll_row = idw_term.FindRow("option1=" + e.Data, 1, idw_term.RowCount);
                    if (ll_row > 0)
                    {
                        ls_tag = idw_term.IsItemNull(ll_row, "name") ? string.Empty : idw_term.GetItemString(ll_row, "name");
                        if (ls_tag != string.Empty)
                        {
                            this.dw_1.SetItemString(e.RowNumber, "keytag", ls_tag);
                            this.dw_1.SetItemDecimal(e.RowNumber, "state", 0);
                        }
                        else
                        {
                            this.dw_1.SetItemNull(e.RowNumber, "keytag");
                        }
                    }
                }
            }
            else
            {
                // A value of -1 in any other column clears both keycode and keytag for that row.
                if (e.Data == "-1")
                {
                    this.dw_1.SetItemNull(e.RowNumber, "keycode");
                    this.dw_1.SetItemNull(e.RowNumber, "keytag");
                }
            }
            // Every change marks the form as having unsaved edits.
            this.SaveButton.Enabled = true;
		}

        protected override void OnKeyDown(KeyEventArgs e)
        {
            int li_row = 0;
            int li_dwrow = 0;
            string ls_find = string.Empty;
            string ls_notes = string.Empty;
            int ll_CurrentRow = 0;

            // KeyPreview is on, so the form sees each key first; only keys pressed while dw_1 has
            // focus are treated as assignments.
            if (this.ActiveControl != this.dw_1) return;
            // KeyValue matches the Keys enum, so these checks let digit keys, numpad digits, the
            // period and decimal keys, Backspace and NumLock reach the grid as normal typing
            // rather than assigning them.
            if (0x30 <= e.KeyValue && e.KeyValue <= 0x39 && e.KeyCode != Keys.Back) return;
            if (96 <= e.KeyValue && e.KeyValue <= 105) return;
            if (e.KeyValue == 190 || e.KeyValue == 110) return;
            if (e.KeyValue == 8) return;
            if (e.KeyValue == 144) return;
            ls_find = "keycode=" + e.KeyValue.ToString();
            // The search skips the current row. With row 5 of 10 current and F2 (113) pressed,
            // rows 1 to 4 and then 6 to 10 are searched for keycode=113, so pressing a row's own
            // key again is not reported as a clash.
            if (this.dw_1.il_CurrentRow > 1) li_row = this.dw_1.FindRow(ls_find, 1, this.dw_1.il_CurrentRow - 1);
            if (this.dw_1.il_CurrentRow < this.dw_1.RowCount) li_dwrow = this.dw_1.FindRow(ls_find, this.dw_1.il_CurrentRow + 1, this.dw_1.RowCount);
            ll_CurrentRow = this.dw_1.il_CurrentRow;
            try
            {
                if (li_row > 0)
                {
                    ls_notes = this.dw_1.IsItemNull(li_row, "notes") ? string.Empty : this.dw_1.GetItemString(li_row, "notes");
                    // The error names the function that already owns the key, taken from its notes
                    // column.
                    MsgBox.ShowError("该键已被分配给" + ls_notes);
                    return;
                }
                if (li_dwrow > 0)
                {
                    ls_notes = this.dw_1.IsItemNull(li_dwrow, "notes") ? string.Empty : this.dw_1.GetItemString(li_dwrow, "notes");
                    MsgBox.ShowError("该键已被分配给" + ls_notes);
                    return;
                }

                this.dw_1.SetItemDecimal(this.dw_1.il_CurrentRow, "keycode", e.KeyValue);
                // Keys.ToString includes modifiers, so Ctrl+F2 is stored as "F2, Control".
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "keytag", e.KeyData.ToString());
                this.SaveButton.Enabled = true;
            }
            finally
            {
                // The finally block also runs after the early returns above, so the grid scrolls
                // back to the row that was current when the key was pressed.
                this.dw_1.SetRedrawOff();
                this.dw_1.ScrollToRow(ll_CurrentRow);
                this.dw_1.SetRedrawOn();
            }
        }

        private void dw_1_DoubleClick(object sender, EventArgs e)
        {
            string ld_sql = string.Empty;
            int li_row = 0;
            string li_codes = string.Empty;

            // The placeholder columns match the dw_keymap layout used by w_keymap_choose. The
            // option1 ranges exclude 48–57, 93–105, 8 and 144, which overlap the keys OnKeyDown
            // leaves to normal typing.
            ld_sql = string.Format(@"SELECT 'XXX' as PosID, 
					'' as kbs_Code,
					code_sys.option1 AS asc_code,
					code_sys.name AS Key_tag,
					'' AS Program, 
					'' as Pur_Code, 
					'' as NAME, 
					0 as State
				from code_sys where code_sys.class='KS'
					and (option1<48 or option1>57) and (option1<93 or option1>105) and option1 not in (8,144)");

            ObjectAtPointer ls_ObjectAt = this.dw_1.ObjectUnderMouse;
            string objtype = ls_ObjectAt.Gob.Name;
            if (objtype.ToUpper() == "DATAWINDOW") return;
            li_row = ls_ObjectAt.RowNumber;
            if (li_row <= 0 || li_row > this.dw_1.RowCount) return;
            List<xdic> juser = this.dw_1.ExportJson(1, this.dw_1.RowCount, "", li_row.ToString());
            // The codes already assigned on the exported rows become a comma list, in the same way
            // as the dropdown filter. With an empty list nothing is opened.
            li_codes = string.Join(",", from xdic d in juser select (d.GetInt32("keycode") <= 0 ? "0" : d.GetString("keycode")));
            if (li_codes == string.Empty) return;

            // The already-used codes are appended to the where clause, so the picker only offers
            // free keys.
            ld_sql = base_function.gf_add_where(ld_sql, " and code_sys.option1 not in (" + li_codes + ") ");
            // The same variable now holds the tab-separated result text handed to the picker
            // through Tag.
            li_codes = zg.GetSQLResult(ld_sql);

            w_keymap_choose w = new w_keymap_choose();
            w.is_LibraryList = this.is_LibraryList;
            w.Tag = li_codes;
            DialogResult dr = w.ShowDialog();
            if (dr == DialogResult.OK)
            {
                xdic ls_key = w.Tag as xdic;
                if (ls_key != null)
                {
                    this.dw_1.SetItemDecimal(li_row, "keycode", ls_key.GetDecimal("keycode"));
                    this.dw_1.SetItemString(li_row, "keytag", ls_key.GetString("keytag"));
                }
            }
            // Save is enabled even when the picker is cancelled.
            this.SaveButton.Enabled = true;
        }

        private void InheritButton_Click(object sender, EventArgs e)
        {
            string ls_SQL = string.Empty;
            string ls_items = string.Empty;
            string ls_code = string.Empty;
            string ls_posid = string.Empty;

            w_basic_inherit win = new w_basic_inherit();
            win.is_Library = "app_keeper.dll";
            win.is_target = this.ls_posid;
            // The list excludes the current POS, and the loop below skips it again along with
            // empty ids.
            ls_SQL = string.Format("select posid from poslist where type='Maxpos' and posid<>'{0}' order by posid", SqlText(this.ls_posid));
            if (js == null)
            {
                js = zg.GetSQLJSon(ls_SQL) as List<xdic>;
            }
            foreach (xdic dic in this.js)
            {
                ls_code = ForestJson.GetItem(dic, "posid");
                if (ls_code == string.Empty || ls_code == this.ls_posid) continue;
                // Each entry is written as a tab-separated pair whose value and label are both the
                // POS id.
                ls_items = ls_items + ls_code + "\t" + ls_code + "\r\n";
            }
            // The three fixed entries are always offered first; whichever one is picked is then
            // used as the source posid in the join below.
            ls_items = "通用模板\t通用模板\r\n拼音输入\t拼音输入\r\n全部清除\t全部清除\r\n" + ls_items;
            if (ls_items == string.Empty) return;
            win.is_data = ls_items;
            if (win.ShowDialog() != DialogResult.OK) return;
            if (win.Tag == null) return;
            ls_posid = win.Tag.ToString();
            if (ls_posid == this.ls_posid)
            {
                MsgBox.Show("源与目标不能相同!");
                return;
            }
            this.dw_1.SetRedrawOff();
            // Unlike OnLoad, the join reads keymap rows of the chosen source, while the posid
            // column still carries this form's POS. Saving afterwards therefore writes the copied
            // keys under the current POS.
            ls_SQL = string.Format(@"SELECT 
				'{0}' as posid,
				key_function.code,
				key_function.program,
				key_function.notes,
				(case when key_function.code='13' then 13 else keymap.keycode end) as keycode,
				(case when key_function.code='13' then 'Enter' else keymap.keytag end) as keytag,
				key_function.type,
				0 as state,
				now(),
				'{1}' as corpid
				FROM key_function left join keymap on keymap.posid='{2}' and key_function.code=keymap.code
				where key_function.state<>-1
				order by key_function.notes", SqlText(this.ls_posid), SqlText(ls_corpid), SqlText(ls_posid));
            ls_items = zg.GetSQLResult(ls_SQL);
            if (ls_items != string.Empty)
            {
                // The grid is only reset when the source query returns text; otherwise the current
                // rows stay.
                this.dw_1.Reset();
                this.dw_1.ImportString(ls_items, FileSaveAsType.Text);
                this.dw_1.ResetUpdateStatus();
            }

            this.dw_1.SetRedrawOn();
            this.SaveButton.Enabled = true;
        }
		
		private void ButPrint_Click(object sender, EventArgs e)
		{
			string ls_SQLSyntax=string.Empty;
			string ls_PrintLib = NoName.ApplicationPath+"\\RepoPrint\\";
			// The millisecond timestamp gives each print a separate temporary report file.
			string ls_TempPbl =string.Format(NoName.ApplicationPath+"\\RepoPrint\\{0}.psr",DateTime.Now.ToString("yyyyMMddHHmmssfff"));


            DataStore idw_print = new DataStore();
            idw_print.LibraryList = "app_keeper.dll";
            idw_print.DataWindowObject = "dw_keymap";
            ls_SQLSyntax = idw_print.Describe("DataWindow.Table.Select");
            // The SELECT stored in dw_keymap contains the literal ralsavo, which is replaced with
            // this POS id before the query runs.
            ls_SQLSyntax = ls_SQLSyntax.Replace("ralsavo", SqlText(ls_posid));

			string ls_temp = zg.GetSQLResult(ls_SQLSyntax);
			// Very short results are treated as no data, and then nothing is printed or previewed.
			if (ls_temp.Length > 10)
			{
				idw_print.ImportString(ls_temp, FileSaveAsType.Text);			
				if(!Directory.Exists(ls_PrintLib)) Directory.CreateDirectory(ls_PrintLib);
				// The data is saved as a PSR report, which the preview window then opens as its
				// DataWindowObject.
				idw_print.SaveAs(ls_TempPbl,FileSaveAsType.PSReport);
				w_basic_print win = new w_basic_print();
				win.dw_preview.SetRedrawOff();
				win.Tag = ls_TempPbl;
				win.dw_preview.DataWindowObject = ls_TempPbl;
				win.dw_preview.SetRedrawOn();
                win.ShowDialog();
				// The temporary file is removed only after the modal preview closes.
				File.Delete(ls_TempPbl);
			}
		}

        private void SaveButton_Click(object sender, EventArgs e)
        {
            StringBuilder msg = new StringBuilder();

            string ls_SQL = string.Empty;
            // The whole save is a single script: delete every keymap row for this POS, insert all
            // grid rows, then refresh keytag from code_sys names by keycode.
            ls_SQL = string.Format("delete from keymap where posid='{0}';", SqlText(this.ls_posid));
            msg.AppendLine(ls_SQL);
            var datarows = this.dw_1.ExportJson(1, this.dw_1.RowCount, "exportnull=yes", "moditime");
            ls_SQL = datarows.to_sql("keymap", "dbms=mariadb", "", "date_1");
            msg.AppendLine(ls_SQL);
            ls_SQL = @"update keymap inner join code_sys on code_sys.class='KS' and code_sys.option1=keymap.keycode
	set keymap.keytag=code_sys.name;";
            msg.AppendLine(ls_SQL);
            ls_SQL = msg.ToString();
            // The three statements run in one transaction, so a failure leaves the old keymap rows
            // in place and keeps Save enabled.
            if (ls_SQL != string.Empty && !zg.ExecuteSQLTransaction(ls_SQL))
            {
                MsgBox.ShowError(zg.ErrorMessage);
                return;
            }
            else this.SaveButton.Enabled = false;
        }

        private void cmbEnter_Click(object sender, EventArgs e)
        {
            // Pending edits are written first, then the form closes with OK once nothing is left unsaved.
            if (this.SaveButton.Enabled == true) SaveButton_Click(null, null);
            // After a failed save Save stays enabled, so the dialog remains open with the error
            // shown.
            if (this.SaveButton.Enabled == true) return;
            this.DialogResult = DialogResult.OK;
        }

        private void cmbCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Every thread in ThList is aborted when the form closes, and any error raised by
            // Abort is ignored.
            foreach (System.Threading.Thread p in ThList)
            {
                try
                {
                    p.Abort();
                }
                catch { }
            }
        }
		
		public override void RightMenuClicked(System.Object sender, System.EventArgs e)
		{
			string ls_text = string.Empty;

			if(sender is ToolStripMenuItem )
			{
				ls_text=(sender as ToolStripMenuItem).Text; 
			}else {return;}
			// Only the clear entry is handled here; it blanks the current row's key and marks the
			// form as changed.
			if(ls_text!="清除") return;
			int ll_row = this.dw_1.il_CurrentRow;
			if(ll_row<=0 ||ll_row >this.dw_1.RowCount) return;
			this.dw_1.SetItemNull(ll_row,"keycode");
			this.dw_1.SetItemNull(ll_row,"keytag");
			this.SaveButton.Enabled = true;
		}
		
		#endregion
	}
}
