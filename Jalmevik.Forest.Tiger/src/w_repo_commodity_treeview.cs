/*
 * Commodity grid report with a category tree that fills itself in the background when opened. A
 * worker thread runs the report's SQL over a separate connection and passes the text result back
 * to the UI thread through DataReadFinishEvent, which imports it into dw_report. isRetreiveData,
 * set once the user runs a query, stops that late result from replacing the user's rows.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_commodity_treeview : w_repo_commodity_grid
    {
        public w_repo_commodity_treeview()
        {
            is_MenuItems = is_MenuItems + ",m_savexls";
            // Runs on the UI thread through Invoke in OnLoad; results of 10 characters or fewer
            // are ignored.
            DataReadFinishEvent += (object sender, ProgressEventArgs e) => {
                string result = string.Empty;
                if (e.Object != null && e.Object is string)
                {
                    try
                    {
                        result = ((string)e.Object);
                        if (result.Length > 10 && !isRetreiveData)
                        {
                            dw_report.SetRedrawOff();
                            dw_report.Reset();
                            dw_report.ImportString(result, FileSaveAsType.TEXT);
                            dw_report.SetRedrawOn();
                        }
                    }
                    catch (Exception ex)
                    {
                        // On an import failure the raw text is written to temp so the bad payload
                        // can be inspected.
                        File.WriteAllText(Jalmevik.NoName.ApplicationPath + "\\temp\\w_repo_commodity_treeview.txt", result, Encoding.Default);
                        MsgBox.Show(ex.Message);
                    }
                }
            };
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowSortTree();
            panelTree.Visible = true;
            ue_resize();

            // The worker builds its own connection from zg and does not query over zg itself; any
            // failure is swallowed.
            Thread td_loaddiy2 = new Thread(new ThreadStart(() =>
            {
                try
                {
                    IForestConnection zgCon1 = null;
                    string sql = string.Empty;
                    zgCon1 = InitFromIForestConnection(zg);
                    zgCon1.Connect();
                    sql = zgCon1.GetSQLResult(dw_report.is_sql);
                    // Invoke runs the import handler on the UI thread and waits for it to finish.
                    this.Invoke(DataReadFinishEvent, null, new ProgressEventArgs { Object = sql});
                }
                catch (Exception)
                {
                    // The initial load is optional; the window may already be closed.
                }
            }));
            // A background thread does not keep the process alive after the window closes.
            td_loaddiy2.IsBackground = true;
            td_loaddiy2.Start();
        }
        /// <summary>
        /// Set to true by ue_query and never reset, so after the first query every background
        /// import is skipped.
        /// </summary>
        public bool isRetreiveData = false;
        /// <summary>
        /// Public entry point with the same guard as the event handler, but without the length
        /// check.
        /// </summary>
        public void DataWindowImportString(string as_result)
        {
            if (!isRetreiveData)
            {
                dw_report.SetRedrawOff();
                dw_report.Reset();
                dw_report.ImportString(as_result, FileSaveAsType.TEXT);
                dw_report.SetRedrawOn();
            }
        }
        public override bool ue_query()
        {
            isRetreiveData = true;
            return base.ue_query();
        }
        private event EventHandler<ProgressEventArgs> DataReadFinishEvent;
    }
}
