/*
 * Shows a stock-check report for one check date, chosen from a list of past dates on the left. The
 * list is filled with every distinct busdate in depart_check, newest first. The row in focus
 * supplies busdate to the default query, and double-clicking a row opens the query window
 * prefilled with that row. AddCondition turns the query dictionary into the SQL filter, and after
 * each retrieve the report's date label is set and the grid is made read-only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Media;
using g;
namespace Jalmevik.Forest.Tiger
{ 
    class w_repo_fzfh : w_basic_list
    {
        public w_repo_fzfh()
        {
            is_main_dw = "dw_report";
            RemoveObjectList = ",dw_tree,";
        }

        public override void SetFormLayout()
        {
            // panel1 and dw_report are moved into Panel2 before base.SetFormLayout runs; dw_tree
            // then fills Panel1.
            splitContainer1.Dock = DockStyle.Fill;
            panel1.Parent = splitContainer1.Panel2;
            panel1.Visible = true;
            panel1.Dock = DockStyle.Top;
            this.dw_report.Parent = splitContainer1.Panel2;
            base.SetFormLayout();
            this.dw_tree.Parent = splitContainer1.Panel1;
            dw_tree.TitleBar = true;
            dw_tree.ControlBox = true;
            dw_tree.Dock = DockStyle.Fill;
            dw_tree.MaximizeBox = true;
            dw_tree.MinimizeBox = true;
            splitContainer1.IsSplitterFixed = false;
            // With Panel1 fixed, resizing the window changes only the report side and leaves the
            // date list's width as it is.
            splitContainer1.FixedPanel = FixedPanel.Panel1;
            dw_report.Top = panel1.Bottom + 2;
            dw_report.Dock = DockStyle.Fill;
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();       
            DSTable = "commodity";
            is_query_window = "dw_repo_spyk_query";
            dw_report.DataWindowObject = "dw_repo_sppdmx";
            dw_tree.DataWindowObject = "dw_check_all_busdate";
            this.DataWindowClearDate = "NO";
            dw_tree.SetRowFocusIndicator(Sybase.DataWindow.RowFocusIndicator.Hand);
        }
        public override void LoadDataWindowData(object obj)
        {
            string s_sql = string.Empty;
            base.LoadDataWindowData(obj);   
            // Each distinct check date appears once, newest first, with an ifchoosed column set to
            // 0 for every row.
            s_sql = "select 0 as ifchoosed,busdate from depart_check group by busdate order by busdate desc";
            List<xdic> loclist = zg.GetSQLJSon( s_sql) as List<xdic>;
            dw_tree.SetRedrawOff();
            dw_tree.ImportJson(loclist);
            // Clearing the change flags keeps the imported dates from counting as unsaved edits,
            // while ReadOnly "no" leaves the list editable.
            dw_tree.ResetUpdateStatus();
            dw_tree.ReadOnly = "no";
            dw_tree.SetRedrawOn();
          
        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            DateTime dt_busdate;
            string modiyfystr = string.Empty;
            // The base retrieve step is always run with redraw "YES", whatever as_redraw was
            // passed in.
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
            // With no library or object loaded there is nothing to label, and the retrieve still
            // counts as a success.
            if (dw_report.LibraryList == string.Empty || dw_report.DataWindowObject == string.Empty) return true;
            try
            {
                if (dw_report.DataWindowObjectExists("t_date"))
                {
                    string s_date_label = string.Empty;

                    // With no busdate in jquery the label falls back to 2000-01-01 and is not left
                    // blank.
                    dt_busdate = jquery["busdate"] == null ? new DateTime(2000, 1, 1) : jquery.GetDateTime("busdate");
                    s_date_label = "盘点日期:" + dt_busdate.ToString("yyyy-MM-dd");
                    dw_report.Modify("t_date.text='" + s_date_label + "'");
                }
            }
            catch (Exception ex)
            {
                // A failure while setting the label is kept in Errmsg; the grid is still made
                // read-only and the method still returns true.
                this.Errmsg = ex.Message;
            }
            dw_report.Modify("datawindow.Readonly='yes'");
            return true;
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            // The date range is cleared, so the query filters on the one busdate taken from the
            // list row in focus.
            qs["startdate"] = null;
            qs["enddate"] = null;
            if(dw_tree.il_CurrentRow > 0 && !dw_tree.IsItemNull(dw_tree.il_CurrentRow, "busdate")) qs["busdate"] = dw_tree.GetItemDateTime(dw_tree.il_CurrentRow, "busdate");
   
        }
        public override void dw_tree_DoubleClick(object sender, EventArgs e)
        {
            // il_CurrentRow must be a real row, from 1 to RowCount, before it is exported.
            if (dw_tree.il_CurrentRow <= 0 || dw_tree.il_CurrentRow > dw_tree.RowCount) return; 
            List<xdic> loclist = dw_tree.ExportJson(dw_tree.il_CurrentRow, dw_tree.il_CurrentRow, "", "");
            xdic qs = loclist[0];
            // The focused row's fields, busdate among them, prefill the query window; a null
            // result means no query was confirmed, so nothing runs.
            qs = ue_open_query(is_query_window, "", qs);
            if (qs != null) ue_query(qs);
        }

        public override string AddCondition(xdic dic)
        {
            string s_wherestr = string.Empty;
            string l_key = string.Empty;
            string l_val = string.Empty;
            string s_value = string.Empty;
            // Each accepted key adds a fragment that begins with " and ", so the result can be
            // joined onto an existing WHERE clause; a null dictionary gives an empty string.
            if (dic == null) return s_wherestr;
            foreach (KeyValuePair<string, object> p in dic) //把查询条件写进去
            {
                if (p.Key.ToLower() == "where") //如果key= where
                {
                    continue;    
                }
                if (p.Key == string.Empty)
                {
                    continue;
                }
                if (p.Value==null || p.Value is System.DBNull)
                {
                    continue;
                }
                s_value = string.Empty;
                s_value = p.Value.ToString();
                // A DateTime value is written as "yyyy-MM-dd HH:mm:ss" text, not in the culture's
                // own format.
                if (p.Value is DateTime) s_value = ((DateTime)p.Value).ToString("yyyy-MM-dd HH:mm:ss");
                if (s_value == string.Empty)
                {
                    continue;
                }
                // Single quotes are doubled so that each value sits inside a quoted SQL string
                // literal.
                s_value = s_value.Replace("'", "''");
                switch (p.Key.ToLower())
                {
                    case "busdate":
                        s_wherestr += string.Format(" and check_stock_all.{0}='{1}' ", p.Key, s_value);
                        break;
                    case "organ":
                    case "depart":
                    case "code":
                        // These keys match by prefix: for example code "12" becomes
                        // check_stock_all.code like '12%'.
                        s_wherestr += string.Format(" and check_stock_all.{0} like '{1}%' ", p.Key, s_value);
                        break;
                    case "provider":
                        // A provider matches either a provider_price row for the same commodity
                        // code or the commodity's own provider field, both by prefix.
                        s_wherestr += string.Format(" and (exists(select 1 from provider_price where provider_price.provider like '{1}%' and provider_price.code=commodity.code) or commodity.provider like '{1}%') ", p.Key, s_value);
                        break;
                    case "sort":
                        s_wherestr += string.Format(" and commodity.{0} like '{1}%' ", p.Key, s_value);
                        break;
                    case "name":
                    case "mark":
                       // name and mark match anywhere in the text, by surrounding the value with
                       // %.
                       s_wherestr += string.Format(" and commodity.{0} like '%{1}%' ", p.Key, s_value);
                        break;
                    case "startdate":
                        // startdate and enddate bound busdate inclusively, with >= and <=.
                        s_wherestr += string.Format(" and check_stock_all.busdate>='{1}' ", p.Key, s_value);
                        break;
                    case "enddate":
                        s_wherestr += string.Format(" and check_stock_all.busdate<='{1}' ", p.Key, s_value);
                        break;
                    case "moredate":
                        // A comma list becomes an IN list: "a,b" turns into 'a','b'. Keys not
                        // listed in this switch add nothing.
                        s_value = "'" + s_value.Replace(",", "','") + "'";
                        s_wherestr += string.Format(" and check_stock_all.busdate in ({1}) ", p.Key, s_value);
                        break;
                }
            }
            return s_wherestr;
        }
    }
}
