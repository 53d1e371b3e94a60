/*
 * A list window where `dw_tree` lists suppliers and `dw_report` shows settlement ledger rows
 * narrowed to the focused supplier. `SetRightData` copies a row's `code` into `provider`.
 * `GetDetailDataWindowFilter` turns a code or a row dictionary into a `provider='...'` filter.
 * Moving focus in the tree rewrites the report's title text. Printing copies the report rows into
 * `dw_print`, saves them to a timestamped .psr file, and previews that file in a modal print
 * window before deleting it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ServiceProcess;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_balance_tz : w_basic_list 
    {
        public w_repo_balance_tz()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_repo_balance_tz_query";
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_balance_tz";
            this.dw_tree.DataWindowObject = "dw_datum_provider_list";
            this.dw_report.CorrelationKeyColumn = "provider"; // the supplier of a list row (SetRightData) that its rows are narrowed to
            DataWindowClearDate = "NO";
        }


        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_name = string.Empty;
            string ls_title = string.Empty;
            try
            {
                // These returns sit inside the `try`, so the `finally` block still runs. The title
                // then shows "供应商:" with no supplier.
                if (this.dw_tree.RowCount <= 0) return;
                if (e.RowNumber <= 0) return;
                base.dw_tree_RowFocusChanged(sender, e);
                // Null code or name columns are read as empty strings.
                ls_code = this.dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_tree.GetItemString(e.RowNumber, "code");
                ls_name = this.dw_tree.IsItemNull(e.RowNumber, "name") ? string.Empty : this.dw_tree.GetItemString(e.RowNumber, "name");
                // The supplier is shown only when it has a code. For example, code A01 and name X
                // give "[A01]X".
                if (ls_code != string.Empty) ls_title = "[" + ls_code + "]" + ls_name;
            }
            catch
            {
            }
            finally
            {
                // Redraw is switched off and on only when the call is not an application event.
                if (!IsAppEvent) this.dw_report.SetRedrawOff();
                dw_report.Modify("t_item.text='供应商:" + ls_title + "'");
                if (!IsAppEvent) this.dw_report.SetRedrawOn();
            }
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_wherestr = string.Empty;
            string ls_str = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_wherestr;
            string ls_sqlvalue = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            switch (ls_item.ToLower())
            {
                case "startdate":
                case "enddate":
                case "organ":
                case "type":
                    // These items return two spaces rather than an empty string, so they add no
                    // SQL condition and are kept out of the base handling.
                    ls_wherestr = "  ";
                    break;
                case "provider":
                    // Format argument 0 is unused, and only the escaped value is inserted as a
                    // code prefix.
                    ls_wherestr = string.Format(" and provider.code like '{1}%' ", ls_item, ls_sqlvalue);
                    break;
                case "jyfs":
                    // The item name is inserted as the column name with the casing it arrived in.
                    ls_wherestr = string.Format(" and provider.{0} like '{1}%' ", ls_item, ls_sqlvalue);
                    break;
                case "balance":
                    // Matches suppliers that have at least one contract whose balance field
                    // contains the value.
                    ls_wherestr = string.Format(" and exists(select 1 from contract where contract.balance like '%{0}%' and contract.provider=provider.code) ", ls_sqlvalue);
                    break;
                default:
                    ls_wherestr = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_wherestr;
        }

        public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
        {
            string ls_filter = string.Empty;
            string ls_code = string.Empty;
            g.xdic row = null;
            // The argument may be a supplier code or a row dictionary.
            if (obj is string)
            {
                ls_code = obj as string;
            }
            else if (obj is g.xdic)
            {
                row = obj as g.xdic;
                // The key is read only when a correlation column is set and the row contains it.
                // Otherwise the code stays empty and the filter becomes `provider=''`.
                if (dw_main.CorrelationKeyColumn != string.Empty)
                    if (row.ContainsKey(dw_main.CorrelationKeyColumn))
                        ls_code = row.GetString(dw_main.CorrelationKeyColumn);
            }
            // For example, code A01 gives `provider='A01'`.
            ls_filter = "provider='" + ls_code + "'";
            return ls_filter;
        }

        public override g.xdic SetRightData(g.xdic dic)
        {
            // Gives the row a `provider` key equal to its `code`, which is the column named as the
            // correlation key.
            dic["provider"] = dic["code"];
            return dic;
        }

        public override bool ue_print()
        {
            bool il_rc = false;
            string ls_title = string.Empty;
            string ls_filename = string.Empty;
            il_rc = uf_pur("P",ref ls_title);
            if (!il_rc)
            {
                // A failed check shows its message only when `uf_pur` returned a non-empty one.
                if (ls_title != string.Empty) MessageBox.Show(ls_title, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            string path = NoName.ApplicationPath + "\\RepoPrint\\";
            if (this.dw_main == null) return false;
            if (!this.dw_main.IsValid) return false;
            if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
            // The file name is the current time down to milliseconds (yyyyMMddHHmmssfff), so each
            // print gets its own file.
            ls_filename = string.Format(NoName.ApplicationPath + "\\RepoPrint\\{0}.psr", System.DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            dw_print.SetRedrawOff();
            this.dw_print.DataWindowObject = "dw_repo_balance_tz";
            this.dw_print.Reset();
            // Exports every report row, from row 1 to `RowCount`, and loads them into the print
            // DataWindow.
            List<g.xdic> list = this.dw_report.ExportJson(1, this.dw_report.RowCount, "", "");
            this.dw_print.ImportJson(list);
            this.dw_print.SetRedrawOn();

            dw_print.SaveAs(ls_filename, FileSaveAsType.XmlWithBlob);
            dw_report.SaveAs(ls_filename, FileSaveAsType.XmlWithBlob);

            w_basic_print w = new Jalmevik.Forest.Tiger.w_basic_print();
            w.PrintingSettings = this.PrintingSettings;
            w.system_dws = this.system_dws;
            w.dw_preview.SetRedrawOff();
            // The preview loads the saved file as its DataWindow object, and the path is also kept
            // in `Tag`.
            w.Tag = ls_filename;
            w.dw_preview.DataWindowObject = ls_filename;
            w.dw_preview.SetRedrawOn();
            w.ShowDialog();
            // Deleted only after the modal preview closes.
            System.IO.File.Delete(ls_filename);
            return true;;
        }

        public override bool ue_savexls()
        {
            // Excel export uses `dw_report` with no other arguments.
            return ue_savexls(this.dw_report, null, "");
        }
    }
}
