/*
 * Builds a custom report designer form. The upper DataWindow dw_1 holds the list of candidate
 * fields, and the lower dw_report holds the report being drawn. The numbered buttons are meant to
 * be used in order: create the report from a template, draw the ticked fields as columns, set a
 * SELECT or procedure source, pick a query window, then save. is_module_id and is_query_window are
 * state shared across these steps. OnLoad fills both when an existing report is edited, the
 * query-window step sets the window, and saving needs the window and keeps the module id so later
 * saves overwrite the same rows. A helper turns the header row of an Excel sheet into column
 * descriptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using g;
using System.Linq;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_report_item : w_basic_crepo
    {
        #region 初始化
        /// <summary>
        /// Wires each toolbar button to its handler after the designer has created the controls;
        /// the handlers run only on user clicks, except ButNew_Click, which can also be called
        /// directly with a title string as sender.
        /// </summary>
        public w_report_item()
        {
            InitializeComponent();
            butNew.Click += new EventHandler(ButNew_Click);
            butDraw.Click += new EventHandler(butDraw_Click);
            butDataSource.Click += new EventHandler(butDataSource_Click);
            butChooseQueryWindow.Click += new EventHandler(ButChooseQueryWindow_Click);
            butSave.Click += new EventHandler(ButSave_Click);

        }
        protected override void OnLoad(EventArgs e)
        {
            xdic dic = null;
            List<xdic> listAll = null;
            string ls_sql = string.Empty;
            string ls_syntax = string.Empty;
            // Registers dw_1 under this form's class name before base.OnLoad runs, so the base
            // setup that generates DataWindows from the report control skips it.
            sys_config[ClassName + ".RemoveDataWindowColntol"] = "dw_1";//报表控件生成dataswindow必须过滤
            base.OnLoad(e);

            // Tag holds the report to change when 修改自定义报表 opens the form (its syntax, module and
            // query window); opened from its menu row it holds only that row, and the form opens
            // empty for a new report.
            dic = this.Tag as xdic;
            // A Tag without a syntax entry leaves the form empty; the user then starts a report
            // with button 1.
            if (dic == null || !dic.ContainsKey("syntax")) return;

            this.Text = "修改自定义报表(" + dic.GetString("name") + ")";
            is_module_id = dic.GetString("module");
            is_query_window = dic.GetString("query_window");

            // Reloads the field list from dw_1's own SQL and clears update flags, so the freshly
            // imported rows do not count as edits.
            ls_sql = dw_1.is_sql;
            listAll = zg.GetSQLJSon(ls_sql) as List<xdic>;
            dw_1.SetRedrawOff();
            dw_1.Reset();
            dw_1.ImportJson(listAll);
            dw_1.ResetUpdateStatus();
            dw_1.SetRedrawOn();

            // Rebuilds the stored report from its saved syntax and adds one empty row so the
            // layout shows its columns.
            ls_syntax = dic.GetString("Syntax");
            dw_report.Visible = true;
            dw_report.SetRedrawOff();
            dw_report.CreateDataWindow(ls_syntax);
            dw_report.InsertRow(0);

            try
            {
            }
            catch { }
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// Hides the base splitter and moves the two DataWindows into this form's panels: dw_1
        /// fills the left part of PanTool beside the button column, and dw_report fills PanBut
        /// below it.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            splitContainer1.Visible = false;

            dw_1.Parent = PanTool;
            dw_1.Visible = true;
            dw_1.BringToFront();
            dw_1.Dock = DockStyle.Fill;
            dw_1.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.FixedSingle;
            dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.VerticalOnly;

            dw_report.Parent = PanBut;
            dw_report.Visible = true;
            dw_report.BringToFront();
            dw_report.Dock = DockStyle.Fill;
            dw_report.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.FixedSingle;
            dw_report.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.VerticalOnly;

        }
        /// <summary>
        /// Keeps the base menu and appends three extra entries; the caller handles them by their
        /// name keys.
        /// </summary>
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> dic = null;
            dic = base.CreateMenuList(as_menu);

            xdic d = new xdic { { "name", "m_movetoacc" }, { "title", "批量添加字段" } };
            dic.Add(d);
            d = new xdic { { "name", "m_movetoacc1" }, { "title", "根据excel创建" } };
            dic.Add(d);
            d = new xdic { { "name", "m_movetoacc2" }, { "title", "根据sql创建" } };
            dic.Add(d);
            return dic;
        }
        public override void ue_initializtion()
        {
            // LibraryList must be set before base initialisation and before DataWindowObject is
            // assigned, so the dw_report_item object can be resolved from those libraries.
            dw_1.LibraryList = is_LibraryList;
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_report_item";
            dw_1.InsertRow(0);
        }
        /// <summary>
        /// Refresh only makes dw_1 editable again and reports success; it does not reload any data.
        /// </summary>
        public override bool ue_refresh()
        {
            dw_1.SetRedrawOff();
            dw_1.Modify("datawindow.Readonly='no'");
            dw_1.SetRedrawOn();
            return true;
        }
        #endregion
        #region ToolButton
        /// <summary>
        /// Starts a new report from the dw_report_demo template with the given title, and discards
        /// any report already in dw_report after the user confirms.
        /// </summary>
        private void ButNew_Click(object sender, EventArgs e)
        {
            string ls_Syntax = string.Empty;
            string ls_reportcode = string.Empty;
            List<xdic> listAll = null;
            string title = string.Empty;
            // A non-empty DataWindowObject means a report is already loaded, so the user must
            // confirm before it is replaced.
            if (dw_report.DataWindowObject != string.Empty)
            {
                if (MessageBox.Show("报表已经修改,是否确认新建报表?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            }
            // A string sender supplies the title directly and skips both the prompt and the
            // field-list reload.
            if (sender is string)
            {
                title = sender as string;
            }
            else
            {
                w_basic_quick dw = new w_basic_quick();
                dw.sType = "input";
                dw.Tag = "请输入报表名称(中文):";
                DialogResult dr = dw.ShowDialog(this);
                if (dr != DialogResult.OK) return;
                title = dw.Tag as string;

                // After the title prompt, dw_1 is refilled from its SQL so the new report starts
                // from an untouched field list.
                ls_Syntax = dw_1.is_sql;
                listAll = zg.GetSQLJSon(ls_Syntax) as List<xdic>;
                dw_1.SetRedrawOff();
                dw_1.Reset();
                dw_1.ImportJson(listAll);
                dw_1.ResetUpdateStatus();
                dw_1.SetRedrawOn();
            }
            // A cancelled or blank title leaves dw_report as it was.
            if (title == null || title == string.Empty) return;


            dw_report.SetRedrawOff();
            dw_report.LibraryList = is_LibraryList;
            // The object name is cleared before the template is assigned, so the template is set
            // again even if dw_report_demo was already loaded.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = "dw_report_demo";
            // Writes the title into the template's t_title text. ButSave_Click later reads it back
            // as the report name.
            dw_report.Modify("t_title.text='" + title + "'");
            dw_report.CreateDataWindow(null);
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// Draws only the dw_1 rows whose ifchoosed column is 1 as columns of dw_report, then adds
        /// an empty row so the columns are visible.
        /// </summary>
        private void butDraw_Click(object sender, EventArgs e)
        {
            List<xdic> listAll = dw_1.ExportJson(1, dw_1.RowCount, "ifchoosed=1", "");
            CreateDataWindowColumn(dw_report, listAll, true);
            DataWindowChildLoadInfo(null, "dw_report", "", "local", "YES", "no");
            dw_report.InsertRow(0);
        }
        /// <summary>
        /// Lets the user edit the report's data source. The current SELECT is shown first, or the
        /// procedure if no SELECT exists, and the edited text is written back to the matching
        /// DataWindow property.
        /// </summary>
        private void butDataSource_Click(object sender, EventArgs e)
        {
            string ls_sql = string.Empty;
            string ls_syntax = string.Empty;
            // Describe calls are wrapped because either property can fail to resolve; a failure
            // leaves ls_sql empty, and the procedure is then tried.
            try { ls_sql = dw_report.Describe("DataWindow.Table.Select"); } catch { }
            if (ls_sql == string.Empty) { try { ls_sql = dw_report.Describe("DataWindow.Table.Procedure"); } catch { } }
            w_basic_text dw = new w_basic_text();
            dw.Tag = ls_sql;
            dw.label1.Text = "请设置报表查询语法：";
            DialogResult dr = dw.ShowDialog();
            if (dr != DialogResult.OK) return;
            if (dw.Tag == null) return;
            ls_sql = dw.Tag.ToString();
            if (ls_sql == string.Empty) return;

            // Text containing "select" anywhere, in any case, is treated as a query; otherwise
            // "call " in any case, or "execute " in lower case only, is treated as a procedure
            // call.
            if (ls_sql.ToLower().IndexOf("select") >= 0)
            {
                // Applies the DataWindow tilde escapes so the SQL fits inside the quoted Modify
                // value: ~ becomes ~~ and ' becomes ~', so a='x' is sent as a=~'x~'.
                dw_report.Modify("DataWindow.Table.Select=\'" + ls_sql.Replace("~", "~~").Replace("'", "~'") + "\'");
            }
            else if (ls_sql.ToLower().IndexOf("call ") >= 0 || ls_sql.IndexOf("execute ") >= 0)
            {
                dw_report.Modify("DataWindow.Table.Procedure='" + ls_sql + "'");
            }
            else
            {
                // Text that matches neither form is rejected and the source stays unchanged.
                MsgBox.ShowError("未知的SQL语法格式");
            }

            ls_syntax = dw_report.Describe("DataWindow.Syntax");

        }
        /// <summary>
        /// Offers a fixed choice of query windows and stores the chosen window name in
        /// is_query_window, which ButSave_Click requires.
        /// </summary>
        private void ButChooseQueryWindow_Click(object sender, EventArgs e)
        {
            string ls_sql = string.Empty;
            List<xdic> listAll = null;
            string ls_window = string.Empty;

            try { ls_sql = dw_report.Describe("DataWindow.Table.Select"); } catch { }
            if (ls_sql == string.Empty) { try { ls_sql = dw_report.Describe("DataWindow.Table.Procedure"); } catch { } }
            // A query window is allowed only after a SELECT or procedure source has been set in
            // step 3.
            if (ls_sql == string.Empty)
            {
                MsgBox.Show("请先设置数据源，再选择查询窗口!"); return;
            }
            // The two choices are built as a literal union query, which gives a list of
            // name/window pairs through the usual SQL-to-JSON call.
            ls_sql = @"select '商品资料查询窗口' as name,'dw_datum_commodity_query' as window
union all
select '销售数据查询窗口','dw_acc_sell_query'";
            listAll = zg.GetSQLJSon(ls_sql) as List<xdic>;

            w_choose_query dw = new w_choose_query();
            dw.is_LibraryList = is_LibraryList;
            // The dialog receives the list in Tag and returns the chosen window name in Tag.
            dw.Tag = listAll;
            DialogResult dr = dw.ShowDialog();
            if (dr != DialogResult.OK) return;
            if (dw.Tag == null) return;
            ls_window = dw.Tag.ToString();
            if (ls_window == string.Empty) return;
            is_query_window = ls_window;
        }
        /// <summary>
        /// Saves the report as a set of SQL statements run in one call. The report row goes into
        /// system_dws, a frame row for APP_0404 is created if missing, and a window row for the
        /// report goes into sys_app. All rows share one module id.
        /// </summary>
        private void ButSave_Click(object sender, EventArgs e)
        {
            string ls_syntax = string.Empty;
            string SQL = string.Empty;
            string ls_module = string.Empty;
            string ls_query_window = string.Empty;
            string ls_name = string.Empty;
            string ls_string = string.Empty;
            StringBuilder ls_sql = new StringBuilder();
            // Without a chosen query window the save stops silently.
            if (is_query_window == string.Empty) return;


            ls_syntax = dw_report.Describe("DataWindow.Syntax");
            ls_name = dw_report.Describe("t_title.text");

            // Escapes the syntax for a backslash-style string literal. Backslashes are doubled
            // first, so the escapes added after them are not doubled again; CRLF and LF become the
            // text \r\n and \n, and ' becomes \'.
            ls_syntax = ls_syntax.Replace("\\", "\\\\").Replace("\r\n", "\\r\\n").Replace("\n", "\\n")
                .Replace("'", "\\'");
            if (ls_name != null) ls_name = ls_name.Replace("'", "''");
            // Finds the highest module code among the report windows under APP_0404, taken from
            // character 5 onward (for example APP_0404010 gives 0404010).
            SQL = string.Format(@"select max(substring(module,5,20)) from sys_app where subapp_id='APP_0404' and module like 'APP_0404%' and type='WINDOW'");
            if (is_module_id == string.Empty)
            {
                ls_string = zg.GetSQLString(SQL);
                if (ls_string == string.Empty) ls_string = "0404000";
                // int.Parse drops the leading zero, so "APP_0" puts it back. 0404010 becomes
                // 404010, plus 10 gives APP_0404020; with no existing window the start value
                // 0404000 gives APP_0404010.
                ls_string = "APP_0" + (int.Parse(ls_string) + 10).ToString();
            }
            else
            {
                ls_string = is_module_id;
            }

            ls_module = ls_string;
            ls_query_window = is_query_window;

            // The delete before the insert makes a repeated save replace the report row with the
            // same id.
            SQL = string.Format(@"delete from system_dws where id='{2}';
insert system_dws(corpid,operator,id,code,type,name,keycol,allprint,syntax,fs,state,bill_type)
	values('{0}','{1}','{2}','{3}',{4},'{5}','{6}',{7},'{8}','{9}','{10}','{11}');",
            SYS.corpid, "SYSTEM", ls_module, "", 0, ls_name, "id", 1, ls_syntax, "S", "正常", "自定义报表");
            ls_sql.AppendLine(SQL);
            // The SELECT from system_config inserts one frame row for each config row with code
            // MS, and only while APP_0404 has no frame yet.
            SQL = string.Format(@"INSERT INTO sys_app(CORPID,APPNAME,APP_CODE,SUBAPP_ID,MODULE,NAME,TYPE,Application,WindowState,GRADE,STATE,BMPfile,BMPheight,BMPwidth,Notes,SORT,FUNCT,Options,REMARK) 
				select '{0}', '{1}', 'APP_04', 'APP_0404', '', '自定义报表', 'FRAME', NULL, 'M', NULL, '正常', NULL, NULL, NULL, NULL, 0, NULL, NULL, NULL from system_config where code='MS'
					and not exists(select 1 from sys_app where subapp_id='APP_0404' and type='FRAME');", SYS.corpid, ApplicationName);
            ls_sql.AppendLine(SQL);
            // The window row is replaced in the same way. It opens w_basic_crepo and carries the
            // chosen query window in Options.
            SQL = string.Format(@"delete from sys_app where module='{0}';", ls_module);
            ls_sql.AppendLine(SQL);
            SQL = string.Format(@"INSERT INTO sys_app(CORPID,APPNAME,APP_CODE,SUBAPP_ID,MODULE,NAME,TYPE,Application,WindowState,Options) 
VALUES ('{0}','{1}','APP_04','APP_0404','{2}','{3}','WINDOW','w_basic_crepo','M','{4}');", SYS.corpid, ApplicationName, ls_module, ls_name, ls_query_window);
            ls_sql.AppendLine(SQL);
            //执行sql
            if (zg.ExecuteSQL(ls_sql.ToString()) == true)
            {
                // Keeping the module id makes later saves reuse it instead of allocating a new
                // code.
                is_module_id = ls_module;
                dw_1.ResetUpdateStatus();
                dw_report.ResetUpdateStatus();
                MsgBox.Show("自定义报表保存成功！");
            }
            else
            {
                MsgBox.ShowError("保存失败：" + zg.ErrorMessage);
            }
        }
        #endregion
        #region 报表设计器
        /// <summary>
        /// Opens the property menu for whatever was double-clicked in the report. A click on the
        /// DataWindow background is resolved to the column under the cursor first.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string ls_col = string.Empty;
            Sybase.DataWindow.ObjectAtPointer c;
            c = new Sybase.DataWindow.ObjectAtPointer();
            c = dw_report.ObjectUnderMouse;
            // A click on nothing named does nothing.
            if (c.Gob.Name == string.Empty) return;
            if (c.Gob.Name.ToLower() == "datawindow")
            {
                // The column is resolved from the cursor position. If no column is found, or the
                // background itself is returned, nothing is opened.
                ls_col = dw_report.GetCurrentColumnName(Cursor.Position);
                if (ls_col == string.Empty || ls_col.ToLower() == "datawindow") return;
                // The column name is passed in an xdic under ClickedObject, while other objects
                // are passed as the ObjectAtPointer itself.
                RightMenuClicked(new xdic { { "ClickedObject", ls_col } });
            }
            else
            {
                RightMenuClicked(c);
            }
        }
        #endregion
        #region excel实现批量添加
        /// <summary>
        /// excel 工作簿创建
        /// </summary>
        private List<xdic> CreateReportFromExcel(DevExpress.XtraSpreadsheet.SpreadsheetControl sp, string ls_file, string findstr)
        {
            // Reads the first worksheet of the Excel file, finds a header row, and turns each
            // named header cell into a column description like the rows of dw_1.
            int ls_row = 0;
            bool lb_found = false;
            List<xdic> list = new List<xdic>();
            string ls_name;
            // The findstr argument is replaced by this fixed list of header keywords, which are
            // matched as whole cell values.
            findstr = "商品名称,商品条码,条码,条形码,名称,规格,单位,产地,进价,零售价,售价,商品编号,销售金额,销售数量,数量,毛利,毛利率,销售占比,存货数";
            sp.LoadDocument(ls_file);

            string[] find_cell = findstr.Split(new char[] { ',' });
            var sheet = sp.Document.Worksheets[0];
            DevExpress.Spreadsheet.SearchOptions seachOption = new DevExpress.Spreadsheet.SearchOptions();
            seachOption.SearchBy = DevExpress.Spreadsheet.SearchBy.Rows;
            seachOption.SearchIn = DevExpress.Spreadsheet.SearchIn.Values;
            seachOption.MatchEntireCellContents = true;
            // Keywords are tried in list order, and the first keyword found anywhere fixes the
            // header row. When none is found, ls_row keeps its initial 0, so the first row is read
            // as the header.
            foreach (string s in find_cell)
            {
                var cells = sheet.Search(s, seachOption);
                foreach (DevExpress.Spreadsheet.Cell cell in cells)
                {
                    ls_row = cell.RowIndex;
                    lb_found = true;
                    break;
                }
                if (lb_found) break;
            }
            if (ls_row < 0) return null;
            // Scans the first 51 columns of the header row and skips blank cells and headers that
            // map to no name.
            for (int col = 0; col <= 50; col++)
            {
                DevExpress.Spreadsheet.Cell cell = sheet.Cells[ls_row, col];
                if (cell.Value == null || cell.Value.ToString() == string.Empty) continue;
                ls_name = SetExcelName(cell.Value.ToString());
                if (ls_name == string.Empty) continue;
                xdic dic = new xdic();
                dic["title"] = cell.Value.ToString();
                dic["name"] = ls_name;
                dic["title"] = cell.Value.ToString();
                dic["coltype"] = "column";
                dic["datatype"] = "decimal(4)";
                dic["align"] = "R";
                // The width is the Excel column width scaled by 2.2; a width of 50 gives 110.
                dic["width"] = (int)(cell.ColumnWidth * 2.2);
                dic["format"] = "0.00";
                dic["fontsize"] = 9;
                dic["total"] = 1;
                // Columns default to decimal(4) with a total, right alignment and the format 0.00.
                // The mapped lookup fields become char(100) with a dropdown, and busdate becomes a
                // datetime.
                switch (ls_name)
                {
                    case "organ":
                        dic["datatype"] = "char(100)";
                        dic["dddw"] = "d_dddw_sys_organ";
                        break;
                    case "provider":
                        dic["datatype"] = "char(100)";
                        dic["dddw"] = "d_dddw_provider";
                        break;
                    case "sort":
                        dic["datatype"] = "char(100)";
                        dic["dddw"] = "d_dddw_comm_sort";
                        break;
                    case "receid":
                        dic["datatype"] = "char(100)";
                        dic["dddw"] = "d_dddw_receiver";
                        break;
                    case "busdate":
                        dic["datatype"] = "datetime";
                        break;
                }
                // Any non-decimal column loses its total and is left-aligned.
                if (!dic.GetString("datatype").StartsWith("decimal"))
                {
                    dic["total"] = 0;
                    dic["align"] = "L";//非数字左对齐
                }
                list.Add(dic);
            }
            return list;
        }
        /// <summary>
        /// 名称解析函数
        /// </summary>
        public string SetExcelName(string ls_value)
        {
            xdic dic = null;
            string ls_result = string.Empty;
            // Starts from the import configuration and then sets fixed header-to-field entries;
            // for example 销售数量 and 数量 both map to amount.
            dic = GetExcelImportConfig(null);
            dic["销售日期"] = "busdate";
            dic["日期"] = "busdate";
            dic["业务日期"] = "busdate";
            dic["门店"] = "organ";
            dic["销售数量"] = "amount";
            dic["数量"] = "amount";
            dic["销售成本"] = "sum_cost";
            dic["成本金额"] = "sum_cost";
            dic["销售金额"] = "sum_price";
            dic["售价金额"] = "sum_price";
            dic["存货数"] = "stock_amou";
            dic["库存数量"] = "stock_amou";
            dic["毛利"] = "sum_ml";
            dic["销售毛利"] = "sum_ml";
            dic["毛利率"] = "mlv";
            ls_result = dic.GetString(ls_value);
            // A header found in neither source falls back to CNSpell.GetSpellCode of the header
            // text.
            if (string.IsNullOrEmpty(ls_result)) ls_result = CNSpell.GetSpellCode(ls_value);
            return ls_result;
        }
        #endregion

    }
}
