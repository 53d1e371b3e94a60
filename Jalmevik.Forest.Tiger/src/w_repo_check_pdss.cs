/*
 * Shows stocktake balance rows from check_balance in a DataWindow, grouped by a dimension the user
 * picks with radio buttons in the top panel. Picking a grouping clears the report, relabels the
 * item column and rebinds its dropdown to providers, departments or category codes. The grouping
 * and the category code length are then added to each query through ModifyDefaultQueryData.
 * AddCondition turns query-window items into SQL fragments against check_balance or commodity. The
 * button asks for a costing method, runs a stored procedure for each pending date and department,
 * then requeries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using static Jalmevik.NoName;
using System.IO;
using g;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Stocktake surplus/loss report, grouped by the chosen accounting dimension, with a button
    /// that recosts surplus stock.
    /// </summary>
    class w_repo_check_pdss : w_basic_zgreport
    {
        /// <summary>
        /// Current grouping and category code length, passed to the query through
        /// ModifyDefaultQueryData.
        /// </summary>
        public string as_cxfs = "供应商";
        /// <summary>
        /// Starts at 10 and changes only when a category grouping is picked.
        /// </summary>
        public int as_sortlen = 10;
        public w_repo_check_pdss()
        {

        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            // The default radio "供应商" matches the starting value of as_cxfs, so the layout and the
            // first query agree.
            GroupBox rbox = CreateHRedioBox("部门,供应商,大类,中类,明细类", "供应商", 10, "");
            panel1.Controls.Add(rbox);
            // Centred vertically in panel1.
            rbox.Location = new Point(10, (panel1.Height - rbox.Height) / 2);
            rbox.Text = "核算方式";
            // RightMenuClicked dispatches on the button's Tag, so the recost branch runs only when
            // that tag equals "盘盈成本处理".
            Panel hbtn = CreateHButtonPanel("盘盈成本处理", 5, 0);
            panel1.Controls.Add(hbtn);
            // Puts the button panel on top of panel1's other controls.
            hbtn.BringToFront();
            hbtn.Location = new Point(rbox.Right + 10, (panel1.Height - hbtn.Height) / 2 + 6);
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            // check_balance is the table that the report's conditions use as a prefix.
            DSTable = "check_balance";
            this.is_query_window = "dw_repo_check_commodity_query";
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_check_pdss";
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            string where = string.Empty;
            // Quotes are doubled for the text filters; the date cases insert the raw value, which
            // must first parse as a date.
            string ls_safe = ls_value == null ? null : ls_value.Replace("'", "''");
            switch (ls_item)
            {
                case "busdate1":
                    // Dates are only added when they parse, so an unparsable date silently drops
                    // the bound.
                    if (ls_value != string.Empty && base_function.IsDateTime(ls_value))
                        where = String.Format(" and check_balance.busdate>='{0}' ", ls_value);
                    break;
                case "busdate2":
                    if (ls_value != string.Empty && base_function.IsDateTime(ls_value))
                        where = String.Format(" and check_balance.busdate<='{0}' ", ls_value);
                    break;
                // These date items add no condition here, and they are not passed on to the base
                // class.
                case "recdate1":
                case "recdate2":
                    break;
                case "startdate":
                    break;
                case "enddate":
                    break;
                // The department filter has no trailing "%", so it is an exact match unless the
                // value holds its own wildcards.
                case "depart":
                    if (ls_value != string.Empty)
                        where = String.Format(" and check_balance.depart like '{0}' ", ls_safe);
                    break;
                // Sort and organ get a trailing "%" for a prefix match, e.g. sort "01" also
                // matches "0102".
                case "sort":
                    if (ls_value != string.Empty)
                        where = String.Format(" and commodity.sort like '{0}%' ", ls_safe);
                    break;
                case "organ":
                    if (ls_value != string.Empty)
                        where = String.Format(" and check_balance.organ like  '{0}%' ", ls_safe);
                    break;
                // Any item not listed above is handled by the base report.
                default:
                    where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return where;
        }
        /// <summary>
        /// The sender is either a string or a RadioButton whose Tag holds the grouping name.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = String.Empty;
            string data_column = String.Empty;
            // A string sender lets code select a grouping directly without a RadioButton.
            if (sender != null && sender is string)
            {
                ls_type = sender as string;
            }
            else
            {
                // Unchecking also raises the event; only the newly checked button acts.
                if (!(sender as RadioButton).Checked) return;
                ls_type = (sender as RadioButton).Tag.ToString();
            }

            // Redraw stays off across the reset and the restyle, so the report repaints once at
            // the end.
            dw_report.SetRedrawOff();
            as_cxfs = ls_type;
            // Existing rows belong to the previous grouping, so they are cleared and a new query
            // is needed.
            dw_report.Reset();
            // The item column header shows the grouping name.
            dw_report.Modify("item_t.text='" + ls_type + "'");
            // Category groupings need the code length for their level; other groupings keep the
            // previous value.
            if (ls_type == "大类" || ls_type == "中类" || ls_type == "明细类")
                as_sortlen = GetSortLength(ls_type, "");
            ModifyChildStyle(ls_type);
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// All three category levels share the d_dddw_comm_sort dropdown, and an empty type changes
        /// nothing. This method turns redraw off and does not turn it back on; radio_CheckedChanged
        /// turns it on after the call.
        /// </summary>
        public void ModifyChildStyle(string ls_type)
        {
            string child_dw = string.Empty;
            string data_column = string.Empty;
            string import_file = string.Empty;
            if (ls_type == String.Empty) return;
            switch (ls_type)
            {
                case "供应商":
                    child_dw = "d_dddw_provider";//供应商 
                    break;
                case "部门":
                    child_dw = "d_dddw_depart";//部门
                    break;
                default:
                    child_dw = "d_dddw_comm_sort";
                    break;
            }

            dw_report.SetRedrawOff();
            if (child_dw != string.Empty)
            {
                // The dropdown shows the name column and stores the code column.
                dw_report.Modify(string.Format("item.dddw.name='{0}'", child_dw));
                dw_report.Modify("item.dddw.displaycolumn=name");
                dw_report.Modify("item.dddw.datacolumn=code");
                dw_report.Modify("item.dddw.AutoRetrieve=yes");
                DataWindowChild item_dwc = dw_report.GetChild("item");
                // Dropdown data is preloaded from a per-company cache file when present, so the
                // child need not be retrieved.
                import_file = ApplicationPath + @"\temp\" + SYS.corpid + "_d_dddw_data\\" + child_dw + ".txt";
                if (System.IO.File.Exists(import_file))
                {
                    item_dwc.ImportFile(import_file, (Sybase.DataWindow.FileSaveAsType)ImportFileFormat.Text);
                }
            }
            else
            {
                dw_report.Modify("item.dddw.name=''");
            }
        }
        /// <summary>
        /// Runs after the base fills its defaults, so the grouping and the code length travel with
        /// every query.
        /// </summary>
        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs["cxfs"] = as_cxfs;
            qs["sortlen"] = as_sortlen;
        }
        /// <summary>
        /// A sender that is not a Button leaves the tag empty, so the default branch passes the
        /// click to the base class.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string tag = string.Empty;

            string bus_sql = string.Empty;
            string busdate = string.Empty;
            string depart = string.Empty;
            DateTime now_time = new DateTime(1999, 1, 1);

            List<xdic> dic_value = new List<xdic>();
            string where = string.Empty;
            if (sender is Button)
            {
                Button ll_click_button = (Button)sender;
                tag = ll_click_button.Tag.ToString();
            }
            switch (tag)
            {
                case "盘盈成本处理":
                    // One recost call per distinct date and department pending in the current
                    // stocktake; nothing to do if none.
                    bus_sql = @"select busdate,depart from check_stock_cur group by busdate,depart";
                    dic_value = zg.GetSQLJSon(bus_sql) as List<xdic>;
                    // With nothing pending the method returns before the costing dialog opens.
                    if (dic_value == null || dic_value.Count <= 0) return;
                    w_check_process w = new w_check_process();
                    DialogResult dr_return = w.ShowDialog();
                    if (dr_return != DialogResult.OK) return;
                    // The costing method comes from the dialog's Tag.
                    string costp_mthod = w.Tag as string;
                    // An OK with an empty method aborts; a null method is passed on as null.
                    if (costp_mthod == string.Empty) return;
                    string costp_mthod_sql = costp_mthod == null ? null : costp_mthod.Replace("'", "''");
                    try
                    {
                        u_infobox.setinfo("正在盘盈成本处理...");
                        foreach (xdic dic in dic_value)
                        {
                            string dic_depart = dic.GetString("depart");
                            // The department is quote-doubled before it goes into the procedure
                            // call and the filter.
                            if (dic_depart != null) dic_depart = dic_depart.Replace("'", "''");
                            bus_sql = string.Format("execute up_check_proc '{0}','{1}','{2}'",
                                dic.GetDateTime("busdate").ToString("yyyy-MM-dd"), dic_depart, costp_mthod_sql);
                            // The procedure gets the date as yyyy-MM-dd, the department and the
                            // costing method.
                            zg.ExecuteProc(bus_sql);
                            where += (where == string.Empty ? " " : " or ") + string.Format(
                                "(check_balance.busdate='{0}' and check_balance.depart='{1}') ",
                                dic.GetDateTime("busdate").ToString("yyyy-MM-dd"), dic_depart);
                        }
                        if (where == string.Empty) return;
                        where = " and " + where;
                        if (jquery != null)
                            where += AddCondition(jquery);
                    }
                    finally
                    {
                        // Clears the progress message even if a procedure call throws.
                        u_infobox.setinfo("");
                    }
                    // This line is reached only if every procedure call succeeds; an exception
                    // skips the requery and the success message.
                    GetQueryResult(zg);
                    MsgBox.Show("盘盈商品进价处理成功!");
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
