/*
 * Builds a column background-color rule as nested if() expressions and lets the user edit filter
 * conditions in a grid to produce it. OnLoad reads the target column, any existing rule and the
 * column list from the form's Tag, then fills the column dropdown and the color picker. Clicking
 * check turns the grid rows into one "if(condition,color name)" clause in txtSyntax, and clicking
 * join nests that clause into the rule shown in textResult and copies it to Tag. Clicking OK swaps
 * color names for their numeric codes and returns the rule through Tag, so join has to run before
 * OK for anything to be returned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using ItemChangedEventHandler = Sybase.DataWindow.ItemChangedEventHandler;
namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_color_col : wpfc_w_response
    {
        /// <summary>
        /// Dropdown of dw_1's "code" column, filled in OnLoad with ColumnName, ColTitle and
        /// columntype per column; cmbCheck_Click looks up column types here.
        /// </summary>
        DataWindowChild idwc_child = null;
        /// <summary>
        /// Dropdown of dw_color's "color" column, listing each color name with its numeric code.
        /// </summary>
        DataWindowChild idwc_color = null;
        /// <summary>
        /// Existing rule passed in through Tag; OnLoad shows it with codes turned into names, and
        /// cancel clears it.
        /// </summary>
        public  string datainfo=string.Empty;
        /// <summary>
        /// Name of the column being colored, read from the first element of Tag.
        /// </summary>
        public   string ls_column = string.Empty;
        /// <summary>
        /// Title of that column, taken from the matching entry in the column list.
        /// </summary>
        string ls_coltext = string.Empty;
        /// <summary>
        /// Name of the currently picked color; cmbCheck_Click puts it into the clause it builds.
        /// </summary>
        string ls_curcolor = string.Empty;
        /// <summary>
        /// Color name to numeric code map; it converts both ways, codes to names for display and
        /// names to codes on OK.
        /// </summary>
        g.xdic mycolor = new g.xdic();
        public w_basic_color_col()
        {
            InitializeComponent();
            // Both grids load their DataWindow objects from the same library.
            this.dw_1.LibraryList = "app_keeper.dll";
            //筛选条件
            this.dw_1.DataWindowObject = "dw_basic_filter";
            // Handlers are attached in code, not in the designer file.
            this.cmbDelete.Click += new EventHandler(cmbDelete_Click);

            this.cmbAdd.Click += new EventHandler(cmbAdd_Click);
            this.cmbCheck.Click += new EventHandler(cmbCheck_Click);
            this.cmdJoin.Click += new EventHandler(cmdJoin_Click);
            this.cmdCancel.Click += new EventHandler(cmdCancel_Click);
            this.cmdQuery.Click += new EventHandler(cmdQuery_Click);

            this.dw_1.ItemChanged += new ItemChangedEventHandler(dw_1_ItemChanged);
            this.dw_1.RowFocusChanged += new RowFocusChangedEventHandler(dw_1_RowFocusChanged);

            //颜色
            this.dw_color.LibraryList = "app_keeper.dll";
            this.dw_color.DataWindowObject = "dw_basic_color";
            this.dw_color.ItemChanged += new ItemChangedEventHandler(dw_color_ItemChanged);
            // The rule text shows these names, and cmdQuery_Click swaps them back to the codes
            // before returning.
            mycolor.Add("红色", "255");
            mycolor.Add("橙色", "42495");
            mycolor.Add("黄色", "65535");
            mycolor.Add("绿色", "32768");
            mycolor.Add("青色", "16776960");
            mycolor.Add("蓝色", "16711680");
            mycolor.Add("紫色", "16711808");
            // This entry serves as the fallback color that cmdJoin_Click appends to each clause.
            mycolor.Add("透明", "536870912");

        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //列名,列公式,列列表
            this.dw_1.InsertRow(0);
            idwc_child = this.dw_1.GetChild("code");
            // Tag must be an object[] of column name, existing rule and List<DataWindowColumn>; a
            // Tag of any other shape leaves args null.
            object[] args = this.Tag as object[];
            ls_column = args[0] as string;
            datainfo = args[1] as string;
            List<DataWindowColumn> list = args[2] as List<DataWindowColumn>;

            try
            {
                foreach (DataWindowColumn col in list)
                {
                    // Only visible columns outside the summary band can be picked in a condition.
                    if (!col.Visible) continue;
                    if (col.Band == "summary") continue;
                    int ll_newrow = idwc_child.InsertRow(0);
                    idwc_child.SetItemString(ll_newrow, "ColumnName", col.ColumnName);
                    idwc_child.SetItemString(ll_newrow, "ColTitle", col.ColTitle);
                    idwc_child.SetItemString(ll_newrow, "columntype", col.ColumnType);
                    // This finds the title shown beside the column name in dw_color.
                    if (col.ColumnName == ls_column)
                        ls_coltext = col.ColTitle;
                }//end foreach
            }
            catch { };

            // With no target column the color picker stays empty and the existing rule is never
            // shown.
            if ((ls_column != null) && (ls_column != string.Empty))
            {
                this.dw_color.SetRedrawOff();
                int ll_newrow = this.dw_color.InsertRow(0);
                this.dw_color.SetItemString(ll_newrow, "mycol", ls_coltext + "(" + ls_column + ")");
                idwc_color = this.dw_color.GetChild("color");
                foreach (KeyValuePair<string, object> color in mycolor)
                {
                    ll_newrow = idwc_color.InsertRow(0);
                    idwc_color.SetItemString(ll_newrow, "name", color.Key);
                    idwc_color.SetItemString(ll_newrow, "nums", color.Value.ToString());
                }
                // Row 1 with code "255" and ls_curcolor set to its name keep the picker and the
                // current color in step until dw_color_ItemChanged updates them.
                idwc_color.SetRow(1);
                dw_color.SetItemString(1, "color", "255");
                ls_curcolor = "红色";
                this.dw_color.SetRedrawOn();
            }
            else
                return;


            if ((datainfo != null) && (datainfo != string.Empty))
            {
                foreach (KeyValuePair<string, object> color in mycolor)
                {
                    // Each numeric code is swapped for its color name, so the label shows names,
                    // e.g. "if(qty>5,255,…)" reads with the red color name instead of 255.
                    datainfo = datainfo.Replace(color.Value.ToString(), color.Key);
                }
                label1.Text = "当前公式：" + datainfo.ToString();
            }
        }
        private void cmbDelete_Click(object sender, EventArgs e)
        {
            string cond = string.Empty;
            int ll_currow = 0;

            ll_currow = this.dw_1.CurrentRow;
            // A null code counts as empty text.
            cond = (this.dw_1.IsItemNull(ll_currow, "code") ? "" : this.dw_1.GetItemString(ll_currow, "code"));

            // Only rows whose code has more than one character are deleted.
            if (cond.Length > 1)
            {
                this.dw_1.SetRedrawOff();
                this.dw_1.DeleteRow(ll_currow);
                this.dw_1.SetRedrawOn();

                // At least one row is kept so the grid always has an input line.
                if (this.dw_1.RowCount < 1)
                    this.dw_1.InsertRow(0);
            }
            // The clause built by check is cleared because it may have used the deleted row.
            this.txtSyntax.Text = "";
        }
        private void cmbAdd_Click(object sender, EventArgs e)
        {
            string ls_syntax = this.txtSyntax.Text;
            string ls_col = string.Empty;
            int l_currow = 0;
            int ll_newrow = 0;

            string ls_exp = string.Empty;   //条件公式
            string ls_value = string.Empty;
            string ls_mtext = string.Empty;
            string cond = string.Empty;
            string ls_next = string.Empty;

            if (this.dw_1.RowCount == 0) return;
            // A null connector on the current row defaults to "并且", which cmbCheck_Click turns
            // into "and".
            if (this.dw_1.IsItemNull(this.dw_1.CurrentRow, "adfs")) this.dw_1.SetItemString(this.dw_1.CurrentRow, "adfs", "并且");
            // Pending edits must be accepted before rows are read.
            if (!this.dw_1.AcceptText()) return;
            this.dw_1.SetRedrawOff();
            // Looks for a fully blank row (code, operator and value all empty or null) to reuse;
            // if there is none, a row is appended.
            l_currow = this.dw_1.FindRow("(code='' or isnull(code)) and (exp='' or isnull(exp)) and (value='' or isnull(value))", 1, this.dw_1.RowCount);
            if (l_currow == 0) l_currow = this.dw_1.InsertRow(0);
            // When the blank row isn't the first one, the row above it supplies defaults: its
            // column and operator are copied down so the user only has to type a new value.
            if (l_currow > 1)
            {
                ll_newrow = l_currow - 1;
                ls_col = (this.dw_1.IsItemNull(ll_newrow, "code") ? String.Empty : this.dw_1.GetItemString(ll_newrow, "code"));
                ls_value = (this.dw_1.IsItemNull(ll_newrow, "exp") ? String.Empty : this.dw_1.GetItemString(ll_newrow, "exp"));
                ls_syntax = (this.dw_1.IsItemNull(ll_newrow, "value") ? String.Empty : this.dw_1.GetItemString(ll_newrow, "value"));
                ls_mtext = (this.dw_1.IsItemNull(ll_newrow, "adfs") ? "并且" : this.dw_1.GetItemString(ll_newrow, "adfs"));
                // The row above gets an explicit connector, so each row that has a successor
                // carries one.
                this.dw_1.SetItemString(ll_newrow, "adfs", ls_mtext);
                this.dw_1.SetItemString(l_currow, "code", ls_col);
                this.dw_1.SetItemString(l_currow, "exp", ls_value);

                this.dw_1.ScrollToRow(l_currow);
                // Focus moves to the value cell of the prepared row.
                dw_1.SetColumn("value");
            }
            dw_1.SetRedrawOn();
        }
        private void cmbCheck_Click(object sender, EventArgs e)
        {
            string ls_col = string.Empty;
            int ll_num = 0;
            string ls_type = string.Empty;
            string ls_value = string.Empty;
            string ls_exp = string.Empty;   //条件公式
            string ls_mresult = string.Empty; //结果值
            string ls_mtext = string.Empty;

            // Both grids must have rows and accept their edits before the rows are read.
            if (this.dw_1.RowCount == 0) return;
            if (!this.dw_1.AcceptText()) return;
            if (this.dw_color.RowCount == 0) return;
            if (!this.dw_color.AcceptText()) return;

            for (int i = 1; i <= this.dw_1.RowCount; i++)
            {
                ls_col = (this.dw_1.IsItemNull(i, "code") ? string.Empty : this.dw_1.GetItemString(i, "code"));
                ls_exp = (this.dw_1.IsItemNull(i, "exp") ? string.Empty : this.dw_1.GetItemString(i, "exp"));
                ls_value = (this.dw_1.IsItemNull(i, "value") ? string.Empty : this.dw_1.GetItemString(i, "value"));
                ls_mtext = (this.dw_1.IsItemNull(i, "adfs") ? "并且" : this.dw_1.GetItemString(i, "adfs"));
                // Rows with no column or no operator add nothing to the condition.
                if (ls_col == string.Empty)
                    continue;
                if (ls_exp == string.Empty)
                    continue;
                // The column type comes from the dropdown filled in OnLoad; a column missing from
                // it is skipped.
                ll_num = idwc_child.FindRow(string.Format("columnname='{0}'", ls_col), 1, idwc_child.RowCount);
                if (ll_num <= 0)
                    continue;
                ls_type = (idwc_child.IsItemNull(ll_num, "columntype") ? string.Empty : idwc_child.GetItemString(ll_num, "columntype"));
                switch (ls_type.ToLower())
                {
                    case "date":
                    case "datetime":
                        // An invalid date value stops the whole check and leaves txtSyntax
                        // unchanged.
                        if (!base_function.IsDate(ls_value))
                            return;
                        ls_value = string.Format("date('{0}')", ls_value);
                        // Containment and "in" operators aren't allowed on dates, so they also end
                        // the check.
                        if ((ls_exp.IndexOf("包含") >= 0) || (ls_exp == "in")) return;
                        break;
                    case "char":
                    case "string":
                        switch (ls_exp)
                        {
                            case "左包含":
                                ls_value = string.Format("'{0}%'", ls_value); ls_exp = " like "; break;
                            case "右包含":
                                ls_value = string.Format("'%{0}'", ls_value); ls_exp = " like "; break;
                            case "包含":
                            case "全包含":
                                ls_value = string.Format("'%{0}%'", ls_value); ls_exp = " like "; break;
                            case "不包含":
                                ls_value = string.Format("'%{0}%'", ls_value); ls_exp = " not like "; break;
                            case "in":
                                // Full-width commas are normalized before quoting, e.g. "a，b"
                                // becomes "'a','b'" and then "('a','b')".
                                ls_value = ls_value.Replace("，", ",");
                                if (ls_value.IndexOf(",") > 0)
                                    ls_value = ls_value.Replace(",", "','");
                                if (!ls_value.StartsWith("'")) ls_value = "'" + ls_value;
                                if (!ls_value.EndsWith("'")) ls_value = ls_value + "'";
                                ls_value = string.Format("({0})", ls_value); ls_exp = " in "; break;
                            // Any other operator compares the value as a quoted string literal.
                            default: ls_value = "'" + ls_value + "'"; break;
                        }//end switch
                        break;
                    default:
                        // For numeric and other types the value is used unquoted, and containment
                        // or "in" ends the check.
                        if ((ls_exp.IndexOf("包含") >= 0) || (ls_exp == "in")) return; break;
                }//end switch

                // Each row adds " column operator value connector", e.g. " qty>5 and" for column
                // qty, operator ">", value 5 and "并且".
                ls_mresult = ls_mresult + " " + ls_col + ls_exp + ls_value + " " + (ls_mtext == "并且" ? "and" : "or");
            }
            // The trailing connector is cut off, e.g. " qty>5 and" becomes " qty>5 ".
            if (ls_mresult.Trim().EndsWith(" or"))
            {
                ls_mresult = ls_mresult.Substring(0, ls_mresult.Length - 2);
            }
            else if (ls_mresult.Trim().EndsWith(" and"))
            {
                ls_mresult = ls_mresult.Substring(0, ls_mresult.Length - 3);
            }
            // When no row yields a condition and txtSyntax already has text, that text is kept as
            // it is.
            if ((this.txtSyntax.Text != string.Empty) && (ls_mresult == string.Empty))
            {
                ls_mresult = this.txtSyntax.Text;
            }
            else
            {
                // The clause takes the form "if(condition,color name)", with the name of the
                // picked color.
                this.txtSyntax.Text = "if(" + ls_mresult + ","+ls_curcolor+")";
            }
        }
        private void cmdJoin_Click(object sender, EventArgs e)
        {
            string syntax = string.Empty;
            string rule = string.Empty;
            
            // Tag is cleared first, so a rejected syntax leaves OK with nothing to return.
            this.Tag = null;
            syntax = txtSyntax.Text;
            // Text shorter than five characters isn't treated as a clause.
            if ((syntax == string.Empty) || (syntax.Length < 5)) return;

            // An empty condition becomes 1=1, so that color always applies.
            syntax = syntax.Replace("if(,", "if(1=1,");
            // The first clause becomes the whole rule, with the fallback color added as its else
            // branch.
            if (textResult.Text == string.Empty)
            {
                this.textResult.Text = g.xapi.left(syntax, syntax.Length - 1) + ",透明)";
            }
            else
            {
                rule = this.textResult.Text.Trim();
                // Later rules nest into the innermost fallback, keeping the closing brackets after
                // it. Replacing the last "透明" with "if( x ,蓝色,透明)" gives "if( qty>5 ,红色,if( x ,蓝色,透明))".
                int pos = rule.LastIndexOf("透明)");
                this.textResult.Text = g.xapi.left(rule, pos) + g.xapi.left(syntax, syntax.Length - 1) + ",透明)" + (pos < 0 ? ")" : rule.Substring(pos + 2));
            }
            // Tag now holds the combined rule, which cmdQuery_Click reads.
            this.Tag = this.textResult.Text;
        }
        private void cmdQuery_Click(object sender, EventArgs e)
        {
            string filter = string.Empty;
            // If join never ran, Tag is null and the dialog returns an empty string.
            if (this.Tag == null)
            { }
            else
            {
                filter = this.textResult.Text.Trim();
                foreach (KeyValuePair<string, object> color in mycolor)
                {
                    // Color names go back to their numeric codes, e.g. the red name becomes "255".
                    filter = filter.Replace(color.Key, color.Value.ToString());
                }
            }
            this.Tag = filter;
            // Setting DialogResult closes the modal dialog with OK; the caller reads the result
            // from Tag.
            DialogResult = DialogResult.OK;
        }
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Clearing the existing rule signals the cancel to anything that reads datainfo.
            this.datainfo = string.Empty;
            DialogResult = DialogResult.Cancel;
        }
        private void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_check = string.Empty;
            string ls_mdddw = string.Empty;
            DataWindowChild idwc_value = null;
            string ls_file = string.Empty;

            // Only a change of the column cell rebinds the value dropdown.
            if (e.ColumnName != "code") return;
            ls_check = e.Data;
            //列自定义
            switch (ls_check)
            {
                case "sort":
                case "commodity.sort":
                case "account.sort":
                    ls_mdddw = "d_dddw_comm_sort"; break;
                case "depart":
                case "account.depart":
                    ls_mdddw = "d_dddw_depart"; break;
                case "provider":
                case "account.provider":
                case "commodity.provider":
                    ls_mdddw = "d_dddw_provider"; break;
                case "organ":
                case "account.organ":
                    ls_mdddw = "d_dddw_sys_organ"; break;
            }//end switch

            try
            {
                this.dw_1.SetRedrawOff();
                // An empty name is applied too, which drops the dropdown from the value column.
                dw_1.Modify(string.Format("value.dddw.name='{0}'", ls_mdddw));
                if (ls_mdddw != string.Empty)
                {
                    idwc_value = this.dw_1.GetChild("value");
                    // Dropdown data is loaded from a cached text file for each company under the
                    // application's temp folder.
                    ls_file = NoName.ApplicationPath + "\\temp\\" + Program.is_Corpid + "_d_dddw_data\\" + ls_mdddw + ".txt";
                    // Files with a length of 5 or less are skipped, leaving the dropdown as it
                    // was.
                    if ((System.IO.File.Exists(ls_file)) && (base_function.GetFileLength(ls_file) > 5L))
                    {
                        idwc_value.ImportFile(ls_file, FileSaveAsType.Text);
                    }
                }
            }
            catch (Exception err)
            {
                MsgBox.ShowError(err.Message);
            }
            finally
            {
                // Redraw is always turned back on, even when Modify or the import throws.
                dw_1.SetRedrawOn();
            }
        }
        private void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            // Row 0 means no row has focus.
            if (e.RowNumber == 0) return;

            string ls_check = string.Empty;
            string ls_mdddw = string.Empty;
            DataWindowChild idwc_value = null;
            string ls_file = string.Empty;

            //列自定义
            int l_currow = this.dw_1.CurrentRow;
            ls_check = (this.dw_1.IsItemNull(l_currow, "code") ? string.Empty : this.dw_1.GetItemString(l_currow, "code"));
            // Codes shorter than two characters can't match any entry, so nothing is rebound.
            if ((ls_check == string.Empty) || (ls_check.Length < 2)) return;
            switch (ls_check)
            {
                case "sort":
                case "commodity.sort":
                case "account.sort":
                    ls_mdddw = "d_dddw_comm_sort"; break;
                case "depart":
                case "account.depart":
                    ls_mdddw = "d_dddw_depart"; break;
                case "provider":
                case "account.provider":
                case "commodity.provider":
                    ls_mdddw = "d_dddw_provider"; break;
                case "organ":
                case "account.organ":
                    ls_mdddw = "d_dddw_sys_organ"; break;
            }//end switch

            try
            {
                this.dw_1.SetRedrawOff();
                dw_1.Modify(string.Format("value.dddw.name='{0}'", ls_mdddw));
                if (ls_mdddw != string.Empty)
                {
                    idwc_value = this.dw_1.GetChild("value");
                    // Unlike dw_1_ItemChanged, the child is reset first, so data loaded for
                    // another row doesn't stay.
                    idwc_value.Reset();
                    ls_file = NoName.ApplicationPath + "\\temp\\" + Program.is_Corpid + "_d_dddw_data\\" + ls_mdddw + ".txt";
                    if ((System.IO.File.Exists(ls_file)) && (base_function.GetFileLength(ls_file) > 5L))
                    {
                        idwc_value.ImportFile(ls_file, FileSaveAsType.Text);
                    }
                }

            }
            catch (Exception err)
            {
                MsgBox.ShowError(err.Message);
            }
            finally
            {
                dw_1.SetRedrawOn();
            }
        }
        private void dw_color_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_value = string.Empty;
            // Only the color column matters; its data is the numeric code of the chosen color.
            if (e.ColumnName != "color") return;
            ls_value = e.Data;
            foreach (KeyValuePair<string, object> color in mycolor)
            {
                // The code is mapped back to its name so the next check uses the new color; an
                // unknown code leaves ls_curcolor unchanged.
                if (ls_value == color.Value.ToString())
                {
                    ls_curcolor = color.Key;
                    break;
                }
            }
        }
    }

}
