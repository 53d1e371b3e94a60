/*
 * A report window over the sys_backup log whose quick-menu button sets up the current workstation
 * as an off-machine backup host. SetFormLayout adds the button, and RightMenuClicked dispatches on
 * the clicked caption. For the backup caption it refuses to run on the database server itself or
 * when another recent backup exists, then asks for confirmation. It then makes sure the backup
 * folder exists, downloads and unpacks Backup.zip when Backup.exe is missing, and writes
 * Backup.ini. Finally it stops a running Backup service or, when the service can't be reached,
 * runs Backup.exe and waits for it. DelDir clears leftover files before unpacking.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.ServiceProcess;



namespace Jalmevik.Forest.Tiger
{
    class w_backup_log : w_basic_zgreport
    {
        public w_backup_log()
        {
            // Default filter clause for the log query: only rows whose busdate lies within the
            // last 100 months.
            is_sql_where = " and busdate>=date_add(now(),interval -100 month) ";
        }



        public override void ue_initializtion()
        {
            // The table and query-window names are assigned before base.ue_initializtion so they
            // are already in place when it runs.
            DSTable = "sys_backup";
            is_query_window = "dw_backup_log_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_backup_log";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // This caption must match the case label in RightMenuClicked, because the handler
            // dispatches on the control's text.
            Panel pan = CreateQuickMenuPanel("创建异机备份", false, "");
            panel1.Controls.Add(pan);
            pan.BringToFront();
            pan.Dock = DockStyle.Right;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string s_menu_text = string.Empty;
            string s_dbMachine = string.Empty;
            string s_localip = string.Empty;
            int i = 0;
            string s_where = string.Empty;
            string ls_target = string.Empty;
            string ls_program = string.Empty;
            string ls_Backup = string.Empty;
            string ls_url = string.Empty;
            bool lb_bak = false;

            // Any sender other than a menu item or a button leaves the caption empty, so it falls
            // through to the base handler.
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem myItem = (sender as ToolStripMenuItem);
                s_menu_text = myItem.Text;
            }
            else if (sender is Button)
            {
                s_menu_text = (sender as Button).Text; // a quick-menu button
            }

            switch (s_menu_text)
            {
                case "创建异机备份":
                    s_dbMachine = opt.GetString(SYS.organ_code, "Server");
                    s_localip = "," + base_function.GetLocalIPAddressList() + ",";
                    if (s_dbMachine == "127.0.0.1" || s_localip.IndexOf("," + s_dbMachine + ",") >= 0)
                    {
                        System.MsgBox.ShowError("异机备份不能在服务器上执行!");
                        return;
                    }
                    s_localip = base_function.GetLocalIPAddress();
                    i = s_dbMachine.LastIndexOf('.');
                    lb_bak = false;
                    // Returns a row when any app other than tiger or maxpos logged a backup in the
                    // last 4 days; a non-empty result blocks a second backup host.
                    s_where = "select 1 from unpointx.sys_backup where busdate>=date_add(now(),interval -4 day) and appname not in ('tiger','maxpos')";
                    ls_program = zg.GetString(s_where);
                    if (ls_program != string.Empty)
                    {
                        System.MsgBox.Show("系统已存在异机备份,重复备份会拖慢系统速度!\r\n如果实在需要,请联系技术支持!");
                        return;
                    }
                    if (MessageBox.Show("是否将本机作为异机备份服务器?", "询问", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question,
                            System.Windows.Forms.MessageBoxDefaultButton.Button1) != System.Windows.Forms.DialogResult.Yes)
                        return;

                    ls_Backup = @"D:\Jalmevik\Backup";
                    if (!Directory.Exists(ls_Backup))
                    {
                        try
                        { Directory.CreateDirectory(ls_Backup); }
                        catch { }
                    }
                    // Checked again because a failed CreateDirectory is swallowed above.
                    if (!Directory.Exists(ls_Backup))
                    {
                        System.MsgBox.ShowError("异机备份程序创建失败!");
                        return;
                    }
                    ls_program = ls_Backup + @"\Backup.exe";
                    // The download only happens when Backup.exe is missing; an existing install is
                    // kept and only reconfigured below.
                    if (!File.Exists(ls_program))
                    { 
                        ls_url = ServerInfo.DownloadHost + "/download/SetupFiles/Backup.zip";
                        ls_target = NoName.ApplicationPath + @"\temp\Backup.zip";
                        if (File.Exists(ls_target)) File.Delete(ls_target);
                        w_splash w_box = new w_splash();
                        w_box.sInfo = "正在下载安装文件,请稍候······";
                        w_box.Text = "文件下载";
                        // The splash dialog runs this download delegate; any result other than OK
                        // is treated as a user cancel.
                        w_box.__do = () => n_httpobject.DownloadFile(ls_url, ls_target);//进行下载
                        DialogResult dres = w_box.ShowDialog();

                        if (dres != DialogResult.OK)
                        {
                            System.MsgBox.ShowError("用户取消下载!");
                            return;
                        }

                        try
                        {
                            // Clears leftover *.tmp and *.PendingOverwrite files in the folder
                            // tree before unpacking; errors here are ignored.
                            DelDir(ls_Backup, "*.tmp");
                            DelDir(ls_Backup, "*.PendingOverwrite");
                        }
                        catch { }
                        try
                        {
                            try
                            { Zip.Decompress(ls_target, ls_Backup + @"\..\"); }
                            catch (Exception ex)
                            {
                                System.MsgBox.ShowError("程序安装失败:" + ex.Message);
                            }
                        }
                        finally
                        {
                            // The downloaded zip is deleted whether extraction succeeded or not;
                            // after a failed extraction the ini is still written below.
                            File.Delete(ls_target);
                        }
                    }
                    OptionCarry oc = new OptionCarry(ls_Backup + @"\Backup.ini");
                    oc.SetString("Main", "DBMS", "MariaDB");
                    oc.SetString("Main", "Server", s_dbMachine);
                    oc.SetString("Main", "Port", "3306");
                    oc.SetString("Main", "DataBase", "unpointx");
                    oc.SetString("Main", "corpid", SYS.corpid);
                    oc.SetString("Main", "Organ", SYS.organ_code);
                    if (!s_dbMachine.StartsWith("192.") && s_dbMachine.IndexOf(".168.") < 0)
                    {
                        oc.SetString("Main", "DBMS", "HttpConnection");
                        oc.SetString("Main", "Port", zg.ServerPort);
                    }
                    oc.Save(System.Text.Encoding.Default, true);
                    ServiceController sc = null;
                    try
                    {
                        // Reading Status throws when no service by this name is installed; that
                        // case sets sc to null so Backup.exe is run directly instead.
                        sc = new ServiceController("Backup");
                        if (sc.Status == ServiceControllerStatus.Running)
                            sc.Stop();
                    }
                    catch { sc = null; }
                    if (sc == null)
                    {
                        ls_program = ls_Backup + @"\Backup.exe";
                        using (Process proc = new Process())
                        {
                            proc.StartInfo.FileName = ls_program;
                            proc.StartInfo.Arguments = "aaaaaaa";
                            proc.Start();
                            // Blocks the UI thread until Backup.exe exits.
                            proc.WaitForExit();
                        }
                    }
                    // Returning here keeps the backup caption from reaching the base handler.
                    return;
            }
            base.RightMenuClicked(sender, e);
        }

        /// <summary>
        /// Recursively deletes files that match the filter in path and all subfolders, setting
        /// their attributes to Normal first so read-only files can be deleted. A single failed file
        /// or subfolder is skipped, but GetFiles on the starting path is not guarded, so a missing
        /// folder throws to the caller.
        /// </summary>
        internal static void DelDir(string path, string filter)
        {
            string[] files = null;
            files = System.IO.Directory.GetFiles(path, filter);
            foreach (string file in files)
            {
                try
                {
                    string fname = file;
                    try
                    {
                        System.IO.File.SetAttributes(fname, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(fname);
                    }
                    catch { }
                }
                catch { }
            }

            try
            {
                string[] dirs = System.IO.Directory.GetDirectories(path);
                foreach (string dir in dirs)
                {
                    DelDir(dir, filter);
                }
            }
            catch { }
        }



    }
}
