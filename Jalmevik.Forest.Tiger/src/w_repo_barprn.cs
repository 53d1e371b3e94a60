/*
 * Drives a label and barcode print report window. When the window runs under its own name, a
 * settings button and a radio group of layout types go onto panel1. Picking a type stores it in
 * is_type, reloads dw_report's definition and hides the columns that type lists. GetQueryData and
 * InitQuery add is_type to each query as "type", and dw_report_DoubleClick switches on it to pick
 * a drill-down DataWindow. After a retrieve, the organ code from jquery is shown by name in
 * t_organ, and the same jquery values bound the drill-down SQL.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using Sybase.DataWindow;
using Microsoft.Win32;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Label and barcode print report; is_type holds the selected layout and is passed into the
    /// query and drill-down.
    /// </summary>
    public class w_repo_barprn : w_basic_zgreport
    {
        /// <summary>
        /// Stays empty until radio_CheckedChanged runs, so queries sent before any choice carry an
        /// empty "type" and double-click drills nowhere.
        /// </summary>
        public string is_type = string.Empty;

        public w_repo_barprn()
        {
        }

        /// <summary>
        /// The base layout is built first; the extra controls are then added to its panel1.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // A subclass such as w_repo_barfee reports its own name, skips this block and adds its
            // own button instead.
            if (this.WindowName == "w_repo_barprn")
            {
                this.label1.Visible = false;
                this.QuickBox.Visible = false;
                GroupBox gb;
                // The caption "参数设置" is the tag that RightMenuClicked matches when a Button is the
                // sender.
                gb = CreateHButton("参数设置", 5, 0);
                gb.Parent = this.panel1;
                // The group sits at x=100 and is centred vertically: a 30 px tall group in a 50 px
                // panel gets y=(50-30)/2=10.
                gb.Location = new Point(100, (this.panel1.Height - gb.Height) / 2);
                gb.Text = "";
                // Radio captions double as type keys; "明细" is preselected.
                GroupBox gb1 = CreateHRedioBox("打印方式,明细,门店,供应商", "明细", 6, "");
                this.panel1.Controls.Add(gb1);
                // The radio group is placed 20 px to the right of the button group's right edge,
                // so its position follows the button group's width.
                gb1.Location = new Point(gb.Right + 20, (this.panel1.Height - gb1.Height) / 2);
                gb1.Text = "查询方式";
            }
        }

        /// <summary>
        /// The query window is set before base initialisation so the base opens the right query
        /// form.
        /// </summary>
        public override void ue_initializtion()
        {
            is_query_window = "dw_repo_barprn_query";
            base.ue_initializtion();
            // LibraryList is assigned before DataWindowObject so the object name can be found in
            // those libraries.
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_barprn";
        }

        /// <summary>
        /// Applies a layout type: it records the type, resets the report's column layout, hides the
        /// columns listed for that type, and leaves one empty row in dw_report.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;
            string ls_dw = string.Empty;
            string ls_str = string.Empty;
            string ls_modify = string.Empty;
            string ls_visible = string.Empty;
            string ls_hide = string.Empty;
            // Callers may pass a type string instead of a radio button; for a button only the
            // checked one counts, since unchecking also raises the event.
            if (sender != null && sender is string)
            {
                // A string sender bypasses the Checked test, so callers can reapply a type
                // directly.
                ls_type = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                // The radio button's Tag holds its caption, which is the type key used in the
                // switch below.
                ls_type = (sender as RadioButton).Tag.ToString();
            }
            // is_type is stored before the reload, so the next GetQueryData call already sends the
            // new type.
            is_type = ls_type;
            // The current object name is kept so the same definition can be reassigned after
            // clearing.
            ls_dw = this.dw_report.DataWindowObject;
            this.dw_report.SetRedrawOff();
            // Clearing and reassigning the object reloads its original definition, undoing columns
            // hidden by an earlier choice.
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_dw;
            // Styling is applied again to the freshly loaded definition.
            SetControlStyle(dw_report, "NO");
            switch (ls_type)
            {
                case "明细":
                    ls_visible = "bar_type,bartype_amou";
                    break;
                case "供应商":
                    ls_visible = "organ,bar_type,bartype_amou";
                    break;
                case "门店":
                    ls_visible = "provider,contractid,bar_type,bartype_amou";
                    break;
                case "打印方式":
                    // Under "打印方式" these amount, price and date columns are the ones hidden.
                    ls_visible = "label_amou,label_price,bar_amou,bar_price,pop_amou,pop_price,other_amou,other_price,labeltj_amou,labeltj_price,date_1,date_2,date_3,date_4,date_5,date_6";
                    break;
                default:
                    break;
            }
            // ls_str never changes from empty, so this branch hides nothing.
            ls_str = ls_str == string.Empty ? string.Empty : ",compute_1," + ls_str + ",";
            // Wrapped in commas so IndexOf matches whole names, e.g. ",organ," but not
            // ",organ_x,".
            ls_visible = ls_visible == string.Empty ? string.Empty : "," + ls_visible + ",";

            // Only columns that are visible in the reloaded definition are checked; columns
            // already hidden stay as they are.
            foreach (DataWindowColumn column in this.dw_report.dwColumn)
            {
                if (column.Visible)
                {
                    if (ls_str != string.Empty && ls_str.IndexOf("," + column.ColumnName + ",") < 0)
                    {
                        ls_modify = column.ColumnName + ".visible=0";
                        this.dw_report.Modify(ls_modify);
                    }
                    // For "门店", the list ",provider,contractid,bar_type,bartype_amou," hides those
                    // four columns and leaves the rest, including organ, visible.
                    if (ls_visible.IndexOf("," + column.ColumnName + ",") >= 0)
                    {
                        // Columns in the list are hidden, not shown, despite the variable name.
                        ls_modify = column.ColumnName + ".visible=0";
                        this.dw_report.Modify(ls_modify);
                    }
                }
            }
            // These header objects are forced visible at fixed x positions after the hiding loop.
            this.dw_report.Modify("t_date.visible=1");
            this.dw_report.Modify("t_date.x=814");
            this.dw_report.Modify("compute_8.visible=1");
            this.dw_report.Modify("compute_8.x=338");
            this.dw_report.Modify("t_organ.visible=1");
            this.dw_report.Modify("t_organ.x=2078");
            DataWindowChildLoadInfo("local");
            // An empty row is added after the reset.
            this.dw_report.InsertRow(0);
            this.dw_report.SetRedrawOn();
        }
        /// <summary>
        /// After the base retrieve, labels the report with the organ from the current query and
        /// returns the base result unchanged.
        /// </summary>
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            bool rc = false;
            string ls_organ = string.Empty;
            string ls_organname = string.Empty;
            rc = base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
            // An empty organ in the query skips the lookup and leaves t_organ's text as it was.
            ls_organ = jquery.GetString("organ");
            if (ls_organ != string.Empty)
            {
                // The name is looked up as "[code]name" with line breaks removed so it fits a
                // one-line text expression.
                ls_organname = zg.GetSQLResult(string.Format("select concat('[',code,']',name) from sys_organ where code='{0}' ", ls_organ.Replace("\\", "\\\\").Replace("'", "''"))).Replace("\r\n", "").Replace("\n", "");
            }
            try
            {
                // An empty lookup result also leaves the label unchanged; errors from Modify are
                // swallowed by the empty catch.
                if (ls_organname != string.Empty) dw_report.Modify(string.Format("t_organ.text='{0}'", "门店： " + ls_organname));
            }
            catch { }
            return rc;
        }

        /// <summary>
        /// Drills from a report row into a sale detail window: it builds a filter from the row's
        /// key and the current query, runs the target DataWindow's select with that filter, and
        /// shows the result in a modal dialog.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            ObjectAtPointer opointer = this.dw_report.ObjectUnderMouse;
            // RowNumber is the row under the pointer, and Gob.Name is the name of the object
            // clicked in that row.
            int ll_row = opointer.RowNumber;
            string ls_objecttype = opointer.Gob.Name;
            string ls_windowname = string.Empty;
            string ls_filter = string.Empty;
            string ls_dataSource = "select";
            string ls_Sql = string.Empty;
            string ls_result = string.Empty;
            string ls_info = string.Empty;
            string ls_temp = string.Empty;
            Sybase.DataWindow.DataStore ds = new Sybase.DataWindow.DataStore();
            DateTime ldt_date = new DateTime(1990, 1, 1);
            // Valid rows run from 1 to RowCount; clicks on headers or space outside the rows give
            // a number outside that range and are ignored.
            if (ll_row <= 0) return;
            if (ll_row > this.dw_report.RowCount) return;
            if (ls_objecttype == string.Empty) return;
            // An empty query dictionary stands in when no query has been run, so the lookups below
            // work on an empty set.
            if (jquery == null) jquery = new g.xdic();
            // A click on the background falls back to the current column; if none can be found the
            // click is ignored.
            if (ls_objecttype.ToLower() == "datawindow") ls_objecttype = dw_report.is_CurrentColumn;
            if (ls_objecttype.ToLower() == "datawindow" || ls_objecttype == string.Empty) return;
            // The fallback column name must exist in the current object before any drill-down is
            // built.
            if (!dw_report.DataWindowObjectExists(ls_objecttype)) return;

            // Only these types drill down; for others, including "明细", double-click does nothing.
            switch (is_type)
            {
                case "供应商":
                case "门店供应商":
                case "供应商汇总":
                    ls_windowname = "dw_repo_sale_hz";
                    ls_temp = this.dw_report.IsItemNull(ll_row, "provider") ? string.Empty : this.dw_report.GetItemString(ll_row, "provider");
                    if (ls_temp == string.Empty) return;
                    // The row's value is escaped the same way as query values, with backslashes
                    // and quotes doubled, before it is placed in the literal.
                    ls_filter += string.Format(" and account.provider='{0}' ", ls_temp.Replace("\\", "\\\\").Replace("'", "''"));
                    break;
                case "汇总":
                case "商品汇总":
                    ls_windowname = "dw_repo_sale_mx";
                    ls_temp = this.dw_report.IsItemNull(ll_row, "code") ? string.Empty : this.dw_report.GetItemString(ll_row, "code");
                    if (ls_temp == string.Empty) return;
                    ls_filter += string.Format(" and account.code='{0}' ", ls_temp.Replace("\\", "\\\\").Replace("'", "''"));
                    break;
                case "类别":
                    ls_windowname = "dw_repo_sale_hz";
                    ls_temp = this.dw_report.IsItemNull(ll_row, "sort") ? string.Empty : this.dw_report.GetItemString(ll_row, "sort");
                    if (ls_temp == string.Empty) return;
                    // Category drill-down is a prefix match, so sort "01" also takes in
                    // subcategories whose codes start with "01".
                    ls_filter += string.Format(" and commodity.sort like '{0}%' ", ls_temp.Replace("\\", "\\\\").Replace("'", "''"));
                    break;
                default:
                    return;
            }
            ldt_date = jquery["startdate"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("startdate");
            // Dates before 2000 mean unset, as does the 1990 default for a missing key, and add no
            // bound.
            if (ldt_date >= DateTime.Parse("2000-01-01")) ls_filter += string.Format(" and account.busdate>='{0}' ", ldt_date.ToString("yyyy-MM-dd"));
            ldt_date = jquery["enddate"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("enddate");
            if (ldt_date >= DateTime.Parse("2000-01-01")) ls_filter += string.Format(" and account.busdate<='{0}' ", ldt_date.ToString("yyyy-MM-dd"));
            ls_temp = jquery.GetString("organ");
            // Account rows carry a department, so the organ is applied through sys_depart: organ
            // "01" keeps departments whose organ starts with "01".
            if (ls_temp != string.Empty) ls_filter += string.Format(" and account.depart in (select code from sys_depart where sys_depart.organ like '{0}%') ", ls_temp.Replace("\\", "\\\\").Replace("'", "''"));
            ls_temp = jquery.GetString("depart").Trim();
            // Department and provider values are trimmed and matched as prefixes.
            if (ls_temp != string.Empty) ls_filter += string.Format(" and account.depart like '{0}%' ", ls_temp.Replace("\\", "\\\\").Replace("'", "''"));
            ls_temp = jquery.GetString("provider").Trim();
            if (ls_temp != string.Empty) ls_filter += string.Format(" and account.provider like '{0}%' ", ls_temp.Replace("\\", "\\\\").Replace("'", "''"));
            // The info box is shown while the query runs and cleared afterwards whichever branch
            // ran.
            u_infobox.setinfo("正在检索数据......");
            ds.LibraryList = is_LibraryList;
            // ls_dataSource is always "select", so the SQL comes from the target DataWindow's
            // select with the drill filter appended.
            switch (ls_dataSource)
            {
                case "proc":
                    ls_result = zg.GetProcResult(ls_Sql);
                    break;
                case "select":
                    ds.DataWindowObject = ls_windowname;
                    ls_Sql = ds.Describe("DataWindow.Table.Select");
                    // gf_add_where merges the accumulated " and ..." conditions into the select's
                    // WHERE clause.
                    ls_Sql = base_function.gf_add_where(ls_Sql, ls_filter);
                    // The raw result string goes to the dialog unparsed as its as_data.
                    ls_result = zg.GetSQLResult(ls_Sql);
                    break;
                default:
                    u_infobox.setinfo("");
                    break;
            }
            u_infobox.setinfo("");
            // The dialog loads the same DataWindow whose select produced the data, at a fixed 850
            // by 620 size, and blocks until closed.
            w_basic_showdetail d = new w_basic_showdetail();
            d.LibraryList = is_LibraryList;
            d.DataWindowObject = ls_windowname;
            d.is_corpid = SYS.corpid;
            d.as_data = ls_result;
            d.as_info = ls_info;
            d.Width = 850;
            d.Height = 620;
            d.ShowDialog();
        }

        /// <summary>
        /// The base builds the query first, and then "type" is written over any value it set.
        /// </summary>
        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            // The current layout type goes with every query so results match the chosen layout.
            qs["type"] = is_type;
            return qs;
        }

        /// <summary>
        /// A null query is still passed to the base but gets no "type" entry.
        /// </summary>
        public override void InitQuery(g.xdic qs)
        {
            base.InitQuery(qs);
            if (qs != null)
            {
                qs["type"] = is_type;
            }
        }

        /// <summary>
        /// Handles the panel buttons by their Tag; any sender that is not a Button leaves ls_sender
        /// empty and falls through to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_sender = string.Empty;
            string ls_item = string.Empty;
            string ls_temp = string.Empty;
            string ls_sql = string.Empty;
            string ls_find = string.Empty;
            string ls_message = string.Empty;
            string ls_data = string.Empty;
            string ls_data1 = string.Empty;
            string ls_usepowers = string.Empty;
            string ls_filter1 = string.Empty;
            string ls_filter2 = string.Empty;
            string ls_filter3 = string.Empty;
            string ls_startdate = string.Empty;
            string ls_enddate = string.Empty;
            string ls_invno = string.Empty;
            string ls_voucher = string.Empty;
            DateTime ldt_date1 = new DateTime(1999, 1, 1);
            DateTime ldt_date2 = new DateTime(1999, 1, 1);
            DateTime ldt_startdate = new DateTime(1999, 1, 1);
            DateTime ldt_enddate = new DateTime(1999, 1, 1);
            DateTime ldt_invdate = new DateTime(1999, 1, 1); ;
            string ls_remark = string.Empty;
            string ls_typeid = string.Empty;
            string ls_operator = string.Empty;
            string ls_msg = string.Empty;

            string ls_label_set = "bill_155";
            // Prefix is the organ code after its first two characters plus the first two characters
            // of the bill_155 message setting; Substring throws if the organ code is too short.
            string ls_prefix = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_label_set, "message", ""), 2);
            ls_item = "合同费用";
            ls_operator = op_name;
            ls_typeid = SYS.organ_code;
            if (sender is Button)
            {
                Button b = sender as Button;
                // The button's Tag, not its text, selects the case below.
                ls_sender = b.Tag.ToString();
            }

            switch (ls_sender)
            {
                // This button does nothing here.
                case "费用生成":

                    break;
                // Opens a chooser listing the rows that dw_label_price_set's own select returns
                // from the database, handed over as a JSON list.
                case "参数设置":
                    w_basic_choose d = new w_basic_choose();
                    ls_data = "dw_label_price_set";
                    d.is_corpid = SYS.corpid;
                    d.ReturnType = "json";
                    d.is_LibraryList = is_LibraryList;
                    d.dwobject = ls_data;
                    Sybase.DataWindow.DataStore ds = new Sybase.DataWindow.DataStore();
                    ds.LibraryList = is_LibraryList;
                    ds.DataWindowObject = ls_data;
                    // Only the object's SQL is taken from the DataStore; the rows are fetched
                    // through zg as dictionaries.
                    ls_data = ds.Describe("DataWindow.Table.Select");
                    List<g.xdic> jlist = zg.GetSQLJSon(ls_data) as List<g.xdic>;
                    foreach (g.xdic row in jlist)
                    {
                        ls_message = ForestJson.GetItem(row, "message");
                        switch (ls_message)
                        {
                            // Rows with an empty message keep their original title.
                            case "":
                                break;
                            default:
                                // A non-empty message replaces the row's title before the chooser
                                // is shown.
                                row["title"] = ls_message;
                                break;
                        }
                    }
                    // The chooser receives the adjusted list through its Tag before it is shown.
                    d.Tag = jlist;
                    DialogResult dr = d.ShowDialog();
                    // Cancelling the chooser ends the handler at once.
                    if (dr != DialogResult.OK) return;
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
