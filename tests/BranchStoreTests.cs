// A branch store (issue 61 item 3): 门店信息 lists 分店 0002 under its center 总店, and a user signed in at the branch gets its windows in the branch's mode, their CenterID the center's code.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class BranchStoreTests
    {
        public BranchStoreTests() => SignIn();

        [Fact]
        public void StoreInfoListsTheBranchUnderItsCenter()
        {
            InFrame(frame =>
            {
                w_organ_info w = Sheet<w_organ_info>(frame, "门店信息", out _);
                TreeNode center = w.treeView1.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("[0001]总店", center.Text);
                Assert.Equal(new[] { "[0002]分店" }, center.Nodes.Cast<TreeNode>().Select(n => n.Text));
            });
        }

        [Fact]
        public void BranchUserGetsTheCentersCodeAndDepartSortReadOnly()
        {
            Program.CurrentOrgan = Program.SYS.organ = "0002"; // signed in at 分店 as Program takes the chosen store and its sys_organ row
            Program.OrganInfo = (Program.zg.GetSQLJSon("select * from sys_organ where code='0002'") as List<xdic>)[0];
            try
            {
                Program.GetWebAppMenu();
                InFrame(frame =>
                {
                    w_depart_sort w = Sheet<w_depart_sort>(frame, "部门类别", out ToolStripItemCollection bar);
                    Assert.Equal("0001", w.CenterID);
                    Assert.True(bar["m_query"].Available);
                    Assert.False(bar["m_new"].Available || bar["m_save"].Available || bar["m_delete"].Available || bar["m_import"].Available);
                });
            }
            finally
            {
                Connect();
                Program.GetWebAppMenu();
            }
        }
    }
}
