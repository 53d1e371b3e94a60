/*
 * Hosts the application's forms as tabs in a docked BrowserContainer inside a main frame. On load
 * it picks a start module name from the system config, or failing that from the module file name.
 * It then creates that type by name from the executing assembly and acts on what it gets: an
 * IBasicModule is started, a wpfc_w_sheet becomes the borderless main-menu tab, and any other form
 * is shown modally. OpenChildWindow does the same creation and dispatch for later windows, but
 * first reuses an open tab of the same type unless multiple copies are asked for.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using Jalmevik.ChromeTab;

namespace Jalmevik.Forest.Tiger
{
    internal class w_main_chrome : w_system_main
    {
        /// <summary>
        /// Stays null until LoadComponent runs, and both OnLoad and OpenChildWindow dereference it.
        /// </summary>
        public BrowserContainer browserContainer1;

        public w_main_chrome()
        {
            this.Text = "[欢迎使用管理系统]";
        }

        protected override void LoadComponent()
        {
            this.browserContainer1 = new Jalmevik.ChromeTab.BrowserContainer();
            browserContainer1.BackColor = System.Drawing.Color.White;
            browserContainer1.Location = new System.Drawing.Point(0, 50);
            browserContainer1.Name = "browserContainer1";
            browserContainer1.Size = new System.Drawing.Size(986, 550);
            browserContainer1.TabIndex = 0;
            browserContainer1.SendToBack();
            browserContainer1.Dock = DockStyle.Fill;

            this.Controls.Add(browserContainer1);

            base.LoadComponent();

            // Bringing the container to the front after base.LoadComponent makes WinForms dock it
            // last, so Fill takes only the area left over by any other docked controls.
            browserContainer1.BringToFront();
        }

        protected override void OnLoad(EventArgs e)
        {
            string ls_options_key = string.Empty;
            string ls_module = string.Empty;
            System.Runtime.Remoting.ObjectHandle ohwin = null;

            base.OnLoad(e);
            // Replace strips ".exe" from the name, so a module file "maxmis.exe" gives the key
            // "maxmisMain".
            ls_options_key = NoName.ModuleFileName.Replace(".exe", "") + "Main";

            ls_module = Program.GetSystemConfig(ls_options_key, "message", "");

            // An empty config value falls back to a name chosen from the module file name, and
            // only the maxmis case reads Options, which defaults to w_http_app.
            if (ls_module == string.Empty)
            {
                switch (NoName.ModuleFileName.ToLower())
                {
                    case "maxmis":
                        ls_module = Program.Options.GetString("Main", "MainWindow", "w_http_app");
                        break;
                    case "mislite":
                        ls_module = "w_simple_app";
                        break;
                    default:
                        ls_module = "w_sys_app";
                        break;
                }
            }

            try
            {
                // A null assembly name makes Activator search the executing assembly, so ls_module
                // must name a type in this namespace there. Only TypeLoadException is caught;
                // other creation failures leave OnLoad as exceptions.
                ohwin = Activator.CreateInstance(null, @"Jalmevik.Forest.Tiger." + ls_module);
            }
            catch (TypeLoadException)
            {
                MsgBox.ShowWarning("请稍待，此功能(" + ls_module + ")正在开发中。。。");
                return;
            }
            object child = ohwin.Unwrap();

            // IBasicModule is tested first, so a sheet that also implements it is started rather
            // than tabbed. A non-sheet form runs modally and blocks OnLoad until it closes.
            if (child is IBasicModule)
            {
                (child as IBasicModule).Start();
            }
            else if (!(child is wpfc_w_sheet))
            {
                (child as Form).ShowDialog();
            }
            else
            {
                wm = (wpfc_w_sheet)child;
                wm.MdiParent = this;
                wm.Text = "主菜单";

                wm.ControlBox = false;
                wm.FormBorderStyle = FormBorderStyle.None;

                this.iWidth = this.ClientSize.Width;
                this.iHeight = this.ClientSize.Height;

                wm.Width = ClientSize.Width - 4;
                // The height leaves out the tool strip with the tabs under it, the status strip and a small
                // margin so the menu sheet fits the client area.
                wm.Height = ClientSize.Height - browserContainer1.Bottom - statusStrip.Height - 6;
                wm.Location = new Point(0, 0);
                wm.zg = Program.zg;
                wm.OrganCode = Program.OrganInfo["code"] as String;

                browserContainer1.AddTab("主菜单", wm);

            }
        }

        public override bool OpenChildWindow(string WindowName, string ws
           , string FormTitle, string as_where = "", object as_tag = null, bool ab_multiple = false, Form iw_parent = null)
        {
            // Unless ab_multiple is set, an open tab whose form type name equals WindowName is
            // selected and no new window is created.
            if (!ab_multiple)
            {
                foreach (Form val in browserContainer1.TabForms)
                {
                    if (val.GetType().Name == WindowName)
                    {
                        // A w_basic_crepo opened with a g.xdic tag reuses a tab only when both
                        // tags have the same "module" string. On a mismatch the scan goes on, so
                        // several report tabs of that type can be open at once.
                        if (as_tag is g.xdic && WindowName == "w_basic_crepo" && val.GetType().Name == "w_basic_crepo")
                        {
                            if (val.Tag is g.xdic && (as_tag as g.xdic).GetString("module") == (val.Tag as g.xdic).GetString("module"))
                            {
                                browserContainer1.SelectTab(val);

                                return true;
                            }
                        }
                        else
                        {
                            browserContainer1.SelectTab(val);

                            return true;
                        }

                    }
                }
            }

            System.Runtime.Remoting.ObjectHandle ohini;
            try
            {
                ohini = Activator.CreateInstance(null, @"Jalmevik.Forest.Tiger." + WindowName);
            }
            catch (TypeLoadException)
            {
                MsgBox.ShowWarning("请稍待，此功能(" + WindowName + ")正在开发中。。。");
                return false;
            }
            object child = ohini.Unwrap();

            if (child is IBasicModule)
            {
                (child as IBasicModule).Start();

                return true;
            }
            else if (!(child is wpfc_w_sheet))
            {
                // Non-sheet forms get SYS.corpid as Tag and run modally, and the method returns
                // true only when they close with DialogResult.OK.
                Form f = child as Form;
                f.Tag = SYS.corpid;

                return (f.ShowDialog() == DialogResult.OK);
            }
            else
            {
                wpfc_w_sheet child2;
                child2 = (wpfc_w_sheet)child;
                child2.MdiParent = iw_parent == null ? this.MdiParent : iw_parent;
                // With no tag given, the window name is stored. For w_basic_crepo, a g.xdic tag
                // stored here is what the reuse check above compares.
                child2.Tag = as_tag == null ? WindowName : as_tag;
                child2.Text = FormTitle + (base_function.GetLocalComputerName() == "devstation" ? "[" + WindowName + "]" : string.Empty);

                // This is a case-insensitive substring test, so a machine named "PC1" also matches
                // a DevelopmentComputer value that holds "PC12".
                if (base_function.DevelopmentComputer.ToLower().IndexOf(base_function.GetLocalComputerName().ToLower()) >= 0)
                    child2.Text = FormTitle + "[" + WindowName + "]";

                if (FormTitle != string.Empty)
                    child2.FormTitle = FormTitle;

                // A null or empty as_where sets neither field. A value starting with APP_0100 sets
                // as_options in place of is_sql_where.
                if (!string.IsNullOrEmpty(as_where))
                {
                    if (as_where.StartsWith("APP_0100"))
                        child2.as_options = "加载数据";
                    else
                        child2.is_sql_where = as_where;
                }
                child2.StartPosition = FormStartPosition.Manual; // placed here, not cascaded by the frame
                // Only a sheet in normal state is centred. For example, a client area of 1000x700
                // and a sheet of 600x400 give the location (200, 150).
                if (child2.WindowState == FormWindowState.Normal)
                    child2.Location = new Point((this.ClientSize.Width - child2.Width) / 2, (this.ClientSize.Height - child2.Height) / 2);



                child2.TopMost = true;
                child2.BringToFront();

                browserContainer1.AddTab("新窗口", child2);
                // A sheet that has set no size of its own by now fills the area under the tabs, as the menu sheet does.
                if (!child2.IsDisposed && child2.Size == DefaultSize)
                    child2.Bounds = new Rectangle(0, 0, ClientSize.Width - 4, ClientSize.Height - browserContainer1.Bottom - statusStrip.Height - 6);


                return true;
            }
        }
    }
}
