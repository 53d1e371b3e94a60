/*
 * Edits database connection settings for a chosen finance software type and hands them back to the
 * caller as a dictionary in Tag. On load, a path passed in Tag is read as an ini file, and
 * panel2's controls are filled by name from its "Main" section. The test button builds a
 * connection in the shared hc field from the typed fields, and the save button reads hc's result,
 * so save depends on a test having run. The third MisType entry skips testing and shows the dw_1
 * grid instead. Saved keys are control names, and database types are stored as short codes that
 * are mapped back to display names on load.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Tag carries data both ways: a string path on the way in, and the settings xdic on the way
    /// out when the result is OK.
    /// </summary>
    public class w_finanace_setting : Form
    {
        /// <summary>
        /// Handlers are attached after InitializeComponent because the controls must exist first;
        /// dw_1 is built last so it can be added to panel2.
        /// </summary>
        public w_finanace_setting()
        {
            this.InitializeComponent();
            this.cmbEnter.Click += new EventHandler(this.cmbEnter_Click);
            this.cmbTest.Click += new EventHandler(this.cmbTest_Click);
            this.cmbExit.Click += new EventHandler(this.cmbExit_Click);
            this.panel2.DoubleClick += new EventHandler(this.panel2_DoubleClick);
            this.MisType.SelectedIndexChanged += new EventHandler(this.MisType_SelectedIndexChanged);
            this.DBMS.SelectedIndexChanged += new EventHandler(this.DBMS_SelectedIndexChanged);
            // dw_1 is created here rather than in InitializeComponent. It stays hidden until
            // "用友U8C" is chosen.
            if (this.dw_1 == null)
            {
                this.dw_1 = new n_dwobject();
                this.panel2.Controls.Add(this.dw_1);
                // With Dock set to Bottom, the Location is ignored and the width follows panel2.
                // The height of 196 then covers most of panel2's 233-pixel height, over the lower
                // fields.
                this.dw_1.Dock = DockStyle.Bottom;
                this.dw_1.Location = new Point(0, 33);
                this.dw_1.Name = "dw_1";
                this.dw_1.Size = new Size(303, 196);
                this.dw_1.TabIndex = 19;
                // BringToFront moves dw_1 to index 0 of panel2.Controls, so the save and load
                // loops visit it first.
                this.dw_1.BringToFront();
                this.dw_1.Visible = false;
            }
        }

        /// <summary>
        /// Saves the settings: it may run a test, then copies panel2's values into a new
        /// dictionary, maps the database type to a code, records the connection type, and closes
        /// with OK.
        /// </summary>
        private void cmbEnter_Click(object sender, EventArgs e)
        {
            g.xdic xs = new g.xdic();
            // "用友U8C" is saved without a connection test. Every other type is saved only if the
            // test connects; if not, the dialog stays open.
            switch (this.MisType.Text)
            {
                case "用友U8C":
                    break;

                default:
                    // This calls the test handler directly, so a failed save shows the same
                    // message boxes as a failed test.
                    this.cmbTest_Click(sender, e);
                    if (!this.hc.IsConnected)
                    {
                        return;
                    }
                    break;
            }
            // Saved keys are control names, so renaming a control in panel2 changes the saved key.
            // Disabled controls are left out, except one named "corpid" (checked
            // case-insensitively).
            foreach (Control ctl in this.panel2.Controls)
            {
                if (!(ctl is Label))
                {
                    if (ctl is Button)
                    {
                        continue;
                    }
                    if (ctl.Enabled || (ctl.Name.ToLower() == "corpid"))
                    {
                        // For example, a Server box holding "dbhost" gives xs["Server"] =
                        // "dbhost". dw_1 sits in panel2 as well, so when it is enabled its Text is
                        // saved under "dw_1".
                        xs[ctl.Name] = ctl.Text;
                    }
                }
            }
            // Display names become short codes: the ASE entry becomes "SYC". Other entries, such
            // as "MariaDB", are saved as displayed.
            switch (xs.GetString("dbms"))
            {
                case "Adaptive Server Enterprise(ASE)":
                    xs["DBMS"] = "SYC";
                    break;

                case "Adaptive Server Anywhere(ASA)":
                    xs["DBMS"] = "ASA";
                    break;

                case "Microsoft SQL Server":
                    xs["DBMS"] = "MSS";
                    break;
            }
            // After the "用友U8C" path no test has run, so hc can still be null and "ODBC" is used
            // instead.
            xs["ConnectionType"] = (hc == null) ? "ODBC" : hc.ConnectionType;
            // On OK, Tag holds the settings dictionary. On load, a string Tag is read as the
            // settings file path.
            this.Tag = xs;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Builds or refreshes hc from the form fields and tries to open it. On success it starts a
        /// background reader and reports success; on failure it reports the error.
        /// </summary>
        private void cmbTest_Click(object sender, EventArgs e)
        {
            string lsLibraryList = string.Empty;
            string lsDBMS = string.Empty;
            string strDBMS;
            strDBMS = MisType.Text;
            // Reuses the connection object from an earlier test when there is one. Every field
            // below is set again, so nothing from the earlier attempt carries over.
            hc = this.hc as SQLDbConnection;
            if (hc == null)
            {
                hc = new SQLDbConnection();
            }
            // The display name is set first and then replaced by its code in the switch below;
            // names not in the switch, such as "MariaDB", pass through unchanged.
            hc.DBMS = this.DBMS.Text;
            hc.ConnectionType = "ODBC";
            hc.ServerIP = this.Server.Text;
            // The Server box feeds both the IP and the name properties.
            hc.ServerName = this.Server.Text;
            hc.ServerPort = this.Port.Text;
            // An empty database name tests against "master". The value saved later still comes
            // from the DataBase box, so it stays empty.
            hc.Database = (this.DataBase.Text == string.Empty) ? "master" : this.DataBase.Text;
            hc.Logid = this.LogID.Text;
            hc.LogPass = this.LogPass.Text;
            switch (hc.DBMS)
            {
                case "Adaptive Server Enterprise(ASE)":
                    hc.DBMS = "SYC";
                    break;

                case "Adaptive Server Anywhere(ASA)":
                    hc.DBMS = "ASA";
                    break;

                case "Microsoft SQL Server":
                    hc.DBMS = "MSS";
                    break;
            }
            try
            {
                hc.Open();
            }
            catch (Exception ex)
            {
                // The error is shown and not rethrown. IsConnected below decides between success
                // and failure.
                System.MsgBox.Show(ex.Message + "\r\n\r\n" + (hc as SQLDbConnection)?.ConnectionString);
            }
            if (!hc.IsConnected)
            {
                System.MsgBox.ShowError("测试失败:" + hc.ErrorMessage, new object[0]);
            }
            else
            {
                // The reader runs off the UI thread. Invoke marshals ReadFinishEvent back onto the
                // form's thread, with a null sender and the dictionary in
                // ProgressEventArgs.Object.
                ThreadStart st = delegate
                {
                    try
                    {
                        g.xdic w = new g.xdic();
                        if (w.ContainsKey("corpid"))
                        {
                            this.IsCompleted = true;
                            this.Invoke(this.ReadFinishEvent, new object[] { null, new ProgressEventArgs { Object = w } });
                        }
                    }
                    catch
                    {
                    }
                };
                // IsBackground lets the process exit without waiting for this thread.
                Thread t = new Thread(st)
                {
                    IsBackground = true
                };
                t.Start();
                // The success message is shown right after Start and does not wait for the reader.
                System.MsgBox.Show("服务器连接成功!");
            }
        }

        /// <summary>
        /// Cancel leaves Tag as the caller set it, so a string path is still there.
        /// </summary>
        private void cmbExit_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Fills in a default port for the chosen database type.
        /// </summary>
        private void DBMS_SelectedIndexChanged(object sender, EventArgs e)
        {
            string p = this.Port.Text;
            string v = this.DBMS.Text;
            // A default port is filled in only when the box is empty, so a typed or loaded port
            // survives a type change. For example, choosing "Microsoft SQL Server" with an empty
            // port gives "1433".
            if (p == string.Empty)
            {
                switch (v)
                {
                    case "Adaptive Server Enterprise(ASE)":
                        p = "5000";
                        break;

                    case "Adaptive Server Anywhere(ASA)":
                        p = "2638";
                        break;

                    case "Microsoft SQL Server":
                        p = "1433";
                        break;

                    case "MariaDB":
                    case "Mysql":
                        p = "3306";
                        break;
                }
                // A type not in the switch leaves p empty, so the box stays empty.
                this.Port.Text = p;
            }
        }

        /// <summary>
        /// Builds the layout. panel2 holds the fields that are saved and loaded, and panel1 holds
        /// the three buttons. DBMS and MisType are drop-down lists, so a user can only pick their
        /// listed items.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.cmbExit = new Button();
            this.cmbTest = new Button();
            this.cmbEnter = new Button();
            this.panel2 = new Panel();
            this.DataBase = new ComboBox();
            this.label9 = new Label();
            this.label8 = new Label();
            this.LogPass = new TextBox();
            this.LogID = new TextBox();
            this.label6 = new Label();
            this.label5 = new Label();
            this.Port = new TextBox();
            this.Server = new TextBox();
            this.label4 = new Label();
            this.DBMS = new ComboBox();
            this.label3 = new Label();
            this.label1 = new Label();
            this.MisType = new ComboBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            base.SuspendLayout();
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.cmbExit);
            this.panel1.Controls.Add(this.cmbTest);
            this.panel1.Controls.Add(this.cmbEnter);
            this.panel1.Location = new Point(12, 256);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(308, 60);
            this.panel1.TabIndex = 0;
            this.cmbExit.Location = new Point(210, 17);
            this.cmbExit.Name = "cmbExit";
            this.cmbExit.Size = new Size(79, 26);
            this.cmbExit.TabIndex = 2;
            this.cmbExit.Text = "(&X)退出配置";
            this.cmbExit.UseVisualStyleBackColor = true;
            this.cmbTest.Location = new Point(117, 17);
            this.cmbTest.Name = "cmbTest";
            this.cmbTest.Size = new Size(86, 26);
            this.cmbTest.TabIndex = 1;
            this.cmbTest.Text = "(&T)测试连接";
            this.cmbTest.UseVisualStyleBackColor = true;
            this.cmbEnter.Location = new Point(25, 17);
            this.cmbEnter.Name = "cmbEnter";
            this.cmbEnter.Size = new Size(85, 26);
            this.cmbEnter.TabIndex = 0;
            this.cmbEnter.Text = "(&S)保存配置";
            this.cmbEnter.UseVisualStyleBackColor = true;
            this.panel2.BorderStyle = BorderStyle.Fixed3D;
            this.panel2.Controls.Add(this.DataBase);
            this.panel2.Controls.Add(this.label9);
            this.panel2.Controls.Add(this.label8);
            this.panel2.Controls.Add(this.LogPass);
            this.panel2.Controls.Add(this.LogID);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.Port);
            this.panel2.Controls.Add(this.Server);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.DBMS);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.MisType);
            this.panel2.Location = new Point(12, 12);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(307, 233);
            this.panel2.TabIndex = 1;
            this.DataBase.FormattingEnabled = true;
            this.DataBase.Location = new Point(84, 129);
            this.DataBase.Name = "DataBase";
            this.DataBase.Size = new Size(204, 20);
            this.DataBase.TabIndex = 7;
            this.label9.AutoSize = true;
            this.label9.Location = new Point(12, 195);
            this.label9.Name = "label9";
            this.label9.Size = new Size(71, 12);
            this.label9.TabIndex = 18;
            this.label9.Text = "数据库密码:";
            this.label8.AutoSize = true;
            this.label8.Location = new Point(12, 164);
            this.label8.Name = "label8";
            this.label8.Size = new Size(71, 12);
            this.label8.TabIndex = 17;
            this.label8.Text = "数据库用户:";
            this.LogPass.Location = new Point(84, 191);
            this.LogPass.Name = "LogPass";
            this.LogPass.PasswordChar = '*';
            this.LogPass.Size = new Size(204, 21);
            this.LogPass.TabIndex = 9;
            this.LogID.Location = new Point(84, 160);
            this.LogID.Name = "LogID";
            this.LogID.Size = new Size(204, 21);
            this.LogID.TabIndex = 8;
            this.label6.AutoSize = true;
            this.label6.Location = new Point(35, 133);
            this.label6.Name = "label6";
            this.label6.Size = new Size(47, 12);
            this.label6.TabIndex = 11;
            this.label6.Text = "数据库:";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(12, 103);
            this.label5.Name = "label5";
            this.label5.Size = new Size(71, 12);
            this.label5.TabIndex = 9;
            this.label5.Text = "数据库端口:";
            this.Port.Location = new Point(84, 99);
            this.Port.Name = "Port";
            this.Port.Size = new Size(204, 21);
            this.Port.TabIndex = 6;
            this.Server.Location = new Point(84, 66);
            this.Server.Name = "Server";
            this.Server.Size = new Size(204, 21);
            this.Server.TabIndex = 5;
            this.label4.AutoSize = true;
            this.label4.Location = new Point(11, 70);
            this.label4.Name = "label4";
            this.label4.Size = new Size(71, 12);
            this.label4.TabIndex = 7;
            this.label4.Text = "数据服务器:";
            this.DBMS.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DBMS.FormattingEnabled = true;
            this.DBMS.Items.AddRange(new object[] { "MariaDB", "Adaptive Server Enterprise(ASE)", "Adaptive Server Anywhere(ASA)", "Microsoft SQL Server" });
            this.DBMS.Location = new Point(84, 35);
            this.DBMS.Name = "DBMS";
            this.DBMS.Size = new Size(204, 20);
            this.DBMS.TabIndex = 1;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(10, 39);
            this.label3.Name = "label3";
            this.label3.Size = new Size(71, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "数据库类型:";
            this.label1.AutoSize = true;
            this.label1.Location = new Point(-1, 11);
            this.label1.Name = "label1";
            this.label1.Size = new Size(83, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "财务软件类型:";
            this.MisType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.MisType.FormattingEnabled = true;
            this.MisType.Items.AddRange(new object[] { "用友U8", "金碟K3", "用友U8C" });
            this.MisType.Location = new Point(84, 7);
            this.MisType.Name = "MisType";
            this.MisType.Size = new Size(204, 20);
            this.MisType.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(332, 328);
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.panel1);
            base.MaximizeBox = false;
            base.Name = "w_finanace_setting";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "服务器配置";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// base.OnLoad runs first, so Load handlers see the form before the file values arrive.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            string ls_iniFile = string.Empty;
            string ls_iniFile2 = string.Empty;
            base.OnLoad(e);
            // A caller passes the settings file path through Tag before showing the form.
            if (this.Tag is string)
            {
                this.iniFile = (this.Tag as string).ToString();
            }
            // With no path in Tag, iniFile stays empty and LoadConfig changes nothing.
            this.LoadConfig(this.iniFile);
        }

        private void LoadConfig(string ls_iniFile)
        {
            string ls_dbms = string.Empty;
            string ls_show = string.Empty;
            // A missing file, including an empty path, leaves every field unchanged.
            if (File.Exists(ls_iniFile))
            {
                // OptionCarry reads the ini file; each GetString below takes a section and a key.
                OptionCarry IniG = new OptionCarry(ls_iniFile);
                // Controls are visited in panel2's order, so Port is filled before DBMS. A DBMS
                // change raised by this load then finds the port already set and keeps the file's
                // value. MisType comes last, so its change can show dw_1 once the other fields are
                // filled.
                foreach (Control ctl in this.panel2.Controls)
                {
                    if ((ctl is Button) || (ctl is Label))
                    {
                        continue;
                    }
                    // Each value is read from section "Main", under a key equal to the control's
                    // name.
                    if (ctl is TextBox)
                    {
                        (ctl as TextBox).Text = IniG.GetString("Main", ctl.Name);
                    }
                    else if ((ctl is ComboBox) && (ctl.Name == "DBMS"))
                    {
                        ls_dbms = IniG.GetString("Main", ctl.Name);
                        // Maps stored codes back to display names. Unknown codes are shown as
                        // stored.
                        switch (ls_dbms)
                        {
                            case "SYC":
                            case "ASE":
                                ls_show = "Adaptive Server Enterprise(ASE)";
                                break;

                            case "ASA":
                                ls_show = "Adaptive Server Anywhere(ASA)";
                                break;

                            case "MSS":
                                ls_show = "Microsoft SQL Server";
                                break;

                            default:
                                ls_show = ls_dbms;
                                break;
                        }
                        (ctl as ComboBox).Text = ls_show;
                    }
                    else if (ctl is ComboBox)
                    {
                        (ctl as ComboBox).Text = IniG.GetString("Main", ctl.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Shows dw_1 only for the third MisType entry and hides it for every other entry.
        /// </summary>
        private void MisType_SelectedIndexChanged(object sender, EventArgs e)
        {
            string ls_type = (sender as ComboBox).Text;
            switch (ls_type)
            {
                case "用友U8C":
                    this.dw_1.Visible = true;
                    // The DataWindow is set up with one blank row only while it is not yet valid.
                    // Switching away and back keeps the row that was entered.
                    if (!this.dw_1.IsValid)
                    {
                        // is_LibraryList is public and empty by default, so a caller has to set it
                        // before this entry is chosen for the grid to get a library list.
                        this.dw_1.LibraryList = this.is_LibraryList;
                        this.dw_1.DataWindowObject = "dw_finanace_u8c";
                        this.dw_1.SetRedrawOff();
                        this.dw_1.Reset();
                        this.dw_1.InsertRow();
                        this.dw_1.SetRedrawOn();
                    }
                    break;
                default:
                    this.dw_1.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Double-clicking the panel opens an .ini file picker. It starts in the program's current
        /// directory, or on the desktop when that directory is empty or missing.
        /// </summary>
        private void panel2_DoubleClick(object sender, EventArgs e)
        {
            string ls_iniFile = string.Empty;
            string ls_filter = string.Empty;
            OpenFileDialog dlg = new OpenFileDialog();
            // An empty or missing program directory falls back to the desktop, so the picker
            // always opens in a folder that exists.
            if ((Program.CurrentDirectory == string.Empty) || !Directory.Exists(Program.CurrentDirectory))
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            else
            {
                dlg.InitialDirectory = Program.CurrentDirectory;
            }
            ls_filter = "配置文件(*.ini)|*.ini";
            dlg.Filter = ls_filter;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                ls_iniFile = dlg.FileName;
                // Loads the chosen file, replacing values from any earlier load.
                if (ls_iniFile != string.Empty)
                {
                    this.LoadConfig(ls_iniFile);
                }
            }
        }

        /// <summary>
        /// Releases the designer container when one was created, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is private, so only code in this class can attach handlers. The test thread raises
        /// it through Invoke.
        /// </summary>
        private event EventHandler<ProgressEventArgs> ReadFinishEvent;

        private Button cmbEnter;

        private Button cmbExit;

        private Button cmbTest;

        private ComboBox DataBase;

        private ComboBox DBMS;

        private Label label1;

        private Label label3;

        private Label label4;

        private Label label5;

        private Label label6;

        private Label label8;

        private Label label9;

        private ComboBox MisType;

        private TextBox Port;

        private IContainer components = null;

        /// <summary>
        /// This is shared by test and save. It is null until the first test, and save reads its
        /// IsConnected and ConnectionType.
        /// </summary>
        private IForestConnection hc = null;

        /// <summary>
        /// This holds the path taken from Tag in OnLoad. An empty path means no file was loaded at
        /// startup.
        /// </summary>
        private string iniFile = string.Empty;

        /// <summary>
        /// This is set to true by the test's background thread, not by the UI thread.
        /// </summary>
        public bool IsCompleted = false;

        public int il_port = 7295;

        /// <summary>
        /// This is passed to dw_1 as its library list the first time the grid is set up.
        /// </summary>
        public string is_LibraryList = string.Empty;

        private Panel panel1;

        private Panel panel2;

        private TextBox LogPass;

        private TextBox LogID;

        private TextBox Server;

        /// <summary>
        /// This is created in the constructor rather than in InitializeComponent, so it is never
        /// null after construction.
        /// </summary>
        private n_dwobject dw_1 = null;
    }
}
