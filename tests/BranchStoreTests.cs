// A branch store: 门店信息 lists 分店 0002 under its center 总店, and a user signed in at the branch gets its windows in the branch's mode, their CenterID the center's code; the branch's bills take typing.
using System;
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
        /// <summary>
        /// Each test signs in at the center first, so InBranchFrame always starts from store 0001.
        /// </summary>
        public BranchStoreTests() => SignIn();

        [Fact]
        public void StoreInfoListsTheBranchUnderItsCenter()
        {
            InFrame(frame =>
            {
                w_organ_info w = Sheet<w_organ_info>(frame, "门店信息", out _);
                // The tree has a single root, center 0001, with branch 0002 as its only child.
                TreeNode center = w.treeView1.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("[0001]总店", center.Text);
                Assert.Equal(new[] { "[0002]分店" }, center.Nodes.Cast<TreeNode>().Select(n => n.Text));
            });
        }

        /// <summary>The main frame of a user signed in at 分店 0002, and fn run on it; signed in at 0001 again after it.</summary>
        static void InBranchFrame(Action<w_main_chrome> fn)
        {
            Program.CurrentOrgan = Program.SYS.organ = "0002"; // signed in at 分店 as Program takes the chosen store and its sys_organ row
            // OrganInfo is the first sys_organ row for 0002; the cast and the [0] index expect
            // that row to exist.
            Program.OrganInfo = (Program.zg.GetSQLJSon("select * from sys_organ where code='0002'") as List<xdic>)[0];
            try
            {
                // The menu is read again with the branch set, before the frame for fn is built.
                Program.GetWebAppMenu();
                InFrame(fn);
            }
            finally
            {
                // The finally block reconnects and reloads the menu even when fn fails, so later
                // tests run at 0001 again.
                Connect();
                Program.GetWebAppMenu();
            }
        }

        [Fact]
        public void BranchUserGetsTheCentersCodeAndDepartSortReadOnly()
        {
            InBranchFrame(frame =>
            {
                w_depart_sort w = Sheet<w_depart_sort>(frame, "部门类别", out ToolStripItemCollection bar);
                // At the branch, CenterID holds the center's code 0001. The toolbar keeps only
                // query; new, save, delete and import are hidden.
                Assert.Equal("0001", w.CenterID);
                Assert.True(bar["m_query"].Available);
                Assert.False(bar["m_new"].Available || bar["m_save"].Available || bar["m_delete"].Available || bar["m_import"].Available);
            });
        }

        [Fact]
        public void BranchUserTypesSavesAndApprovesABill()
        {
            // Clears commodities BR61 and BR62 and every bill, stock and account row made from
            // them. billdata_fath goes first because its ids are found through billdata_chi.
            const string clean = "delete from commodity where code like 'BR6%'; delete from billdata_fath where id in (select id from billdata_chi where code like 'BR6%'); delete from billdata_chi where code like 'BR6%'; delete from cur_stock where code like 'BR6%'; delete from account where code like 'BR6%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,unit,nature,price,costprice) values('BR61','分店调拨甲','个','单品',5,3),('BR62','分店调拨乙','个','单品',8,6);"), Program.zg.ErrorMessage);
            InBranchFrame(frame =>
            {
                w_bill_move w = Sheet<w_bill_move>(frame, "商品调拨单", out ToolStripItemCollection bar);
                bar["m_new"].PerformClick();
                // Each store cell is clicked and then filled with Enter, as a user would: 000101
                // for export and 000201 for import.
                foreach (string[] kv in new[] { new[] { "export", "000101" }, new[] { "import", "000201" } })
                {
                    ClickCell(w.dw_1, w.dw_1.il_CurrentRow, kv[0]);
                    PressEnter(w.dw_1, kv[1]);
                }
                string[][] lines = { new[] { "BR61", "4" }, new[] { "BR62", "2" } };
                for (int i = 1; i <= lines.Length; i++)
                {
                    if (i > 1) NextLine(w.dw_2);
                    ClickCell(w.dw_2, i, "code");
                    PressEnter(w.dw_2, lines[i - 1][0]);
                    ClickCell(w.dw_2, i, "amount");
                    PressEnter(w.dw_2, lines[i - 1][1]);
                }
                bar["m_save"].PerformClick();
                bar["m_verify"].PerformClick();
                // One query checks the header's stores and verifier together with both lines. The
                // amounts come with three decimals, ordered by code.
                Assert.Equal("000101>000201 系统管理员 BR61:4.000,BR62:2.000", Get("select concat(f.export,'>',f.import,' ',f.verifier,' ',group_concat(concat(c.code,':',c.amount) order by c.code)) from billdata_fath f join billdata_chi c on c.id=f.id where f.id='" + w.is_billid + "' group by f.id"));
            });
            // Cleanup runs after InBranchFrame has restored store 0001, but it is skipped if an
            // assertion inside fails.
            Program.zg.ExecuteSQLTransaction(clean);
        }
    }
}
