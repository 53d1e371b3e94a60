/*
 * Shows the portal help page for the calling window in an embedded browser. The URL is built from
 * the module file name and the WindowName and FormTitle values in Tag. OpenWordFile takes JSON
 * with fname and md5, then caches, checks and downloads the matching .doc the same way the report
 * help window does. It opens a temp copy in w_basic_word and returns the file name, or an empty
 * string when it gives up.
 */
using System;
using System.Windows.Forms;
using g;


using System.IO;
using System.Threading;

namespace Jalmevik.Forest.Tiger
{
    class w_sys_help : w_surface
    {
        public w_sys_help()
        {
            this.is_MenuItems = "m_print,m_close";
        }
        protected override void OnLoad(EventArgs e)
        {
            // The menu list is set again before base.OnLoad, which presumably builds the menu from
            // it.
            this.is_MenuItems = "m_print,m_close";

            base.OnLoad(e);
            string ls_url = string.Empty;
            g.xdic dic = this.Tag as g.xdic;
            ls_url = string.Format(ServerInfo.PortalHost + @"/go/help?Appname={0}&WindowName={1}&FormTitle={2}", NoName.ModuleFileName,
                ForestJson.GetItem(dic, "WindowName"), ForestJson.GetItem(dic, "FormTitle"));
            this.Browser.OpenUrl(ls_url);
            ue_showMenu();
        }
        public string OpenWordFile(string as_data)
        {
            string md5 = string.Empty;
            string ls_file = string.Empty;
            string ls_id = string.Empty;
            string ls_localfile = string.Empty;
            string ls_path = Jalmevik.NoName.ApplicationPath + @"\HelpFiles\";
            string ls_tempfile = string.Empty;
            g.xdic dic = g.xjson.to_object(as_data) as xdic;
            // ".doc" is appended, so an fname of "intro" is cached as HelpFiles\intro.doc.
            ls_file = ForestJson.GetItem(dic, "fname") + ".doc";
            md5 = ForestJson.GetItem(dic, "md5");
            if (!Directory.Exists(ls_path))
                Directory.CreateDirectory(ls_path);
            ls_localfile = ls_path + ls_file;
            if (!IsInsideFolder(ls_path, ls_localfile))
                return string.Empty;
            if (File.Exists(ls_localfile))
                ls_id = g.xapi.md5_file(ls_localfile);
            //将本地文件存放在temp文件夹中,避免出现文件被删除的情况
            ls_tempfile = NoName.ApplicationPath + @"\temp\" + System.DateTime.Now.Ticks.ToString() + ".doc";
            if (File.Exists(ls_localfile))
                File.Copy(ls_localfile, ls_tempfile, true);
            // A stale cached copy is opened at once while the refresh runs in the background; only
            // a missing file makes this wait, and it returns an empty string if the download
            // didn't produce the file.
            if (!File.Exists(ls_localfile) || md5 != ls_id)
            {
                Thread thrdx = new Thread(new ThreadStart(() =>
                {
                    HttpConnection http = new HttpConnection();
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
                        return string.Empty;
                    File.Copy(ls_localfile, ls_tempfile, true);
                }
            }

            w_basic_word w = new w_basic_word();
            w.Tag = ls_tempfile;
            w.WindowState = FormWindowState.Maximized;
            w.Show();
            return ls_file;
        }

        /// <summary>
        /// Uses the same containment rule as the report help window: a path outside HelpFiles, or
        /// one that can't be resolved, yields false.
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
    }
}
