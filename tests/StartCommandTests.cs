// The start command's machine and settings: the windows that reach a host get its stand-in's answer; 打印 prints on the default virtual PDF printer (scripts/machine.sh).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// The Program collection keeps these tests from running in parallel with the other classes
    /// that touch the static Program state. Taking StartPathFixture makes xUnit run its connection
    /// setup first.
    /// </summary>
    [Collection("Program")]
    public class StartCommandTests : IClassFixture<StartPathFixture>
    {
        public StartCommandTests(StartPathFixture f) { }

        [Fact]
        public void HelpCatalogueListsTheSupportHostsHelpFilesOnOpenAndOnQuery()
        {
            // Deleting before inserting lets the row be put in again after an interrupted run
            // without a duplicate code.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from unpointx.sys_help where code='T9H1'; insert into unpointx.sys_help(code,title,window,filename) values('T9H1','进货单帮助','w_bill_reced','T9进货单.doc');"), Program.zg.ErrorMessage);
            // Starts the support host on the port after the colon in ServerInfo.SupportHost,
            // against the local database, so the help window has a host to ask.
            var listener = AppServer.Program.Start(new xdic("Port", ServerInfo.SupportHost.Split(':')[1], "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", "files"));
            try
            {
                // as the menu sheet opens it: its menu row is the tag
                using (w_sys_dwhelp w = new w_sys_dwhelp { Tag = new xdic("module", "APP_190293", "window", "w_sys_dwhelp", "name", "帮助目录") })
                {
                    w.Show();
                    // The list fills after Show returns. This loop pumps messages for up to 100 ×
                    // 50 ms, about five seconds, until the row appears.
                    for (int i = 0; i < 100 && w.dw_report.FindRow("code='T9H1'", 1, w.dw_report.RowCount) <= 0; i++) { Application.DoEvents(); Thread.Sleep(50); }
                    Assert.Equal("进货单帮助", w.dw_report.GetItemString(w.dw_report.FindRow("code='T9H1'", 1, w.dw_report.RowCount), "title"));
                    Program.zg.ExecuteSQL("update unpointx.sys_help set title='进货单帮助二' where code='T9H1'");
                    // The title is changed behind the open window, so only a fresh ue_query can
                    // bring in the new title.
                    Assert.True(w.ue_query());
                    for (int i = 0; i < 100 && w.dw_report.FindRow("title='进货单帮助二'", 1, w.dw_report.RowCount) <= 0; i++) { Application.DoEvents(); Thread.Sleep(50); }
                    Assert.True(w.dw_report.FindRow("title='进货单帮助二'", 1, w.dw_report.RowCount) > 0);
                }
            }
            finally
            {
                listener.Close();
                Program.zg.ExecuteSQL("delete from unpointx.sys_help where code='T9H1'");
            }
        }

        [Fact]
        public void PrintInThePreviewPutsThePagesIntoAPdfOfTheDefaultPrinter()
        {
            // The check below looks for the printed file in the PDF folder under HOME. Creating
            // the folder first keeps GetFiles from failing when it is missing.
            string ls_out = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(ls_out);
            // Going back one second lets a file whose write time is rounded down still count as
            // new.
            DateTime ldt_start = DateTime.UtcNow.AddSeconds(-1);
            Func<bool> printed = () => new DirectoryInfo(ls_out).GetFiles("*.pdf").Any(f => f.LastWriteTimeUtc >= ldt_start && f.Length > 0);
            using (w_basic_print w = new w_basic_print())
            {
                w.dw_preview.DataWindowObject = "dw_sys_helplist";
                // ImportString takes tab-separated columns, one row per line, in the column order
                // of dw_sys_helplist.
                w.dw_preview.ImportString("T9H1\t进货单帮助\tw_bill_reced\tT9进货单.doc\t-\r\n");
                w.Show();
                // The 打印 button is found by its text among the buttons of the window's panels.
                // Single fails if there is none or more than one.
                w.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text == "打印").PerformClick();
                Assert.Equal(DialogResult.OK, w.DialogResult);
            }
            // Printing finishes outside the window, so this polls up to 60 × 500 ms, thirty
            // seconds, for a non-empty PDF.
            for (int i = 0; i < 60 && !printed(); i++) Thread.Sleep(500);
            Assert.True(printed());
        }
    }
}
