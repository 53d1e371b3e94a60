/*
 * Fills a spreadsheet template with report data and shows it in a spreadsheet control in place of
 * the usual report grid. OnLoad loads the .xlsx template named after the form's type, and
 * ReadExcelConfig records the placeholder cells into config and blanks them. ImportJson later
 * reloads the template and writes header totals and one row per detail record from that config, so
 * config must be filled by OnLoad before ImportJson runs. The query text decides whether the
 * report is a select or a procedure call, and save and print act on the spreadsheet control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.Web;
using System.Security.Cryptography;
using g;
using System.IO;
using System.Net.Sockets;
using System.Speech.Synthesis;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet;
using System.Collections;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_excelreport : w_basic_report
    {
        #region  -- basic_excelreport --
        /// <summary>
        /// Shared between ReadExcelConfig and ImportJson: "startrow" is the template's data row,
        /// "column" the per-column cell templates of that row, and "bf" the placeholder cells found
        /// elsewhere; ImportJson reads it without a null check.
        /// </summary>
        public xdic config = null;
        /// <summary>
        /// Path of the .xlsx template, built in OnLoad from the form's runtime type name, so each
        /// derived report form gets its own template file.
        /// </summary>
        public string tmpFile = string.Empty;
        #endregion
        /// <summary>
        /// Registers panel1 and dw_report as managed controls, makes dw_report the main data object
        /// and sets the menu items this report offers.
        /// </summary>
        public w_basic_excelreport()
        {
            ControlList += ",panel1,dw_report,";
            is_main_dw= "dw_report";
            is_MenuItems = ",m_delete,m_saveas,m_savexls,m_sort,m_custom,m_filter,m_query,m_print,m_close";
        }
        /// <summary>
        /// Adds the spreadsheet control as a child of dw_report, filling it, so the spreadsheet
        /// takes the report grid's place on screen.
        /// </summary>
        public override void CreateComponent()
        {
            base.CreateComponent();
            spc = new SpreadsheetControl();
            spc.Parent = dw_report;
            spc.Dock = DockStyle.Fill;
        }
        /// <summary>
        /// Sets the default data table, query window and data object; derived forms can override
        /// these after calling the base.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();            
            DSTable = "commodity";
            is_query_window = "dw_datum_commodity_query";
            dw_report.DataWindowObject = "dw_repo_provider_pzs";
        }

        /// <summary>
        /// A query is treated as a stored procedure only when it contains the lowercase text
        /// "execute " with its trailing space, e.g. "execute p_x 1" gives "procedure", while
        /// "EXECUTE p_x" stays "select".
        /// </summary>
        public override void SetDataObject(Control c)
        {
            base.SetDataObject(c);
            if (is_sql.IndexOf("execute ") < 0)
            {
                dw_report.is_QueryType = "select";
            }
            else
            {
                dw_report.is_QueryType = "procedure";
            }
            dw_report.is_sql = is_sql;
        }
        /// <summary>
        /// Applies the same select/procedure rule as SetDataObject and returns is_sql unchanged,
        /// ignoring dwt.
        /// </summary>
        public override string GetQuerySyntax(n_dwobject dwt)
        {
            if (is_sql.IndexOf("execute ") < 0)
            {
                dw_report.is_QueryType = "select";
            }
            else
            {
                dw_report.is_QueryType = "procedure";
            }
            dw_report.is_sql = is_sql;
            return is_sql;
        }
        protected override void OnLoad(EventArgs e)
        {
            string ls_column = string.Empty;
            string[] lslist = null;
            string exclude = string.Empty;
            int li_row = 0;
            // The base load runs first so is_sql, the controls and the spreadsheet exist before
            // the template is loaded.
            base.OnLoad(e);
            // Fixed comma-separated list of header captions; the row of the template where they
            // appear becomes the freeze line.
            exclude = "商品编号,商品名称,销售数量,销售成本,销售金额,毛利,毛利率";
            tmpFile = Jalmevik.NoName.ApplicationPath + "\\html\\ExcelObject\\" + this.GetType().Name + ".xlsx";            
            // Without a template file the control keeps its empty document, and ReadExcelConfig
            // then finds no placeholders and uses row 0.
            if (System.IO.File.Exists(tmpFile))
                this.spc.LoadDocument(tmpFile);
            
            ReadExcelConfig(this.spc);
            lslist = exclude?.Split(',');
            // Split always yields at least one element for a non-null string, so this branch is
            // taken only when exclude is null.
            if (lslist == null || lslist.Length == 0)
            {
                li_row = 2;
            }
            else
            {
                Worksheet ws=this.spc.Document.Worksheets[0];
                SearchOptions search = new SearchOptions();
                search.SearchBy = SearchBy.Columns;
                search.SearchIn = SearchIn.Values;
                search.MatchEntireCellContents = true;
                // Each caption is searched by whole-cell value; li_row is overwritten by every
                // match, so it ends as the row of the last match of the last caption that is
                // found, or 0 if none is found.
                foreach (var str in lslist)
                {
                    IEnumerable<Cell> result = ws.Search(str, search);

                    foreach (Cell cell in result)
                    {
                        li_row = cell.RowIndex;
                    }
                }
            }
            // FreezeRows with a row index freezes the rows above and including it, keeping the
            // header captions visible while scrolling.
            spc.ActiveWorksheet.FreezeRows(li_row);
        }
        /// <summary>
        /// Finds the "{rowid}" marker, which fixes the data row, stores its first 50 cells as
        /// per-column templates and collects brace placeholders from nearby rows, blanking every
        /// cell it records so the loaded sheet shows no placeholder text.
        /// </summary>
        public void ReadExcelConfig(DevExpress.XtraSpreadsheet.SpreadsheetControl sp)
        {
            string key = "{rowid}";
            Worksheet ws=sp.Document.Worksheets[0];
            List<xdic> lscfg = new List<xdic>();
            int rowbegin = 0;
            int rowend = 0;
            int li_col = 0;
            SearchOptions search = new SearchOptions();
            search.SearchBy = SearchBy.Columns;
            search.SearchIn = SearchIn.Values;
            search.MatchEntireCellContents = true;

            IEnumerable<Cell> result = ws.Search(key, search);

            // Only the first match is used; with no "{rowid}" in the sheet rowbegin stays 0 and
            // row 0 is taken as the data row.
            foreach (Cell cell in result)
            {
                rowbegin = cell.RowIndex;
                break;
            }
            config = config ?? new xdic();
            config["startrow"] = rowbegin;
            List<xdic> lslist = new List<xdic>();
            rowend = rowbegin;
            var size = 50;
            // Every non-null cell of the data row in columns 0 to 49 is recorded, whether or not
            // it is a placeholder; ImportJson later keeps only the ones written as {name}.
            for (li_col = 0; li_col < size; li_col++)
            {
                Cell cell = ws.Cells[rowend, li_col];
                if (cell.Value == null)
                {
                    continue;
                }
                // Value, font, row height, formula, alignment, number format and fill RGB are
                // captured so ImportJson can rebuild the same look on each inserted row.
                xdic bf = new xdic()
                {
                    {"column",li_col},
                    {"value",cell.Value},
                    {"font",cell.Font},
                    {"height",cell.RowHeight},
                    {"format",cell.FormulaInvariant},
                    {"Alignment",cell.Alignment},
                    {"NumberFormat",cell.NumberFormat},
                    { "background",new int[]{cell.FillColor.R,cell.FillColor.G,cell.FillColor.B}}
                };
                lslist.Add(bf);
                cell.Value = "";
            }
            config["column"] = lslist;
            // Scans rows 0 through rowbegin + 5, skipping the data row; e.g. with "{rowid}" on row
            // 3 this checks rows 0, 1, 2 and 4 to 8 for cells whose text starts with "{".
            for (rowend = 0; rowend <= rowbegin + 5; rowend++)
            {
                if (rowend == rowbegin)
                    continue;
                for (li_col = 0; li_col < size; li_col++)
                {
                    Cell cell = ws.Cells[rowend, li_col];
                    if (cell.Value == null)
                    {
                        continue;
                    }
                    if (!cell.Value.ToString().StartsWith("{"))
                        continue;
                    xdic bf = new xdic()
                    {
                        {"row",rowend},
                        {"column",li_col},
                        {"value",cell.Value},
                        {"font",cell.Font},
                        {"height",cell.RowHeight},
                        {"format",cell.FormulaInvariant},
                        {"Alignment",cell.Alignment},
                        {"NumberFormat",cell.NumberFormat},
                        { "background",new int[]{cell.FillColor.R,cell.FillColor.G,cell.FillColor.B}}                        
                    };                    
                    lscfg.Add(bf);
                    cell.Value = "";
                }
            }
            config["bf"] = lscfg;
        }
        /// <summary>
        /// Reloads the template, writes summary values into the header placeholders, then expands
        /// the data row into one worksheet row per detail record; bf holds header values and is
        /// created when null.
        /// </summary>
        public override void ImportJson(DevExpress.XtraSpreadsheet.SpreadsheetControl sp,xdic bf, List<xdic> detail)
        {
            int li_row = config.GetInt32("startrow");          
            Worksheet ws = sp.Document.Worksheets[0];
            List<xdic> cfg = config["column"] as List<xdic>;
            string ls_key = string.Empty;
            string ls_code = string.Empty,ls_name=string.Empty;
            string ln_format = string.Empty;
            int li_pos = 0;
            int i = li_row;
            int j = 0;
            List<xdic> list1 = null;
            List<xdic> list2 = null;
            List<xdic> list3 = null;
            List<xdic> list4 = null;
            List<xdic> list = config["bf"] as List<xdic>;

            if (bf == null)
                bf = new xdic();
            // Reloading restores the placeholder cells that ReadExcelConfig blanked; the worksheet
            // is fetched again afterwards because loading replaces the document.
            if (System.IO.File.Exists(tmpFile))
                spc.LoadDocument(tmpFile);
            ws = sp.Document.Worksheets[0];
            if (list != null && bf != null)
            {
                // Fields totalled over all detail rows into bf, overwriting any value the caller
                // passed under the same name; a name listed twice is just summed again.
                string[] skip = new string[] { "amount", "sum_cost","sum_price", 
                        "sum_ml", "sum_price1", "sum_disc", "order_sell", "order_disc",  
                        "sum_sell", "sum_ykt", "sum_bbykt", "sum_xcxykt",  
                        "sum_xcxbbykt" ,"sum_jhm" ,"sum_cash","sum_credit",  
                        "sum_dbgz" ,"sum_gr","sum_gh" ,"sum_ybgz",  
                        "sum_yb" ,"sum_hyqd" ,"sum_yktxn" ,"sum_djq",  
                        "sum_jf" ,"sum_gdg","sum_qt" ,"recnum",  
                        "sell_amou" ,"xsnum","sell_xs" ,"sum_reced",  
                        "recednum","reced_amou" ,"sum_sell","clear",  
                        "sum_xcxwx","sum_yezf" ,"sum_xcxdjq","sum_all",  
                        "sum_sfhy","sum_xssfhy","sum_xcxyezf" };
                if (detail != null)
                foreach (string col in skip)
                {
                    switch (col)
                    {
                        case "sum_ml":
                            // Gross margin is derived rather than read: e.g. rows with sum_price
                            // 100 and 50 and sum_cost 70 and 40 give (100 - 70) + (50 - 40) = 40.
                            bf[col] = detail.Sum(row => row.GetDecimal("sum_price") - row.GetDecimal("sum_cost"));
                            break;
                        default:
                            bf[col] = detail.Sum(row => row.GetDecimal(col));
                            break;
                    }
                }
                // Only cells written fully as {name} are filled; the name between the braces is
                // looked up in bf, and a missing value blanks the cell.
                List<xdic> desk = list.FindAll(row => row.GetString("value").StartsWith("{") 
                    && row.GetString("value").EndsWith("}"));
                foreach (var it in desk)
                {
                    li_row = it.GetInt32("row");
                    j = it.GetInt32("column");

                    Cell cell = ws.Cells[li_row, j];
                    if (it.GetString("value").StartsWith("{"))
                    {
                        ls_key = it.GetString("value").Substring(1).Replace("}", "");

                        object lsVal = bf[ls_key];
                        if (lsVal != null)
                        {
                            cell.Value = CellValue.TryCreateFromObject(lsVal);
                        }
                        else
                        {
                            cell.Value = "";
                        }
                    }
                    else
                    {
                        cell.Value = it.GetString("value");
                    }
                    // Font colour, size and bold are copied from the captured font object;
                    // alignment, number format and fill follow inside their own try blocks so one
                    // failure does not stop the rest.
                    cell.Font.Color = (it["Font"] as DevExpress.XtraSpreadsheet.API.Native.Implementation.NativeActualFont).Color;
                    cell.Font.Size = (it["Font"] as DevExpress.XtraSpreadsheet.API.Native.Implementation.NativeActualFont).Size;
                    cell.Font.Bold = (it["Font"] as DevExpress.XtraSpreadsheet.API.Native.Implementation.NativeActualFont).Bold;
                    cell.RowHeight = it.GetDouble("height");
                    try
                    {
                        if (it["NumberFormat"] != null && it.GetString("NumberFormat") != string.Empty)
                        {
                            ln_format = it.GetString("NumberFormat");
                            // Only the part before the first semicolon is kept, e.g.
                            // "#,##0.00;[Red]-#,##0.00" becomes "#,##0.00"; a format starting with
                            // ";" is left as it is.
                            li_pos = ln_format.IndexOf(";");
                            if (li_pos > 0)
                                ln_format = ln_format.Substring(0, li_pos);
                            cell.NumberFormat = ln_format;
                        }
                    }
                    catch { }
                    try
                    {
                        cell.Alignment.Horizontal = (it["Alignment"] as Formatting).Alignment.Horizontal;
                        cell.Alignment.Vertical= (it["Alignment"] as Formatting).Alignment.Vertical;
                    }
                    catch { }
                    try
                    {
                        int[] pp = it["background"] as int[];
                        // A black fill reading as 0,0,0 is not applied; continue moves to the next
                        // placeholder, which here only skips the fill since it is the last step.
                        if ((pp[0] == 0 && pp[1] == 0 && pp[2] == 0))
                        {
                            continue;
                        }
                        cell.FillColor = Color.FromArgb(pp[0], pp[1], pp[2]);
                    }
                    catch { }
                }
            }
            if(detail != null && detail.Count > 0)
            {
                li_row = config.GetInt32("startrow");
                // The template row becomes the first data row and detail.Count - 1 rows are
                // inserted below it; e.g. startrow 3 with 4 records inserts 3 rows at index 4 and
                // fills rows 3 to 6.
                if(detail.Count>1)
                    ws.Rows.Insert(li_row+1, detail.Count - 1);
                // Uses the column templates captured from the data row, again keeping only {name}
                // entries, and applies them to each record's row in turn.
                List<xdic> desk = cfg.FindAll(row => row.GetString("value").StartsWith("{") 
                    && row.GetString("value").EndsWith("}"));
                for (int pos = 0; pos < detail.Count; pos++)
                {
                    foreach (var it in desk)
                    {
                        j = it.GetInt32("column");

                        Cell cell = ws.Cells[li_row, j];
                        if (it.GetString("value").StartsWith("{"))
                        {
                            ls_key = it.GetString("value").Substring(1).Replace("}", "");
                            if (ls_key == "rowid")
                            {
                                // rowid shows the 1-based worksheet row number, not the record
                                // position, e.g. row index 3 shows "4".
                                cell.Value = (li_row + 1).ToString();
                            }
                            else
                            {
                                object lsVal = detail[pos][ls_key];
                                switch (ls_key)
                                {
                                    // sort, provider, depart and organ hold codes; each is
                                    // replaced by its name from a per-company lookup file read
                                    // once per call, and the code is kept when the file or the
                                    // code is not found.
                                    case "sort":
                                        ls_code = lsVal as string;
                                        if(list1 == null)
                                            list1 = ReadTextToJson(Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + "d_dddw_comm_sort.txt");
                                        ls_name = list1?.FirstOrDefault(row => row.GetString("code") == ls_code)?.GetString("name");
                                        if (!string.IsNullOrEmpty(ls_name))
                                            lsVal = ls_name;
                                        break;
                                    case "provider":
                                        ls_code = lsVal as string;
                                        if (list2 == null)
                                            list2 = ReadTextToJson(Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + "d_dddw_provider.txt");
                                        ls_name = list2?.FirstOrDefault(row => row.GetString("code") == ls_code)?.GetString("name");
                                        if (!string.IsNullOrEmpty(ls_name))
                                            lsVal = ls_name;
                                        break;
                                    case "depart":
                                        ls_code = lsVal as string;
                                        if (list3 == null)
                                            list3 = ReadTextToJson(Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + "d_dddw_depart.txt");
                                        ls_name = list3?.FirstOrDefault(row => row.GetString("code") == ls_code)?.GetString("name");
                                        if (!string.IsNullOrEmpty(ls_name))
                                            lsVal = ls_name;
                                        break;
                                    case "organ":
                                        ls_code = lsVal as string;
                                        if (list4 == null)
                                            list4 = ReadTextToJson(Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + "d_dddw_sys_organ.txt");
                                        ls_name = list4?.FirstOrDefault(row => row.GetString("code") == ls_code)?.GetString("name");
                                        if (!string.IsNullOrEmpty(ls_name))
                                            lsVal = ls_name;
                                        break;
                                }
                                if (lsVal != null)
                                {
                                    cell.Value = CellValue.TryCreateFromObject(lsVal);
                                }
                                else
                                {
                                    cell.Value = "";
                                }
                            }
                        }
                        else if(it.GetString("value").ToLower()== "getrow()")
                        {
                            cell.Value = (li_row + 1).ToString();
                        }
                        else
                        {
                            cell.Value = it.GetString("value");
                        }
                        cell.Font.Color = (it["Font"] as DevExpress.XtraSpreadsheet.API.Native.Implementation.NativeActualFont).Color;
                        cell.Font.Size = (it["Font"] as DevExpress.XtraSpreadsheet.API.Native.Implementation.NativeActualFont).Size;
                        cell.Font.Bold = (it["Font"] as DevExpress.XtraSpreadsheet.API.Native.Implementation.NativeActualFont).Bold;
                        cell.RowHeight = it.GetDouble("height");
                        try
                        {
                            if (it["NumberFormat"] != null && it.GetString("NumberFormat") != string.Empty)
                            {
                                ln_format = it.GetString("NumberFormat");
                                li_pos = ln_format.IndexOf(";");
                                if (li_pos > 0)
                                    ln_format = ln_format.Substring(0, li_pos);
                                cell.NumberFormat = ln_format;
                            }
                        }
                        catch { }
                        try
                        {
                            cell.Alignment.Horizontal = (it["Alignment"] as Formatting).Alignment.Horizontal;
                            cell.Alignment.Vertical = (it["Alignment"] as Formatting).Alignment.Vertical;
                        }
                        catch { }
                        try
                        {
                            int[] pp = it["background"] as int[];
                            if ((pp[0] == 0 && pp[1] == 0 && pp[2] == 0))
                            {
                                continue;
                            }
                            cell.FillColor = Color.FromArgb(pp[0], pp[1], pp[2]);
                        }
                        catch { }

                    }
                    // Moves to the next worksheet row after every placeholder of one record has
                    // been written.
                    li_row++;
                }
            }
            else
            {
                // With no detail records the data row and the row below it are blanked across
                // columns 0 to 49, removing the template placeholders.
                li_row = config.GetInt32("startrow");
                for (i = li_row; i <= li_row+1; i++)
                {
                    for (j = 0; j < 50; j++)
                    {
                        Cell cell = ws.Cells[i, j];
                        cell.Value = "";
                    }
                }
            }
        }
        /// <summary>
        /// Saves the spreadsheet to a file chosen by the user after the uf_pur check with "S"
        /// passes and the data object is valid; the chosen folder is remembered in the options
        /// file.
        /// </summary>
        public override bool ue_saveas(n_dwobject dwo)
        {
            bool ret = false;
            string ls_expire = string.Empty;

            // A failed check stops the save, showing the message it returns when there is one.
            ret = uf_pur("S", ref ls_expire);
            if (!ret)
            {
                if (ls_expire != string.Empty)
                    MessageBox.Show(ls_expire, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (dwo == null)
                return false;
            if (!dwo.IsValid)
                return false;
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.InitialDirectory = base.CurrentDirectory;
            ofd.Filter = "文本文件(*.txt)|*.txt|Excel文件(*.xls)|*.xls";
            // FilterIndex is 1-based, so the Excel filter is preselected.
            ofd.FilterIndex = 2;
            ofd.RestoreDirectory = true;
            DialogResult ld_res = ofd.ShowDialog();
            if (ld_res != DialogResult.OK)
                return false;

            zgFile f = base_function.GetFileInfo(ofd.FileName);
            CurrentDirectory = f.path;
            if (opt != null)
            {
                opt.SetString("Main", "CurrentDirectory", CurrentDirectory);
                opt.Save();
            }

            spc.SaveDocument(ofd.FileName);
            
            System.MsgBox.Show("文件保存成功!" + ofd.FileName);                
            return true;
        }

        /// <summary>
        /// Reads a lookup file into code/name pairs, one per line, with tab-separated fields;
        /// returns null for a missing file, which the callers' null-conditional lookups turn into
        /// keeping the code.
        /// </summary>
        public List<xdic> ReadTextToJson(string file)
        {
            List<xdic> lscfg = new List<xdic>();
            string ls_text = string.Empty;
            if (!System.IO.File.Exists(file))
                return null;
            ls_text = base_function.ReadAllFormatText(file);
            string[] lstext,lscol;
            lstext = xapi.split(ls_text, new string[] { "\n" });
            foreach (var txt in lstext)
            {
                // Lines shorter than 10 characters are skipped, as are lines with fewer than two
                // tab-separated fields.
                if (txt.Length < 10)
                    continue;
                lscol = txt.Split('\t');
                if (lscol.Length < 2)
                    continue;
                xdic row = new xdic();
                row["code"] = lscol[0];
                row["name"] = lscol[1];
                lscfg.Add(row);
            }
            return lscfg;
        }
        public override bool ue_print()
        {
            int li_times = 0;            
            string ls_user = "datawindow";
            DialogResult ll;
            // ls_user is fixed to "datawindow", so the default branch always runs and the "excel"
            // case returns false.
            switch (ls_user)
            {
                case "excel":
                    break;
                default:
                    // The print dialog gets this form's spreadsheet control and a print document
                    // built from it before it is shown.
                    w_basic_xlsprint window=new w_basic_xlsprint();
                    window.spc = spc;
                    Program.PrintingSettings.CreateDocument(spc);
                    ll = window.ShowDialog();
                    li_times = window.PrintedTimes;
                    // A dialog that printed at least once counts as OK even if it was closed
                    // another way, so the final Print call also runs then.
                    if (li_times > 0)
                        ll = DialogResult.OK;
                    if (ll == DialogResult.OK)
                    {
                        Program.PrintingSettings.Print(spc);                        
                    }
                    return ll == DialogResult.OK;
            }
            return false;
        }
    }
}
