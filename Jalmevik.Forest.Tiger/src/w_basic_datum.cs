/*
 * A master/detail data-entry form: dw_1 holds the header record, dw_2 the detail rows linked to it
 * by "code", and dw_tree shares dw_1's data for browsing. A new record reuses a blank row or
 * inserts one, and typing its code fetches a server-issued bill id. That id is stamped onto the
 * header and onto every child DataWindow through its correlation key. Editing and menus are locked
 * when CenterID is set and IsDataManage is not "YES". Printing saves dw_main to a temporary .psr
 * file, filters it down to the current bill, then prints or previews it and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Data.SqlTypes;
using System.Drawing;

namespace Jalmevik.Forest.Tiger
{
    public class w_basic_datum : w_basic_column
    {
        public w_basic_datum()
        {
            ControlList += ",dw_tree,dw_1,dw_2,dw_3,dw_4,panel1";
            // Sets is_keycolumn to "code" only when it already holds a non-empty value; an empty
            // value is left as it is.
            is_keycolumn = is_keycolumn == string.Empty ? is_keycolumn : "code";

            AdvanceMenu = "id,code,barcode,name,sort,provider,organ,depart,operator,busdate,recdate,ver_date";
            is_MenuItems += ",m_verify,m_cancel,m_sort,m_custom,m_proview,m_print,m_preview,";
        }

        public override void AddControlEvent()
        {
            base.AddControlEvent();

            // is_FindStr matches blank rows, those whose code is null or empty; ue_addtive uses it
            // on dw_1 to reuse such a row instead of inserting another, and the provider
            // double-click negates it on dw_2.
            dw_1.is_FindStr = "isnull(code) or code=''";
            dw_2.is_FindStr = "isnull(code) or code=''";
            // Links dw_2 to its parent through the "code" column, and makes "code" dw_1's primary
            // column, which ue_print and ue_printview use to filter the printout.
            dw_2.is_FathColumns = "code";
            dw_2.is_UnionColumn = "code";
            dw_1.is_Primary = "code";
        }

        public override void CreateComponent()
        {
            base.CreateComponent();

            // Every DataWindow and panel1 is placed in the right-hand panel of the split
            // container; their position and border style are set later in SetFormLayout.
            splitContainer1.Panel2.Controls.Add(dw_1); dw_1.BorderStyle = DataWindowBorderStyle.None;

            splitContainer1.Panel2.Controls.Add(dw_2); dw_2.BorderStyle = DataWindowBorderStyle.FixedSingle; dw_2.ScrollBars = DataWindowScrollBars.HorizontalVertical;
            splitContainer1.Panel2.Controls.Add(dw_3); dw_3.BorderStyle = DataWindowBorderStyle.None;
            splitContainer1.Panel2.Controls.Add(dw_4);

            splitContainer1.Panel2.Controls.Add(panel1);
        }

        public override bool ue_RemoveMenu()
        {
            this.RemoveMenu(",m_verify,m_cancel,m_sort,m_custom,");
            return true;
        }

        public override bool ue_showMenu()
        {
            if (IsDataManage != "YES" && CenterID != string.Empty)
                this.RemoveMenu("m_new,m_addtive,m_save,m_delete");

            return base.ue_showMenu();
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // Called here so the menu items are trimmed for users without data-management rights
            // before the form is shown.
            this.ue_showMenu();

            splitContainer1.Dock = DockStyle.Fill;
            panel1.Visible = true;
            panel1.Dock = DockStyle.Top;

            dw_tree.Text = "浏览";

            // dw_1 sits directly below the top-docked panel1 and has a fixed size, so panel1 must
            // be docked before this line reads its Bottom.
            dw_1.Location = new Point(5, panel1.Bottom);
            dw_1.Size = new Size(676, 520);

            dw_1.BorderStyle = DataWindowBorderStyle.FixedSingle;
            dw_3.BorderStyle = DataWindowBorderStyle.None;

            dw_2.BorderStyle = DataWindowBorderStyle.None;

            dw_2.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.HorizontalVertical;

            dw_2.BringToFront();
        }

        public override void SetControlStyle(object obj, string as_redraw = "YES")
        {
            base.SetControlStyle(obj, as_redraw);

            // The focus indicator can be switched off only once dw_2 has both a library list and a
            // DataWindow object.
            if (dw_2.LibraryList != string.Empty && dw_2.DataWindowObject != string.Empty)
                dw_2.SetRowFocusIndicator(RowFocusIndicator.Off);
        }

        /// <summary>
        /// Empty override, so the base resize logic never runs and the fixed layout from
        /// SetFormLayout is kept.
        /// </summary>
        override protected void ue_resize()
        {
        }

        public override void ue_sharedata()
        {

            // dw_tree shares dw_1's rows, so the browse tree and the editor show one data set;
            // IsShardData records that sharing is in place.
            if (!dw_1.IsValid)
                return;

            if (dw_tree != null && dw_tree.IsValid)
            {
                dw_1.ShareData(dw_tree);

                dw_tree.IsShardData = true;
            }
        }

        public override bool ue_addtive() //新增
        {
            int ll_row = 0;
            string ls_power = string.Empty;
            bool ib_returnstr;
            
            // "A" is checked through uf_pur; when the check fails, a non-empty ls_power holds the
            // message to show.
            ib_returnstr = uf_pur("A", ref ls_power);
            if (!ib_returnstr)
            {
                if (ls_power != string.Empty)
                    MessageBox.Show(ls_power, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                
                return false;
            }

            dw_1.SetRedrawOff();

            // A blank row (see is_FindStr) is reused when one exists; InsertRow is called only
            // when FindRow returns 0.
            ll_row = dw_1.FindRow(dw_1.is_FindStr, 1, dw_1.RowCount);
            if (ll_row == 0)
            {
                ll_row = dw_1.InsertRow(0);
            }

            dw_1.ScrollToRow(ll_row);
            // Marking the row New makes a reused row save as an insert as well.
            dw_1.SetRowStatus(ll_row, DataBuffer.Primary, RowStatus.New);

            dw_1.il_CurrentRow = ll_row;
            // The operator name is cut to at most 10 characters, so a 14-character name keeps its
            // first 10 and a 6-character name is stored whole.
            dw_1.SetItem(ll_row, "operator", op_name.Substring(0, op_name.Length > 10 ? 10 : op_name.Length));

            if (dw_1.DataWindowColumnExists("corpid"))
                dw_1.SetItem(ll_row, "corpid", SYS.corpid);

            if (dw_1.DataWindowColumnExists("recdate"))
                dw_1.SetItem(ll_row, "recdate", DateTime.Now);

            dw_1.Modify("DataWindow.ReadOnly='no'");

            // Unlocks every valid DataWindow except dw_tree, so the details can be edited along
            // with the new header.
            foreach (n_dwobject p in dwctrls)
            {
                if (!p.IsValid || p.Name == "dw_tree")
                {
                    continue;
                }

                p.Modify("datawindow.Readonly='no'");
            }

            dw_1.Focus();

            if (dw_1.DataWindowColumnExists("code"))
                this.dw_1.SetColumn("code");

            this.dw_1.Modify("datawindow.Readonly='no'");

            dw_1.SetRedrawOn();
            dw_1.Focus();

            return true;
        }

        public override bool GetReadOnly()
        {
            bool readOnly = false;

            string ls_power = string.Empty, ls_code = string.Empty;

            readOnly = base.GetReadOnly();

            if (readOnly)
                return readOnly;
            else
                if (this.CenterID != string.Empty && this.IsDataManage != "YES")
                    return true;
                else
                    return false;
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            switch (e.ColumnName)
            {
                case "code":
                    // A code shorter than ai_masklen is rejected. With ai_masklen 4, "AB1" is
                    // refused, while for "ABCD123" only "ABCD" is sent as the prefix for the
                    // server bill id.
                    if (e.Data.Length < ai_masklen)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    base.dw_1_ItemChanged(sender, e);

                    // With no bill code configured, the typed code is kept as entered and no
                    // server id is requested.
                    if (is_bill_code == string.Empty)
                        return;

                    string ls_requestid = zg.GetServerBillid(SYS.corpid, is_bill_code, e.Data.Substring(0, ai_masklen), 0, zg.Database);

                    // An empty id from the server rejects the entry, which leaves the row without
                    // a code.
                    if (ls_requestid == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    dw_1.SetRedrawOff();

                    // Only child DataWindows that have a library and an object loaded are touched.
                    // Each of their rows gets corpid, and where the child correlates on "code",
                    // the new id in its key column.
                    foreach (n_dwobject p in dw_chi)
                    {
                        if (p.LibraryList == string.Empty || p.DataWindowObject == string.Empty)
                            continue;

                        p.SetRedrawOff();

                        for (int i = 1; i <= p.RowCount; i++)
                        {
                            if (p.is_UnionColumn == string.Empty)
                                continue;

                            if (p.DataWindowColumnExists("corpid"))
                                p.SetItem(i, "corpid", SYS.corpid);

                            if (p.CorrelationKeyColumn != string.Empty && p.CorrelationDataColumn == "code")//关联父dw的
                                if (p.DataWindowColumnExists(p.CorrelationKeyColumn))
                                    p.SetItem(i, p.CorrelationKeyColumn, ls_requestid);
                        }

                        p.Modify("datawindow.Readonly='no'");
                        p.SetRedrawOn();
                    }

                    dw_1.Modify("datawindow.Readonly='no'");

                    // The typed text is replaced with the server-issued id. Ending with
                    // RejectAndAllowFocusChange discards the typed value but keeps this SetItem,
                    // and the user can still leave the column.
                    dw_1.SetItem(e.RowNumber, "code", ls_requestid);

                    if (dw_1.DataWindowColumnExists("corpid"))
                        dw_1.SetItem(e.RowNumber, "corpid", SYS.corpid);

                    if (dw_1.DataWindowColumnExists("operator"))
                        this.dw_1.SetItem(e.RowNumber, "operator", op_code);

                    if (dw_1.DataWindowColumnExists("recdate"))
                        dw_1.SetItem(e.RowNumber, "recdate", (SqlDateTime)System.DateTime.Now);

                    // BillRetrieved records the id, so later code can tell which ids this form
                    // obtained.
                    BillRetrieved.Add(ls_requestid);

                    e.Action = ItemChangedAction.RejectAndAllowFocusChange;

                    dw_1.SetRedrawOn();
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }

        public override void dw_1_DoubleClick(object sender, EventArgs e)
        {
            string ls_org_code = string.Empty;
            string ls_sql = string.Empty;
            string ls_value = string.Empty;
            string ls_null = string.Empty;
            string ls_provider = string.Empty;
            string ls_dddb = string.Empty;
            string ls_code = string.Empty;
            string ls_busdate = string.Empty;

            int ll_row = 0;
            string ls_filt = string.Empty;

            ObjectAtPointer result = dw_1.ObjectUnderMouse;
            string ls_obj = result.Gob.Name;

            // Only a double-click on the "provider" object opens the chooser; any other object
            // re-enables the clipboard-on-double-click behaviour.
            if (ls_obj == string.Empty)
                return;

            switch (ls_obj)
            {
                case "provider":
                    if (ib_verify)
                        return;

                    if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount)
                        return;

                    if (!dw_1.DataWindowColumnExists("id"))
                        return;

                    // A provider can be picked only when the current row is in range and has a
                    // non-empty id.
                    ls_null = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");

                    if (ls_null == string.Empty)
                        return;

                    if (dw_2.is_FindStr != string.Empty)
                        ls_sql = dw_2.is_FindStr;

                    if (ls_sql == string.Empty)
                        if (dw_2.DataWindowColumnExists("code"))
                            ls_sql = "isnull(code) or code=''";

                    // Wraps the blank-row test in "not", so FindRow locates detail rows that
                    // already have a code. With the default this gives " (not (isnull(code) or
                    // code=''))", and any match makes the method return without changes.
                    ls_sql = " (not (" + ls_sql + "))";

                    try
                    {
                        if (dw_2.FindRow(ls_sql, 1, dw_2.RowCount) > 0)
                            return;

                        // The chooser is used only when the column's dropdown is d_dddw_provider;
                        // a Describe failure also ends the handler.
                        ls_dddb = dw_1.Describe("provider.DDDW.name").ToLower();
                    }
                    catch
                    {
                        return;
                    }

                    if (ls_dddb != "d_dddw_provider")
                        return;

                    // Turned off so this double-click opens the dialog and does not take the
                    // clipboard action.
                    dw_1.OnDoubleClickClipboard = false;

                    w_provider_choose dlg = new w_provider_choose();

                    dlg.is_LibraryList = is_LibraryList;
                    dlg.zg = zg;

                    DialogResult result1 = dlg.ShowDialog();

                    if (result1 != System.Windows.Forms.DialogResult.OK) return;

                    // The dialog returns the chosen provider in its Tag; an empty value leaves the
                    // row unchanged.
                    ls_provider = dlg.Tag.ToString();

                    if (ls_provider == string.Empty) return;

                    dw_1.SetItem(dw_1.il_CurrentRow, "provider", ls_provider);


                    //合同处理
                    if (dw_1.DataWindowColumnExists("contractid"))
                    {


                        // The contract is cleared first, so a contract from another provider never
                        // stays on the row. It is refilled only when the dropdown, filtered by the
                        // new provider, has exactly one contract left.
                        dw_1.SetItem(dw_1.il_CurrentRow, "contractid", "");

                        DataWindowChild ldwc_rich = dw_1.GetChild("contractid");
                        ldwc_rich.SetFilter("provider='" + ls_provider + "'");
                        ldwc_rich.Filter();
                        if (ldwc_rich.RowCount == 1)
                            dw_1.SetItem(dw_1.il_CurrentRow, "contractid", ldwc_rich.GetItemString(1, "id"));
                    }

                    // A simulated Tab key moves the cursor out of the provider column once the
                    // value is set.
                    base_function.KeyPress("tab");

                    break;
                default:
                    dw_1.OnDoubleClickClipboard = true;
                    break;
            }
        }

        public override n_dwobject GetBatchDataWindowObject()
        {
            // dw_2, the detail DataWindow, is the one returned for batch operations.
            return dw_2;
        }

        public override bool ue_print()
        {
            bool ib_returnstr = false;
            string ls_power = string.Empty, as_content = string.Empty;
            string[] ls_objs = null;
            string ls_printer = string.Empty, ls_findStr = string.Empty;
            int li_qty = 1;

            // "P" is checked through uf_pur; a bill id and a successful save are needed before
            // anything is printed.
            ib_returnstr = uf_pur("P", ref ls_power);

            if (!ib_returnstr)
            {
                if (ls_power != string.Empty)
                    MessageBox.Show(ls_power, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }

            if (is_billid == string.Empty)
                return false;

            if (ue_save() == false)
                return false;

            // When some bill_style entry's code starts with "dw_", the base printing routine is
            // used and the steps below are skipped.
            if (bill_style != null && bill_style.Count > 0)//个性化打印
            {
                List<str_bill_print> ls = bill_style.FindAll(delegate(str_bill_print row) { return row.code.StartsWith("dw_"); });

                if (ls != null && ls.Count > 0)
                {
                    return base.ue_print(false);
                }
            }

            if (dw_main == null)
                return false;

            if (dw_main.LibraryList == string.Empty || dw_main.DataWindowObject == string.Empty)
                return false;

            // The layout is written to RepoPrint under a millisecond timestamp name. dw_print
            // loads that copy, so any change made for printing leaves dw_main as it is.
            if (!System.IO.Directory.Exists(Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\"))
                System.IO.Directory.CreateDirectory(Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\");

            string ls_file = string.Format(Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\{0}.psr", DateTime.Now.ToString("yyyyMMddHHmmssfff"));

            dw_main.SaveAs(ls_file, FileSaveAsType.Powerbuilder);
            
            dw_print.DataWindowObject = ls_file;

            // Sets color and pen color on each named object to one fixed value. Objects without
            // that property throw, and the empty catch skips them.
            ls_objs = dw_main.ObjectList.Split(',');

            foreach (string p in ls_objs)
            {
                if (p == string.Empty)
                    continue;

                try
                {
                    dw_print.Modify(p + ".color=" + 33554432);
                }
                catch {; }

                try
                {
                    dw_print.Modify(p + ".pen.color=" + 33554432);
                }
                catch {; }
            }

            try
            {
                dw_print.SetRedrawOff();

                // The filter tries dw_main's primary column first, then "id", then "code". With
                // is_Primary "code" and bill id "B001" it gives code='B001'; if none of the
                // columns exists, the filter string stays empty.
                if (dw_main.DataWindowColumnExists(dw_main.is_Primary))
                {
                    ls_findStr = dw_main.is_Primary + "='" + is_billid + "'";
                }
                else
                    if (dw_main.DataWindowColumnExists("id"))
                    {
                        ls_findStr = "id='" + is_billid + "'";
                    }
                    else
                        if (dw_main.DataWindowColumnExists("code"))
                        {
                            ls_findStr = "code='" + is_billid + "'";
                        }

                dw_print.SetFilter(ls_findStr);
                dw_print.Filter();

                dw_print.Modify("datawindow.Readonly='yes'");
                dw_print.Modify("DataWindow.Print.Preview='yes'");


                // Orientation and printer come from PrintingSettings when set: landscape maps to
                // 1, anything else to 0.
                if (this.PrintingSettings != null)
                {
                    if (this.PrintingSettings.PrinterSettings.DefaultPageSettings.Landscape)
                        dw_print.Modify("DataWindow.Print.Orientation=1");
                    else
                        dw_print.Modify("DataWindow.Print.Orientation=0");

                    ls_printer = this.PrintingSettings.PrinterName;

                    dw_print.Modify(string.Format("DataWindow.Printer='{0}'", ls_printer));
                }
            }
            catch {; }
            finally
            {
                dw_print.SetRedrawOn();
            }

            // The print id falls back to the window name and is stored back when it was empty.
            string as_print_id = is_print_id == string.Empty ? this.WindowName : is_print_id;

            if (is_print_id == string.Empty)
                is_print_id = as_print_id;

            try
            {
                dw_print.Print();

                // prncount goes up only after RecordPrintLog succeeds. A null count counts as 0,
                // so the first print stores 1.
                if (RecordPrintLog(ref zg, is_billid, "", li_qty))
                {
                    if (dw_main.DataWindowColumnExists("prncount"))
                    {
                        RowStatus status = dw_main.GetRowStatus(dw_main.il_CurrentRow, DataBuffer.Primary);

                        int newqty = dw_main.IsItemNull(dw_main.il_CurrentRow, "prncount") ? 0 : (int)dw_main.GetItemDouble(dw_main.il_CurrentRow, "prncount");

                        dw_main.SetRedrawOff();

                        dw_main.SetItem(dw_main.il_CurrentRow, "prncount", (double)(newqty + li_qty));

                        // The row status read before the update is put back, so the higher print
                        // count does not mark the row as modified.
                        dw_main.SetRowStatus(dw_main.il_CurrentRow, DataBuffer.Primary, status);

                        dw_main.SetRedrawOn();
                    }
                }

            }
            catch
            {
                // Any print failure returns false; the finally block still deletes the temporary
                // layout file.
                return false;
            }
            finally
            {
                System.IO.File.Delete(ls_file);
            }

            return true;
        }

        public override bool ue_printview()
        {
            bool ib_returnstr = false;

            string ls_power = string.Empty, as_content = string.Empty;
            string[] ls_objs = null;
            w_basic_print ldlg_preview = null;
            string ls_findStr = string.Empty;
            ib_returnstr = uf_pur("P", ref ls_power);

            if (!ib_returnstr)
            {
                if (ls_power != string.Empty)
                    MessageBox.Show(ls_power, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }

            if (is_billid == string.Empty)
                return false;

            if (ue_save() == false)
                return false;

            if (bill_style != null && bill_style.Count > 0)//个性化打印
            {
                // Unlike ue_print, a style whose id equals WindowName also sends preview to the
                // base implementation.
                List<str_bill_print> ls = bill_style.FindAll(delegate(str_bill_print row) { return (row.code.StartsWith("dw_") || row.id == WindowName); });

                if (ls != null && ls.Count > 0)
                {
                    return base.ue_printview();
                }
            }

            if (dw_main == null)
                return false;

            if (dw_main.LibraryList == string.Empty || dw_main.DataWindowObject == string.Empty)
                return false;

            if (!System.IO.Directory.Exists(Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\"))
                System.IO.Directory.CreateDirectory(Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\");

            string ls_file = string.Format(Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\{0}.psr", DateTime.Now.ToString("yyyyMMddHHmmssfff"));

            dw_main.SaveAs(ls_file, FileSaveAsType.Powerbuilder);

            dw_print.DataWindowObject = ls_file;

            ls_objs = dw_main.ObjectList.Split(',');

            foreach (string p in ls_objs)
            {
                if (p == string.Empty)
                    continue;

                try
                {
                    dw_print.Modify(p + ".color=" + 33554432);
                }
                catch {; }

                try
                {
                    dw_print.Modify(p + ".pen.color=" + 33554432);
                }
                catch {; }
            }

            try
            {
                if (dw_main.DataWindowColumnExists(dw_main.is_Primary))
                {
                    ls_findStr = dw_main.is_Primary + "='" + is_billid + "'";
                }
                else
                    if (dw_main.DataWindowColumnExists("id"))
                    {
                        ls_findStr = "id='" + is_billid + "'";
                    }
                    else
                        if (dw_main.DataWindowColumnExists("code"))
                        {
                            ls_findStr = "code='" + is_billid + "'";
                        }

                dw_print.SetRedrawOff();
                dw_print.SetFilter(ls_findStr);
                dw_print.Filter();

                dw_print.Modify("datawindow.Readonly='yes'");
                dw_print.Modify("DataWindow.Print.Preview='yes'");
            }
            catch
            {; }
            finally
            {
                dw_print.SetRedrawOn();
            }

            // The filtered, read-only dw_print is saved over the temporary file, so the preview
            // window loads the filtered view. The file is deleted after the modal preview closes.
            dw_print.SaveAs(ls_file, FileSaveAsType.Powerbuilder);

            ldlg_preview = new w_basic_print();
            ldlg_preview.PrintingSettings = this.PrintingSettings;
            ldlg_preview.system_dws = this.system_dws;

            ldlg_preview.dw_preview.SetRedrawOff();
            ldlg_preview.Tag = ls_file;
            ldlg_preview.dw_preview.DataWindowObject = ls_file;

            ldlg_preview.dw_preview.SetRedrawOn();
            ldlg_preview.ShowDialog();

            System.IO.File.Delete(ls_file);



            return true;
        }

    }
}
