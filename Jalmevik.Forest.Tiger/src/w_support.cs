/*
 * Opens a maximized browser form on the portal's work-order page for the signed-in store. The URL
 * carries the corpid, the organ code, op_code and a hash of the first two. OnLoad stores the store
 * row in Tag, and GetCorpInfo later reads it back to build JSON with the local MAC list, computer
 * name and TeamViewer ID. StartTeamViewer launches an installed TeamViewer, or downloads and
 * unpacks one on a background thread behind a modal progress window. After launching, it pushes
 * the remote ID into the page by calling the page's setFormData script.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Collections.Generic;
using g;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Jalmevik.Forest.Tiger
{
    class w_support : MISWebBrowserForm
    {
        protected override void OnLoad(EventArgs e)
        {
            string ls_url = string.Empty;

            xdic dic = null;
            // 顶层菜单
            base.OnLoad(e);

            // The leading and trailing commas keep m_close a separate entry in the comma-delimited
            // list that CreateToolStrip receives.
            this.is_MenuItems += ",m_close,";
            this.CreateToolStrip(this.is_MenuItems, this.RemoveMenuItems, this.tbar1);

            // the signed-in store's row (corpid, code, name): the menu hands over its own row
            this.Tag = dic = Program.OrganInfo;

            this.Text = "在线技术支持";
            this.WindowState = FormWindowState.Maximized;

            // The hash covers the plain concatenation of both values; for example, corpid "A1" and
            // code "001" hash the string "A1001".
            string ls_corpid = dic.GetString("corpid");
            string ls_organ = dic.GetString("code");
            string ls_hash = Jalmevik.Helper.hash(ls_corpid + ls_organ);
            ls_url = ServerInfo.PortalHost + "/go/workorder?corpid=" + ls_corpid + "&organ=" + ls_organ + "&op_code=" + op_code + "&hash=" + ls_hash;
            this.OpenUrl(ls_url);
        }
        /// <summary>
        /// If Tag isn't an xdic, for example before OnLoad has stored the store row, the dictionary
        /// stays empty and is serialized that way.
        /// </summary>
        public string GetCorpInfo()
        {
            xdic dic = new xdic();
            if (this.Tag is xdic)
            {
                xdic tag = this.Tag as xdic;
                dic["corpname"] = tag["name"];
                dic["Mac"] = base_function.GetLocalMacList();
                dic["WorkStation"] = base_function.GetLocalComputerName();
                dic["CorpID"] = tag["corpid"];
                dic["Organ"] = tag["code"];
                dic["RemoteType"] = "TeamViewer";
                dic["params"] = base_function.GetRemoteDestopID("teamviewer");
            }
            return xjson.to_string(dic);
        }

        public string GetApplicationParm(string as_type)
        {
            string ls_result = string.Empty;

            // The match is case-insensitive, so "TV" works; an unrecognized type returns an empty
            // string, and a null type throws on ToLower.
            switch (as_type.ToLower())
            {
                case "tv":
                case "teamviewer":
                    ls_result = base_function.GetRemoteDestopID("teamviewer");
                    break;
                case "xt800":
                    ls_result = base_function.GetRemoteDestopID("xt800");
                    break;
            }

            return ls_result;
        }

        /// <summary>
        /// Only "tv" and "teamviewer" start anything; the result is null in every case.
        /// </summary>
        public string StartRemoteDesktop(string as_type)
        {
            switch (as_type.ToLower())
            {
                case "tv":
                case "teamviewer":
                    StartTeamViewer();
                    break;
            }
            return null;
        }

        public void StartTeamViewer()
        {
            string ls_exeFile = string.Empty;
            string ls_path = string.Empty;
            string ls_target = string.Empty;
            string ls_errmsg = string.Empty;
            string ls_value = string.Empty;
            // The folders are tried in this order, and the first one that contains TeamViewer.exe
            // is used.
            List<string> paths = new List<string>();
            paths.Add(@"D:\Program Files\TeamViewer");
            paths.Add(@"C:\Program Files\TeamViewer");
            paths.Add(@"C:\Program Files (x86)\TeamViewer");
            paths.Add(@"D:\Program Files (x86)\TeamViewer");
            paths.Add(@"D:\Jalmevik\TeamViewer");
            paths.Add(@"D:\TeamViewer");

            #region 启动之前判断该程序是否已运行
            // If any process named teamviewer (any case) is running, the method returns without
            // launching it or sending an ID to the page.
            Process[] ps_list = Process.GetProcesses();
            foreach (var item in ps_list)
            {
                if (item.ProcessName.ToLower() == "teamviewer")
                    return;
            }
            #endregion
            //find executable file
            foreach (var path in paths)
            {
                ls_path = path + @"\TeamViewer.exe";
                if (File.Exists(ls_path))
                {
                    ls_exeFile = ls_path;
                    break;
                }
            }

            // No installed copy was found, so the user must confirm the download; any answer other
            // than Yes cancels.
            if (ls_exeFile == string.Empty)
            {
                if (MessageBox.Show("TeamViewer不存在，程序将自动下载并安装，是否继续？", "询问",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
                    != DialogResult.Yes) return;
                w_progress w_waiting = new w_progress();
                w_waiting.Owner = this;
                w_waiting.as_str1 = "正在下载程序，请稍候......";
                w_waiting.as_str2 = "正在下载程序，请稍候";

                // The download runs on a background thread while w_waiting is shown modally; the
                // thread sets IsCompleted once its download and unpack attempts are over.
                Thread thrdx = new Thread(new ThreadStart(() =>
                    {
                        HttpConnection http = null;
                        // download the installer package
                        ls_target = NoName.ApplicationPath + @"\temp\TeamViewer_" + DateTime.Now.Ticks.ToString() + ".zip";
                        http = new HttpConnection();
                        http.Connect(ServerInfo.SupportHost, 7299);
                        if (!http.GetFile("SoftWare", "TeamViewer.zip", ls_target))
                        {
                            ls_errmsg = "文件下载失败:" + http.ErrorMessage;
                        }
                        else
                        {
                            if (File.Exists(ls_target))
                            {
                                // decompress the zip file
                                try
                                {
                                    // The archive is first unpacked under D:\Program Files\. If no
                                    // exe appears there, it is unpacked again under D:\Jalmevik\.
                                    // Extraction errors are swallowed, so the File.Exists check
                                    // before launching decides whether anything runs.
                                    ls_exeFile = @"D:\Program Files\TeamViewer\TeamViewer.exe";
                                    Zip.Decompress(ls_target, @"D:\Program Files\");
                                }
                                catch
                                {

                                }
                                if (!File.Exists(ls_exeFile))
                                {
                                    try
                                    {
                                        Zip.Decompress(ls_target, @"D:\Jalmevik\");
                                    }
                                    catch
                                    {

                                    }
                                    ls_exeFile = @"D:\Jalmevik\TeamViewer\TeamViewer.exe";
                                }
                                // delete the temp file
                                try
                                { File.Delete(ls_target); }
                                catch { }
                            }
                        }
                        // The temp path is cleared once the archive has been deleted, or once the
                        // download has failed.
                        ls_target = string.Empty;
                        w_waiting.IsCompleted = true;

                        // execute the application
                        if (ls_exeFile != string.Empty && File.Exists(ls_exeFile))
                        {
                            MessageBox.Show("程序下载完成!", "提示",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Process myProcess = new Process();
                            myProcess.StartInfo.FileName = ls_exeFile;
                            myProcess.Start();
                            // The three-second pause gives TeamViewer time to start before its ID
                            // is read.
                            Thread.Sleep(3000);

                            ls_value = base_function.GetRemoteDestopID("teamviewer");
                            xdic data = new xdic();
                            data["RemoteType"] = "TeamViewer";
                            data["params"] = ls_value;

                            this.setFormData(xjson.to_string(data));
                        }
                    }
                ));
                thrdx.IsBackground = true;
                thrdx.Start();
                w_waiting.ShowDialog();
            }
            else
            {
                // On this path the ID is read right after Start, with no pause.
                if (ls_exeFile != string.Empty && File.Exists(ls_exeFile))
                {
                    Process myProcess = new Process();
                    myProcess.StartInfo.FileName = ls_exeFile;
                    myProcess.Start();
                    ls_value = base_function.GetRemoteDestopID("teamviewer");
                    xdic data = new xdic();
                    data["RemoteType"] = "TeamViewer";
                    data["params"] = ls_value;
                    this.setFormData(xjson.to_string(data));
                }
            }
        }

        private void SetHiddenData(string json)
        {
            // Single quotes in the JSON are escaped so the text fits inside the single-quoted
            // string literal passed to the page's setHiddenData function.
            this.Browser.ExecuteScript("setHiddenData('" + json.Replace("'", "\\'") + "')");
        }

        private void setFormData(string json)
        {
            // Uses the same escaping as SetHiddenData, but calls the page's setFormData function.
            this.Browser.ExecuteScript("setFormData('" + json.Replace("'", "\\'") + "')");
        }
    }
}
