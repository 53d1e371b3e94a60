/*
 * Client price-adjustment report with a client tree beside it. Loading fills the tree with
 * top-level clients plus an "all clients" row, and moving the tree focus filters the report
 * locally by client code prefix.
 */
using System.Windows.Forms;
using Sybase.DataWindow;
using static Jalmevik.NoName;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 客户调价报表
    /// </summary>
    class w_repo_clientprice : w_basic_list
    {
        public w_repo_clientprice()
        {
            // Comma-delimited list of object names.
            RemoveObjectList = ",dw_tree,";
            is_main_dw = "dw_report";
        }
        public override void SetFormLayout()
        {
            // Moved into the right pane and docked to its top before the base layout runs; the
            // splitter is set afterwards.
            panel1.Parent = splitContainer1.Panel2;
            panel1.Visible = true;
            panel1.Dock = DockStyle.Top;
            base.SetFormLayout();
            splitContainer1.SplitterDistance = 120;
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_repo_clientprice_query";
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_clientprice";
            dw_tree.DataWindowObject = "dw_datum_batch_client_tree";
            DataWindowClearDate = "NO";
        }
        public override void LoadDataWindowData(object obj1)
        {
            string sql_select = string.Empty;
            string result = string.Empty;
            string where = string.Empty;
            base.LoadDataWindowData(obj1);
            sql_select = dw_tree.is_sql;
            where = " and batch_client.code not like '_____%' ";
            sql_select = base_function.gf_add_where(sql_select, where);
            result = zg.GetSQLResult(sql_select);
            dw_tree.Reset();
            if (result != string.Empty) dw_tree.ImportString(result, (Sybase.DataWindow.FileSaveAsType)ImportFileFormat.Text);
            // Inserted at row 1 after import so "all clients" is always the first tree entry;
            // ResetUpdateStatus keeps it from counting as a pending change.
            dw_tree.InsertRow(1);
            dw_tree.SetItemString(1, "code", "所有客户");
            dw_tree.SetItemString(1, "name", "所有客户");
            dw_tree.ResetUpdateStatus();
        }

        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string where = string.Empty;
            // Ignores focus events with no valid row, such as row 0 while the tree is empty.
            if (e.RowNumber <= 0 || e.RowNumber > dw_tree.RowCount) return;
            ls_code = dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "code");
            // The "all clients" row maps to an empty prefix, so the filter becomes client like '%'
            // and shows every row.
            if (ls_code == "所有客户") ls_code = "";
            where = string.Format(@"client like '{0}%'", ls_code);
            dw_report.SetFilter(where);
            dw_report.Filter();
        }

    }
}
