/*
 * Shows a commodity list in a tree DataWindow and a matching report of their images, and lets the
 * user attach, clear, save and upload images per commodity. Loading rebuilds the tree from the row
 * list held in Tag. A background thread then queries the image records for those codes, downloads
 * each image into a local cache folder, merges the image columns into a copy of the tree rows and
 * fills the report on the UI thread. Saving uploads each modified row's file and rewrites the
 * image records in one SQL batch. Cloud upload sends reduced copies, stores the returned addresses
 * and then runs the save. The connection in hc is opened by the loader and reused by saving, so a
 * load has to run before a save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Keeps dw_tree and dw_report on the same row numbers: the report's rows are an export of the
    /// tree's rows in the same order, so selecting a tree row can scroll the report to that row
    /// number.
    /// </summary>
    class w_bill_commodity_picture :w_basic_zgdatum 
    {
        public List<xdic> pList = new List<xdic>();

        /// <summary>
        /// Created once, on the first load, and reused by later loads and by every save; it is
        /// never reassigned after that.
        /// </summary>
        private IForestConnection hc = null; //连接所选门店的数据库
        /// <summary>
        /// Null means the lookup has not run yet; the empty string means it ran and found nothing.
        /// The value is cached for the life of the window.
        /// </summary>
        private string appid = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public w_bill_commodity_picture()
        {
            is_main_dw = "dw_report"; //默认要打印的dw
            is_MenuItems += ",m_save,";
            // The loader reads the server address and port from Program.Options under this key,
            // and it starts empty here.
            CenterID = string.Empty;
        }

        /// <summary>
        /// 格式化窗口
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // The panel's caption is the same text that RightMenuClicked matches for saving, so
            // the quick button takes the save path.
            Panel panel = this.CreateQuickMenuPanel("保存图片到服务器",false,"");
            panel1.Controls.Add(panel);
            panel.BringToFront();
            panel.Dock = DockStyle.Right;
        } // end

        /// <summary>
        /// 窗口功能按钮
        /// </summary>
        public override bool ue_addtive()
        {
            // Returns true and does nothing, so the add action has no effect in this window.
            return true;
            
        }

        /// <summary>
        /// 窗口功能按钮
        /// </summary>
        public override bool ue_delete()
        {
          // Returns true and does nothing, so the delete action has no effect here.
          return true;
        }
        /// <summary>
        /// 窗口功能按钮
        /// </summary>
        public override bool ue_save()
        {
            // Runs the save path with a string sender. m_save stays enabled only if rows are still
            // modified: a successful save resets the update status, so ModifiedCount becomes 0 and
            // the item is disabled. Errors that RightMenuClicked shows itself do not throw, so
            // this returns false only when an exception escapes.
            try {
                RightMenuClicked("保存图片到服务器", null);
                ue_setMenu("m_save", "enabled", dw_report.ModifiedCount > 0 ? "true" : "false");
            }
            catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 定制特殊的菜单
        /// 在createMenuList()之前可新增或修改
        /// <param name="as_menu">定制哪个dw的菜单很多时候无须用this.is_main_dw</param>
        public override List<xdic> CreateMenuList(String as_menu)
        {
            List<xdic> rss = null;
            rss = base.CreateMenuList(as_menu);
            // The title is the text that RightMenuClicked matches to start the cloud upload.
            xdic rs = new xdic(new object[]{
                "name","m_movetoacc",
                "title","上传图片到云端"
            });
            rss.Add(rs);
            return rss;
        }

        /// <summary>
        /// 窗口数据初始化
        /// </summary>
        public override void ue_initializtion()
        {
            is_query_window = "dw_pay_record_query"; //窗体查询的显示窗口
            // The base initialization runs first, so the report setup and the dw_main / is_main_dw
            // assignments below replace whatever it set.
            base.ue_initializtion();
            dw_tree.DataWindowObject = "dw_datum_commodity_list"; //销售树
            // The report takes dw_1's parent and is brought to the front, so it covers that area
            // and fills it.
            dw_report.Parent = dw_1.Parent;

            //报表界面
            dw_report.DataWindowObject = "dw_commodity_image_set"; //报表
            dw_report.BringToFront(); //报表在前面        
            dw_report.ScrollBars = DataWindowScrollBars.HorizontalVertical;
            dw_report.RightMenu = "复制,-,查找,导出,打印";
            // These entries match the add and delete cases in RightMenuClicked.
            dw_report.RightMoreMenu = "SQL高级检索,-,添加商品图片,删除商品图片";
            dw_report.Dock = DockStyle.Fill;

            dw_main = dw_report;
            is_main_dw = "dw_report";
        }//end

        /// <summary>
        /// Left empty, so this window does nothing in the shared-data step.
        /// </summary>
        public override void ue_sharedata()
        {
        }

        /// <summary>
        /// 转义拼入sql的文本
        /// </summary>
        private static string SqlText(string value)
        {
            // Null becomes an empty string. Backslashes and single quotes are doubled so the value
            // can sit inside a single-quoted SQL literal. Example: O'K\1 becomes O''K\\1.
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 加载定制的dw数据
        /// 因固定,所以不像基类一样统一
        /// 注意:打印也须所这些dw数据
        /// </summary>
        /// <param name="obj">参数可以为空</param>
        public override void LoadDataWindowData(Object obj)
        {

            
            string ls_sql = string.Empty;
            string ls_result = string.Empty;
            string ls_image = string.Empty;
            string ls_host = string.Empty;
            string ls_port = string.Empty;
            string ls_serverfile = string.Empty;
            string ls_file = string.Empty;
            string ls_path = string.Empty;
            List<xdic> rss = null;
            int ColumnNumber = 1;   //要定位的列


            // Tag is read as the list of commodity rows. Without it the method returns before any
            // DataWindow is touched.
            if (Tag == null) return;

            dw_tree.SetRedrawOff();
            dw_tree.Reset();
            dw_tree.ImportJson(Tag);
            // Resetting the update status keeps the freshly imported rows from counting as
            // modified.
            dw_tree.ResetUpdateStatus();

            if (is_sql_where != String.Empty)
            {
                // is_sql_where is treated as a commodity code to focus. A FindRow result outside
                // 1..RowCount (0 when there is no match) falls back to row 1.
                ColumnNumber = dw_tree.FindRow("code='" + is_sql_where + "'", 1, dw_tree.RowCount);
                if (ColumnNumber <= 0 || ColumnNumber > dw_tree.RowCount) ColumnNumber = 1;
            }

            dw_tree.SetRedrawOn();

            // The copy of the tree rows is taken on the UI thread before the worker starts. The
            // worker merges image columns into this copy and hands it to the report.
            rss = dw_tree.ExportJson(1, dw_tree.RowCount, "", "");
         
            //启动独立线程加载dw
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // Builds the IN list from the codes in Tag. Codes A1 and B'2 give 'A1','B''2'.
                    ls_result = "'" + string.Join("','", (Tag as List<xdic>).Select(row => SqlText(row.GetString("code")))) + "'";
                    ls_sql = string.Format("select code,path,tick,kd " +
                                            " from commodity_image where code in ({0}) and state='正常';", ls_result);

                    // Only the first load connects. With no center id it opens a clone of zg;
                    // otherwise it uses an HTTP connection.
                    if (hc == null)
                    {
                        if (SYS.centerid == string.Empty) {     
                            hc = zg.Clone() as IForestConnection;
                            hc.Open();
                        }
                        else
                        {
                            hc = new HttpConnection();
                            ls_host = Program.Options.GetString(CenterID, "Server");
                            // The port defaults to 7295. If no server is set, the host comes from
                            // the ZBSERVER system config with no port added; otherwise it becomes
                            // host:port, for example srv:7295.
                            ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                            if (ls_host == string.Empty) //连接base
                            {
                                ls_host = Program.GetSystemConfig("ZBSERVER", "message", "");
                            }
                            else
                            {
                                ls_host = ls_host + ":" + ls_port;
                            }
                            hc.Database = "db" + SYS.corpid;
                            if (!hc.Connect(ls_host))
                                throw new WarningException("总部服务器暂时无法连接,暂时不能取消!");
                        }
                     }
                    // Only image records whose state equals the status literal in the query are
                    // returned, each with code, path, tick and kd.
                    List<xdic> rss1 = hc.GetSQLJSon(ls_sql) as List<xdic>;
                    ls_path = Jalmevik.NoName.ApplicationPath + "\\temp\\image\\commodity\\";
                    // The cache folder under the application path is created on first use.
                    if (!System.IO.Directory.Exists(ls_path)) System.IO.Directory.CreateDirectory(ls_path);
                  // 获取图片
                    foreach(xdic rs in rss1){
                        ls_image = rs.GetString("path");
                        // Rows with an empty path are skipped. For corpid 12 and path abc.jpg, the
                        // server file is \db12\commodity\abc.jpg and the local copy is the cache
                        // folder plus abc.jpg.
                        if (String.IsNullOrEmpty(ls_image)) continue;
                        ls_file = ls_path + rs.GetString("path");
                        ls_serverfile = "\\db" + SYS.corpid + "\\commodity\\" + rs.GetString("path");
                        if (!hc.GetFile("picture",ls_serverfile, ls_file))
                        {
                            // When the download fails, the row gets no localFile, so the report
                            // shows no local image for that commodity.
                            continue;
                        }
                        rs["localFile"] = ls_file;
                    }

                    foreach (xdic rs in rss)
                    {
                        // For each tree row, the first image record with the same code supplies
                        // its columns. Tree rows with no image record keep only their own columns.
                        xdic rs1 = rss1.FirstOrDefault(row => row.GetString("code") == rs.GetString("code"));
                        if (rs1 == null) continue;
                        foreach (var pk in rs1)
                        {
                            // The test is a substring match on the key in lower case. Name,
                            // barcode, spec and unit keep the tree's values. "code" is also
                            // skipped because it occurs inside "barcode", but its value is the
                            // same anyway.
                            if (",name,barcode,spec,unit,".Contains(pk.Key.ToLower())) continue;
                            rs[pk.Key] = pk.Value;
                        }
                    }

                    // The report is filled through Invoke on the UI thread.
                    Action f1 = () =>
                    {
                        dw_report.SetRedrawOff();
                        dw_report.Reset();
                        dw_report.ImportJson(rss);
                        dw_report.ResetUpdateStatus();

                        dw_report.SetRedrawOn();
                    };
                    // Invoke runs the fill on the UI thread, which owns the report DataWindow, and
                    // makes the worker wait until it has finished.
                    Invoke(f1);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // The message is posted to the UI thread. Any exception from posting it is
                        // ignored, so the worker ends quietly.
                        BeginInvoke(new Action(() => MsgBox.ShowError(ex.Message)));
                    }
                    catch { }
                }
            }));
            // A background thread does not keep the process alive.
            thread.IsBackground = true;
            thread.Start(); 

            //重新调整
            if (ColumnNumber > 0 &&
                dw_tree.RowCount > 0 &&
                ColumnNumber <= dw_tree.RowCount)
            {
                dw_tree.ScrollToRow(ColumnNumber);
                // Calling the focus handler directly makes the report follow the tree to the same
                // row.
                dw_tree_RowNumberFocusChanged(dw_tree, new RowFocusChangedEventArgs(ColumnNumber));
            } //end if
        }

        /// <summary>
        /// 按回车查询使用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void QuickBox_EditChanged(object sender, KeyEventArgs e)
        {
            string ls_sql = string.Empty;
            List<xdic> rss = null;
            string ls_default_ware = string.Empty;
            string ls_where = string.Empty;
            int il_row = 1;

            // Only the Enter key searches, and blank text is ignored.
            if (e.KeyCode != Keys.Return) return;

            ls_default_ware = QuickBox.Text.Trim();
            if (String.IsNullOrEmpty(ls_default_ware)) return;

            // Matches the exact code, or the text anywhere in the name or main barcode. For the
            // text milk: code='milk' or name like '%milk%' or main_barcode like '%milk%'.
            ls_where = String.Format("code='{0}' or (name like '%{0}%') or (main_barcode like '%{0}%') ",
                                    ls_default_ware);

            il_row = dw_tree.FindRow(ls_where, 1, dw_report.RowCount);
            // Each match is highlighted in the tree, and the next search starts after the last
            // hit. The loop ends when FindRow returns 0, or when a hit lands on the last row of
            // the search range. ue_next then walks these highlighted rows through isSelected().
            while (il_row > 0)
            {
                dw_tree.SelectRow(il_row, true);
                il_row = dw_tree.FindRow(ls_where, il_row + 1, dw_report.RowCount);
                if (il_row == dw_report.RowCount) return;
            }//end if 

        }

        /// <summary>
        /// 下一个要选定的行,不成功返回false
        /// </summary>
        public override Boolean ue_next()
        {
            int ii = 1;
            string ls_cond = string.Empty;

            // Searches from the row after the current one. It returns false only when that start
            // row is out of range, and true otherwise even if no selected row is found.
            ii = dw_tree.il_CurrentRow + 1;
            if (ii <= 0 || ii > dw_report.RowCount) return false;

            ls_cond = "isSelected()";
            ii = dw_tree.FindRow(ls_cond, ii, dw_report.RowCount);
            // The current row moves and the tree scrolls only when a selected row is found.
            if (ii > 0 && ii < dw_tree.RowCount)
            {
                dw_tree.il_CurrentRow = ii;
                dw_tree.ScrollToRow( ii);
            }

            return true;
        }

        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_sql = string.Empty,   //查询sql
                   ls_commodity = string.Empty,   //商品代码
                   ls_where = string.Empty,      //查询条件
                   ls_return = string.Empty;
            List<xdic> rss = null;
            string ls_id = string.Empty;  //临时变量用于图片插入数据库
            string fi_image_path = string.Empty;  //图片地址
            string ls_path = string.Empty;

            // Only the report's scroll position is kept in step with the tree. This depends on
            // both DataWindows holding the same rows in the same order.
            if (e.RowNumber <= 0 || e.RowNumber > dw_tree.RowCount) return;

            try
            {
                // Errors from scrolling, for example when the report does not yet have that many
                // rows, are ignored.
                dw_report.ScrollToRow( e.RowNumber);
            }
            catch { }
        } //end 选择行改变

        /// <summary>
        /// 工具栏按钮定制双击选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            int li_row = dw_report.il_CurrentRow;
            string ls_commodity = string.Empty;
            string ls_file = string.Empty;
            if (li_row <= 0 || li_row > dw_report.RowCount) return;

            ls_commodity = dw_report.IsItemNull(li_row, "code") ? string.Empty : dw_report.GetItemString(li_row, "code");
            if (String.IsNullOrEmpty(ls_commodity)) return;
            ls_file = dw_report.IsItemNull(li_row, "localfile") ? string.Empty : dw_report.GetItemString(li_row, "localfile");
            // A row with a cached or chosen file opens it with the shell's default program.
            // Otherwise the add-image path runs so the user can pick a file.
            if (string.IsNullOrEmpty(ls_file) || !System.IO.File.Exists(ls_file))
            {
                RightMenuClicked("添加商品图片", null);
            }
            else System.Diagnostics.Process.Start(ls_file);

        }//end btn

        /// <summary>
        /// 工具栏按钮点击,有子菜单的菜单点击
        /// <param name="sender">子菜单text,toolbtton或直接传入字符菜单名称</param>
        /// <param name="e"></param>
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_title = string.Empty;
            string ls_file = string.Empty;
            string ls_barcode = string.Empty;
            string ls_commodity = string.Empty;
            string ls_path = string.Empty;
            string ls_url = string.Empty;
            // Starts from the tree's current row, but every case that needs a row reads the
            // report's current row instead.
            int li_row = dw_tree.il_CurrentRow;
            List<xdic> rss = new List<xdic>();
            string ls_md5 = string.Empty;
            List<xdic> rss1 = null;
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            string ls_appid = string.Empty;
            string ls_default_ware = string.Empty;
            StringBuilder builder = new StringBuilder();

            // The title comes from the menu item's or button's text, or from a string passed in.
            // Any other sender leaves the title empty, which goes to the base handler.
            if (sender is ToolStripMenuItem)
            {
                ls_title = (sender as ToolStripMenuItem).Text;
            }
            else if (sender is Button)
            {
                ls_title = (sender as Button).Text; // a quick-menu button
            }
            else if (sender is string)
            {
                ls_title = sender as string;
            }

            switch (ls_title)
            {
                case "添加商品图片": 
                    li_row = dw_report.il_CurrentRow;
                    if (li_row <= 0 || li_row > dw_report.RowCount) return;
                    ls_commodity = dw_report.IsItemNull(li_row, "code") ? string.Empty : dw_report.GetItemString(li_row, "code");
                    if (ls_commodity == string.Empty) return;
                    // Program.CurrentDirectory is created when it is set and missing. The dialog
                    // starts there, or on the desktop when it is empty or still missing.
                    if (!System.IO.Directory.Exists(Program.CurrentDirectory) && Program.CurrentDirectory != string.Empty)
                        System.IO.Directory.CreateDirectory(Program.CurrentDirectory);
                    OpenFileDialog dialog = new OpenFileDialog();
                    if (Program.CurrentDirectory == string.Empty || !System.IO.Directory.Exists(Program.CurrentDirectory))
                    {
                        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }
                    else
                    {
                        dialog.InitialDirectory = Program.CurrentDirectory;
                    }
                    ls_barcode = "图片文件|*.gif;*.jpg;*.jpeg;*.bmp;*.jfif;*.png;";
                    dialog.Filter = ls_barcode;
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    string ls_file1 = dialog.FileName; //全路径
                    // Setting the chosen path marks the row as modified, so the next save exports
                    // it and uploads the file.
                    dw_report.SetItemString(li_row, "localfile", ls_file1);
                    break;
                case "导出":
                    // Returns without calling the base handler, so export does nothing in this
                    // window.
                    return;
                case "删除商品图片":
                    li_row = dw_report.il_CurrentRow;
                    if (li_row <= 0 || li_row > dw_report.RowCount) return;
                    ls_commodity = dw_report.IsItemNull(li_row, "code") ? string.Empty : dw_report.GetItemString(li_row, "code");
                    if (ls_commodity == string.Empty) return;
                    // Clearing both columns marks the row as modified. On save there is no file to
                    // upload, but the row's code still joins the IN list and the replace
                    // statement.
                    dw_report.SetItemString(li_row, "localfile", "");
                    dw_report.SetItemString(li_row, "url", "");
                    break;

                case "保存到服务器":
                case "保存图片到服务器":
                    // Only rows modified since the last load or save are exported. With none,
                    // nothing happens.
                    rss = dw_report.ExportJson(1,dw_report.RowCount,"findstr=isRowModified()","");
                    if (rss == null || rss.Count <= 0) return;
                    foreach (xdic rs in rss)
                    {
                        ls_file = rs.GetString("LocalFile");
                        if (ls_file == string.Empty || !System.IO.File.Exists(ls_file)) continue;
                        // The upload metadata is attached to the row itself, which is then also
                        // written by the replace statement.
                        rs["ServerPath"] = "Picture\\db" + SYS.corpid + "\\commodity\\";
                        rs["operator"] = op_name;
                        if (!System.IO.File.Exists(ls_file)) continue;
                        //logo使用图片文件的md5确保唯一性，以保持文件修改的时候自动替换
                        ls_md5 = g.xapi.md5_file(ls_file);

                        System.IO.FileInfo file = new System.IO.FileInfo(ls_file);
                        // An existing tick is kept; otherwise it becomes 100.
                        rs["tick"] = rs["tick"] ?? 100;
                        // The file content's MD5 names the stored file. For code C1 and a .png
                        // file, kd becomes C1<md5> and path becomes <md5>.png.
                        rs["kd"] = rs.GetString("code") + ls_md5;
                        rs["LocalFile"] = ls_file;
                        rs["IsNewFile"] = "YES";
                        rs["IsModified"] = "YES";
                        rs["name"] = file.Name;
                        rs["path"] = ls_md5 + file.Extension;
                        try
                        {
                            // Each upload uses its own opened clone of hc, disposed afterwards. A
                            // failure shows an error and stops the whole save before any SQL runs,
                            // so files uploaded earlier stay on the server while no records
                            // change.
                            using (IForestConnection xi = hc.Clone() as IForestConnection)
                            {
                                xi.Open();
                                if (!xi.UploadFile(ls_file, "picture", rs))
                                {
                                    MsgBox.ShowError("文件保存失败:" + xi.ErrorMessage);
                                    return;
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            MsgBox.ShowError(e1.Message);
                            return;
                        }
                    }

                    // The batch sets every record for these codes to the disabled state, writes
                    // the rows with the listed columns, then stamps moditime on every disabled
                    // record in the table, not only on these codes.
                    ls_code = "'" + string.Join("','", rss.Select(row => SqlText(row.GetString("code")))) + "'";
                    ls_sql = string.Format("update commodity_image set state='禁用' where code in ({0});", ls_code);
                    builder.AppendLine(ls_sql);
                    ls_sql = ForestJson.to_sql(rss, "commodity_image", "replace",
                                             "corpid,code,barcode,name,spec,unit,size,color,producer,grade,costprice,price,mark,path,url,remark,tick,kd", "", ";", 0);
                    builder.AppendLine(ls_sql);
                    ls_sql = "update commodity_image set moditime=now() where state='禁用';";
                    builder.AppendLine(ls_sql);
                    // The batch runs as one transaction on hc. When a center id is set, the same
                    // batch then runs through zg as well.
                    if (!hc.ExecuteSQLTransaction(builder.ToString()))
                    {
                        MsgBox.ShowError("图片保存失败:" + hc.ErrorMessage);
                        return;
                    }
                    if (SYS.centerid != string.Empty)
                    {
                        if (!zg.ExecuteSQLTransaction(builder.ToString()))
                        {
                            MsgBox.ShowError("图片保存失败:" + zg.ErrorMessage);
                            return;
                        }
                    }
                    // Clearing the modified flags lets ue_save disable m_save afterwards.
                    dw_report.ResetUpdateStatus();
                    MsgBox.Show("图片保存成功");
                    return;
                case "上传图片到云端":
                    // Here li_row counts successful uploads.
                    li_row = 0;

                    // This config value is both the key for decrypting the token and the second
                    // argument of each upload. When it is empty, nothing is uploaded.
                    ls_appid = Program.GetSystemConfig("AppSecrect", "message", "");
                    if (String.IsNullOrEmpty(ls_appid))
                    {
                        MsgBox.ShowError("系统信息读取失败!");
                        return;
                    }
                    if (appid == null)
                    {
                        ls_sql = string.Format("select parm from sys_token where corpid='{0}' and organ='{1}' and type='SYSTEM'", SqlText(SYS.corpid), SqlText(SYS.organ));
                        ls_code = zg.GetString(ls_sql);
                        // appid is set to the empty string before the lookup can fail. After a
                        // missing token throws, later clicks skip the lookup and show the
                        // not-enabled message.
                        appid = "";
                        if (ls_code == string.Empty) throw new WarningException("用户信息读取失败!");
                        ls_default_ware = xsec.v3decrypt(ls_code, ls_appid);
                        object[] res = g.xjson.to_object(ls_default_ware) as object[];
                        // The decrypted text is parsed as a JSON array, and appid comes from the
                        // first entry whose type equals the given literal. A missing array or
                        // entry leaves appid empty.
                        xdic data = res == null ? null : res.FirstOrDefault(row => (row as xdic).GetString("type") == "正禾云平台") as xdic;
                        appid = data == null ? "" : data.GetString("appid");
                    }

                    ls_url = appid ?? "";
                    if (string.IsNullOrEmpty(ls_url))
                    {
                        MsgBox.ShowError("当前商户未开通此功能!");
                        return;
                    }

                    try
                    {
                        u_infobox.setinfo("正在上传图片,请稍候...");
                        for (int ii = 1; ii <= dw_report.RowCount; ii++)
                        {
                            ls_file = dw_report.IsItemNull(ii, "localfile") ? string.Empty : dw_report.GetItemString(ii, "localfile");
                            ls_url = dw_report.IsItemNull(ii, "url") ? string.Empty : dw_report.GetItemString(ii, "url");
                            // Rows that already have a url, or whose local file is missing, are
                            // skipped, so a retry uploads only the rows not yet sent.
                            if (ls_url != string.Empty) continue;//存在上传的图片地址，则不再重复上传

                            if (ls_file == string.Empty || !System.IO.File.Exists(ls_file)) continue;

                            try
                            {
                                // The reduced copy goes to a temp .jpg named by the current ticks.
                                ls_path = Jalmevik.NoName.ApplicationPath + "\\temp\\" + DateTime.Now.Ticks.ToString() + ".jpg";
                                System.Drawing.Image image = null;
                                try
                                {
                                    image = n_bmpobject.GetReducedImage(ls_file, ls_path, 300, 0);
                                }
                                catch
                                { }
                                // If reducing throws or returns null, the original file is
                                // uploaded instead.
                                if (image == null)
                                {
                                    ls_url = Jalmevik.Res.ShopPic.Upload(appid, ls_appid, ls_file);
                                }
                                else
                                {
                                    ls_url = Jalmevik.Res.ShopPic.Upload(appid, ls_appid, ls_path);
                                }
                                // Setting url marks the row as modified, so the save below writes
                                // the returned address.
                                dw_report.SetItemString(ii, "url", ls_url);
                                li_row += 1;
                            }
                            catch (Exception ex)
                            {
                                // The first failure shows an error and stops the loop. Urls set
                                // before it stay in the report without being saved.
                                MsgBox.ShowError("图片上传失败:" + ex.Message);
                                return;
                            }

                        }
                        // Saves only when at least one image was uploaded.
                        if (li_row > 0) RightMenuClicked("保存图片到服务器", null);
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the early return after a
                        // failed upload.
                        u_infobox.setinfo("");
                    }
                    return;
                // Titles this window does not handle go to the base handler.
                default: base.RightMenuClicked(sender, e); break;
            }//end switch

        }


    } //end class

} //end namespace
