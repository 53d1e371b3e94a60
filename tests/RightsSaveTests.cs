// Rights windows saved more than once: a tick after a save enables the toolbar's 保存 again, and 权限复制 stays after the next 保存;
// in 操作员组 an operator typed after a group's 保存 is saved with 保存.
using System;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// Opens the rights sheets inside the main frame and checks that rights and operators entered
    /// after an earlier save still reach the database. Each test wipes the H3 operators and their
    /// rows in operator_pur and operator_pur_fd, inserts what it needs, and wipes them again in a
    /// finally block. Tick marks one program 正常 in the rights panel. Save asserts that the
    /// toolbar's 保存 is enabled before clicking it, so a save left disabled after a tick fails with
    /// the name of that step. Rights reads the saved 正常 rights back as one string.
    /// </summary>
    [Collection("Program")]
    public class RightsSaveTests : IClassFixture<RecordFixture>
    {
        /// <summary>
        /// The H3 prefix limits the cleanup. The group code OPH301 falls outside it and is removed
        /// separately by the group test.
        /// </summary>
        const string Clean = "delete from personnel where code like 'H3%'; delete from operator_pur_fd where operator like 'H3%'; delete from operator_pur where operator like 'H3%';";

        /// <summary>
        /// Finds the program's row in dw_pur by subapp_id and types 正常 into its state, which is the
        /// value that Rights counts.
        /// </summary>
        static void Tick(w_basic_purinfo purinfo, string as_id) => Type(purinfo.dw_pur, purinfo.dw_pur.FindRow($"subapp_id='{as_id}'", 1, purinfo.dw_pur.RowCount), "state", "正常");

        static void Save(ToolStripItemCollection bar, string as_step)
        {
            // The step name is the assertion message, so a failure tells which save found 保存
            // disabled.
            Assert.True(bar["m_save"].Enabled, as_step);
            bar["m_save"].PerformClick();
        }

        /// <summary>
        /// Joins operator:subapp_id pairs, sorted by operator and then by program, with '|', for
        /// example H303:APP_190101|H303:APP_190102.
        /// </summary>
        static string Rights(string as_table) => Get($"select group_concat(concat(operator,':',subapp_id) order by operator,subapp_id separator '|') from {as_table} where operator like 'H3%' and state='正常'");

        [Fact]
        public void ProgramRightsAreSavedAgainAfterATick()
        {
            // H303 is an operator of store 0001 with no rights yet.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + "insert into personnel(corpid,code,name,organ,type,state) values('100001','H303','总店员戊','0001','用户','正常');"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_operator_vpur w = Sheet<w_operator_vpur>(frame, "程序权限", out ToolStripItemCollection bar);
                    // Clicking H303's name loads its rights into purinfo before the ticks.
                    ClickCell(w.dw_1, w.dw_1.FindRow("code='H303'", 1, w.dw_1.RowCount), "name");
                    Tick(w.purinfo, "APP_190101");
                    Save(bar, "first tick");
                    // This second tick comes after a save. If it does not enable 保存 again, Save
                    // fails with "tick after the save".
                    Tick(w.purinfo, "APP_190102");
                    Save(bar, "tick after the save");
                    Assert.Equal("H303:APP_190101|H303:APP_190102", Rights("operator_pur"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(Clean); }
        }

        [Fact]
        public void BranchRightsCopiedToAnOperatorStayAfterTheNextSave()
        {
            // H301 belongs to store 0002 and H302 to store 0001, and neither has any rights.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + "insert into personnel(corpid,code,name,organ,type,state) values('100001','H301','分店员丙','0002','用户','正常'),('100001','H302','总店员丁','0001','用户','正常');"), Program.zg.ErrorMessage);
            // the chooser: H301 ticked; the question: yes
            Action<Form> answer = d =>
            {
                // The chooser ticks H301 as the target of the copy and confirms with OK.
                if (d is w_basic_choose c)
                {
                    Type(c.dw_1, c.dw_1.FindRow("code='H301'", 1, c.dw_1.RowCount), "ifchoosed", "1");
                    c.DialogResult = DialogResult.OK;
                }
                else if (d.Text == "提示") d.DialogResult = DialogResult.Yes;
            };
            try
            {
                InFrame(frame =>
                {
                    w_operator_fd_pur w = Sheet<w_operator_fd_pur>(frame, "分店操作权限", out ToolStripItemCollection bar);
                    ClickCell(w.dw_1, w.dw_1.FindRow("code='H301'", 1, w.dw_1.RowCount), "name");
                    Tick(w.purinfo, "APP_190101");
                    Save(bar, "H301's tick");
                    ClickCell(w.dw_1, w.dw_1.FindRow("code='H302'", 1, w.dw_1.RowCount), "name");
                    Tick(w.purinfo, "APP_190102");
                    Save(bar, "H302's tick after the save");
                    // H302 is the current operator, so its rights are copied to the H301 picked in
                    // the chooser, and the 提示 question is answered Yes.
                    WithDialog(answer, () => RightClick(w.dw_1, "权限复制"));
                    // H301 now holds exactly H302's APP_190102. Its own APP_190101 is no longer
                    // among its 正常 rights, so the copy replaced its rights rather than adding to
                    // them.
                    Assert.Equal("H301:APP_190102|H302:APP_190102", Rights("operator_pur_fd"));
                    // A later tick and save for H302 adds APP_190104 without undoing the copy made
                    // to H301.
                    Tick(w.purinfo, "APP_190104");
                    Save(bar, "H302's tick after the copy");
                    Assert.Equal("H301:APP_190102|H302:APP_190102|H302:APP_190104", Rights("operator_pur_fd"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(Clean); }
        }

        [Fact]
        public void OperatorTypedAfterANewGroupsSaveIsSavedWithTheToolbarsSave()
        {
            // Nothing is inserted here, so only the cleanup runs, and its result is not checked.
            Program.zg.ExecuteSQLTransaction(Clean);
            try
            {
                InFrame(frame =>
                {
                    w_operator_group w = Sheet<w_operator_group>(frame, "操作员组", out ToolStripItemCollection bar);
                    // m_new adds a group row, which il_CurrentRow then points at.
                    bar["m_new"].PerformClick();
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "OPH301");
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "name", "测试组H3");
                    Save(bar, "the new group");
                    // Focus moves to the operator list first, so that the 新建 item acts on dw_3.
                    w.dw_3.Focus();
                    RightClick(w.dw_3, "新建");
                    // The row just added is the one whose code is still null.
                    int row = w.dw_3.FindRow("isnull(code)", 1, w.dw_3.RowCount);
                    Type(w.dw_3, row, "code", "H304");
                    Type(w.dw_3, row, "name", "测试员H3");
                    Save(bar, "the operator typed after the group's save");
                    // Sorted by code in descending order, OPH301 comes before H304. The group is
                    // saved as 操作组 and the operator as 用户.
                    Assert.Equal("OPH301:操作组|H304:用户", Get("select group_concat(concat(code,':',type) order by code desc separator '|') from personnel where code in ('OPH301','H304')"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(Clean + "delete from personnel where code='OPH301';"); }
        }
    }
}
