/*
 * Lists the help documents stored in the sys_help table on the support host. GetHelpFiles queries
 * that host on a background thread. It then uses Invoke to raise ReadFinishEvent on the UI thread,
 * and the handler either shows an error or imports the rows into dw_report. The handler is
 * attached in ue_initializtion, while OnLoad and the query action each start a fresh lookup.
 * Double-clicking a row fetches the document into a local HelpFiles cache when it is missing or
 * its MD5 differs from the listed one. It then opens a temp copy in w_basic_word.
 */
using System;
using Sybase.DataWindow;
using System.Threading;
using System.IO;

namespace Jalmevik.Forest.Tiger
{
    class w_sys_dwhelp : w_basic_zgreport
    {
        /// <summary>
        /// Raised only through Invoke from the GetHelpFiles worker, so the handler runs on the UI
        /// thread.
        /// </summary>
        private event EventHandler<ProgressEventArgs> ReadFinishEvent;
        public override void ue_initializtion()
        {
            this.DSTable = "";
            this.is_query_window = "";
            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_sys_helplist";

            this.ReadFinishEvent += (object sender, ProgressEventArgs e) =>
            {
                g.xdic dic = null;
                if (e.Object != null)
                {
                    dic = e.Object as g.xdic;
                    // A code of "0" marks a failure; any other code means Result holds rows for
                    // ImportString. Redraw is switched off while the report resets and imports.
                    if (ForestJson.GetItem(dic, "code") == "0")
                    {
                        MsgBox.ShowError(ForestJson.GetItem(dic, "Errmsg"));
                    }
                    else
                    {
                        this.dw_report.SetRedrawOff();
                        this.dw_report.Reset();
                        this.dw_report.ImportString(ForestJson.GetItem(dic, "Result"));
                        this.dw_report.SetRedrawOn();
                    }
                    // Clears the status text that GetHelpFiles set; a result without an Object
                    // leaves that text in place.
                    u_infobox.setinfo(string.Empty);
                }
                else
                {

                }
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            g.xdic dic = null;
            string ls_lib = string.Empty;
            #region 顶层菜单
            base.OnLoad(e);
            dic = this.Tag as g.xdic;
            this.GetHelpFiles(dic);
            #endregion
        }

        /// <summary>查询 reads the catalogue from the help host again, as the window's load does.</summary>
        public override bool ue_query()
        {
            this.GetHelpFiles(this.Tag as g.xdic);
            return true;
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            // Clicks on the DataWindow background, or on a position outside the row range, are
            // ignored.
            ObjectAtPointer mark = this.dw_report.ObjectUnderMouse;
            string ls_gob = mark.Gob.Name;
            int ll_pos = mark.RowNumber;
            string ls_id = string.Empty;
            string ls_file = string.Empty;
            string ls_md5 = string.Empty;
            string ls_localfile = string.Empty;
            string ls_path = Jalmevik.NoName.ApplicationPath + @"\HelpFiles\";
            string ls_tempfile = string.Empty;

            if (ls_gob.ToLower() == "datawindow")
                return;
            if (ll_pos <= 0 || ll_pos > dw_report.RowCount)
                return;
            // A null filename or md5 column becomes an empty string; ls_id holds the MD5 the
            // server lists, and ls_md5 holds the hash of the cached file.
            ls_file = this.dw_report.IsItemNull(ll_pos, "filename") ? string.Empty : this.dw_report.GetItemString(ll_pos, "filename");
            ls_id = this.dw_report.IsItemNull(ll_pos, "md5") ? string.Empty : this.dw_report.GetItemString(ll_pos, "md5");
            if (!Directory.Exists(ls_path))
                Directory.CreateDirectory(ls_path);
            ls_localfile = ls_path + ls_file;
            // Rejects names such as "..\x.doc" that resolve outside the HelpFiles folder.
            if (!IsInsideFolder(ls_path, ls_localfile))
                return;
            if (File.Exists(ls_localfile))
                ls_md5 = g.xapi.md5_file(ls_localfile);
            //将本地文件存放在temp文件夹中,避免出现文件被删除的情况
            ls_tempfile = NoName.ApplicationPath + @"\temp\" + System.DateTime.Now.Ticks.ToString() + ".doc";
            if (File.Exists(ls_localfile))
                File.Copy(ls_localfile, ls_tempfile, true);
            // If the cache is stale but present, the download starts and the old copy opens at
            // once. Only a missing file makes this wait for the thread, and it gives up if the
            // file still doesn't exist.
            if (!File.Exists(ls_localfile) || ls_id != ls_md5)
            {
                Thread thrdx = new Thread(new ThreadStart(() =>
                {
                    Jalmevik.HttpConnection http = new HttpConnection();
                    if (http.Connect(ServerInfo.SupportHost, 7299))
                    {
                        http.GetFile("HelpFiles", ls_file, ls_localfile);
                    }
                }));
                thrdx.IsBackground = true;
                thrdx.Start();
                if (!System.IO.File.Exists(ls_localfile))
                {
                    thrdx.Join();
                    if (!File.Exists(ls_localfile))
                        return;
                    File.Copy(ls_localfile, ls_tempfile, true);
                }
            }
            w_basic_word w = new w_basic_word();
            w.Tag = ls_tempfile;
            w.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            w.Show();
        }

        /// <summary>
        /// Both paths are made absolute, and a separator is appended to the root so that
        /// "HelpFiles2\a.doc" doesn't pass as inside "HelpFiles". A path that GetFullPath can't
        /// resolve returns false.
        /// </summary>
        private static bool IsInsideFolder(string as_folder, string as_file)
        {
            try
            {
                string ls_root = Path.GetFullPath(as_folder);
                if (!ls_root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    ls_root += Path.DirectorySeparatorChar;
                return Path.GetFullPath(as_file).StartsWith(ls_root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void GetHelpFiles(g.xdic dic)
        {
            string ls_title = string.Empty;
            string ls_window = string.Empty;
            // This status text stays until the ReadFinishEvent handler clears it.
            u_infobox.setinfo("正在查找帮助......");
            Thread thrd = new Thread(new ParameterizedThreadStart((obj1) =>
            {
                HttpConnection http = new HttpConnection();
                g.xdic d = obj1 as g.xdic;
                string ls_ret = string.Empty;
                string sql = string.Empty;
                ls_title = ForestJson.GetItem(d, "FormTitle").Replace("'", "#").Replace("\"", "#");
                ls_window = ForestJson.GetItem(d, "WindowName").Replace("'", "#").Replace("\"", "#");
                try
                {
                    if (http.Connect(ServerInfo.SupportHost, 7299))
                    {
                        // The query has no filter, so every sys_help row is returned regardless of
                        // the window's title.
                        sql = string.Format("select * from sys_help");
                        ls_ret = http.GetSQLResult(sql);
                        // A reply shorter than five characters is treated as no rows found.
                        if (ls_ret.Length < 5)
                        {
                            d["code"] = "0";
                            d["Errmsg"] = "未找到相关帮助,请更改关键字重新搜索";
                        }
                        else
                        {
                            d["code"] = "1";
                            d["Result"] = ls_ret;
                        }
                    }
                    else
                    {
                        d["code"] = "0";
                        d["Errmsg"] = "网络连接暂不可用,无法使用帮助!";
                    }
                }
                catch (Exception ex)
                {
                    d["code"] = "0";
                    d["Errmsg"] = ex.Message + "\r\n" + ex.StackTrace;
                }

                // Invoke runs the handler on the UI thread and blocks this worker until the
                // handler finishes.
                this.Invoke(ReadFinishEvent, null, new ProgressEventArgs { Object = d });
            }));
            thrd.IsBackground = true;
            thrd.Start(dic);
        }
    }
}
