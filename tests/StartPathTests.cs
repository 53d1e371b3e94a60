// The start path behind the licence check: login rules, the menu rows of a user, and opening windows by class name from the main frame.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check: connection, store, OrganInfo; plus an ordinary user (a code of this run) with one window.</summary>
    public class StartPathFixture : IDisposable
    {
        /// <summary>
        /// "T" plus eight hex digits of a new GUID gives each run its own user code, so the rows of
        /// an earlier run never clash with this one.
        /// </summary>
        public readonly string Code = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public StartPathFixture()
        {
            Connect();
            // The user gets password 1234 and exactly one window right, APP_010101. The menu test
            // below expects that window to open together with its parents.
            Program.zg.ExecuteSQLTransaction($@"insert into personnel(corpid,code,name,password,nature,organ,type,moreitem) values('100001','{Code}','收银员甲','1234','操作员','0001','用户','0001');
                insert into operator_pur(appname,type,corpid,organ,operator,subapp_id,sub_name,state) values('maxmis','功能','100001','0001','{Code}','APP_010101','供应商资料','正常');");
        }

        public void Dispose()
        {
            // Deletes, in one transaction, the user row and the rights row that the constructor
            // put in.
            Program.zg.ExecuteSQLTransaction($"delete from personnel where code='{Code}'; delete from operator_pur where operator='{Code}';");
        }
    }

    [Collection("Program")]
    public class StartPathTests : IClassFixture<StartPathFixture>
    {
        readonly string user;
        /// <summary>
        /// Only the user code is kept. The fixture's constructor has already connected and inserted
        /// the user.
        /// </summary>
        public StartPathTests(StartPathFixture f) => user = f.Code;

        [Fact]
        public void SuperUserLogsInWithTheOperatorPassword()
        {
            LogIn("admin", "8888");
            Assert.Equal("超级用户", Program.UserInfo["UserType"]);
        }

        [Fact]
        public void OrdinaryUserLogsInAndWrongPasswordIsRefused()
        {
            string ls_err = string.Empty;
            // ls_err is passed as the assert message, so a failed login shows its reason.
            Assert.True(Program.MaxLogin("100001", user, "1234", ref ls_err), ls_err);
            Assert.Equal("普通用户", Program.UserInfo["UserType"]);
            // The same ref variable is reused, so each assert checks the message of the latest
            // refused login.
            Assert.False(Program.MaxLogin("100001", user, "4321", ref ls_err));
            Assert.Equal("登录口令不正确!", ls_err);
            Assert.False(Program.MaxLogin("100001", "nobody", "1234", ref ls_err));
            Assert.Equal("无效的用户名密码,请检查!", ls_err);
        }

        [Fact]
        public void DataSplitSetForAllOperatorsSplitsTheDataOfAnOrdinaryUser()
        {
            // The DataSplit row exists only for this test and is removed in the finally, so logins
            // in other tests see no data split.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from system_config where code='DataSplit'; insert into system_config(corpid,code,status,message) values('100001','DataSplit',1,'%');"));
            try
            {
                LogIn(user, "1234");
                Assert.Equal("YES", Program.UserInfo.GetString("DataSplit"));
            }
            finally { Program.zg.ExecuteSQL("delete from system_config where code='DataSplit'"); }
        }

        [Fact]
        public void MenuRowsOfAnOrdinaryUserEnableOnlyHisWindowAndItsParents()
        {
            LogIn(user, "1234");
            // Fills Program.mList for the signed-in user. Only rows in state 正常 are open: the
            // granted window and its two parent menus.
            Program.GetWebAppMenu();
            string[] ll_open = Program.mList.Where(row => row.GetString("state") == "正常").Select(row => row.GetString("id")).ToArray();
            Assert.Equal(new[] { "APP_01", "APP_0101", "APP_010101" }, ll_open);
            Assert.Equal("w_datum_provider", Program.mList.First(row => row.GetString("id") == "APP_010101").GetString("window"));
        }

        [Fact]
        public void FrameOpensSheetsAsTabsDialogsModallyAndWarnsForUnknownClasses()
        {
            LogIn("admin", "8888");
            // The verify dialog opened below receives this corpid as its Tag.
            Program.SYS.corpid = "100001";
            w_main_chrome frame = new w_main_chrome();
            // A sheet class opens as a tab in browserContainer1 and as an MDI child of the frame,
            // with its class name as Tag.
            Assert.True(frame.OpenChildWindow("w_sys_app", "M", "主菜单", "", null, false, frame));
            w_sys_app menu = frame.browserContainer1.TabForms.Single() as w_sys_app;
            Assert.Same(frame, menu.MdiParent);
            Assert.Contains(menu, frame.MdiChildren);
            Assert.Equal("w_sys_app", menu.Tag);
            // A second open of the same class selects the open tab.
            Assert.True(menu.OpenChildWindow("w_sys_app", "M", "主菜单"));
            Assert.Single(frame.browserContainer1.TabForms);

            Form shown = null;
            // The dialog opens modally, so OpenChildWindow blocks until it closes. This idle
            // handler finds the dialog, keeps it for the Tag check and closes it with OK.
            EventHandler close = (s, e) =>
            {
                Form dialog = Application.OpenForms.OfType<w_corp_verify>().FirstOrDefault();
                if (dialog == null) return;
                shown = dialog;
                dialog.DialogResult = DialogResult.OK;
            };
            Application.Idle += close;
            Assert.True(menu.OpenChildWindow("w_corp_verify", "M", "计算机绑定信息"));
            // Unhooked right away so that later message loops do not close another w_corp_verify.
            Application.Idle -= close;
            Assert.Equal("100001", shown.Tag);
            // The modal dialog adds no tab, so the tab count stays at one.
            Assert.Single(frame.browserContainer1.TabForms);

            TextWriter lw_out = Console.Out;
            StringWriter lw_log = new StringWriter();
            // The warning for an unknown class goes to the console. Capturing it lets the assert
            // find the class name, and the finally restores the writer even if the open throws.
            Console.SetOut(lw_log);
            try
            {
                Assert.False(menu.OpenChildWindow("w_no_such_window", "M", "不存在"));
            }
            finally
            {
                Console.SetOut(lw_out);
            }
            Assert.Contains("w_no_such_window", lw_log.ToString());
            frame.Dispose();
        }
    }
}
