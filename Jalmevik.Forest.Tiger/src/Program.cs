/*
 * Starts and runs the store client. Main prepares the install folder, settles the ini file behind
 * Options, builds the shared connection zg and hands control to ApplicationStart. ApplicationStart
 * connects, picks the organ, reopens zg for that organ, loads configuration, shows the login form
 * and then the main window. State is shared through static fields, chiefly zg, Options, SYS,
 * OrganInfo, UserInfo and ApplicationConfig, and background threads fill parts of it later: the
 * sort tree, the menu and permission lists, the printer settings and a heartbeat. The order
 * matters: ReadConfig fills ApplicationConfig before login, MaxLogin sets UserInfo, and
 * GetWebAppMenu starts only after the login form returns OK, because its queries read UserInfo.
 * When ApplicationStart returns for any reason, Main saves app_config.json, clears temporary
 * folders, closes zg and ends the process.
 */
using g;
using Sybase.DataWindow;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger
{
    static class Program
    {
        public static string CurrentOrgan=string.Empty;//当前门店
        public static string is_Corpid = string.Empty;//企业ID
        public static string branch_id = string.Empty;//门店ID
        public static List<TreeNode> SortNodes=null;//分类树

        //菜单功能权利
        public static List<xdic> mList = null;
        /// <summary>
        /// Filled by GetFunctPurList on the menu thread after login. It stays null until that
        /// thread finishes, and it keeps its old value if the query throws.
        /// </summary>
        public static List<xdic> purList = null;
        public static List<xdic> operator_pur = null;

        //服务器
        public static string hostcur = string.Empty;
        /// <summary>
        /// A one-shot timer that CleanThreadWrapper re-arms on every run, so it fires first at once
        /// and then every 30 seconds for the life of the process.
        /// </summary>
        static System.Threading.Timer thClean = null;

        /// <summary>
        /// Organ fields are set in ApplicationStart from the chosen organ's row, organ_code is
        /// later overwritten with branch_id, and receid and hc are filled by a background thread,
        /// so readers may briefly see them empty.
        /// </summary>
        public static sys_profile SYS=new sys_profile();
        /// <summary>
        /// The heartbeat timer. It is created only after a successful login, and only when one of
        /// the conditions in ApplicationStart holds, so it stays null otherwise.
        /// </summary>
        static System.Threading.Timer timer = null;
        /// <summary>
        /// The heartbeat connection, cloned from zg on the first tick. It is set back to null when
        /// opening fails, so the next tick builds a fresh clone.
        /// </summary>
        static IForestConnection scc = null;
        /// <summary>
        /// The main connection, created in Main from the ini's ConnectionType. Most other
        /// connections here are clones of it, and Main closes it and sets it to null at exit.
        /// </summary>
        public static IForestConnection zg = null;
        public static string AppName = string.Empty;
        public static string CurrentDirectory = string.Empty;
        public static string ApplicationPath => Jalmevik.NoName.ApplicationPath;
        /// <summary>
        /// Built once iniFile is settled. It is rebuilt if the command line redirects the ini to
        /// the temp copy, and ApplicationStart keeps writing organ server entries back to it.
        /// </summary>
        public static Jalmevik.OptionCarry Options = null;
        public static string iniFile = string.Empty;
        /// <summary>
        /// Built on a background thread started in Main, so it can be null for a while after
        /// startup, and it stays null if the constructor throws.
        /// </summary>
        public static PrintingSettings PrintingSettings = null;
        /// <summary>
        /// The current organ's sys_organ row. ApplicationStart and the background threads add keys
        /// to it: OrganDic, OrganList, IsStore, MenuJSon, FunctPurJSon, SortInfo and SortData.
        /// </summary>
        public static g.xdic OrganInfo = null;
        /// <summary>
        /// Set by MaxLogin to the matched operator or personnel row, with UserType and other keys
        /// added there.
        /// </summary>
        public static g.xdic UserInfo = null;
        public static g.xdic QueryInfo = null;
        public static g.xdic FilterInfo = null;
        /// <summary>
        /// The system_config property dictionary keyed by lower-case code. ReadConfig clears and
        /// reloads it, and GetSystemConfig loads it on first use if it is still null.
        /// </summary>
        public static g.xdic ApplicationConfig = null;
        public static g.xdicstring sys_config = new g.xdicstring();
        public static g.xdic ShopExConfig = null;
        public static g.xdic MenuJson = null;
        /// <summary>
        /// Read from userdata\app_config.json at startup and written back in Main's finally block.
        /// When the file is missing or not valid JSON, it starts as a dictionary with only appname
        /// set.
        /// </summary>
        public static g.xdic appconfig = null;
        /// <summary>
        /// Assigned by the PreDevexpress thread; it stays null until that thread gets past creating
        /// the control.
        /// </summary>
        public static DevExpress.XtraSpreadsheet.SpreadsheetControl spc=null;
        public static string is_LibraryList = string.Empty;
        [STAThread]
        static void Main(string[] args)
        {
            // Pipe logging at debug level is switched on only when the debug.log.pipe flag in the
            // default config is true.
            if (g.xcfg.Default.GetBoolean("debug.log.pipe", false))
            {
                g.xlog.enable_pipe_log(g.xloglevel.debug, "maxmis");
            }
            string ls_server = string.Empty;
            int li_port = 0;
            string ls_printer = string.Empty;
            string ls_args = string.Empty;
            string ls_Params = string.Empty;
            // The wait box shown here stays up through the first connection checks and is hidden
            // in ApplicationStart once the corp ID is known.
            F.Init("门店管理信息系统");
            F.ShowWaitBox();
            fencodings.init(null);
            // The default ini is the module's own name with .ini beside the executable. A single
            // command-line argument ending in .ini can replace it below.
            iniFile = Jalmevik.NoName.ApplicationPath + @"\" + Jalmevik.NoName.ModuleFileName + ".ini";
            
            if (args.Length == 0)
            {
                iniFile = Jalmevik.NoName.ApplicationPath + @"\" + Jalmevik.NoName.ModuleFileName + ".ini";
            }
            // When the auto update step returns false, Main stops here, before any file cleanup,
            // config reading or connection.
            if (!base_function.AutoUpdate())
                return;
            string ls_file = string.Empty;
            //删除无用动态链接库
            ls_file = Jalmevik.NoName.ApplicationPath + @"\HtmlObject.dll";
            // When HtmlObject.dll is present, the *.tmp files in the application folder are
            // deleted along with it.
            if (File.Exists(ls_file))
            {
                base_function.DeleteFile(Jalmevik.NoName.ApplicationPath, @"*.tmp");
                File.Delete(ls_file);
            }
            // If the ExcelObject source folder exists at this relative location, its whole tree is
            // packed into ExcelObject.dll. That file, freshly packed or shipped, is then unpacked
            // into html\ExcelObject, and an unpack failure is ignored.
            ls_file = Jalmevik.NoName.ApplicationPath + @"\..\..\..\Clients\Maxmis\config\ExcelObject\";
            if (Directory.Exists(ls_file))
            {
                Zip.Compress(ls_file + @"\*.*", Jalmevik.NoName.ApplicationPath + @"\ExcelObject.dll", "", "", System.IO.SearchOption.AllDirectories);
            }
            ls_file = Jalmevik.NoName.ApplicationPath + @"\ExcelObject.dll";
            if (File.Exists(ls_file))
            {
                try { Zip.Decompress(ls_file, Jalmevik.NoName.ApplicationPath + @"\html\ExcelObject\"); } catch { }                              
            }
            ls_file = Jalmevik.NoName.ApplicationPath + @"\Maxmis.rar";
            if (File.Exists(ls_file))
            {
                try { File.Delete(ls_file); } catch { }
            }
            // With one argument: a name ending in .ini becomes the ini file, falling back to the
            // default ini when it doesn't exist; any other text is kept as parameters and imported
            // into sys_config by ForestJson.ImportQueryString.
            if (args.Length == 1 || ls_args != string.Empty)
            {
                if (args.Length != 0 && args[0].EndsWith(".ini"))
                {
                    iniFile = args[0];
                    if (!File.Exists(iniFile))
                        iniFile = Jalmevik.NoName.ApplicationPath + @"\" + Jalmevik.NoName.ModuleFileName + ".ini";
                }
                else
                {
                    iniFile = Jalmevik.NoName.ApplicationPath + @"\" + Jalmevik.NoName.ModuleFileName + ".ini";
                    if (ls_args == string.Empty)
                        ls_Params = args[0];

                    ForestJson.ImportQueryString(sys_config, ls_Params);
                }
            }
            // Options must be built after iniFile is final, because every later server and port
            // lookup reads this instance.
            Options = new Jalmevik.OptionCarry(iniFile);
            // With two arguments where the first contains .cc after its first character, the ini
            // is copied once to temp\Maxmis.ini and used from then on. The copy is made only when
            // it doesn't exist, so earlier edits to it survive. For example, "srv.cc:8000 SHOP"
            // stores Server srv.cc and Port 8000 in Main, and Port 8000 in section SHOP. Without a
            // colon, the server goes into Main and SHOP with port 7295. A non-numeric text after
            // the colon makes int.Parse throw, and nothing here catches it.
            if (args.Length == 2 && args[0].IndexOf(".cc") > 0)
            {
                ls_file = Jalmevik.NoName.ApplicationPath + @"\temp\Maxmis.ini";
                if (!File.Exists(ls_file))
                    File.Copy(iniFile, ls_file, true);
                iniFile = ls_file;
                Options = new Jalmevik.OptionCarry(iniFile);
                int dp = args[0].IndexOf(@":");
                if ( dp>0)
                {
                    ls_server = args[0];
                    li_port = int.Parse(ls_server.Substring(dp + 1));
                    ls_server = ls_server.Substring(0, dp);
                    Options.SetString("Main", "Server", ls_server);
                    Options.SetString("Main", "Port", li_port.ToString());
                    Options.SetString(args[1], "Port", li_port.ToString());
                }
                else
                {
                    Options.SetString("Main", "Server", args[0]);
                    Options.SetString(args[1], "Server", args[0]);
                    Options.SetString(args[1], "Port", @"7295");
                }
                Options.Save();
            }
            base_function.GetUpdatePackage(240);
            // HTTP is the default type and gets an HttpConnection after its application key is
            // set. OLEDB and ODBC share SQLDbConnection. Any other value leaves zg null, so the
            // next line throws.
            string as_connectiontype = Options.GetString("Main", "ConnectionType", @"HTTP");

            switch (as_connectiontype.ToUpper())
            {
                case "HTTP":
                    HttpConnection.ApplicationKey = "APPLICATION_KEY_PLACEHOLDER";
                    zg = new HttpConnection();
                    break;
                case "OLEDB":
                case "ODBC":
                    zg = new SQLDbConnection();
                    break;
            }
            zg.IsBackground = false;
            zg.ConnectionType = as_connectiontype.ToUpper();
            ls_server = Options.GetString("Main", "Server");
            li_port = Options.GetInt32("Main", "Port", 7295);
            // A missing ini or empty server opens the config dialog. Its Tag carries the default
            // port in and a list of server rows out. A full-width colon in Host is turned into ':'
            // before splitting, so "srv：8000" becomes server srv and port 8000. A host without a
            // port stores a null Port, which leaves Main's port to the 7295 default when it is
            // read back.
            if (!File.Exists(iniFile) || ls_server == string.Empty)
            {
                System.MsgBox.Show("未配置服务器连接信息,需要配置!");
                w_server_config w_serverdlg = new w_server_config();
                w_serverdlg.Tag = li_port;
                var w_res=w_serverdlg.ShowDialog();
                if (w_res != DialogResult.OK)
                    return;
                if (w_serverdlg.Tag == null)
                    return;
                List<g.xdic> serverList = w_serverdlg.Tag as List<g.xdic>;
                if (serverList == null || serverList.Count <= 0)
                    return;
                g.xdic serverInfo = serverList.FirstOrDefault();
                ls_server = serverInfo.GetString("Host").Replace(@"：",@":");
                if (ls_server == string.Empty)
                    return;
                if (ls_server.IndexOf(@":") > 0)
                {
                    int dp = ls_server.IndexOf(@":");
                    string dport = ls_server.Substring(dp + 1);
                    if (!base_function.IsNumber(dport))
                    {
                        System.MsgBox.ShowError("服务器地址配置不正确:" + ls_server);
                        return;
                    }
                    ls_server = ls_server.Substring(0, dp);
                    Options.SetString("Main", "Server", ls_server);
                    Options.SetString("Main", "Port", dport);
                }
                else
                {
                    Options.SetString("Main", "Server", ls_server);
                    Options.SetString("Main", "Port", null);
                }
                Options.Save();
            }
            // The values are read back after the dialog may have changed them. An empty server or
            // a port of zero or less ends the program here.
            ls_server = Options.GetString("Main", "Server");
            li_port = Options.GetInt32("Main", "Port", 7295);
            if (ls_server == string.Empty || li_port <= 0)
            {
                System.MsgBox.ShowError("未正确配置服务器连接!");
                return;
            }
            base_function.GetUpdatePackage(ls_server, li_port);
            zg.ServerName = ls_server;
            zg.ServerPort = li_port.ToString();
            // DbRequired and iniFile are set before the first Connect in ApplicationStart, which
            // relies on them.
            zg.DbRequired = true;
            zg.iniFile = iniFile;
            // Temp-folder cleanup and PrintingSettings run off the UI thread, because the
            // PrintingSettings constructor can wait up to 2 seconds on the printer. Any failure is
            // swallowed, which leaves PrintingSettings null.
            Thread th = new Thread(delegate ()
            {
                                try
                                {
                                    ClearTmpFolder();
                                    ls_printer = Options.GetString("Main", "DefaultPrinter");
                                    PrintingSettings = new PrintingSettings(ls_printer);
                                }
                                catch
                                {
                                }

            });
            th.IsBackground = true;
            th.Start();

            // The userdata folder is created when missing, so the write of app_config.json at exit
            // has a folder to go to.
            string ls_user_folder = Jalmevik.NoName.ApplicationPath + @"\userdata";
            if ( !Directory.Exists(ls_user_folder ))
                Directory.CreateDirectory(ls_user_folder);
            ls_file = ls_user_folder + @"\app_config.json";
            if ( File.Exists(ls_file))
            {
                ls_Params = base_function.ReadAllFormatText(ls_file);
                try
                {
                    appconfig = g.xjson.to_object(ls_Params) as g.xdic;
                }
                catch
                {
                }
            }
            if (appconfig == null)
                appconfig = new g.xdic("appname",Jalmevik.NoName.ModuleFileName);

            // With a due time of 0 and period -1, the cleanup callback runs once at once; it
            // re-arms itself from then on.
            thClean = new System.Threading.Timer(new TimerCallback(CleanThreadWrapper));
            thClean.Change(0, -1);
            
            // ApplicationStart runs the whole session and returns when the user cancels, a check
            // fails or the main window closes. A WarningException, such as the expiry check in
            // ReadConfig, is shown as an error. Any other exception is rethrown wrapped, with an
            // empty message.
            try
            {
                ApplicationStart();
            }
            catch (Jalmevik.WarningException exc)
            {
                System.MsgBox.ShowError(exc.Message);
            }
            catch (System.Exception exc)
            {
                throw new System.Exception("", exc);
            }
            finally
            {
                // The finally block runs on every path out of ApplicationStart, so appconfig is
                // saved and the temp folders are cleared even after an error. A failure in that
                // step is swallowed so zg still gets closed.
                try
                {
                    if (appconfig != null)
                    {
                        ls_Params = g.xjson.to_string(appconfig);
                        File.WriteAllText(ls_file, ls_Params, Encoding.Default);
                    }
                    ClearTmpFolder();
                }
                catch { }
                zg.Close();
                zg = null;
            }
            // Environment.Exit ends the process even while foreground threads, such as the one
            // started by PreDevexpress, are still running.
            Environment.Exit(0);
        }


        /// <summary>
        /// Runs the session in stages: test the connection, settle the corp ID and database, choose
        /// the organ, find that organ's server, reopen zg for it, verify it against sys_organ and
        /// load OrganInfo, start the background loaders, read the config, log in, load menus and
        /// show the main window. Each failed stage shows a message and returns, which ends the
        /// program through Main.
        /// </summary>
        private static void ApplicationStart()
        {
            System.Runtime.Remoting.ObjectHandle handle = null;
            string ls_str = string.Empty;
            string ls_sql = string.Empty;
            string ls_result = string.Empty;
            string ls_server = string.Empty;
            string ls_filter = string.Empty;
            string ls_organ=string.Empty;
            string ls_corpid = string.Empty;
            List<xdic> dsOrgan = null;
            string ls_message = string.Empty;

            //测试服务器连接是否已经就绪
            if (!zg.Connect())
            {
                // On a failed first connect, Retry opens the config dialog and saves the first
                // returned host as Main's Server. Either answer then returns, so the new server is
                // used on the next start.
                w_message sdlg=new w_message();
                sdlg.Tag=("服务器连接失败:" + zg.ErrorMessage) ;
                DialogResult delr=sdlg.ShowDialog();
                if (delr == DialogResult.Retry)
                {
                    w_server_config w_serverdlg = new w_server_config();
                    w_serverdlg.Tag = 7295;
                    DialogResult dr = w_serverdlg.ShowDialog();
                    if (dr != DialogResult.OK)
                        return;
                    if (w_serverdlg.Tag == null)
                        return;
                    List<g.xdic> serverList = w_serverdlg.Tag as List<g.xdic>;
                    if (serverList == null || serverList.Count <= 0)
                        return;
                    Options.SetString("Main", "Server", ForestJson.GetItem(serverList[0], "Host"));
                    Options.Save();
                }
                else
                    return;
                return;
            }

            // When IsCompleted is 1, an empty CorpID is an error. Any value other than 0 or 1
            // shows the connection's error message and stops.
            if (zg.IsCompleted == 1)
            {
                if ((zg.CorpID == null || zg.CorpID == string.Empty))
                {
                    System.MsgBox.ShowError("读取系统配置出错1!");
                    return;
                }
            }
            switch (zg.IsCompleted)
            {
                case 0:
                case 1:
                    break;
                default:
                    System.MsgBox.ShowError(zg.ErrorMessage);
                    return;
            }
             // The printing warm-up starts on its own thread once the connection has passed its
             // checks, so it runs while the user picks an organ and logs in.
             PreDevexpress();
            
            if (zg.CorpID == string.Empty)
            {
                MessageBox.Show("系统MS配置错误！");
                return;
            }
            F.HideWaitBox();
            {
                // When the connection points at the unpointx database, the corp ID is read from
                // its system_config, the database becomes "db" plus that ID (123456 gives
                // db123456), and zg reconnects to it.
                if (zg.Database == "unpointx")
                {
                    ls_sql = "select message from unpointx.system_config where corpid='SYSTEM' and code='CORPID'";
                    zg.CorpID = zg.GetSQLString(ls_sql);
                    if (zg.CorpID == string.Empty)
                    {
                        System.MsgBox.ShowError("系统配置错误!");
                        return;
                    }
                    zg.Database = @"db" + zg.CorpID;
                    zg.Close();
                    zg.Connect();
                }
            }
             ls_corpid = zg.CorpID;
             is_Corpid=ls_corpid;
            DialogResult dres = DialogResult.OK;

             // The last organ is read from Main's CurrentOrgan, falling back to Main's Organ; the
             // account dialog receives it as its preselection.
             CurrentOrgan = Options.GetString("Main", "CurrentOrgan", Options.GetString("Main", "Organ"));
             string ls_display = Options.GetString("Main", "DisplayOrgan","");
            {
                w_sys_account xsdlg = new w_sys_account();
                xsdlg.CurrentOrgan = CurrentOrgan;
                xsdlg.DisplayOrgan = ls_display;
                xsdlg.GetDataWindowData(string.Empty);
                xsdlg.Options = Options;
                dsOrgan = xsdlg.list;
                // One organ row is taken without showing the dialog. No rows count as a cancel.
                // Otherwise the user chooses, and a non-OK answer ends the session below.
                switch (xsdlg.ai_rows)
                {
                    case 1://只有一个门店,直接选择此门店
                        CurrentOrgan = xsdlg.CurrentOrgan;
                        break;
                    case 0:
                        dres = DialogResult.Cancel;
                        System.MsgBox.ShowError("未能读取门店信息!");
                        break;
                    default:
                        dres = xsdlg.ShowDialog();
                        CurrentOrgan = xsdlg.CurrentOrgan;
                        break;
                }
                xsdlg.Dispose();
            }


            if (dres != DialogResult.OK)
                return;
            // The chosen organ's row fills SYS. When no row matches, dt is null and these fields
            // become null instead of throwing.
            xdic dt = dsOrgan.FirstOrDefault(row => row.GetString("organ") == CurrentOrgan);
            SYS.organ_code = dt?.GetString("organ_code");
            SYS.organ = dt?.GetString("organ");
            SYS.centerid = dt?.GetString("centerid1");
            SYS.nature = dt?.GetString("nature");
            // An organ without its own Server entry gets one. If the database's MS setting is this
            // organ, the current server is used. Otherwise its sys_server host is used, or,
            // failing that, the Server of the section named by SYS.organ_code. Each choice is
            // saved to the ini.
            ls_server = Options.GetString(CurrentOrgan,"Server");
            if (ls_server == string.Empty)
            {
                ls_sql = "select message from system_config where code='MS'";
                ls_result = zg.GetSQLString(ls_sql);
                if (ls_result == CurrentOrgan)
                {
                    Options.SetString(CurrentOrgan, "Server", zg.ServerName);
                    Options.Save();
                }
                else
                {
                    //门店指定服务器
                    ls_sql = string.Format(@"select host from sys_server where corpid='{0}' and organ='{1}'", ls_corpid, CurrentOrgan);
                    string ls_ip = zg.GetSQLString(ls_sql);
                    if (ls_ip != string.Empty)
                    {
                        Options.SetString(CurrentOrgan, "Server", ls_ip);
                        Options.Save();
                    }
                    //门店未指定服务器,以总部服务器作为替代服务器
                    if (ls_ip == string.Empty)
                    {
                        ls_ip = Options.GetString(SYS.organ_code, "Server");
                        Options.SetString(CurrentOrgan, "Server", ls_ip);
                        Options.Save();
                    }
                }
                ls_server = Options.GetString(CurrentOrgan, "Server");
            }
            // hostcur takes the server as found in the ini lookup, before the dialog below, so it
            // is empty when that dialog has to supply the server.
            hostcur = ls_server;
            // The dialog receives this organ's rows and returns the chosen host. A port must be
            // exactly four digits, otherwise 7295 is used: "srv:8001" keeps 8001, "srv:80" becomes
            // 7295.
            if (ls_server == string.Empty)
            {
                System.MsgBox.Show("请先置设服务器连接信息!");
                w_server_config w_serverdlg = new w_server_config();
                w_serverdlg.is_corpid = ls_corpid;
                w_serverdlg.organ = CurrentOrgan;
                w_serverdlg.il_port = 7295;
                w_serverdlg.Tag = dsOrgan.FindAll(row => row.GetString("organ") == CurrentOrgan);
                DialogResult dr = w_serverdlg.ShowDialog();
                if (dr != DialogResult.OK)
                    return;
                if (w_serverdlg.Tag == null)
                    return;
                dsOrgan = w_serverdlg.Tag as List<g.xdic>;
                if (dsOrgan == null || dsOrgan.Count <= 0)
                    return;
                xdic config = dsOrgan.FirstOrDefault();
                ls_server = config.GetString("host").Replace("：", ":");
                int dp = ls_server.IndexOf(@":");
                string dport = "7295";
                if (dp > 0)
                {
                    dport = ls_server.Substring(dp + 1);
                    ls_server = ls_server.Substring(0, dp);
                }
                if ( dport.Length!=4 || !base_function.IsNumber(dport))
                    dport = "7295";
                Options.SetString(CurrentOrgan, "Server", ls_server);
                Options.SetString(CurrentOrgan, "Port", dport);
                Options.Save();
            }

            // Only for this one corp ID, vs rewrites local ini files on a background thread, and
            // any error there is ignored.
            if (ls_corpid == @"5018xxxxxxx03")
            {
                Thread thVs = new Thread(delegate ()
                {
                    try
                    {
                        vs();
                    }
                    catch
                    {
                    }
                });
                thVs.IsBackground = true;
                thVs.Start();
            }

            // zg is closed and reopened for the chosen organ, using the organ's ini section and an
            // empty database name, so everything after this talks to that organ's server.
            zg.Close();

                try
                {
                    zg.Database = "";
                    zg.Open(iniFile, CurrentOrgan, zg.Database);
                }
                catch (System.Exception)
                {
                    w_message sdlg = new w_message();
                    sdlg.Tag=("服务器连接失败:" + zg.ErrorMessage);
                    DialogResult dr=sdlg.ShowDialog();
                    // Retry prefills the config dialog from the organ's saved Server and Port,
                    // appending ":port" to the host when the port is not 7295. It saves the chosen
                    // host, then reopens. A second failure shows its message and ends the session.
                    if (dr == DialogResult.Retry)
                    {
                        dt["Host"] = Options.GetString(CurrentOrgan, "Server");
                        dt["Port"] = Options.GetString(CurrentOrgan, "Port", @"7295");
                        if (dt.GetString("Port") != @"7295")
                            dt["Host"] = dt.GetString("host") + @":" + dt.GetString("port");

                        w_server_config w_serverdlg = new w_server_config();
                        w_serverdlg.Tag = new List<xdic>() { dt };
                        w_serverdlg.organ = CurrentOrgan;
                        DialogResult dr1 = w_serverdlg.ShowDialog();
                        if (dr1 != DialogResult.OK)
                            return;
                        if (w_serverdlg.Tag == null)
                            return;
                        List<g.xdic> serverList = w_serverdlg.Tag as List<g.xdic>;
                        if (serverList == null || serverList.Count <= 0)
                            return;
                        Options.SetString(CurrentOrgan, "Server", ForestJson.GetItem(serverList[0], "Host"));
                        Options.Save();
                        try
                        {
                            zg.Open(iniFile, CurrentOrgan, zg.Database);
                        }
                        catch (System.Exception dbk)
                        {
                            System.MsgBox.ShowError(dbk.Message);
                            return;
                        }
                    }
                    else
                        return;
                    return;
                }
                finally
                {

                }
            // The opened database must have a sys_organ row for CurrentOrgan whose branch_id is
            // the database's own MS setting. That branch_id is then stored in branch_id and in
            // SYS.organ_code, which GetFunctPurList later filters on.
            ls_sql = string.Format(@"select branch_id,code from sys_organ where code='{0}' and branch_id=(select message from system_config where code='MS')", CurrentOrgan);
            List<xdic> result = zg.GetSQLJSon(ls_sql) as List<xdic>;
            var organ = result.FirstOrDefault()?.GetString("code");
            branch_id = result.FirstOrDefault()?.GetString("branch_id");
            SYS.organ_code = branch_id;
            if (organ != CurrentOrgan)
            {
                System.MsgBox.ShowError("系统配置错误1!");
                return;
            }
            is_Corpid = zg.CorpID;
            // The sort puts the current organ first (0 before 1) and the rest by code, so row 0
            // becomes OrganInfo and the full list is kept under OrganDic.
            ls_sql = string.Format(@"select * from sys_organ order by (case when sys_organ.code='{0}' then 0 else 1 end),code",CurrentOrgan);
            var lstOrgan = zg.GetSQLJSon(ls_sql) as List<xdic>;
            if (lstOrgan.Count <= 0)
            {
                System.MsgBox.ShowError("读取门店信息失败!");
                return;
            }
            else
            {
                OrganInfo = lstOrgan[0];
                OrganInfo["OrganDic"] = lstOrgan;
            }
            ls_sql = string.Format(@"select code from sys_organ where branch_id='{0}' or code='{0}'", CurrentOrgan);
            // The codes of this organ and of organs branching from it are joined with commas and a
            // leading comma. Rows A and B, one per line with a trailing newline, give ",A,B,", so
            // a lookup can search for ",code,".
            ls_result = "," + zg.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",").Replace(",,", ",");
            OrganInfo["OrganList"] = ls_result;
            ls_sql = string.Format(@"select code from sys_depart where organ_code='{0}' and nature in ('S2','S3')",CurrentOrgan);
            ls_result = zg.GetSQLResult(ls_sql);
            // IsStore is set to YES only when the department query returns text of 3 or more
            // characters; otherwise the key is never added.
            if (ls_result.Length >= 3)
                OrganInfo["IsStore"] = "YES";

            Console.WriteLine("a:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));

             // Background maintenance starts after a 2-second pause on two clones: psc, disposed
             // at the end, and SYS.hc, which is kept. It runs only when the processlist shows no
             // query in the Sending data state. UserInfo is usually still null at this point,
             // since login has not finished, so receid may be left null.
             Thread th = new Thread(delegate ()
             {
                                 try
                                 {
                                     Thread.Sleep(2000);
                                     using (HttpConnection psc = zg.Clone() as HttpConnection)
                                     {
                                         psc.Open();
                                         SYS.hc = zg.Clone() as IForestConnection;
                                         ls_sql = @"SELECT 1 from `information_schema`.`PROCESSLIST` WHERE state LIKE '%Sending data%'";
                                         var ls_rs = psc.GetString(ls_sql);

                                         SYS.receid = UserInfo?.GetString("code");

                                         if (ls_rs == string.Empty)
                                         {
                                             // These statements set Version_DB to 1088 when its
                                             // text is not four characters or lies outside 0100 to
                                             // 9999, or is 1900. They fill empty main barcodes
                                             // from comm_barcode entries of up to 13 characters,
                                             // rebuild comm_sort1 as a copy of comm_sort, and give
                                             // each sort the longest other code that is a strict
                                             // prefix of it as parent. For codes 01, 0102 and
                                             // 010203, the parent of 010203 is 0102.
                                             ls_sql = @"update system_config set message='1088' where code='Version_DB' and (length(message)<>4 or message>'9999' or message<'0100' or message='1900'); 
								update commodity inner join comm_barcode on comm_barcode.code=commodity.code and length(comm_barcode.barcode)<=13
									set commodity.main_barcode=comm_barcode.barcode
									where commodity.main_barcode='' or commodity.main_barcode is null;
								delete from comm_sort1;
								replace into comm_sort1
									select * from comm_sort;

								update comm_sort set parent=ifnull((select c1.code from comm_sort1 c1 where comm_sort.code like concat(c1.code,'_%') order by length(c1.code) desc limit 1 ),'');";
                                             // For an organ of nature 9, sell_data rows of this
                                             // organ get a missing provider from the commodity,
                                             // then cost price and rate from the organ's own
                                             // provider price when it is positive or zero and set,
                                             // otherwise from the shared price. A failed
                                             // transaction throws, and the empty catch swallows
                                             // it.
                                             if (SYS.nature == "9")
                                             {
                                                 ls_result = string.Format(@"UPDATE sell_data INNER JOIN commodity ON commodity.code=sell_data.code and sell_data.organ='{0}'
	SET sell_data.PROVIDER=commodity.provider
	WHERE IFNULL(sell_data.provider,'')='';

	
UPDATE sell_data INNER JOIN provider_price ON provider_price.code=sell_data.code AND provider_price.provider=sell_data.provider AND provider_price.organ=''
	LEFT JOIN provider_price p1 ON p1.code=sell_data.code AND p1.provider=sell_data.provider AND p1.organ=sell_data.organ
	SET sell_data.costprice=(case when IFNULL(p1.costprice,-1)>0 then p1.COSTPRICE else provider_price.costprice END),
		sell_data.RATE=(case when IFNULL(p1.rate,-1)>=0 then p1.rate else provider_price.rate END)
	where sell_data.organ='{0}';", SYS.organ);
                                                 if (!psc.ExecuteSQLTransaction(ls_result))
                                                     throw psc.ex ?? new Exception(psc.ErrorMessage);
                                             }

                                         }
                                     }
                                 }
                                 catch
                                 {
                                 }
               });
            th.IsBackground = true;
            th.Start();


            Console.WriteLine("b:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // ReadConfig runs on this thread before login. Its expiry check throws a
            // WarningException, which Main shows before exiting.
            ReadConfig();
            Console.WriteLine("c:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));

        // The sort tree loads on its own clone while the login form is open, and it fills
        // OrganInfo's SortInfo and SortData when done.
        Thread th1 = new Thread(new ThreadStart(CreateSortTree));
            th1.IsBackground = true;
            th1.Start();

            string ls_window = @"w_login";
            // A null assembly name makes Activator look up the type in the executing assembly, so
            // the login window is found by its full type name and unwrapped from the returned
            // handle.
            handle = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger." + ls_window);

            Form frm;
            frm = (Form)handle.Unwrap();
            dres=frm.ShowDialog();
            frm.Dispose();
            if (dres == DialogResult.OK)
            {
                // The menu thread starts only after a successful login, because its queries use
                // UserInfo's code and UserType.
                Thread thMenu = new Thread(new ThreadStart(GetWebAppMenu));
                thMenu.IsBackground = true;
                thMenu.Start();

                ls_sql = string.Format(@"select message from window_config where corpid='{0}' and code='PerOnlyLogin'",ls_corpid);
                ls_str = zg.GetSQLString(ls_sql);
                // The heartbeat runs for one corp ID, for one computer name, or when
                // window_config's PerOnlyLogin is YES. Its first beat comes 2 seconds after login.
                if (is_Corpid == "500936" || 
                    base_function.GetLocalComputerName().ToLower() == @"jaltavan"
                    || ls_str.ToUpper()=="YES")
                {
                    timer = new System.Threading.Timer(new TimerCallback(TimerHandler));
                    timer.Change(2000, 0);
                }
                //创建临时文件夹
                SetAppliationPath();

                //初始化信息
                QueryInfo = new g.xdic();
                FilterInfo = new g.xdic();
                w_system_main mdlg = null;
                // The main window is modal. When it closes, ApplicationStart returns and Main's
                // finally block shuts the program down.
                ls_window="w_main_chrome";
                handle = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger." + ls_window);
                mdlg = (w_system_main)handle.Unwrap();
                mdlg.ShowDialog();

            }
            return;
        }
        /// <summary>
        /// The timer is stopped at the start of each tick, so a slow heartbeat can't overlap the
        /// next one, and the finally block re-arms it as a one-shot 60 seconds later. A failed open
        /// of the clone resets scc and rethrows into the outer catch, so the next tick tries again
        /// with a new clone. The reply of SendHeartbeat is kept only in a local.
        /// </summary>
        public static void TimerHandler(object sender)
        {
            string ls_result = string.Empty;
            int li_interval = 60000;
            g.xdic beat = new g.xdic();
            try
            {
                timer?.Change(-1, -1);
                if (scc == null)
                {
                    try
                    {
                        scc = zg.Clone() as IForestConnection;
                        scc.Open();
                    }
                    catch
                    {
                        scc = null;
                        throw;
                    }
                }
                beat["appname"] = Jalmevik.NoName.ModuleFileName;
                beat["corpid"] = zg.CorpID;
                beat["organ"] = SYS.organ;
                beat["workstation"] = base_function.GetLocalComputerName();
                beat["operator"] = SYS.receid;
                beat["BeatTime"] = DateTime.Now;
                scc.IsBackground = true;
                ls_result = scc.SendHeartbeat(beat);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                timer?.Change(li_interval, 0);
            }
        }
        /// <summary>
        /// Forces a garbage collection. The re-arm sits in the finally block, so the 30-second
        /// cycle continues even if the collection throws.
        /// </summary>
        private static void CleanThreadWrapper(object state)
        {
            try
            {
                GC.Collect();
            }
            catch
            {
            }
            finally
            {
                thClean.Change(30000, -1);
            }
        }
        /// <summary>
        /// Opens a cloned connection on a worker thread and waits at most 3 seconds; on timeout the
        /// shared zg is used instead. The menu rows for this user and organ are then stored in
        /// mList, in OrganInfo's MenuJSon and in menus.json, and GetFunctPurList runs on the same
        /// connection. Every error ends the method silently.
        /// </summary>
        public static void GetWebAppMenu()
        {
            string ls_sql = string.Empty;
            string ls_appname = Jalmevik.NoName.ModuleFileName;
            IForestConnection fc = null;
            string ls_where = string.Empty;
            string ls_file = Jalmevik.NoName.ApplicationPath + @"\menus.json";
            try
            {
                AutoResetEvent signal = new AutoResetEvent(false);
                new Thread(delegate ()
                {
                    Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        fc = zg.Clone() as HttpConnection;
                        fc.Open();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (signal != null)
                        {
                            try
                            {
                                signal.Set();
                            }
                            catch
                            {
                            }
                        }
                    }
                }).Start();
                if (!signal.WaitOne(3000))
                    fc = zg;
                signal.Close();
                signal = null;
                if (fc != null)
                {
                    // Arguments: {0} is UserType, {1} branch_id, {2} the user's code and {3} the
                    // module name. A module keeps its own STATE for a super user, or when it isn't
                    // normal, or when a non-WINDOW module is covered by a normal permission row.
                    // Otherwise STATE comes from the user's operator_pur row and becomes disabled
                    // unless that row is normal. ID is APP_CODE for APP rows, SUBAPP_ID for FRAME
                    // rows and MODULE for the rest.
                    ls_sql = string.Format(@"select  
	SYS_MODULE.ND AS ND,
	SYS_MODULE.CORPID,
	SYS_MODULE.APP_CODE,
	SYS_MODULE.SUBAPP_ID,
	SYS_MODULE.MODULE AS MODULE,
	SYS_MODULE.NAME,
	SYS_MODULE.TYPE,
	SYS_MODULE.Application,
	SYS_MODULE.windowstate,
	SYS_MODULE.GRADE,
	(case when SYS_MODULE.STATE<>'正常' OR '{0}'='超级用户' OR (SYS_MODULE.TYPE<>'WINDOW' AND EXISTS(SELECT 1 FROM OPERATOR_PUR O1 WHERE O1.APPNAME='{3}' AND O1.ORGAN='{1}' AND O1.OPERATOR='{2}' 
			AND O1.STATE='正常' 
			AND (O1.SUBAPP_ID LIKE  CONCAT(CASE WHEN SYS_MODULE.TYPE='APP' THEN SYS_MODULE.APP_CODE ELSE SYS_MODULE.SUBAPP_ID END,'%')
				OR EXISTS(SELECT 1 FROM sys_module M1 WHERE M1.MODULE=O1.SUBAPP_ID AND M1.SUBAPP_ID=sys_module.SUBAPP_ID AND SYS_MODULE.TYPE='FRAME'))
			)) then SYS_MODULE.STATE 
		WHEN IFNULL(OPERATOR_PUR.STATE,'')<>'正常' then '禁用' else OPERATOR_PUR.STATE END) AS STATE,
	SYS_MODULE.BMPfile,
	SYS_MODULE.BMPheight,
	SYS_MODULE.BMPwidth,
	SYS_MODULE.Notes,
	SYS_MODULE.SORT as SORT,
	SYS_MODULE.FUNCT,
	SYS_MODULE.Options,
	SYS_MODULE.REMARK,
	OPERATOR_PUR.FUNCT as OPT,
	0 as alternum,
	'' as spell,
	(case when SYS_MODULE.TYPE='APP' THEN SYS_MODULE.APP_CODE WHEN SYS_MODULE.TYPE='FRAME' THEN SYS_MODULE.SUBAPP_ID ELSE SYS_MODULE.MODULE END) AS ID,
	SYS_MODULE.Application as `WINDOW`
from sys_module left join operator_pur on operator_pur.appname='{3}' and operator_pur.organ='{1}' and operator_pur.operator='{2}' and operator_pur.type<>'快捷方式' and operator_pur.subapp_id<>''
	and operator_pur.subapp_id=sys_module.module
where SYS_MODULE.state='正常' 
	AND SYS_MODULE.APPNAME LIKE '%{3}%'
	and not exists(select 1 from operator_pur o1 where '{0}'<>'超级用户' and o1.operator='系统配置' and o1.appname='{3}' and o1.organ='{1}' and o1.state='禁用' and o1.subapp_id is not null and o1.subapp_id<>'' and o1.subapp_id=sys_module.MODULE)
order by
	SYS_MODULE.APP_CODE,
	SYS_MODULE.SUBAPP_ID,
	SYS_MODULE.MODULE;", UserInfo["UserType"], branch_id, UserInfo["code"], ls_appname);
                    // The remaining placeholder names are replaced case-insensitively with the
                    // user type, the operator code, the organ and the module name; this also
                    // replaces any text matching "Monitor" in the query.
                    ls_sql = Regex.Replace(ls_sql, Regex.Escape("as_usertype"), UserInfo["UserType"] as string, RegexOptions.IgnoreCase);
                    ls_sql = Regex.Replace(ls_sql, Regex.Escape("as_operator"), UserInfo["code"] as string, RegexOptions.IgnoreCase);
                    ls_sql = Regex.Replace(ls_sql, Regex.Escape("as_organ"), branch_id, RegexOptions.IgnoreCase);
                    ls_sql = Regex.Replace(ls_sql, Regex.Escape("Monitor"), ls_appname, RegexOptions.IgnoreCase);
                    // For an organ with a CenterID, a fixed set of windows is hidden unless
                    // SYS_JMFS has the value checked here and the organ's nature is 8, and two
                    // modules are hidden in every case. If the configuration operator has more
                    // than 30 disabled rows, all of that operator's rows are deleted.
                    if (ForestJson.GetItem(OrganInfo, "CenterID") != string.Empty)
                    {
                        ls_where = string.Empty;
                        if (GetSystemConfig(fc, "SYS_JMFS", "message", "") != "自主模式" || ForestJson.GetItem(OrganInfo, "nature") != "8")
                        {
                            ls_where = " and ifnull(sys_module.application,'') not in ('w_datum_commodity_single','w_datum_commodity_ly','w_datum_commodity_zl','w_datum_commodity_bulkcargo','w_datum_commodity_bulkxxcarin','w_shopex_set','w_operator_fd_pur','w_operator_fd_func') ";
                        }
                        ls_where += " and sys_module.module not in ('APP_060310','APP_060301') ";
                        ls_sql = base_function.gf_add_where(ls_sql, ls_where);
                        ls_where = "select count(*) from operator_pur where operator='系统配置' and state='禁用'";
                        string ls_count = fc.GetString(ls_where);
                        if (int.Parse(ls_count) > 30)
                        {
                            ls_where = "delete from operator_pur where operator='系统配置'";
                            fc.ExecuteSQLTransaction(ls_where);
                        }
                    }
                    Console.WriteLine("a:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    List<xdic> menuList = fc.GetSQLJSon(ls_sql.ToLower()) as List<xdic>;
                    Console.WriteLine("b:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    mList = menuList;
                    OrganInfo["MenuJSon"] = g.xjson.to_string(menuList);
                    if (File.Exists(ls_file))
                        File.Delete(ls_file);
                    File.WriteAllText(ls_file, g.xjson.to_string(menuList), Encoding.Default);
                }
                GetFunctPurList(fc);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Loads the user's department, function and category rows for SYS.organ_code, which
        /// ApplicationStart has set to branch_id. A super user sees every row with the normal
        /// state. The rows go to purList, OrganInfo's FunctPurJSon and functpur.json, and a null fc
        /// or any error leaves all three unchanged.
        /// </summary>
        public static void GetFunctPurList(IForestConnection fc)
        {
            string ls_sql = string.Empty;
            string ls_appname = Jalmevik.NoName.ModuleFileName;
            string ls_file = Jalmevik.NoName.ApplicationPath + @"\functpur.json";
            try
            {
                if (fc != null)
                {
                    ls_sql = string.Format(@"select
						appname,type,corpid,organ,
						subapp_id,sub_name,funct,(case when '{0}'='超级用户' then '正常' else state end) as state
					from operator_pur
					where organ='{1}' and operator='{2}' and appname='{3}' and type in('部门','功能','类别');", UserInfo["UserType"], SYS.organ_code, UserInfo["code"], ls_appname);
                    List<xdic> functList = fc.GetSQLJSon(ls_sql.ToLower()) as List<xdic>;
                    purList = functList;
                    OrganInfo["FunctPurJSon"] = g.xjson.to_string(functList);
                    if (File.Exists(ls_file))
                        File.Delete(ls_file);
                    File.WriteAllText(ls_file, g.xjson.to_string(functList), Encoding.Default);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Uses its own clone of zg, so it can run beside the login form. It takes the SELECT of
        /// the dw_sys_sort_set DataWindow in app_keeper.dll, runs it, and stores the rows and their
        /// tab-separated text in OrganInfo. A query failure leaves both keys unset.
        /// </summary>
        public static void CreateSortTree()
        {
            string ls_sql = string.Empty;
            string ls_jsonSort=string.Empty;
            IForestConnection fc = null;
            fc = zg.Clone() as IForestConnection;
            List<xdic> sortList = null;
            while (true)
            {
                if (!fc.Connect())
                    Thread.Sleep(200);
                break;
            }
            {
                
                DataStore ds_sort = new DataStore();
                ds_sort.LibraryList = "app_keeper.dll";
                ds_sort.DataWindowObject = "dw_sys_sort_set";
                ls_sql = ds_sort.Describe("DataWindow.Table.Select");
                try
                {
                    sortList = fc.GetSQLJSon(ls_sql) as List<xdic>;
                    OrganInfo["SortInfo"] = sortList;
                    ls_jsonSort = ForestJson.to_result(sortList, "ALL", "\t");
                    OrganInfo["SortData"] = ls_jsonSort;
                }
                catch { }
            }
        }
        /// <summary>
        /// Deletes a fixed list of folders under the application folder and its sibling folders.
        /// Missing folders are skipped, and each delete has its own catch, so one locked folder
        /// doesn't stop the rest. Main calls it both at startup and at exit.
        /// </summary>
        public static void ClearTmpFolder()
        {
            string ls_foldername = string.Empty;
            var FolderList = new List<string>();
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\Maxmis";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\RepoPrint";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Puma\Puma";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Puma\Tiger";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Puma\Maxmis";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Puma\Maxsync";
            FolderList.Add(ls_foldername);

            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Tiger\Tiger";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Tiger\Maxmis";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Tiger\Maxsync";
            FolderList.Add(ls_foldername);

            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Tiger\Package\Maxmis\data";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Tiger\Package\Maxmis\datac";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Tiger\Package\Maxmis\locales";
            FolderList.Add(ls_foldername);
            ls_foldername = Jalmevik.NoName.ApplicationPath + @"\..\Tiger\Package\Maxmis\Maxmis";
            FolderList.Add(ls_foldername);

            foreach (string item in FolderList)
            {
                if (!Directory.Exists(item))
                    continue;
                try
                {
                    base_function.DeleteDirectory(item);
                }
                catch { }
            }
        }
        /// <summary>
        /// Rewrites each listed SQL file with CRLF line endings as UTF-8. Line endings are first
        /// reduced to LF so existing CRLFs aren't doubled: "a\r\nb\nc" becomes "a\nb\nc" and then
        /// "a\r\nb\r\nc". A name without a colon is taken as relative to ls_path; one with a colon
        /// is used as a full path.
        /// </summary>
        public static void SQLEncodingFormat(string ls_files)
        {
            string ls_path = string.Empty;
            string[] uploadfile = null;

            string ls_content=string.Empty;
            string ls_file=string.Empty;

            ls_path = @"D:\JALTAVAN\Jalmevik\v3.0\Maxshop\Clients\Maxmis\SQL\MariaDB\db500001\Trigger";
            uploadfile=base_function.GetDirectoryFileList(ls_path, "ut_commodity_chi*.*",System.IO.SearchOption.AllDirectories).ToArray();
            if (uploadfile == null)
                uploadfile = ls_files?.Split(',');

            foreach (string item in uploadfile)
            {
                if (item == string.Empty)
                    continue;
                if (item.IndexOf(@":") < 0)
                    ls_file=ls_path + @"\" + item;
                else
                    ls_file = item;
                if (!File.Exists(ls_file))
                    continue;

                ls_content = base_function.ReadAllFormatText(ls_file);
                ls_content = ls_content.Replace("\r\n", "\n");
                ls_content = ls_content.Replace("\n", "\r\n");
                File.WriteAllText(ls_file, ls_content,Encoding.UTF8);
            }
        }
        /// <summary>
        /// Builds a new connection of the same type as zgSource, starting from a null target.
        /// </summary>
        public static IForestConnection InitFromIForestConnection(IForestConnection zgSource)
        {
            IForestConnection zgTarget = null;
            zgTarget = InitFromIForestConnection(zgTarget, zgSource);
            return zgTarget;
        }
        /// <summary>
        /// Creates a fresh connection for HTTP, OLEDB or ODBC and copies the server, database and
        /// corp fields, plus the driver and login fields for the SQL types, so the passed target is
        /// replaced. For any other type, the passed target is kept as is, and with the one-argument
        /// overload it is null.
        /// </summary>
        public static IForestConnection InitFromIForestConnection(IForestConnection zgTarget, IForestConnection zgSource)
        {
            switch (zgSource.ConnectionType.ToUpper())
            {
                case "HTTP":
                    zgTarget = new HttpConnection();
                    ((HttpConnection)zgTarget).ServerName = zgSource.ServerName;
                    ((HttpConnection)zgTarget).ServerIP = zgSource.ServerIP;
                    ((HttpConnection)zgTarget).ServerPort = zgSource.ServerPort;
                    ((HttpConnection)zgTarget).DBMS = zgSource.DBMS;
                    ((HttpConnection)zgTarget).Database = zgSource.Database;
                    ((HttpConnection)zgTarget).CorpID = zgSource.CorpID;
                    break;
                case "OLEDB":
                case "ODBC":
                    zgTarget = new SQLDbConnection();
                    ((SQLDbConnection)zgTarget).ConnectionType = zgSource.ConnectionType;
                    ((SQLDbConnection)zgTarget).DBMS = zgSource.DBMS;
                    ((SQLDbConnection)zgTarget).Driver = zgSource.Driver;
                    ((SQLDbConnection)zgTarget).OdbcDriver = zgSource.OdbcDriver;
                    ((SQLDbConnection)zgTarget).OleDBDriver = zgSource.OleDBDriver;
                    ((SQLDbConnection)zgTarget).ServerName = zgSource.ServerName;
                    ((SQLDbConnection)zgTarget).ServerIP = zgSource.ServerIP;
                    ((SQLDbConnection)zgTarget).ServerPort = zgSource.ServerPort;
                    ((SQLDbConnection)zgTarget).Logid = zgSource.Logid;
                    ((SQLDbConnection)zgTarget).LogPass = zgSource.LogPass;
                    ((SQLDbConnection)zgTarget).Database = zgSource.Database;
                    ((SQLDbConnection)zgTarget).CorpID = zgSource.CorpID;
                    break;
            }
            zgTarget.ConnectionType = zgSource.ConnectionType;
            zgTarget.DbRequired = zgSource.DbRequired;
            return zgTarget;
        }
        public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
        }

        public static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
        }
        /// <summary>
        /// Shows a notice that the computer is not bound, then opens the modal binding dialog.
        /// </summary>
        private static void BindMac()
        {
            System.Windows.Forms.MessageBox.Show("计算机未与系统进行绑定，请通过超级用户来绑定计算机！");
            w_corp_verify dlg = new w_corp_verify();
            dlg.ShowDialog();
        }
        /// <summary>
        /// Escapes text for a quoted SQL literal by doubling backslashes and single quotes: a'b\c
        /// becomes a''b\\c. Null is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// Records this workstation's name and IP address on the license row with the given MAC. It
        /// then returns the system CORPID from unpointx, or the license's corp ID when
        /// system_config has no SYSTEM CORPID row. Newlines are removed, so two rows would be run
        /// together into one string.
        /// </summary>
        public static string GetCorpID(string ls_WorkStation,string ls_IPAddress,string ls_Mac)
        {
            string ls_sql = string.Empty;
            string ls_corpid = string.Empty;
            ls_sql = string.Format("update sys_licenses set workstation='{1}',ipaddress='{2}' where mac='{0}'", SqlText(ls_Mac), SqlText(ls_WorkStation), SqlText(ls_IPAddress));
            zg.ExecuteSQL(ls_sql);

            ls_sql = string.Format(@"
                    select message from unpointx.system_config where corpid='SYSTEM' and code='CORPID'	
                    union all
                    select corpid from SYS_LICENSES WHERE MAC='{0}' 
                        and not exists(select 1 from system_config where corpid='SYSTEM' and code='CORPID');"
                , SqlText(ls_Mac), SqlText(ls_WorkStation), SqlText(ls_IPAddress));
            ls_corpid = zg.GetSQLResult(ls_sql);
            ls_corpid = ls_corpid.Replace("\r\n", "").Replace("\n", "");
            return ls_corpid;
        }
        public static string GetSystemConfig(string as_key, string as_item, string as_filter = "")
        {
            return GetSystemConfig(zg, as_key, as_item, as_filter);
        }
        /// <summary>
        /// Loads ApplicationConfig through hc on first use; when that fails, it reports a lost
        /// connection and returns empty. For the shopex module, every key returns a fixed
        /// ten-character string of zeros. The key is matched in lower case and the item as given: a
        /// missing key gives an empty string and a missing item gives null.
        /// </summary>
        public static string GetSystemConfig(IForestConnection hc, string as_key, string as_item, string as_filter = "")
        {
            string ls_result = string.Empty;
            List<g.xdic> ls_Result = null;
            string ls_sql = string.Empty;
            if (ApplicationConfig == null)
                ApplicationConfig = hc.GetSystemProperty(is_Corpid, "system_config") as g.xdic;
            if (ApplicationConfig == null)
            {
                System.MsgBox.ShowError("服务器连接已断开!");
                return string.Empty;
            }
            if (NoName.ModuleFileName.ToLower() == @"shopex")
                return "0000000000";

            g.xdic jresult = ApplicationConfig[as_key.ToLower()] as g.xdic;
            if (jresult == null)
                return string.Empty;
            return jresult[as_item]?.ToString();
        }
        /// <summary>
        /// Reloads ApplicationConfig on a clone of zg and runs on the calling thread before login.
        /// zg_provider's message gets the providers of this organ's contracts with xprc 0 appended.
        /// "P1" with providers P2 and P3 becomes "P1,P2,P3", with none it becomes "P1,", and a
        /// missing entry gives ",P2,P3". An OutOfDate more than three days past throws a
        /// WarningException: today minus 4 days throws, today minus 3 does not.
        /// </summary>
        public static void ReadConfig()
        {
            string ls_sql = string.Empty;
            string ls_data = string.Empty;
            string ls_result = string.Empty;
            List<g.xdic> dsProvider = null;
            int li_result = 0;
            ApplicationConfig = null;
            Console.WriteLine(new StackTrace(true));
            using (HttpConnection hc = zg.Clone() as HttpConnection)
            {
                hc.Open();
                ApplicationConfig = hc.GetSystemProperty(is_Corpid, "system_config") as g.xdic;
                {
                    ls_result = (ApplicationConfig["zg_provider"] as g.xdic)?.GetString("message") ?? "";
                    ls_sql = @"select contract.provider from contract,contract_organ where contract_organ.id=contract.id and contract_organ.xprc=0 and contract_organ.organ=(select message from system_config where code='MS') group by contract.provider";
                    dsProvider = hc.GetSQLJSon(ls_sql) as List<xdic>;
                    ls_result = ls_result + "," + string.Join(",", dsProvider.Select(row => row.GetString("provider")));
                    ApplicationConfig["zg_provider"] = new g.xdic("code", "zg_provider", "message", ls_result);
                }


                ls_result = hc.GetServiceProperty("sys_config", "OutOfDate");
                if (base_function.IsDateTime(ls_result))
                {
                    ApplicationConfig["OutOfDate"] = ls_result;
                    if (DateTime.Parse(ls_result) < DateTime.Today.AddDays(-3))
                        throw new Jalmevik.WarningException("软件使用期已过,请联系业务经理!");
                }
                ls_result = hc.GetServiceProperty("sys_config", "ServiceDate");
                if (base_function.IsDateTime(ls_result))
                    ApplicationConfig["ServiceDate"] = ls_result;
            }
            return;
        }
        /// <summary>
        /// Logs in by trying the operator table first, matching code or logid within the company,
        /// and treats a match there as a super user. Otherwise it tries personnel rows of type user
        /// that are not disabled, as an ordinary user. Passwords are compared by string equality,
        /// and a null stored password counts as an empty one. UserInfo is assigned before the
        /// password check, so a failed attempt still leaves that row in UserInfo. On failure,
        /// as_errmsg carries the message and the method returns false.
        /// </summary>
        public static bool MaxLogin(string as_corpid,string as_code,string as_pwd,ref string as_errmsg)
        {
            string ls_sql = string.Empty;
            string ls_str = string.Empty;
            string ls_userpwd = string.Empty;
            string ls_nature = string.Empty;
            string ls_server = string.Empty;
            string ls_branch=string.Empty;

            ls_sql = string.Format(@"select '{1}' as corpid,operator.code as code,operator.name as name,ifnull(operator.password,'') as password from operator,company_oper
					where (operator.code='{0}' or operator.logid = '{0}') and company_oper.company='{1}' and operator.code=company_oper.operator", SqlText(as_code), SqlText(as_corpid));
            List<xdic> ds = zg.GetSQLJSon(ls_sql, @"Json") as List<xdic>;
            if (ds.Count > 0)
            {
                UserInfo = ds[0];
                ls_str = UserInfo["code"] as string;
                ls_userpwd = UserInfo["password"] as string;
                if (as_pwd != ls_userpwd)
                {
                    as_errmsg = "登录口令不正确!";
                    return false;
                }
                UserInfo["UserType"] = "超级用户";
            }
            else
            {
                // The personnel row's organ is its own organ when that organ is a branch or a
                // center of the MS organ; otherwise it is the MS organ itself. branch_id is always
                // the MS value.
                ls_sql = string.Format(
                    @"select  
					'{0}' as corpid,
					personnel.code,
					personnel.name,
					ifnull(personnel.password,'') as password,
					personnel.nature,
					(case when exists(select 1 from sys_organ where (sys_organ.branch_id=system_config.message or sys_organ.centerid=system_config.message) and sys_organ.code=personnel.organ) then personnel.organ else system_config.message end) as organ,
					system_config.message as branch_id,
					personnel.moreitem
				from PERSONNEL,system_config 
				where personnel.corpid='{0}' 
					and personnel.code='{1}' 
					and (personnel.type='用户' or personnel.type='') 
					and system_config.code='MS'
					and ifnull(personnel.state,'')<>'禁用'", SqlText(as_corpid), SqlText(as_code));
                ds = zg.GetSQLJSon(ls_sql, @"Json") as List<xdic>;
                if (ds.Count > 0)
                {
                    UserInfo = ds[0];
                    ls_userpwd = UserInfo["password"] as string;
                    if (ls_userpwd != as_pwd)
                    {
                        as_errmsg = "登录口令不正确!";
                        return false;
                    }
                    ls_nature = UserInfo["nature"] as string;
                    // A user whose nature lacks the operator role is refused only when
                    // window_config's Oper_Nature for w_operator_main is YES.
                    if (!ls_nature.Contains("操作员"))
                    {
                        ls_sql = string.Format(@"select message from window_config where `window`='{0}' and code='Oper_Nature'", "w_operator_main");
                        ls_nature = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                        if (ls_nature.Equals("YES"))
                        {
                            as_errmsg = "无操作员角色,无法登录！";
                            return false;
                        }
                    }
                    // For maxmis, a moreitem of more than 2 characters acts as an organ list, and
                    // it must contain the current branch_id for login to go on.
                    if (NoName.ModuleFileName.ToLower() == @"maxmis" && UserInfo.GetString("moreitem").Length>2
                        && UserInfo.GetString("moreitem").IndexOf(UserInfo.GetString("branch_id")) < 0)
                    {
                        as_errmsg = "当前操作员没有登录当前门店权限";
                        return false;
                    }
                }
                else
                {
                    as_errmsg = "无效的用户名密码,请检查!";
                    return false;
                }
                UserInfo["UserType"] = "普通用户";


                //获取模块拥有的权限
                ls_sql = string.Format(@"select subapp_id from operator_pur where appname='{0}' and operator='{1}' and type='功能' and state='禁用'
					and subapp_id in (select code from code_sys where class='02' and code<>'PUB') ",
                     NoName.ModuleFileName, SqlText(as_code));
                // Funct becomes a comma-separated list of this module's disabled function IDs,
                // limited to class 02 codes other than PUB.
                ls_str = zg.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",");
                UserInfo["Funct"] = ls_str;

                ls_sql = @"select code,status,message from system_config where code='DataSplit'";
                List<xdic> gdr = zg.GetSQLJSon(ls_sql) as List<xdic>;
                if (gdr.Count > 0)
                {
                    ls_str = "," + ForestJson.GetItem(gdr[0], "message") + ",";
                    // DataSplit is on when the configured list contains the user's code or is
                    // exactly "%". A message of "A01,B02" is wrapped as ",A01,B02," so user A01
                    // matches but A0 does not. DataColumn then lists the column names covered,
                    // with one list for elvatix and another for every other module.
                    if (ls_str.IndexOf("," + as_code + ",") >= 0 || ls_str == ",%,")
                    {
                        UserInfo["DataSplit"] = "YES";
                        if (NoName.ModuleFileName.ToLower() == @"elvatix")
                        {
                            UserInfo["DataColumn"] = @",money,money_pre,en_money,sum_sell,sum_pre,";
                            UserInfo["DataColumn"] += @",su_money,money_pre,money_lq,money_zsfl,use_amou,flxf_all,clxf_all,zsflxf_all,card_money,card_lq,card_zsfl,hkhr_all,hkhc_all,sum_qc,cur_money,cur_pre,cur_lq,cur_zsfl,cur_use,sum_qm,hkhr_bq,hkhc_bq,flxf_bq,clxf_bq,zsflxf_bq,";
                            UserInfo["DataColumn"] += @",累计充值,累计返利,累计存零,累计总消费,累计,储值消费,累计,返利消费,累计,存零消费,可用余额,可用返利,可用零钱,本期期初,本期充值,本期返利,本期存零,本期总消费,本期,期未余额,本期,储值消费,本期,返利消费,本期,存零消费,赠送金额,消费金额,充值金额,发卡金额,续款金额,奖励金额,返利金额,返利,";
                            UserInfo["DataColumn"] += @",现金,信用卡,提货卡,微支付,支付宝,银联云闪付,翼支付,代金券,抵用券,微卡券,电子券,校园卡,团购,网上商城,赊销,支票,积分,收银存零,扫码支付,其它,收银金额,退货金额,会员充值,扫码付款,费用收入,费用支出,合计,银联云闪付,赊销,";
                        }
                        else
                        {
                            UserInfo["DataColumn"] = "amount,sum_cost,sum_price,sum_sell,ws_cost,ws_price,sum_price_zj,sum_price_tj,sum_acc,sum_act,sum_ml,comer,sum_day,";
                            UserInfo["DataColumn"] += "sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_other,sum_all,sum_reced,sum_ck,sum_dk,sum_cdk,";
                            UserInfo["DataColumn"] += "sum_check,sum_credit,sum_weixin,sum_loancard,sum_iccard,sum_ticket,sum_ticket_act,sum_rebate,sum_rebate_act,sum_total,sum_hxt,";
                            UserInfo["DataColumn"] += "cast_act,check_act,credit_act,hxt_act,weixin_act,loancard_act,iccard_act,tick_act,rebate_act,sum_act,sum_smzf,sum_ysf,sum_sx,";
                            UserInfo["DataColumn"] += "sum_paid,sum_unpay,";
                            UserInfo["DataColumn"] += "现金,信用卡,提货卡,微支付,支付宝,银联云闪付,翼支付,代金券,抵用券,微卡券,电子券,校园卡,团购,网上商城,赊销,支票,积分,收银存零,扫码支付,其它,收银金额,退货金额,会员充值,扫码付款,费用收入,费用支出,合计,银联云闪付,赊销,";
                            UserInfo["DataColumn"] += "sum_acc,sum_act,sum_ck,sum_dk,sum_cdk,";
                            UserInfo["DataColumn"] += "sum_total,sum_act,sum_fkxj,fkxj_act,sum_cash,cash_act,sum_xyk,xyk_act,sum_zfb,zfb_act,sum_wx,wx_act,sum_yzf,yzf_act,sum_thk,thk_act,sum_jf,jf_act,sum_djq,djq_act,sum_other,other_act,sum_fkxj,fkxj_act,";
                            UserInfo["DataColumn"] += "来客数,comer,sell_trans,recnum,";
                            UserInfo["DataColumn"] += "sum_qc1,sum_qc2,sum_gj1,sum_gj2,sum_dr1,sum_dr2,sum_by1,sum_by2,sum_ccp1,sum_ccp2,sum_hhrk1,sum_hhrk2,sum_ckdg1,sum_kcdg2,sum_py1,sum_py2,sum_ccdz1,sum_cbdz2,sum_yfzr1,sum_yfzr2,sum_pfth1,sum_pfth2,sum_cbcy1,sum_cbcy2,sum_xs1,sum_xs2,sum_th1,sum_th2,sum_dc1,sum_dc2,sum_bs1,sum_bs2,sum_jghy1,sum_jghy2,sum_hhck1,sum_hhck2,sum_kcdd1,sum_kcdd2,sum_pk1,sum_pk2,sum_qm1,sum_qm2,sum_zyxs,sum_zycb,sum_zyzk,sum_zyzkq,sum_lyxs,sum_lycb,sum_lyzk,sum_lyzkq,sum_zlxs,sum_zlcb,sum_zlzk,sum_zlzkq,style,sum_zprk1,sum_zprk2,sum_zpck1,sum_zpck2,sum_jfdh1,sum_jfdh2,stock_cost,sum_js,sum_cbzr1,sum_cbzr2,sum_cbzc1,sum_cbzc2,sum_pfps1,sum_pfps2,";
                        }

                        if (NoName.ModuleFileName.ToLower() == @"elvatix")
                        {
                            ls_sql = @"select message from window_config where code='vipDataSplit'";
                            string qxvip = zg.GetSQLString(ls_sql);
                            ls_sql = @"select message from window_config where code='oprDataSplit'";
                            string vqopr = zg.GetSQLString(ls_sql);

                            // For elvatix, the operator named in oprDataSplit gets the
                            // vipDataSplit message as DataBL, and everyone else gets the DataSplit
                            // row's status.
                            if (UserInfo["code"].ToString() == vqopr)
                                UserInfo["DataBL"] = qxvip;
                            else UserInfo["DataBL"] = gdr[0]["status"];

                        }
                        else
                        {
                            UserInfo["DataBL"] = gdr[0]["status"];
                        }



                    }
                }
            }
            // For maxmis, this part runs for super users too. A user listed in OperatorTo is moved
            // to the ServerFrom server when it has the form host:port and is not the local
            // loopback; its title becomes the corp ID and "db" plus title becomes the database.
            if (NoName.ModuleFileName.ToLower() == @"maxmis")
            {
                ls_sql = @"select * from window_config where appname='datamove' and `window`='w_datamove' and code in ('ServerFrom','OperatorTo')";
                var ldsRows = zg.GetSQLJSon(ls_sql) as List<xdic>;
                var lRows = ldsRows?.FindAll(row => row.GetString("code")=="OperatorTo" && (@"," + row.GetString("message") + @",").IndexOf(@"," + as_code + @",") >= 0);
                if (lRows != null && lRows.Count > 0)
                {
                    g.xdic result = ldsRows?.FirstOrDefault(row => row.GetString("code").ToLower() == @"serverfrom");
                    ls_server = result?.GetString("message");
                    if (!string.IsNullOrEmpty(ls_server) && ls_server.IndexOf(@":") > 0 && ls_server.IndexOf(@"127.0.0.1")<0)
                    {
                        zg.Close();
                        zg.Database = @"db" + result?.GetString("title");
                        zg.CorpID = result?.GetString("title");
                        zg.Connect(ls_server);
                    }
                }
            }

            ls_sql = "select 'aaaaaaa' from sell_waste_day where selldate<date_add(now(),interval -4 day) and type in ('单品销售','退货','更正') \r\n"
                    + "\t\t\t\t\tand depart in (select sys_depart.code from sys_depart,system_config where system_config.code='MS' and sys_depart.organ_code=system_config.message) limit 1";
            // These reminders run only for maxmis on computers not named in DevelopmentComputer.
            // Any single-item sale, return or correction older than 4 days in the MS organ's
            // departments triggers the bookkeeping warning.
            if (NoName.ModuleFileName.ToLower() == @"maxmis" && base_function.DevelopmentComputer.ToLower().IndexOf(base_function.GetLocalComputerName().ToLower()) < 0)
            {//开发机验证
                ls_result_check:
                ;
                string ls_result=zg.GetSQLResult(ls_sql);
            if (ls_result.Length > 3)
                {
                    System.MsgBox.Show("系统已超过3天未登帐,请及时处理!");
                }
                ls_sql = @"select 1 from system_config where code='SYS_BACKUP' and status=0";
                ls_result = zg.GetString(ls_sql);
                // The backup check is skipped when a SYS_BACKUP row with status 0 exists, or when
                // the corp ID starts with 4 or 3. No backup in the last 11 days gives three
                // warnings in a row; otherwise, no backup in the last 4 days gives one.
                if (ls_result != @"1" && !is_Corpid.StartsWith(@"4") && !is_Corpid.StartsWith(@"3"))
                {
                    ls_sql = @"select 1 from unpointx.sys_backup where busdate>=date_add(now(),interval -11 day) and appname<>'tiger'";
                    ls_result = zg.GetString(ls_sql);
                    if (ls_result == string.Empty || base_function.IsDateTime(ls_server) && DateTime.Parse(ls_server) < DateTime.Today)
                    {
                        System.MsgBox.Show("系统已经超过10天未备份!\r\n注意:不做好备份,数据丢失无法恢复,请联系技术支持!");
                        System.MsgBox.Show("第二次提醒:系统已经超过10天未备份!\r\n注意:不做好备份,数据丢失无法恢复,请联系技术支持!");
                        System.MsgBox.Show("第三次提醒:系统已经超过10天未备份!\r\n注意:不做好备份,数据丢失无法恢复,请联系技术支持!");
                    }
                    else
                    {
                        ls_sql = @"select 1 from unpointx.sys_backup where busdate>=date_add(now(),interval -4 day) and appname<>'tiger'";
                        ls_result = zg.GetString(ls_sql);
                        if (ls_result == string.Empty)
                        {
                            System.MsgBox.Show("系统已经超过3天未备份,请联系技术支持!");
                        }
                    }
                }
            }

            //查询门店是否启用操作员管制(选择本店操作员姓名开放本客户端权限)。
            //进入本门店系统可以使用上级门店创建的操作员账套。
            ls_sql = @"select message from system_config where code='MS'";
            ls_branch = zg.GetString(ls_sql);
            ls_sql = string.Format(@"select 'YES' from sys_organ where code='{0}' and ifnull(centerid,'')<>'' and exists(select 1 from system_config where code='Operator_Ctrl' and message='YES')", ls_branch);
            // The result is YES only when the MS organ has a centerid and Operator_Ctrl is YES.
            ls_branch = zg.GetString(ls_sql);
            
            {
                // Under operator control, except in elvatix, the user's maxmis rows in
                // operator_pur are replaced by those from operator_pur_fd. The delete removes
                // every non-shortcut row, and every shortcut not listed as normal in
                // operator_pur_fd, before the copy.
                if (ls_branch.ToUpper()=="YES" && NoName.ModuleFileName.ToLower()!="elvatix")
                {
                    ls_sql = string.Format(@"delete from operator_pur where operator='{0}' and appname='maxmis' and (case when type='快捷方式' then (subapp_id not in(select subapp_id
							from operator_pur_fd where operator='{0}' and appname='maxmis' and state='正常')) else 1=1 end);
					replace into operator_pur(appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state,moditime)
							select appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state,moditime from operator_pur_fd where operator='{0}' and appname='maxmis';"
                                    , SqlText(as_code));
                    zg.ExecuteSQLTransaction(ls_sql);
                }
            }

            {
                ls_sql = @"update commodity inner join comm_barcode on comm_barcode.code=commodity.code
						set commodity.main_barcode=comm_barcode.barcode
							where commodity.main_barcode is null or commodity.main_barcode='';
					  update commodity set commodity.main_barcode=''
							where commodity.main_barcode is not null and commodity.main_barcode<>'' 
							and not exists(select 1 from comm_barcode where comm_barcode.code=commodity.code) and not exists(select 1 from sh_tld where sh_tld.code=commodity.code);
					  update commodity inner join sh_tld on sh_tld.code=commodity.code
						set commodity.main_barcode=sh_tld.plu
							where commodity.main_barcode is null or commodity.main_barcode='' or commodity.main_barcode<>cast(sh_tld.plu as char);
						";
            }
            return true;
        }
        /// <summary>
        /// Warms up printing on a separate thread. It starts the Windows print spooler if it is
        /// stopped, ignoring a failure such as missing rights. It then builds a PrintingSystem with
        /// a one-cell spreadsheet link and a DocumentViewer in a minimized form, holds it for 20
        /// seconds and closes it. The spreadsheet control stays in spc. The thread marks itself
        /// background only on reaching the second step.
        /// </summary>
        private static void PreDevexpress()
        {
            Thread th = new Thread(delegate () {
                //初始化打印服务，增加打印速度
                try
                {
                    ServiceController sc = new ServiceController("spooler");
                    if (sc != null)
                    {
                        //获取服务状态
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            //启动
                            sc.Start();
                        }
                    }
                }
                catch { }
                try
                {
                    Thread.CurrentThread.IsBackground = true;
                    DevExpress.XtraPrinting.PrintingSystem ps = new DevExpress.XtraPrinting.PrintingSystem();
                    DevExpress.XtraPrinting.PrintableComponentLink link = new DevExpress.XtraPrinting.PrintableComponentLink();
                    ps.Links.Add(link);
                    spc = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
                    spc.Document.Worksheets[0].Cells[0, 0].Value = " ";
                    link.Component = spc;
                    DevExpress.XtraPrinting.Preview.DocumentViewer docViewer = new DevExpress.XtraPrinting.Preview.DocumentViewer();
                    docViewer.PrintingSystem = ps;
                    Form frm = new Form();
                    frm.ShowInTaskbar = false;
                    frm.WindowState = FormWindowState.Minimized;
                    frm.Controls.Add(docViewer);
                    frm.Update();
                    Thread.Sleep(20000);
                    frm.Close();
                }
                catch { }
            });
            th.Start();
        }
        /// <summary>
        /// Creates the per-corp data folder under temp, for example temp\123456_d_dddw_data for
        /// corp ID 123456, when it doesn't exist yet.
        /// </summary>
        public static void SetAppliationPath()
        {
            List<string> foldlist = new List<string>();

            foldlist.Add(NoName.ApplicationPath + @"\temp\" + is_Corpid + @"_d_dddw_data");
            foreach (var folder in foldlist)
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
        }
        /// <summary>
        /// Points other local clients at fixed server names, going through a fixed list of paths
        /// and skipping missing files. Beside Tiger.exe, prinelix.ini is written only when it
        /// doesn't exist. maxmis.ini, elvatix.ini and maxsync.ini each get one Server entry.
        /// puma.ini is left alone when its CardServerInfo server already matches. Otherwise the
        /// Puma service is stopped and its processes killed, the value is set after a 1-second
        /// pause, and the service is started again at the end.
        /// </summary>
        internal static void vs()
        {
            string ls_ServerIp = string.Empty;
            List<string> klist = new List<string>();
            klist.Add(@"D:\Jalmevik\Maxmis\Maxmis.ini");
            klist.Add(@"D:\Jalmevik\Elvatix\Elvatix.ini");
            klist.Add(@"D:\Jalmevik\Puma\Puma.ini");
            klist.Add(@"D:\Jalmevik\Tiger\Tiger.exe");
            klist.Add(@"D:\Jalmevik\Maxsync\Maxsync.ini");

            klist.Add(Jalmevik.NoName.ApplicationPath + @"\..\Elvatix\Elvatix.ini");
            klist.Add(Jalmevik.NoName.ApplicationPath + @"\..\Maxsync\Maxsync.ini");

            System.ServiceProcess.ServiceController service1 = null;
            foreach (string item in klist)
            {
                if (!File.Exists(item))
                    continue;
                string ls_file = new System.IO.FileInfo(item).Name.ToLower();
                OptionCarry Options = null;
                if (ls_file == "tiger.exe")
                {
                    string ls_ini = item.Replace("Tiger.exe", "prinelix.ini");
                    if (File.Exists(ls_ini))
                        continue;
                    Options = new OptionCarry(ls_ini);
                    Options.SetString("Main", "Server", "cardserver.example");
                    Options.SetString("RemoteCardServer", "Server", "cardserver.example");
                    Options.Save();
                    continue;
                }
                Options = new OptionCarry(item);
                switch (ls_file)
                {
                    case "maxmis.ini":
                        //服务器
                        Options.SetString("0000", "Server", "misserver.example");
                        break;
                    case "elvatix.ini":
                        Options.SetString("Main", "Server", "cardserver.example");
                        break;
                    case "puma.ini":
                        ls_ServerIp = Options.GetString("CardServerInfo", "Server");
                        if (ls_ServerIp== "cardserver.example")
                            continue;
                        break;
                    case "maxsync.ini":
                        Options.SetString("Remote", "Server", "misserver.example");
                        break;
                    default:
                        break;
                }
                if (ls_file == "puma.ini")
                {
                    try
                    {
                        service1 = new System.ServiceProcess.ServiceController("Puma");
                        service1?.Stop();
                    }
                    catch { }
                    try
                    {
                        System.Diagnostics.Process.Start("cmd.exe", "/c \"taskkill /f /im puma.exe & taskkill /f /im puma.exe\"");
                    }
                    catch { }
                    Thread.Sleep(1000);
                    Options.SetString("CardServerInfo", "Server", "cardserver.example");
                }

                Options.Save();
            }
            try
            {
                service1?.Start();
            }
            catch { }
        }
    }
}
