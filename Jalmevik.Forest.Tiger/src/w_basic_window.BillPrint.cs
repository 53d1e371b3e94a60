/*
 * Adds to the sheet window its bill output and row navigation: filling `{column}` placeholders in
 * template files with DataWindow values, loading FastReport templates with JSON-derived tables,
 * and opening drill-down or search windows. `FormatBillToXML` and `FormatBillToText` follow the
 * same pattern: split a template into head, a repeated detail part and a tail, then fill the head
 * and tail from the master row and repeat the detail part once per child row. `CreateEmptyLabel`
 * generates a FastReport template when needed and hands it to `ue_printxx`, which loads it through
 * `CreateFastReportFromJson` and opens the print/design dialog. Most of the FastReport methods
 * share the static `FastReportConfig.report`, so loading must happen before the printer is set or
 * the dialog is shown.
 */
using System.Data;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FastReport;
using FR.Common;

using System.Xml;
using Sybase.DataWindow;
using System.Drawing.Printing;
using System.Dynamic;
using g;
using static Jalmevik.NoName;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_window : wpfc_w_sheet
    {
        /// <summary>
        /// Steps through matches of a stored search condition, or asks for one first. The argument
        /// must be a `List&lt;object&gt;` whose first element is an `n_dwobject`.
        /// </summary>
        public override void QuickFindRow(object obj)
        {

            int li_start = 1;
            List<object> _dws = obj as List<object>;
            n_dwobject dws = _dws[0] as n_dwobject;
            // With no stored condition, the condition text comes back in the dialog's `Tag` and
            // the search runs from row 1; cancelling or an empty `Tag` does nothing.
            if (dws.is_SearchCondition == string.Empty)
            {
                w_basic_quick f_search = new w_basic_quick();
                if (f_search.ShowDialog() != DialogResult.OK) return;

                if (f_search.Tag == null) return;
                string as_condition = f_search.Tag.ToString();
                ue_search(dws, as_condition, 1);
            }
            else
            {
                // Continues from the row after the current one, e.g. current row 3 of 10 starts at
                // 4. When the current row is the last one (10 of 10) or out of range, the start
                // stays at 1, so the search wraps to the top.
                if (dws.il_CurrentRow >= 0 && dws.il_CurrentRow < dws.RowCount)
                {
                    li_start = dws.il_CurrentRow + 1;
                }
                // Passes a fixed literal condition together with the computed start row.
                ue_search(dws, "adfasfadfdas", li_start);
            }

        }


        public virtual void ShowBillDetail(n_dwobject n_dws, string as_bill_type)
        {
            int li_1 = 0;
            string ls_commodity_code = string.Empty;
            string ls_organ = string.Empty;
            string ls_depcode = string.Empty;
            string ls_type = string.Empty;
            string ls_code = string.Empty;
            string ls_busdate = string.Empty;
            DateTime ldt_busdate = new DateTime(2000, 1, 1);
            string ls_sql = string.Empty;
            // Needs a current row above 0 and the `dw_repo_check_commodity` object; otherwise it
            // returns without reading anything.
            li_1 = n_dws.il_CurrentRow;
            if (!(li_1 > 0))
                return;
            switch (n_dws.DataWindowObject)
            {
                case "dw_repo_check_commodity":
                    ldt_busdate = !n_dws.IsItemNull(li_1, "busdate") ? n_dws.GetItemDateTime(li_1, "busdate") : ldt_busdate;
                    break;
                default:
                    return;
            }
            // Reads the bill code from the current row and returns when it is null or empty.
            ls_code = n_dws.IsItemNull(li_1, "code") ? string.Empty : n_dws.GetItemString(li_1, "code");
            if (ls_code == string.Empty)
                return;
        }
        public virtual void ShowCheckDetail(n_dwobject n_dws)
        {
            int li_1 = 0;
            string ls_organ = string.Empty;
            string ls_organ_code = string.Empty;
            string ls_depcode = string.Empty;
            string ls_customcode = string.Empty;
            string ls_type = string.Empty;
            string ls_code = string.Empty;
            string ls_busdate = string.Empty;
            DateTime ldt_busdate = new DateTime(2000, 1, 1);
            string ls_sql = string.Empty;
            // Runs only when there is a current row above 0 and the object is `dw_repo_pdhs`. A
            // null `busdate` keeps the fixed default date set above.
            li_1 = n_dws.il_CurrentRow;
            if (!(li_1 > 0))
                return;
            switch (n_dws.DataWindowObject)
            {
                case "dw_repo_pdhs":
                    ldt_busdate = !n_dws.IsItemNull(li_1, "busdate") ? n_dws.GetItemDateTime(li_1, "busdate") : ldt_busdate;
                    break;
                default:
                    return;
            }
            ls_organ = n_dws.IsItemNull(li_1, "organ") ? string.Empty : n_dws.GetItemString(li_1, "organ");
            ls_type = n_dws.IsItemNull(li_1, "type") ? string.Empty : n_dws.GetItemString(li_1, "type");
            // The row's `type` decides which procedure argument receives the `depcode` value:
            // department, supplier or category. Any other type leaves all three empty.
            switch (ls_type)
            {
                case "部门":
                    ls_organ_code = n_dws.IsItemNull(li_1, "depcode") ? string.Empty : n_dws.GetItemString(li_1, "depcode");
                    break;
                case "供应商":
                    ls_customcode = n_dws.IsItemNull(li_1, "depcode") ? string.Empty : n_dws.GetItemString(li_1, "depcode");
                    break;
                case "类别":
                    ls_depcode = n_dws.IsItemNull(li_1, "depcode") ? string.Empty : n_dws.GetItemString(li_1, "depcode");
                    break;
            }
            // Builds the `up_repo_pdhs` call with the date as yyyy-MM-dd and single quotes doubled
            // inside each text literal. Argument order matters: date, organ, organ code, supplier,
            // category, '%', operator, then the fixed '商品' mode.
            ls_sql = $"execute up_repo_pdhs '{ldt_busdate.ToString("yyyy-MM-dd")}','{ls_organ.Replace("'", "''")}','{ls_organ_code.Replace("'", "''")}','{ls_customcode.Replace("'", "''")}','{ls_depcode.Replace("'", "''")}','%','{op_code}','商品'";
            // Opens `w_repo_spyk` through the first `w_surface` among the MDI children. Without
            // such a child, nothing is opened.
            foreach (Form form in MdiParent.MdiChildren)
            {
                if (form is w_surface)
                {
                    (form as w_surface).OpenChildWindow("w_repo_spyk", "M", "", ls_sql, null);
                    break;
                }
            }
        }
        public virtual bool FormatBillToXML(n_dwobject dw_fath, n_dwobject dw_chi, string as_billid = "", string TargetFile = "", string tmFile = "")
        {
            // Defaults to an .xls template named after the window; an existing `tmFile` replaces
            // it. `TargetFile` only has to be non-empty, because the output path comes from the
            // save dialog.
            string ls_modebasefile = ApplicationPath + "\\XMLModule\\" + WindowName.ToString() + ".xls";
            string ls_text = string.Empty;
            string ls_text_head = string.Empty;
            string ls_text_body = string.Empty;
            string ls_text_tail = string.Empty;
            string ls_text_tail1 = string.Empty;
            string ls_part = string.Empty;
            string vs_filter = string.Empty;
            int li_pos = 0;
            string ls_value = string.Empty;
            int li_row = 0;
            string ls_all = string.Empty;
            string ls_rows = string.Empty;

            string ls_objects = string.Empty;
            string ls_alltype = string.Empty;
            if (tmFile != string.Empty && File.Exists(tmFile)) ls_modebasefile = tmFile;
            if (TargetFile == string.Empty) return false;
            string ls_targetfile = string.Empty;
            SaveFileDialog openFileDialog = new SaveFileDialog();
            if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            else
            {
                openFileDialog.InitialDirectory = Program.CurrentDirectory;
            }
            openFileDialog.Filter = "Excel票据格式(*.xls)|*.xls";
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                ls_targetfile = openFileDialog.FileName;
                if (ls_targetfile == string.Empty)
                    return false;
            }
            else
            {
                return false;
            }
            // Without an explicit bill id, the `id` of `dw_1`'s current row is used. An empty id
            // aborts before any file is read.
            if (as_billid == string.Empty)
                vs_filter = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            else
                vs_filter = as_billid;
            if (vs_filter == string.Empty)
                return false;
            //读取整个文件格式
            ls_text = base_function.readFile(ls_modebasefile);
            //提取字段区分区两区锚点、为空着确定位置
            li_pos = ls_text.IndexOf("{rowid}");
            // Steps back 200 characters from `{rowid}` so the following search for "<row " finds
            // the opening tag of the row holding it. This assumes at least 200 characters precede
            // `{rowid}`, and that this row is the first row starting in that window.
            li_pos -= 200;
            ls_text_tail = ls_text.Substring(li_pos);
            li_pos = ls_text_tail.ToLower().IndexOf("<row ");
            ls_part = ls_text_tail.Substring(li_pos);
            li_pos = ls_part.ToLower().IndexOf("</row>");
            // Adds 6, the length of "</row>", so the detail template includes its closing tag.
            ls_part = ls_part.Substring(0, li_pos + 6);
            li_pos = ls_text.IndexOf(ls_part);
            ls_text_head = ls_text.Substring(0, li_pos);

            // 明细行模板
            ls_text_body = ls_part;

            // 处理表尾数据
            li_pos = ls_text.IndexOf(ls_part);
            ls_text_tail1 = ls_text.Substring(li_pos + ls_part.Length);
            // The searched text begins right after the detail row, so starting at index 30 looks
            // for the next "<row " beyond the first 30 characters. The part up to that point
            // becomes the summary section, whose computed totals are filled in below.
            li_pos = ls_text_tail1.ToLower().IndexOf("<row ", 30);
            ls_text_tail1 = ls_text_tail1.Substring(0, li_pos);

            // 处理表尾数据
            li_pos = ls_text.IndexOf(ls_text_tail1);
            ls_text_tail = ls_text.Substring(li_pos + ls_text_tail1.Length);

            // 处理表头数据
            dw_excel.LibraryList = dw_1.LibraryList;
            dw_excel.DataWindowObject = dw_1.DataWindowObject;
            ls_all = dw_1.Describe("DataWindow.Data");
            dw_excel.ImportString(ls_all, FileSaveAsType.Csv);
            li_row = dw_excel.FindRow("id='" + vs_filter + "'", 1, dw_excel.RowCount);
            foreach (DataWindowColumn dw in dw_excel.dwColumn)
            {
                ls_all = dw_excel.DataWindowGetData(li_row, dw.ColumnName, DataBuffer.Primary, "no");
                ls_text_head = ls_text_head.Replace("{" + dw.ColumnName + "}", ls_all);
                ls_text_tail = ls_text_tail.Replace("{" + dw.ColumnName + "}", ls_all);
            }

            //处理明细

            dw_excel.LibraryList = dw_2.LibraryList;
            dw_excel.DataWindowObject = dw_2.DataWindowObject;
            ls_all = dw_2.Describe("DataWindow.Data");
            dw_excel.ImportString(ls_all, FileSaveAsType.Csv);

            for (int i = 1; i <= dw_excel.RowCount; i++)
            {
                ls_value = ls_text_body;
                foreach (DataWindowColumn dw in dw_excel.dwColumn)
                {
                    ls_all = dw_excel.DataWindowGetData(i, dw.ColumnName, DataBuffer.Primary, "no");
                    ls_value = ls_value.Replace("{" + dw.ColumnName + "}", ls_all);
                }
                ls_value = ls_value.Replace("{rowid}", i.ToString());
                ls_rows += ls_value + "\r\n";
                //处理汇总返写
                if (i == 1)
                {
                    ls_objects = dw_excel.ObjectList;
                    string[] arry = ls_objects.Split(',');
                    foreach (string item in arry)
                    {
                        if (item == string.Empty) continue;
                        string ls_Band = string.Empty;
                        try
                        {
                            // Objects that cannot describe a band are skipped rather than ending
                            // the export.
                            ls_Band = dw_excel.Describe($"{item}.band");
                        }
                        catch
                        {
                            continue;
                        }
                        if (ls_Band != "summary")
                            continue;
                        ls_alltype = dw_excel.Describe(item + ".type").ToLower();
                        if (ls_alltype != "compute")
                            continue;
                        ls_part = dw_excel.GetItemDouble(1, item).ToString("0.00");
                        ls_text_tail1 = ls_text_tail1.Replace("{" + item + "}", ls_part);
                    }
                }
            }
            // Reassembles the output in template order: head, generated rows, summary section,
            // remaining tail.
            ls_text = ls_text_head + ls_rows + ls_text_tail1 + ls_text_tail;
            // The output goes to the file picked in the dialog. If the existing file is open in
            // another program, the delete throws and the export stops.
            if (File.Exists(ls_targetfile))
            {
                try
                {
                    File.Delete(ls_targetfile);
                }
                catch
                {
                    MsgBox.ShowError("文件已存在,已被打开!");
                    return false;
                }
            }
            base_function.ue_writeFile(ls_targetfile, ls_text);
            return true;
        }
        public virtual void SetFasetReportJson(object obj1, string as_type)
        {
        }
        public virtual object CreateFastReportFromJson(object obj1, string tFile = "", bool ab_print = false, bool ab_preview = false)
        {
            DataSet List1 = new DataSet();
            IList<DataTable> list = new List<DataTable>();
            object[] objs = null;
            int li_with = 0;
            int li_height = 0;
            decimal wdth;
            string vs_json = string.Empty;
            xdic res = new xdic();
            // A template path without a drive colon is taken as relative to the application
            // folder.
            if (tFile.IndexOf(":") < 0) tFile = ApplicationPath + "\\" + tFile;
            if (!File.Exists(tFile)) throw new Exception("打印模板不存在!");
            // Accepts a list, a single `xdic` or an object array. Any other type leaves `objs`
            // null, and the later loop cannot run over it.
            if (obj1 is List<object>)
            {
                objs = (obj1 as List<object>).ToArray();
            }
            else if (obj1 is xdic)
            {
                objs = new object[] { obj1 as xdic };
            }
            else if (obj1 is object[])
            {
                objs = obj1 as object[];
            }
            // `PaperSize` is in hundredths of an inch; dividing by 0.394 and then by 10 gives
            // millimetres. For example, 827 becomes 827 / 0.394 / 10 ≈ 209.9, which rounds to 210.
            li_with = Program.PrintingSettings.PrinterSettings.DefaultPageSettings.PaperSize.Width;
            li_height = Program.PrintingSettings.PrinterSettings.DefaultPageSettings.PaperSize.Height;
            wdth = Math.Round(li_with / (decimal)0.394 / 10, 0);
            li_with = (int)wdth;
            wdth = Math.Round(li_height / (decimal)0.394 / 10, 0);
            li_height = (int)wdth;
            // Every item adds its tables to the same `DataSet`, so tables from earlier items stay
            // registered for later ones.
            foreach (object item in objs)
            {
                vs_json = xjson.to_string(item);
                list = JsonToDataTable.ToDataTableList("[" + vs_json + "]");
                foreach (DataTable table in list) List1.Tables.Add(table);

                Hashtable para = new Hashtable();
                // In landscape the width and height are swapped, so `pHeight` and `pWidth`
                // describe the page as printed.
                if (Program.PrintingSettings.PrinterSettings.DefaultPageSettings.Landscape)
                {
                    para.Add("pHeight", li_with);
                    para.Add("pWidth", li_height);
                }
                else
                {
                    para.Add("pHeight", li_height);
                    para.Add("pWidth", li_with);
                }
                para.Add("iLandscape", Program.PrintingSettings.PrinterSettings.DefaultPageSettings.Landscape ? 1 : 0); //横排
                if (FastReportConfig.LoadFastReportFile(tFile, ""))
                {
                    if (FastReportConfig.SetFastReportParamter(para))
                    {
                        FastReportConfig.SetFastReportLanguage("zh-cn", ApplicationPath);
                        FastReportConfig.report.RegisterData(List1);
                        // The template must define data sources named `Table11` and `Table21`;
                        // both are enabled after the data is registered.
                        FastReportConfig.report.GetDataSource("Table11").Enabled = true;
                        FastReportConfig.report.GetDataSource("Table21").Enabled = true;

                        // The preview records how many times the user printed from the dialog.
                        // That count is the only value placed in the returned dictionary.
                        if (ab_preview)
                        {
                            w_basic_frxprint f_frxp = new w_basic_frxprint();
                            f_frxp.FrxFile = tFile;
                            f_frxp.ShowDialog();
                            res["PrintedTimes"] = f_frxp.PrintedTimes;
                        }
                        if (ab_print)
                        {
                            FastReportConfig.report.Print();
                        }
                        else
                        {
                            // Without direct printing, the loop stops after the first item,
                            // leaving the report loaded for the caller.
                            break; //无预览无打印
                        }
                    }
                }
                else
                {
                    throw new WarningException("报表文件不存在。");
                }
            }
            return res;
        }
        /// <summary>
        /// Forwards to the row-based overload with row 0, meaning the master's current row.
        /// `as_billid` is not passed on.
        /// </summary>
        public virtual object FormatBillToText(n_dwobject dw_fath, n_dwobject dw_chi, string as_billid = "", string tmFile = "")
        {
            int li_pos = 0;
            return FormatBillToText(dw_fath, dw_chi, li_pos, tmFile);

        }
        /// <summary>
        /// 将票据输出到打印缓冲区
        /// </summary>
        /// <param name="dw_fath">一般为dw_cnd</param>
        /// <param name="dw_chi">一般为dw_list_1</param>
        /// <param name="li_row">一般为0，如果为0则以当前行为准！</param>
        /// <returns></returns>
        public virtual object FormatBillToText(n_dwobject dw_fath, n_dwobject dw_chi, int li_row = 0, string tmFile = "")
        {
            // The default template is `bill_print\<organ code>\<form title>.txt`; a non-empty
            // `tmFile` overrides it.
            string ls_modebasefile = ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\" + FormTitle + ".txt";
            string ls_all = string.Empty;
            string ls_text = string.Empty;
            string ls_text_head = string.Empty;
            string ls_text_body = string.Empty;
            string ls_text_tail = string.Empty;
            string ls_text_tail1 = string.Empty;
            string ls_value = string.Empty;
            string ls_part = string.Empty;
            string ls_all1 = string.Empty;
            string ls_ret = string.Empty;
            string ls_alltype = string.Empty;
            string ls_column = string.Empty;
            string vs_filter = string.Empty;
            string ls_balance = string.Empty;
            string ls_tail1 = string.Empty;
            int li_pos = 0;
            int li_pos1 = 0;
            string ls_sql_showcasename = string.Empty;
            string ls_sql_showcasefile = string.Empty;
            string ls_echo = string.Empty;
            xdic result = null;
            if (tmFile != string.Empty) ls_modebasefile = tmFile;
            // A `tmFile` longer than 30 characters that is not an existing file is used as
            // template text itself; the `<page>` recursion below relies on this. On that path
            // `li_row` is not resolved from the current row, so callers must pass it.
            if (tmFile.Length > 30 && !File.Exists(tmFile))
            {
                //tmFile.Length是文件格式的时候
                ls_all1 = tmFile;
            }
            else
            {
                // Fallback order when the file is missing: the first `TXT` entry in `bill_style`;
                // then either the first entry in the organ folder (when `bill_style` is empty) or
                // the first `bill_style` name. If none exists, an error is shown and null is
                // returned.
                if (ls_modebasefile == string.Empty || !File.Exists(ls_modebasefile))
                {
                    foreach (str_bill_print item in bill_style)
                    {
                        if (item.bill_type.ToUpper() == "TXT")
                        {
                            ls_modebasefile = ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\" + item.name + ".txt";
                            break;
                        }
                    }
                }
                if (!File.Exists(ls_modebasefile))
                {
                    if (bill_style.Count == 0)
                    {
                        var v = Directory.GetFileSystemEntries(ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\", "*.*", SearchOption.TopDirectoryOnly);
                        if (v.Length > 0) ls_modebasefile = v[0];
                    }
                    else
                    {
                        ls_modebasefile = ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\" + bill_style[0].name + ".txt";
                    }
                }
                if (!File.Exists(ls_modebasefile))
                {
                    MsgBox.ShowError("打印模板不存在!");
                    return result;
                }
                // A row of 0 or less means the master's current row. Any other row is scrolled to,
                // which makes it current.
                if (li_row <= 0)
                    li_row = dw_fath.il_CurrentRow;
                if (li_row != dw_fath.il_CurrentRow)
                    dw_fath.ScrollToRow(li_row);
                ls_all1 = base_function.ReadAllFormatText(ls_modebasefile);
            }

            li_pos = ls_all1.IndexOf("<detail>");
            li_pos1 = ls_all1.IndexOf("</detail>");
            // Requires `<detail>` after position 0 and `</detail>` after it. This check comes
            // before page splitting, so a multi-page template needs detail tags too.
            if (!(li_pos > 0 && li_pos1 > 0 && li_pos1 > li_pos))
            {
                MsgBox.ShowError("模板文析格式不正确");
                return result;
            }
            else if (ls_all1.IndexOf("<page>") > 0)
            {
                // Each `<page>` segment of at least 10 characters is rendered by a recursive call
                // with the same row. The texts are concatenated into one result.
                string[] vss_text = xapi.split(ls_all1, new string[] { "<page>" });
                foreach (string item in vss_text)
                {
                    if (item.Length < 10)
                    {
                        continue;
                    }
                    result = FormatBillToText(dw_fath, dw_chi, li_row, item) as xdic;
                    ls_ret += ForestJson.GetItem(result, "Result");
                }
                result = new xdic();
                result["ReturnCode"] = true;
                result["Result"] = ls_ret;
                return result;
            }
            ls_text_head = ls_all1.Substring(0, li_pos);
            // The offsets 8 and 9 are the lengths of "<detail>" and "</detail>". A leading line
            // break in the body is dropped so each repeated row starts on the template's first
            // detail line.
            ls_text_body = ls_all1.Substring(li_pos + 8, li_pos1 - li_pos - 8);
            ls_text_tail = ls_all1.Substring(li_pos1 + 9);
            if (ls_text_body.StartsWith("\r\n")) ls_text_body = ls_text_body.Substring(2);
            li_pos = ls_text_tail.IndexOf("<balance>");
            li_pos1 = ls_text_tail.IndexOf("</balance>");
            // An optional `<balance>` block in the tail is cut out (9 and 10 are the tag lengths).
            // It is placed after the detail rows and before what remains of the tail.
            if (li_pos >= 0 && li_pos1 > 0 && li_pos1 > li_pos)
            {
                ls_balance = ls_text_tail.Substring(li_pos + 9, li_pos1 - li_pos - 9);
                ls_text_tail = ls_text_tail.Substring(li_pos1 + 10);
            }
            if (ls_balance.StartsWith("\r\n")) ls_balance = ls_balance.Substring(2);
            if (ls_text_tail.StartsWith("\r\n")) ls_text_tail = ls_text_tail.Substring(2);
            ls_all = ls_text_body;
            ls_text_body = string.Empty;
            // Each child row gets a fresh copy of the detail template. Columns whose placeholder
            // does not appear are skipped before any DataWindow call.
            for (int i = 1; i <= dw_chi.RowCount; i++)
            {
                ls_value = ls_all;
                foreach (DataWindowColumn dw in dw_chi.dwColumn)
                {
                    ls_column = dw.ColumnName;
                    if (ls_value.IndexOf("{" + ls_column + "}") < 0)
                    {
                        continue;
                    }
                    ls_sql_showcasename = string.Empty;
                    try { ls_sql_showcasename = dw_chi.Describe(ls_column + ".dddw.name"); } catch { ; }
                    // A drop-down data window name longer than 3 characters marks a lookup column.
                    // Its display text is printed instead of the stored code, and the literal
                    // "null" becomes empty.
                    if (ls_sql_showcasename.Length > 3)
                    {
                        ls_part = dw_chi.Describe("Evaluate('LookupDisplay(" + ls_column + ")', " + i.ToString() + ")");
                    }
                    else
                    {
                        ls_part = dw_chi.DataWindowGetData(i, ls_column, DataBuffer.Primary, "no");
                    }
                    if (ls_part == "null") ls_part = "";
                    ls_value = ls_value.Replace("{" + dw.ColumnName + "}", ls_part);
                }
                ls_text_body += ls_value;
            }
            if (ls_balance != string.Empty)
            {
                ls_ret = ls_balance;
                // Adding markers around each brace isolates placeholders. For example, "Total
                // {sum_qty}" splits into "Total ", "{sum_qty}" and "". Only whole `{name}` pieces
                // naming an existing `dw_chi` object are filled, always from row 1.
                string[] s1 = xapi.split(ls_balance.Replace("{", "xxxxx{").Replace("}", "}xxxxx"), new string[] { "xxxxx" });
                foreach (string item in s1)
                {
                    if (!item.StartsWith("{") || !item.EndsWith("}"))
                    {
                        continue;
                    }
                    ls_column = item.Replace("{", "").Replace("}", "");
                    if (!dw_chi.DataWindowObjectExists(ls_column))
                    {
                        continue;
                    }
                    ls_sql_showcasename = string.Empty;
                    try { ls_sql_showcasename = dw_chi.Describe(ls_column + ".dddw.name"); } catch { ; }
                    if (ls_sql_showcasename.Length > 3)
                    {
                        ls_part = dw_chi.Describe("Evaluate('LookupDisplay(" + ls_column + ")', " + 1.ToString() + ")");
                    }
                    else
                    {
                        ls_part = dw_chi.DataWindowGetData(1, ls_column, DataBuffer.Primary, "no");
                    }
                    if (ls_part == "null") ls_part = "";
                    ls_ret = ls_ret.Replace("{" + ls_column + "}", ls_part);
                }
                ls_balance = ls_ret;
            }
            // Head and tail placeholders are filled from the master row `li_row`, with the same
            // lookup and "null" handling as the detail rows.
            foreach (DataWindowColumn dw in dw_fath.dwColumn)
            {
                ls_column = dw.ColumnName;
                ls_sql_showcasename = "";
                try { ls_sql_showcasename = dw_fath.Describe(ls_column + ".dddw.name"); } catch { ; }
                if (ls_sql_showcasename.Length > 3)
                {
                    ls_part = dw_fath.Describe("Evaluate('LookupDisplay(" + ls_column + ")', " + li_row.ToString() + ")");
                }
                else
                {
                    ls_part = dw_fath.DataWindowGetData(li_row, ls_column, DataBuffer.Primary, "no");
                }
                if (ls_part == "null") ls_part = "";
                ls_text_head = ls_text_head.Replace("{" + dw.ColumnName + "}", ls_part);
                ls_text_tail = ls_text_tail.Replace("{" + dw.ColumnName + "}", ls_part);
            }
            ls_all = ls_text_head + ls_text_body + ls_balance + ls_text_tail;

            // Success returns `ReturnCode` true and the text under `Result`; the error paths above
            // return null.
            result = new xdic();
            result["ReturnCode"] = true;
            result["Result"] = ls_all;
            return result;
        }
        public static List<xdic> ReadFrxConfig(string tFile)
        {
            string xPath;
            string ls_name;
            List<xdic> res = new List<xdic>();
            System.Text.StringBuilder string1 = new System.Text.StringBuilder();
            System.Xml.XmlDocument doc1 = new XmlDocument();
            // With no resolver, the document loads without fetching external resources.
            doc1.XmlResolver = null;
            doc1.Load(tFile);
            xPath = "/Report/ReportPage/DataBand";
            // Reads the first `DataBand` under `/Report/ReportPage`, which must exist. Each child
            // element becomes one dictionary of its type and eight layout attributes; comments are
            // skipped. A missing attribute gives an empty string.
            XmlNode xnode = doc1.SelectSingleNode(xPath);
            foreach (XmlNode attr in xnode.ChildNodes)
            {
                if (attr is XmlComment)
                {
                    continue;
                }
                XmlElement element = (XmlElement)attr;
                xdic r = new xdic();
                r["type"] = element.Name;
                string[] attrs = { "Left", "Top", "Width", "Height", "Text", "Font", "ImageLocation", "HorzAlign" };
                foreach (string item in attrs)
                {
                    r[item] = element.GetAttribute(item);
                }
                res.Add(r);
            }
            return res;
        }
        public void CreateEmptyLabel(xdic fath, List<xdic> detail, string tFile = "")
        {
            List<xdic> columns_fath = new List<xdic>();
            List<xdic> columns_head = new List<xdic>();
            List<xdic> columns_body = new List<xdic>();
            int li_pos = 0;
            // Without a file name, a new timestamped template in the temp folder is used, so the
            // template is generated on each such call.
            if (tFile == string.Empty) tFile = ApplicationPath + "\\temp\\label_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".frx";
            if (!File.Exists(tFile))
            {
                // The master, the first detail and the master again become the three column lists
                // passed to `CreateFastReportTemplate`. `detail` must have at least one item;
                // otherwise `FirstOrDefault` gives null and its fields cannot be enumerated.
                object[] ds = new object[] { fath, detail.FirstOrDefault(), fath };
                foreach (xdic item in ds)
                {
                    List<xdic> lists1 = null;
                    switch (li_pos)
                    {
                        case 0:
                            lists1 = columns_fath;
                            break;
                        case 1:
                            lists1 = columns_head;
                            break;
                        case 2:
                            lists1 = columns_body;
                            break;
                    }
                    foreach (var field in item)
                    {
                        xdic v = new xdic
                        { { "name", field.Key }, { "visible", "1" }, { "type", "column" }, { "band", "detail" }, { "width", 100 }

                        };
                        if (field.Value != null)
                        {
                            // Dates are marked datetime and decimal, double or int values decimal.
                            // Null and other values get no column type.
                            if (field.Value is DateTime)
                            {
                                v["coltype"] = "datetime";
                            }
                            else if (field.Value is decimal || field.Value is double || field.Value is int)
                            {
                                v["coltype"] = "decimal";
                            }
                        }
                        lists1.Add(v);
                    }
                    li_pos++;
                }
                CreateFastReportTemplate(columns_fath, columns_head, columns_body, tFile);
            }
            ue_printxx(tFile, fath, detail);
        }

        public virtual bool ue_printxx(string tFile, xdic fath, List<xdic> detail)
        {
            string vfilter = string.Empty;
            int ll = 0;
            string filter = string.Empty;
            string s = string.Empty;
            string ls_text = string.Empty;
            string ls = string.Empty;
            DialogResult ld_x;
            object v;

            if (File.Exists(tFile))
            {
                // Puts the detail list into the caller's master dictionary under `Detail` before
                // loading, so the caller's dictionary is changed.
                fath["Detail"] = detail;
                v = CreateFastReportFromJson(fath, tFile);
                if (v == null)
                {
                    MessageBox.Show("生成打印文件失败1!" + Errmsg);
                    return false;
                }
            }
            u_infobox.setinfo("");
            ld_x = System.Windows.Forms.DialogResult.OK;
            // Runs even when the template file is missing; the printer is then set on whatever
            // report `FastReportConfig` last loaded.
            FastReportConfig.report.PrintSettings.Printer = this.PrintingSettings.PrinterSettings.PrinterName;
            w_basic_frxprint f_frxp = new w_basic_frxprint();
            f_frxp.Tag = Program.PrintingSettings;
            f_frxp.iw_parent = WindowName;
            f_frxp.is_corpid = SYS.corpid;
            f_frxp.OperationType = "Design";
            f_frxp.cxfs = "";
            f_frxp.zg = zg;
            f_frxp.FrxFile = tFile;

            // Counts as success when the design dialog returns OK or at least one print was made
            // from it.
            ld_x = f_frxp.ShowDialog();
            ll = f_frxp.PrintedTimes;
            if (ll > 0) ld_x = System.Windows.Forms.DialogResult.OK;
            return ld_x == System.Windows.Forms.DialogResult.OK;
        }
    }
}
