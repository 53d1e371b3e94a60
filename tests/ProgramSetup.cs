// Helpers the test classes share: Program set up as before the expiry check and signed in, menu windows and bills opened, cells typed, dialogs answered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;

namespace Tests
{
    public static class ProgramSetup
    {
        /// <summary>A connection to the database of store 0001.</summary>
        public static SQLDbConnection Db()
        {
            SQLDbConnection db = new SQLDbConnection { ConnectionType = "ODBC", ServerName = "127.0.0.1", ServerPort = "3306", Logid = "maxmis", LogPass = "maxmis" }; // its kind, as Program.ReadConfig sets it from the settings
            db.Open(string.Empty, "0001", string.Empty);
            return db;
        }

        /// <summary>The start command's settings (scripts/settings/maxmis.ini, beside maxmis.exe here too) as Program reads them: they point the client at the stand-ins.</summary>
        public static OptionCarry StartSettings() => Program.Options = new OptionCarry(NoName.ApplicationPath + "\\maxmis.ini");

        /// <summary>What Program sets up before the expiry check: its settings, connection, store, OrganInfo.</summary>
        public static void Connect()
        {
            Environment.SetEnvironmentVariable("MAXMIS_NOUI", "1");
            NoName.ModuleFileName = "maxmis";
            StartSettings();
            Program.zg = Db();
            Program.SYS.hc = Program.zg.Clone() as Jalmevik.Forest.IForestConnection; // as Program.ApplicationStart does: the store and department lists of SYS are read through it
            Program.is_Corpid = Program.zg.CorpID;
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            Program.OrganInfo = (Program.zg.GetSQLJSon("select * from sys_organ where code='0001'") as List<xdic>)[0];
            Program.SetAppliationPath(); // the program's folders (temp ...), as Program makes them after sign-in
        }

        /// <summary>Connect, and the super user signed in.</summary>
        public static void SignIn()
        {
            Connect();
            Program.appconfig = Program.appconfig ?? new xdic();
            LogIn("admin", "8888");
            Program.SYS.corpid = "100001";
        }

        public static void LogIn(string as_user, string as_pwd)
        {
            string ls_err = string.Empty;
            Assert.True(Program.MaxLogin("100001", as_user, as_pwd, ref ls_err), ls_err);
        }

        /// <summary>The window of a menu row, made by its class name as the main frame does, and shown.</summary>
        public static T Open<T>(string as_module) where T : Form
        {
            string ls_window = Program.zg.GetString("select Application from sys_module where MODULE='" + as_module + "'");
            T w = (T)Activator.CreateInstance(typeof(Program).Assembly.GetType("Jalmevik.Forest.Tiger." + ls_window));
            w.Show();
            return w;
        }

        /// <summary>The main frame shown with its menu sheet, and fn run on it.</summary>
        internal static void InFrame(Action<w_main_chrome> fn)
        {
            w_main_chrome frame = new w_main_chrome();
            WithOptions("[Main]\r\nMainWindow=w_sys_app\r\n", () => frame.Show());
            try { fn(frame); }
            finally { frame.Dispose(); }
        }

        /// <summary>The sheet of window T, opened in the frame by the menu sheet as its rows do, and the frame's toolbar.</summary>
        internal static T Sheet<T>(w_main_chrome frame, string as_name, out ToolStripItemCollection bar) where T : Form
        {
            Assert.True(frame.browserContainer1.TabForms.OfType<w_sys_app>().Single().OpenChildWindow(typeof(T).Name, "M", as_name));
            bar = frame.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items;
            return frame.browserContainer1.TabForms.OfType<T>().Single();
        }

        /// <summary>The bill put in by as_sql, opened in the window of its menu row.</summary>
        public static T Open<T>(string as_module, string as_id, string as_sql, string as_item = "id") where T : w_basic_bill
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(as_sql), Program.zg.ErrorMessage);
            T w = Open<T>(as_module);
            Assert.True(w.ue_query(new xdic(as_item, as_id), null, true));
            Assert.Equal(as_id, w.is_billid);
            return w;
        }

        /// <summary>The verified bill as_id, opened again in the window of its menu row.</summary>
        public static T Reopened<T>(string as_module, string as_id) where T : w_basic_bill
        {
            T w = Open<T>(as_module);
            Assert.True(w.ue_query(new xdic("id", as_id), null, true));
            Assert.True(w.ib_verify);
            return w;
        }

        public static void Type(n_dwobject dw, int row, string column, string text)
        {
            dw.ScrollToRow(row);
            dw.SetColumn(column);
            dw.SetText(text);
        }

        /// <summary>A click on a cell of a shown grid: the cell becomes the grid's current one, and the window's ItemFocusChanged runs.</summary>
        public static void ClickCell(n_dwobject dw, int row, string column)
        {
            DataGridView grid = dw.Controls.OfType<DataGridView>().Single();
            grid.CurrentCell = grid.Rows[row - 1].Cells[column];
        }

        /// <summary>A click on a cell of a shown grid that takes the focus as a user's click does (删除 acts on the grid focused last).</summary>
        public static void ClickInto(n_dwobject dw, int row, string column)
        {
            ClickCell(dw, row, column);
            (dw.TopLevelControl as Form)?.Activate();
            dw.Controls.OfType<DataGridView>().Single().Focus();
            Application.DoEvents();
            Assert.Same(dw, ((w_basic_window)dw.FindForm()).GotFocusControl);
        }

        /// <summary>Enter pressed in the current cell of a shown grid, as the message loop hands a key to the focused control (the cell's open edit, else the grid); as_text is first typed into the cell's edit.</summary>
        public static void PressEnter(n_dwobject dw, string as_text = null)
        {
            DataGridView grid = dw.Controls.OfType<DataGridView>().Single();
            if (as_text != null && grid.BeginEdit(true)) grid.EditingControl.Text = as_text;
            Control c = grid.IsCurrentCellInEditMode ? grid.EditingControl : grid;
            Message m = Message.Create(c.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero); // WM_KEYDOWN
            if (c.PreProcessControlMessage(ref m) != PreProcessControlState.MessageProcessed) c.WindowTarget.OnMessage(ref m);
        }

        /// <summary>The column that a shown grid heads with as_title, as a user finds it.</summary>
        public static string Titled(n_dwobject dw, string as_title) => dw.Controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Single(c => c.Visible && c.HeaderText == as_title).Name;

        /// <summary>A right-click on the grid and a click on its item of that text, as a user picks it.</summary>
        public static void RightClick(n_dwobject dw, string as_item) => dw.RightMenuStrip().Items.Cast<ToolStripItem>().First(i => i.Text == as_item).PerformClick();

        /// <summary>The report mode of that caption chosen among the radio buttons of the sheet's option panel.</summary>
        public static void Choose(w_basic_window w, string as_text) => w.panel1.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<RadioButton>()).First(b => b.Text == as_text).Checked = true;

        /// <summary>The next line as a user adds it: Enter on the last column (EnterLastColumn) of the grid's last line.</summary>
        public static void NextLine(n_dwobject dw)
        {
            dw.ScrollToRow(dw.RowCount);
            dw.SetColumn(dw.EnterLastColumn);
            PressEnter(dw);
        }

        /// <summary>Runs an action while the shown forms of type D are handled by answer (which sets the DialogResult of the dialog it looks for).</summary>
        public static void WithDialog<D>(Action<D> answer, Action action) where D : Form
        {
            EventHandler handle = (s, e) =>
            {
                foreach (D dialog in Application.OpenForms.OfType<D>().Where(f => f.Visible).ToList()) answer(dialog);
            };
            Application.Idle += handle;
            try { action(); }
            finally { Application.Idle -= handle; }
        }

        /// <summary>Closes a sheet whose new bill is not to be kept, answering 否 to its 询问 whether to save it.</summary>
        public static void CloseUnsaved(Form w) => WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.No; }, w.Close);

        /// <summary>Runs an action with Program.Options read from an ini of the text as_ini, and puts the former options back.</summary>
        public static void WithOptions(string as_ini, Action action)
        {
            string ls_ini = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(ls_ini, as_ini);
            OptionCarry lo_options = Program.Options;
            Program.Options = new OptionCarry(ls_ini);
            try { action(); }
            finally { Program.Options = lo_options; }
        }

        public static string Get(string as_sql) => Program.zg.GetString(as_sql);

        /// <summary>A click on the window's own button of that text (also in a sheet whose frame isn't shown).</summary>
        public static void Press(Control w, string as_text)
        {
            Func<Control, IEnumerable<Control>> all = null;
            all = c => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
            Button b = all(w).OfType<Button>().First(x => x.Text == as_text);
            typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(b, new object[] { EventArgs.Empty });
        }

        /// <summary>http://127.0.0.1 on a free port.</summary>
        public static string Host()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>ue_query through its query window: the conditions are typed into the dialog, which is then confirmed.</summary>
        public static bool QueryInDialog(w_basic_window w, xdic conditions, Func<bool> open = null)
        {
            EventHandler fill = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "查询条件" && f.Visible);
                if (dialog == null) return;
                foreach (var kv in conditions) Type(w.dw_query, 1, kv.Key, kv.Value is DateTime ld_date ? ld_date.ToString("yyyy-MM-dd") : Convert.ToString(kv.Value));
                dialog.DialogResult = DialogResult.OK;
            };
            Application.Idle += fill;
            try { return open == null ? w.ue_query() : open(); }
            finally { Application.Idle -= fill; }
        }
    }
}
