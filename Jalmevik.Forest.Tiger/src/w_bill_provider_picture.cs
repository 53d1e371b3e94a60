/*
 * Lists suppliers in a tree grid and shows the selected supplier's picture records in a report
 * grid. Every record loaded from the server or added from disk is kept in one shared in-memory
 * list. Focusing a tree row opens the connection if needed, fetches that supplier's records once,
 * and downloads any missing images into a local temp folder before filling the report. The menu
 * actions add local image files keyed by their MD5 hash, mark records deleted on the server, or
 * upload new files and write the records back. Delete and save use the connection that the focus
 * handler opens.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using Sybase.DataWindow;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    internal class w_bill_provider_picture : w_basic_zgdatum
    {
        /// <summary>
        /// Picture records for every supplier viewed so far, both server rows and locally added
        /// files. Entries are matched by the pair provider and kd, where kd holds the file's MD5
        /// hash. The report rows are imported from these same objects.
        /// </summary>
        public List<xdic> pList = new List<xdic>();

        /// <summary>
        /// Opened lazily by dw_tree_RowNumberFocusChanged and then reused by delete and save. Each
        /// file transfer runs on its own clone of this connection.
        /// </summary>
        private IForestConnection hc = null;

        public w_bill_provider_picture()
        {
            this.is_main_dw = "dw_report";
        }

        /// <summary>
        /// Imports the JSON held in Tag into the tree and picks the row whose code equals
        /// is_sql_where. It falls back to row 1 when there is no match. It then fires the focus
        /// handler so that row's pictures load. When Tag is null, nothing happens.
        /// </summary>
        public override void LoadDataWindowData(object obj)
        {
            int row = 1;
            if (this.Tag != null)
            {
                this.dw_tree.SetRedrawOff();
                this.dw_tree.Reset();
                this.dw_tree.ImportJson(this.Tag);
                // Clears the update flags, so the imported rows are not counted as pending
                // changes.
                this.dw_tree.ResetUpdateStatus();
                if (this.is_sql_where != string.Empty)
                {
                    row = this.dw_tree.FindRow("code='" + this.is_sql_where + "'", 1, this.dw_tree.RowCount);
                    if ((row <= 0) || (row > this.dw_tree.RowCount))
                    {
                        // FindRow gives zero or a negative value when no row matches. Any result
                        // outside 1..RowCount is therefore replaced by the first row.
                        row = 1;
                    }
                }
                this.dw_tree.SetRedrawOn();
                // After an empty import RowCount is 0, so this guard skips the scroll and focus
                // step.
                if (((row > 0) && (this.dw_tree.RowCount > 0)) && (row <= this.dw_tree.RowCount))
                {
                    this.dw_tree.ScrollToRow(row);
                    this.dw_tree_RowNumberFocusChanged(this.dw_tree, new RowFocusChangedEventArgs(row), true);
                }
            }
        }

        /// <summary>
        /// Only the Return key acts. The query takes nothing from the box, so each press reloads
        /// every supplier whose state is 正常 and focuses the first one.
        /// </summary>
        public override void QuickBox_EditChanged(object sender, KeyEventArgs e)
        {
            List<xdic> providers;
            string ls_sql = string.Empty;
            if (e.KeyCode == Keys.Return)
            {
                ls_sql = string.Format("select * from provider where state='正常'", new object[0]);
                providers = zg.GetSQLJSon(ls_sql) as List<xdic>;
                this.dw_tree.SetRedrawOff();
                this.dw_tree.Reset();
                this.dw_tree.ImportJson(providers);
                this.dw_tree.SetRedrawOn();
                if (this.dw_tree.RowCount > 0)
                {
                    this.dw_tree_RowNumberFocusChanged(this.dw_tree, new RowFocusChangedEventArgs(1), true);
                }
            }
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_menu = string.Empty;
            string provider = string.Empty;
            int currentRow = this.dw_tree.il_CurrentRow;
            List<xdic> providers = new List<xdic>();
            string ls_md5 = string.Empty;
            List<xdic> pics = null;
            string ls_localfile = string.Empty;
            string ls_sql = string.Empty;
            string ls_kd = string.Empty;
            // The caption text is the dispatch key. The quick-menu buttons built in SetFormLayout
            // carry the same captions as the menu items, so both routes reach the same case.
            if (sender is ToolStripMenuItem)
            {
                ls_menu = (sender as ToolStripMenuItem).Text;
            }
            else if (sender is Button)
            {
                ls_menu = (sender as Button).Text; // a quick-menu button
            }
            switch (ls_menu)
            {
                case "添加新证照":
                case "添加供应商证照":
                    // Adding needs a valid focused tree row; otherwise the click is ignored.
                    if ((currentRow <= 0) || (currentRow > this.dw_tree.RowCount))
                    {
                        return;
                    }
                    provider = this.dw_tree.IsItemNull(currentRow, "code") ? string.Empty : this.dw_tree.GetItemString(currentRow, "code");
                    // When the focused row has no code, the user types a supplier code instead.
                    // The code is checked against the provider table, and the matching supplier is
                    // imported into the tree before any file is chosen.
                    if (provider == string.Empty)
                    {
                        Jalmevik.Forest.Maxpos.w_invoice inputDialog = new Jalmevik.Forest.Maxpos.w_invoice();
                        inputDialog.Title = "请输入供应商编号";
                        DialogResult result = inputDialog.ShowDialog();
                        if (result != DialogResult.OK)
                        {
                            return;
                        }
                        provider = inputDialog.Tag as string;
                        if (provider == string.Empty)
                        {
                            return;
                        }
                        // Doubling single quotes keeps the code inside the SQL literal; for
                        // example, A'B becomes A''B.
                        ls_sql = "select * from provider where code='" + (provider ?? string.Empty).Replace("'", "''") + "'";
                        providers = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        // A null result or an empty list both mean the code is unknown, and the
                        // action stops with an error.
                        if ((providers == null) || (providers.Count <= 0))
                        {
                            System.MsgBox.ShowError("无效的供应商编号!", new object[0]);
                            return;
                        }
                        this.dw_tree.SetRedrawOff();
                        this.dw_tree.DeleteEmptyRow("");
                        this.dw_tree.ImportJson(providers);
                        this.dw_tree.SetRedrawOn();
                    }
                    if (provider != string.Empty)
                    {
                        // The remembered folder is created when it is named but missing. The
                        // dialog below falls back to the desktop when the folder name is empty or
                        // the folder still does not exist.
                        if (!Directory.Exists(Program.CurrentDirectory) && (Program.CurrentDirectory != string.Empty))
                        {
                            Directory.CreateDirectory(Program.CurrentDirectory);
                        }
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.InitialDirectory = (Program.CurrentDirectory == string.Empty) || !Directory.Exists(Program.CurrentDirectory) ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : Program.CurrentDirectory;
                        string ls_filter = "图片文件|*.gif;*.jpg;*.jpeg;*.bmp;*.jfif;*.png;";
                        fileDialog.Multiselect = true;
                        fileDialog.Filter = ls_filter;
                        if (fileDialog.ShowDialog(this) == DialogResult.OK)
                        {
                            string[] fileNames = fileDialog.FileNames;
                            if ((fileNames != null) && (fileNames.Length != 0))
                            {
                                foreach (string ls_file in fileNames)
                                {
                                    if (File.Exists(ls_file))
                                    {
                                        // The hash of the file contents is the record key. A
                                        // second file with the same contents for the same supplier
                                        // is skipped even if its name differs. The same file can
                                        // still be added for a different supplier.
                                        ls_md5 = xapi.md5_file(ls_file);
                                        if (!this.pList.Exists(delegate (xdic row) {
                                            if (row.GetString("provider") == provider)
                                            {
                                                return row.GetString("kd") == ls_md5;
                                            }
                                            return false;
                                        }))
                                        {
                                            FileInfo info = new FileInfo(ls_file);
                                            xdic item = new xdic();
                                            item["provider"] = provider;
                                            item["kd"] = ls_md5;
                                            item["LocalFile"] = ls_file;
                                            // IsNewFile and IsModified are both set to YES, so the
                                            // save action uploads this entry. name keeps the
                                            // original file name, while path becomes the hash plus
                                            // the extension. For example, photo.jpg with hash H is
                                            // stored as H.jpg.
                                            item["IsNewFile"] = "YES";
                                            item["IsModified"] = "YES";
                                            string ls_filename = info.Name;
                                            item["name"] = ls_filename;
                                            ls_filename = ls_md5 + info.Extension;
                                            item["path"] = ls_filename;
                                            this.pList.Add(item);
                                        }
                                    }
                                }
                                // The report is rebuilt from every pList entry for this supplier.
                                // Unlike the focus handler, this filter does not drop entries
                                // whose state is 删除.
                                List<xdic> providerPics = this.pList.FindAll(delegate (xdic row) {
                                    return row.GetString("provider") == provider;
                                });
                                this.dw_report.SetRedrawOff();
                                this.dw_report.Reset();
                                this.dw_report.ImportJson(providerPics);
                                this.dw_report.SetRedrawOn();
                            }
                        }
                    }
                    return;

                case "导出":
                    return;

                case "删除供应商证照":
                    {
                        // The target is the report row under the mouse, not the focused row.
                        // Clicks outside the detail band are ignored.
                        ObjectAtPointer pointer = this.dw_report.ObjectUnderMouse;
                        if (pointer.Band.Type != BandType.Detail)
                        {
                            return;
                        }
                        currentRow = pointer.RowNumber;
                        if ((currentRow <= 0) || (currentRow > this.dw_report.RowCount))
                        {
                            return;
                        }
                        ls_kd = this.dw_report.IsItemNull(currentRow, "kd") ? string.Empty : this.dw_report.GetItemString(currentRow, "kd");
                        provider = this.dw_report.IsItemNull(currentRow, "provider") ? string.Empty : this.dw_report.GetItemString(currentRow, "provider");
                        if ((ls_kd != string.Empty) && (provider != string.Empty))
                        {
                            // Every pList entry with this supplier and hash is set to state 删除. An
                            // update statement keyed on provider and kd then writes only the state
                            // column. The grid row is removed only after the transaction succeeds.
                            // On failure the in-memory entries stay marked 删除.
                            pics = this.pList.FindAll(delegate (xdic row) {
                                if (row.GetString("provider") == provider)
                                {
                                    return row.GetString("kd") == ls_kd;
                                }
                                return false;
                            });
                            foreach (xdic item in pics)
                            {
                                item["state"] = "删除";
                            }
                            ls_sql = ForestJson.to_updatesql(pics, "PROVIDER_PICS", "provider,kd", "state", "", ";");
                            if (!this.hc.ExecuteSQLTransaction(ls_sql))
                            {
                                System.MsgBox.ShowError(this.hc.ErrorMessage, new object[0]);
                            }
                            else
                            {
                                this.dw_report.DeleteRow(currentRow);
                            }
                        }
                    }
                    return;

                case "保存到服务器":
                case "保存证照到服务器":
                    {
                        // An entry is kept when it is marked 删除, flagged new, or flagged modified,
                        // and it also has a LocalFile and a provider. Entries read from the server
                        // get LocalFile only once the focus handler has resolved their image file.
                        pics = this.pList.FindAll(delegate (xdic row) {
                            if (((row.GetString("state") != "删除") && (row.GetString("isNewFile") != "YES")) && (row.GetString("IsModified") != "YES"))
                            {
                                return false;
                            }
                            if (row.GetString("LocalFile") == string.Empty)
                            {
                                return false;
                            }
                            return row.GetString("provider") != string.Empty;
                        });
                        if ((pics != null) && (pics.Count > 0))
                        {
                            foreach (xdic item in pics)
                            {
                                // Fills the columns that the replace statement writes: corpid, no
                                // defaulting to an empty string, the fixed type, and state
                                // defaulting to 正常.
                                item["corpid"] = SYS.corpid;
                                item["no"] = item["no"] ?? "";
                                item["type"] = "供应商证照";
                                item["state"] = item.GetString("state") == string.Empty ? "正常" : item["state"];
                                // Only new files are uploaded, each over its own opened and
                                // disposed clone of hc. An upload failure or exception returns
                                // before any SQL runs, so no records are written. Files uploaded
                                // earlier in the loop are not removed.
                                if (item.GetString("IsNewFile") == "YES")
                                {
                                    ls_localfile = item.GetString("LocalFile");
                                    if ((ls_localfile != string.Empty) && File.Exists(ls_localfile))
                                    {
                                        item["ServerPath"] = "Picture\\db" + SYS.corpid + "\\provider\\";
                                        item["operator"] = op_name;
                                        try
                                        {
                                            using (IForestConnection connection = hc.Clone() as IForestConnection)
                                            {
                                                connection.Open();
                                                if (!connection.UploadFile(ls_localfile, "picture", item))
                                                {
                                                    System.MsgBox.ShowError("文件保存失败:" + zg.ErrorMessage, new object[0]);
                                                    return;
                                                }
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            System.MsgBox.ShowError(exception.Message, new object[0]);
                                            return;
                                        }
                                    }
                                }
                            }
                            // Builds one replace statement per entry over the listed columns,
                            // joined by semicolons, and runs them as a single transaction.
                            ls_sql = ForestJson.to_sql(pics, "PROVIDER_PICS", "replace", "corpid,provider,no,name,parm,path,type,state,operator,kd,remark", "", ";", 0);
                            if (!this.hc.ExecuteSQLTransaction(ls_sql))
                            {
                                System.MsgBox.ShowError("图片保存失败:" + this.hc.ErrorMessage, new object[0]);
                            }
                            else
                            {
                                foreach (xdic item in pics)
                                {
                                    // Dropping IsNewFile stops a later save from uploading these
                                    // files again. IsModified is left as it is.
                                    item.Remove("IsNewFile");
                                }
                                System.MsgBox.Show("图片保存成功");
                            }
                        }
                    }
                    return;
            }
            base.RightMenuClicked(sender, e);
        }

        /// <summary>
        /// Adds a right-docked quick-menu panel whose two button captions match cases in
        /// RightMenuClicked.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel control = base.CreateQuickMenuPanel("删除供应商证照,保存证照到服务器", false, "");
            this.panel1.Controls.Add(control);
            control.BringToFront();
            control.Dock = DockStyle.Right;
        }

        public override void ue_initializtion()
        {
            // Set before the base initialization runs.
            this.is_query_window = "dw_pay_record_query";
            base.ue_initializtion();
            this.dw_tree.DataWindowObject = "dw_datum_provider_list";
            // The report grid takes dw_1's place in its parent, fills it, and becomes the main
            // DataWindow. dw_1 is still the grid whose redraw the focus handler switches off.
            this.dw_report.Parent = this.dw_1.Parent;
            this.dw_report.DataWindowObject = "dw_repo_provider_picture";
            this.dw_report.BringToFront();
            this.dw_report.ScrollBars = DataWindowScrollBars.Vertical;
            // The 导出 case in RightMenuClicked returns at once, so choosing it neither exports nor
            // reaches the base handler. 添加供应商证照 in the more-menu is handled there as an add.
            this.dw_report.RightMenu = "复制,-,查找,导出,打印";
            this.dw_report.RightMoreMenu = "SQL高级检索,-,添加供应商证照";
            this.dw_report.Dock = DockStyle.Fill;
            this.dw_main = this.dw_report;
            this.is_main_dw = "dw_report";
        }

        /// <summary>
        /// Left empty, so nothing from the base version runs.
        /// </summary>
        public override void ue_sharedata()
        {
        }

        /// <summary>
        /// Highlights the focused supplier and then shows its pictures. Row numbers outside
        /// 1..RowCount are ignored.
        /// </summary>
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string provider = string.Empty;
            string destinationFileName = string.Empty;
            string ls_request = string.Empty;
            List<xdic> list = null;
            string ls_server = string.Empty;
            string ls_port = string.Empty;
            if ((e.RowNumber <= 0) || (e.RowNumber > this.dw_tree.RowCount))
            {
                return;
            }
            // If highlighting or reading the code throws, the catch swallows the exception and
            // execution continues with provider still empty.
            try
            {
                this.dw_tree.SetRedrawOff();
                this.dw_tree.SelectRow(0, false);
                this.dw_tree.SelectRow(e.RowNumber, true);
                this.dw_tree.SetRedrawOn();
                provider = this.dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_tree.GetItemString(e.RowNumber, "code");
                if (provider == string.Empty)
                {
                    return;
                }
            }
            catch
            {
            }
            // The connection opens on first use or after a disconnect. Without a centerid it
            // clones zg. Otherwise it connects over HTTP to the configured server, appending the
            // port (7295 by default), as in host:7295. When no server is configured it uses the
            // ZBSERVER system setting. A failed HTTP connect throws a WarningException.
            if ((this.hc == null) || !this.hc.IsConnected)
            {
                if (SYS.centerid == string.Empty)
                {
                    this.hc = zg.Clone() as IForestConnection;
                    this.hc.Open();
                }
                else
                {
                    this.hc = new HttpConnection();

                    ls_server = Program.Options.GetString(CenterID, "Server");
                    ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                    if (ls_server == string.Empty)
                    {
                        ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                    }
                    else
                    {
                        ls_server = ls_server + ":" + ls_port;
                    }
                    this.hc.Database = "db" + SYS.corpid;
                    if (!this.hc.Connect(ls_server))
                    {
                        throw new Jalmevik.WarningException("总部服务器暂时无法连接,暂时不能取消!");
                    }
                }
            }
            // The null-conditional gives null rather than false when hc is null, so only a
            // non-null, disconnected connection returns here.
            if (this.hc?.IsConnected == false)
            {
                return;
            }

            if (this.hc.IsConnected)
            {
                // BillRetrieved records which suppliers were already fetched. The first visit
                // queries only the 正常 records and appends them to pList. Later visits read pList
                // instead, keeping locally added files and dropping entries marked 删除.
                if (!this.BillRetrieved.Contains(provider))
                {
                    ls_request = string.Format("select * from PROVIDER_PICS where provider='{0}' and type='供应商证照' and state='正常'", (provider ?? string.Empty).Replace("'", "''"));
                    list = this.hc.GetSQLJSon(ls_request) as List<xdic>;
                    // A failed query leaves the supplier unretrieved so a later focus tries again.
                    if (list == null)
                    {
                        System.MsgBox.ShowError(this.hc.ErrorMessage, new object[0]);
                        return;
                    }
                    this.pList.AddRange(list);
                    this.BillRetrieved.Add(provider);
                }
                else
                {
                    list = this.pList.FindAll(delegate (xdic row) {
                        if (row.GetString("provider") == provider)
                        {
                            return row.GetString("state") != "删除";
                        }
                        return false;
                    });
                }
                try
                {
                    this.dw_1.SetRedrawOff();
                    u_infobox.setinfo("正在提取文件,请稍候...");
                    // Downloaded images are cached under the application folder.
                    string ls_tempdir = NoName.ApplicationPath + @"\temp\image\provider\";
                    if (!Directory.Exists(ls_tempdir))
                    {
                        Directory.CreateDirectory(ls_tempdir);
                    }
                    foreach (xdic row in list)
                    {
                        // New local files are skipped because they already point at the user's own
                        // file through LocalFile.
                        if (row.GetString("IsNewFile") == "YES")
                        {
                            continue;
                        }
                        destinationFileName = ls_tempdir + row.GetString("path");
                        // Cached files are named by hash, so a file that already exists has the
                        // same contents and is reused without downloading.
                        if (!File.Exists(destinationFileName))
                        {
                            using (IForestConnection connection = this.hc.Clone() as IForestConnection)
                            {
                                connection.Open();
                                ls_request = "\\db" + SYS.corpid + @"\provider\" + row.GetString("path");
                                // The first failed download shows the error and returns, leaving
                                // the report as it was.
                                if (!connection.GetFile("picture", ls_request, destinationFileName))
                                {
                                    System.MsgBox.ShowError(connection.ErrorMessage, new object[0]);
                                    return;
                                }
                            }
                        }
                        // These are the same objects held in pList, so the path recorded here also
                        // lets the save filter accept them.
                        row["LocalFile"] = destinationFileName;
                    }
                    this.dw_report.Reset();
                    this.dw_report.ImportJson(list);
                    this.dw_report.SetRedrawOn();
                    return;
                }
                catch (Exception exception)
                {
                    System.MsgBox.ShowError(exception.Message, new object[0]);
                    return;
                }
                finally
                {
                    // Runs on every exit, including the early returns, so the progress message is
                    // always cleared.
                    u_infobox.setinfo("");
                }
            }
        }
    }
}
