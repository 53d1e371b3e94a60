/*
 * Login dialog that checks an operator's code and password, can require the machine to be bound by
 * MAC address, and remembers credentials per organ in Program.Options. Load fills the organ label
 * and any remembered code and password. LoginButton_Click then runs, in order, the binding check,
 * Program.MaxLogin, a heartbeat service call, the binding update and the saving of options. The
 * result is reported only through DialogResult: OK after a successful login, Cancel for Exit or
 * Escape, and Retry for the organ label.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jalmevik;
using g;
using System.IO;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_login : Form
    {
        // Constructor
        public w_login()
        {
            InitializeComponent();
            label4.DoubleClick += Label4_DoubleClick;
        }

        /// <summary>
        /// Database and service calls in this form use the connection held in Program.zg, either
        /// through this property or directly.
        /// </summary>
        public IForestConnection zg
        {
            get { return Program.zg; }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x84)
            {
                // Trap WM_NCHITTEST
                base.WndProc(ref m);
                // WM_NCHITTEST answers HTCLIENT (1) over the client area; replacing it with
                // HTCAPTION (2) lets the borderless form be moved by dragging anywhere on it.
                if ((int)m.Result == 0x01) m.Result = (IntPtr)0x02;
                return;
            }
            if (m.Msg == 0x00A3)
            {
                //禁止鼠标双击标题栏使窗体最大化
                m.Result = (IntPtr)0;
                return;
            }
            base.WndProc(ref m);
        }

        private void w_login_Load(object sender, EventArgs e)
        {
            string ls_organname = "[" + Program.OrganInfo["code"] + "]" + Program.OrganInfo["name"];
            OrganNameLabel.Text = ls_organname;
            string currentOrgan = Program.CurrentOrgan;
            if (Program.Options.HasSection(currentOrgan))
            {
                txtCode.Text = Program.Options.GetSecurityString(currentOrgan, "Username");
                // A remembered password is loaded only when a username is also remembered,
                // matching the rule the two checkbox handlers enforce.
                if (txtCode.Text.Length > 0)
                {
                    cbxRemCode.Checked = true;
                    txtPassword.Text = Program.Options.GetSecurityString(currentOrgan, "Password");
                    if (txtPassword.Text.Length > 0)
                    {
                        cbxRemWord.Checked = true;
                    }
                }
            }
        }

        private void w_login_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Enter in the password box moves focus to the login button rather than clicking
                // it; in any other field it sends Tab to advance.
                if (this.ActiveControl.Name == "txtPassword")
                {
                    this.LoginButton.Focus();
                    this.ActiveControl = this.LoginButton;
                }
                else
                {
                    base_function.KeyPress("tab");
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value fits in a SQL string literal, e.g. a'b becomes a''b; a
        /// null value becomes an empty string through Convert.ToString.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void LoginButton_Click(object sender, EventArgs e)
        {
            string ls_code = txtCode.Text.Trim();
            string ls_password = txtPassword.Text.Trim();
            string ls_update_sql = string.Empty;
            string rtn = string.Empty;
            string ls_errmsg = string.Empty;
            string current_ip = base_function.GetLocalIPAddress();
            string current_mac = base_function.GetMac();
            string ls_login_name = string.Empty; //登录人姓名
            string ls_username = (Program.OrganInfo["name"] as string);
            string ls_rtn = string.Empty;
            bool check_bindmac = false;

            xdic xd = null;
            string current_name = null;

            ls_update_sql = string.Format("select 1 from system_config where code='NeedBindMac' and status=1");
            // Line breaks are removed from the result before comparing, so "1" followed by a
            // newline still turns MAC binding on.
            if (zg.GetSQLResult(ls_update_sql).Replace("\r\n", "").Replace("\n", "") == "1") check_bindmac = true;

            if (check_bindmac && Program.hostcur != "127.0.0.1" && Program.hostcur != current_ip)
            {
                ls_update_sql = string.Format("select state from SYS_LICENSES where mac='{0}';", SqlText(current_mac));
                // Only a licence row for this MAC in state 正常 lets the login continue. Any other
                // result, including no row, leads to re-registration.
                if (zg.GetSQLResult(ls_update_sql).Replace("\r\n", "").Replace("\n", "") == "正常")
                {
                }
                else
                {
                    //删除主机上的绑定信息
                    ls_update_sql = string.Format("delete from SYS_LICENSES where mac='{0}';", SqlText(current_mac));
                    //插入授权的主机信息
                    ls_update_sql += string.Format(@"insert into SYS_LICENSES(corpid,workstation,ipaddress,mac,loginid,state,recdate,moditime)
                            select '{0}','{1}','{2}','{3}','{4}','禁用',now(),now() from sysobjects where name='system_config';",
                        SqlText(zg.CorpID), SqlText(base_function.GetLocalComputerName()), SqlText(current_ip), SqlText(current_mac), SqlText(ls_code));
                    // The batch deletes any row for this MAC and inserts a fresh one in state 禁用.
                    // The insert selects from sysobjects filtered on system_config, so a row is
                    // added only when that object exists. Either way the login is refused.
                    try
                    {
                        if (!Program.zg.ExecuteSQL(ls_update_sql)) throw new Exception(Program.zg.ErrorMessage);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("计算机绑定信息插入失败：" + exc.Message);
                        return;
                    }
                    MessageBox.Show("该计算机尚未绑定！请在己绑定工作站或服务器上打开'工作站维护'进行授权！");
                    return;
                }
            }

            if (Program.MaxLogin(zg.CorpID, ls_code, ls_password, ref ls_errmsg))
            {
                try
                {
                    xd = new xdic();
                    xd["appname"] = NoName.ModuleFileName;
                    xd["corpid"] = zg.CorpID;
                    xd["organ"] = Program.SYS.organ;
                    xd["workstation"] = base_function.GetLocalComputerName();
                    xd["operator"] = ls_code;
                    // A ReturnCode other than OK stops the login with the returned errmsg. Any
                    // exception thrown inside this try block is ignored, and the login continues.
                    rtn = zg.GetServiceProperty("Heartbeat", xjson.to_string(xd));
                    xdic rep = xjson.to_object(rtn) as xdic;
                    if (rep.GetString("ReturnCode") != "OK")
                    {
                        MsgBox.ShowError(rep.GetString("errmsg"));
                        return;
                    }
                }
                catch { }

                // Uses the same condition as the binding check, so the licence row is updated only
                // after it was verified above.
                if (check_bindmac && Program.hostcur != "127.0.0.1" && Program.hostcur != current_ip)
                {
                    // Only UserType 普通用户 records the user's own name; any other type is recorded
                    // as 超级用户.
                    if (Program.UserInfo["UserType"].ToString() == "普通用户") ls_login_name = Program.UserInfo["name"].ToString();
                    else ls_login_name = "超级用户";
                    ls_update_sql = string.Format("update SYS_LICENSES set ipaddress='{0}',loginid='{1}',loginname='{2}',login_time=now() where mac='{3}';",
                        SqlText(current_ip), SqlText(Program.UserInfo["code"]), SqlText(ls_login_name), SqlText(current_mac));
                    try
                    {
                        if (!Program.zg.ExecuteSQL(ls_update_sql)) throw new Exception(Program.zg.ErrorMessage);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("计算机绑定信息更新失败：" + exc.Message);
                        return;
                    }
                }

                //以下设置缺省参数
                current_name = Program.CurrentOrgan;
                // Settings are stored in the current organ's section. The name is always saved;
                // the username is saved only when remember code is ticked, and the password only
                // when both boxes are ticked. Otherwise those keys are cleared with null.
                Program.Options.SetSecurityString(current_name, "Name", ls_username);
                if (cbxRemCode.Checked)
                {
                    Program.Options.SetSecurityString(current_name, "Username", ls_code);
                    if (cbxRemWord.Checked)
                    {
                        Program.Options.SetSecurityString(current_name, "Password", ls_password);
                    }
                    else
                    {
                        Program.Options.SetString(current_name, "Password", null);
                    }
                }
                else
                {
                    Program.Options.SetString(current_name, "Username", null);
                    Program.Options.SetString(current_name, "Password", null);
                }
                Program.Options.SetString("Main", "CurrentOrgan", Program.CurrentOrgan);
                Program.Options.Save();

                // On a form shown with ShowDialog, setting DialogResult closes it and returns OK
                // to the caller.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else
            {
                MessageBox.Show(ls_errmsg);
            }
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Together with the handler below, this ensures a password is never remembered without the
        /// username: clearing this box clears remember password, and ticking remember password
        /// ticks this one.
        /// </summary>
        private void cbxRemCode_CheckedChanged(object sender, EventArgs e)
        {
            if (!cbxRemCode.Checked)
            {
                cbxRemWord.Checked = false;
            }
        }

        private void cbxRemWord_CheckedChanged(object sender, EventArgs e)
        {
            if (cbxRemWord.Checked)
            {
                cbxRemCode.Checked = true;
            }
        }

        private void SelectOrganLabel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Retry;
        }

        /// <summary>
        /// Runs only when base_function.DevelopmentComputer contains the local computer name,
        /// compared case-insensitively, and a Clients\Jalleria folder exists three levels above the
        /// application path.
        /// </summary>
        private void Label4_DoubleClick(object sender, EventArgs e)
        {
            string max_path = string.Empty;
            string strDevelopmentComputer;
            string cdxfile = @"Jalleria.csproj";
            string cdxfile_mislite = @"MisLite.csproj";
            string cdxcontent = string.Empty;
            strDevelopmentComputer = base_function.GetLocalComputerName().ToLower();
            if (base_function.DevelopmentComputer.ToLower().IndexOf(base_function.GetLocalComputerName().ToLower()) < 0) return;
            max_path = NoName.ApplicationPath + "\\..\\..\\..\\Clients\\Jalleria\\";
            if (!Directory.Exists(max_path)) return;
            cdxfile = max_path + cdxfile;
            cdxfile_mislite = max_path + cdxfile_mislite;

            // Derives MisLite.csproj from Jalleria.csproj by swapping the project GUID, the output
            // path and the assembly name. Any existing MisLite.csproj is deleted first.
            cdxcontent = base_function.readFile(cdxfile);
            cdxcontent = System.Text.RegularExpressions.Regex.Replace(cdxcontent, @"{565B28B0-9D71-49C6-8401-D4142F937715}",
                "{1E883D63-6C70-4F82-9422-B40125F36213}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Unlike the two regex replacements, this output-path replacement is case-sensitive.
            cdxcontent = cdxcontent.Replace(@"..\..\Apps\outs\Jalleria\", @"..\..\Apps\outs\MisLite\");
            cdxcontent = System.Text.RegularExpressions.Regex.Replace(cdxcontent, @"<AssemblyName>Jalleria</AssemblyName>",
            "<AssemblyName>MisLite</AssemblyName>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // File.Delete does not throw when the file is absent, so the first run also succeeds.
            File.Delete(cdxfile_mislite);
            base_function.ue_writeFile(cdxfile_mislite, cdxcontent);
        }
    }
}
