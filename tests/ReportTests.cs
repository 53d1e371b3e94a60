// The report flow behind the licence check: w_repo_sell opens, takes a date range and shows the sales bills MariaDB holds for it; a custom report designed in 报表格式设计 joins the menu and shows its rows.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// Every fact logs in as admin and reseeds the RT goods and bills, and Dispose removes them.
    /// </summary>
    [Collection("Program")]
    public class ReportTests : IClassFixture<StartPathFixture>, IDisposable
    {
        /// <summary>
        /// Bill lines are deleted before heads, and goods are deleted last.
        /// </summary>
        const string Clean = "delete from billdata_chi where id like 'RT%'; delete from billdata_fath where id like 'RT%'; delete from commodity where code like 'RT%';";

        public ReportTests()
        {
            LogIn("admin", "8888");
            // Only RT01 and RT02 are verified sales bills dated within March. RT03 is dated in
            // April, RT04 has no verifier, and RT05 is another bill type; these three must stay
            // out of the report.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,spec,unit) values('RT1','测试牛奶','250ml','盒'),('RT2','测试面包','100g','个');
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,operator,verifier) values
                  ('RT01','100001','销售单','2026-03-02','0001','admin','admin'),('RT02','100001','销售单','2026-03-31','0001','admin','admin'),
                  ('RT03','100001','销售单','2026-04-01','0001','admin','admin'),('RT04','100001','销售单','2026-03-05','0001','admin',null),
                  ('RT05','100001','商品验收单','2026-03-06','0001','admin','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values
                  ('RT01',1,'RT1',2,5,7),('RT01',2,'RT2',1,3,4.5),('RT02',1,'RT1',1,2.5,3.5),('RT03',1,'RT1',9,9,9),('RT04',1,'RT1',9,9,9),('RT05',1,'RT1',9,9,9);"), Program.zg.ErrorMessage);
        }

        public void Dispose()
        {
            Program.zg.ExecuteSQLTransaction(Clean);
        }

        /// <summary>
        /// 票据汇总 is the window's starting mode, so only the other modes call radio_CheckedChanged,
        /// with the mode text as sender. All five seeded ids begin with the id filter RT0, so the
        /// date, verifier and type rules decide which bills show.
        /// </summary>
        static w_repo_sell OpenAndQuery(string as_mode)
        {
            w_repo_sell w = new w_repo_sell();
            w.Show();
            if (as_mode != "票据汇总") w.radio_CheckedChanged(as_mode, null);
            Assert.True(w.ue_query(new g.xdic("busdate1", new DateTime(2026, 3, 1), "busdate2", new DateTime(2026, 3, 31), "id", "RT0"), null, true));
            return w;
        }

        [Fact]
        public void SellReportShowsTheVerifiedSalesBillsOfTheDateRange()
        {
            using (w_repo_sell w = OpenAndQuery("票据汇总"))
            {
                Assert.Equal(2, w.dw_report.RowCount);
                Assert.Equal("RT01", w.dw_report.GetItemString(1, "id"));
                // 11.5 is RT01's line totals 7 + 4.5.
                Assert.Equal(11.5m, w.dw_report.GetItemDecimal(1, "sum_sell"));
                Assert.Equal("RT02", w.dw_report.GetItemString(2, "id"));
                Assert.Equal(new DateTime(2026, 3, 31), w.dw_report.GetItemDate(2, "busdate"));
            }
        }

        [Fact]
        public void SummaryModeAddsUpEachCommodityOverTheBills()
        {
            // RT1 adds up to 2 + 1 = 3 and 7 + 3.5 = 10.5 over RT01 and RT02, and RT2 forms the
            // second row. The id column is hidden because each row spans several bills.
            using (w_repo_sell w = OpenAndQuery("汇总"))
            {
                Assert.Equal(2, w.dw_report.RowCount);
                int ll_row = w.dw_report.FindRow("code='RT1'", 1, 2);
                Assert.Equal(3m, w.dw_report.GetItemDecimal(ll_row, "amount"));
                Assert.Equal(10.5m, w.dw_report.GetItemDecimal(ll_row, "sum_sell"));
                Assert.Equal("0", w.dw_report.Describe("id.visible"));
            }
        }

        /// <summary>
        /// The fact opens the designer from the menu and creates a report named 测试商品报表. It gives
        /// the report two columns, draws it, sets a SQL source and a query window, and saves it.
        /// After reloading the menu, the report sits under the same node as the designer, 自定义报表,
        /// and lists every good.
        /// </summary>
        [Fact]
        public void ReportDesignedFromItsMenuRowJoinsTheMenuBesideTheDesignerAndShowsItsColumnsAndRows()
        {
            Program.SYS.corpid = "100001";
            Program.GetWebAppMenu();
            w_main_chrome frame = new w_main_chrome();
            Form lw_host = new Form { IsMdiContainer = true };
            lw_host.Show();
            try
            {
                Assert.True(frame.OpenChildWindow("w_sys_app", "M", "主菜单", "", null, false, frame));
                w_sys_app menu = frame.browserContainer1.TabForms.OfType<w_sys_app>().Single();
                // Menu rows are three levels deep, so the lookup walks application, then folder,
                // then item. First throws if no row has the name.
                Func<string, TreeNode> row = name => menu.tv_menu.Nodes.Cast<TreeNode>().SelectMany(a => a.Nodes.Cast<TreeNode>()).SelectMany(f => f.Nodes.Cast<TreeNode>()).First(n => n.Text == name);
                // a menu row opened as the menu sheet hands it on; the frame isn't shown under test, so the sheet is shown in a host
                Func<string, w_basic_crepo> open = name =>
                {
                    menu.ue_refresh();
                    Assert.True(menu.OpenMenu(row(name)));
                    w_basic_crepo w = frame.browserContainer1.TabForms.OfType<w_basic_crepo>().Last();
                    w.MdiParent = lw_host;
                    w.Show();
                    return w;
                };
                w_report_item d = (w_report_item)open("报表格式设计");
                // WithDialog runs its handler on the dialog that the pressed step opens. Here the
                // handler names the new report and accepts the dialog.
                WithDialog<w_basic_quick>(q => { q.Controls.OfType<TextBox>().First().Text = "测试商品报表"; q.DialogResult = DialogResult.OK; }, () => Press(d, "1.新建报表"));
                foreach (string ls_field in new[] { "code|商品编码|char(20)", "name|商品名称|char(64)" })
                {
                    string[] c = ls_field.Split('|');
                    int li_row = d.dw_1.InsertRow(0);
                    // Each column row gets a field name, a title, a column type, a datatype, a
                    // width of 300 and ifchoosed 1.
                    foreach (var kv in new xdic("name", c[0], "title", c[1], "coltype", "column", "datatype", c[2], "width", "300", "ifchoosed", "1")) Type(d.dw_1, li_row, kv.Key, (string)kv.Value);
                }
                Press(d, "2.绘制报表");
                // The query has no where clause, so the finished report lists all goods.
                WithDialog<w_basic_text>(t => { t.txtSQL.Text = "select code,name from commodity"; Press(t, "(&Y)查询"); }, () => Press(d, "3.设置数据源"));
                WithDialog<w_choose_query>(q => q.DialogResult = DialogResult.OK, () => Press(d, "4.选择查询窗口"));
                Press(d, "5.保存自定义报表");
                d.Close();

                // The menu is reloaded from the database, because saving the report added the new
                // menu row there.
                Program.GetWebAppMenu();
                menu.ue_refresh();
                Assert.Same(row("报表格式设计").Parent, row("测试商品报表").Parent);
                Assert.Equal("自定义报表", row("测试商品报表").Parent.Text);
                w_basic_crepo r = open("测试商品报表");
                Assert.True(r.dw_report.DataWindowColumnExists("code"));
                Assert.Equal("商品名称", r.dw_report.Describe("name_t.text"));
                Assert.True(r.ue_query(new xdic(), null, true));
                // Get returns text, so the row count is compared as a string.
                Assert.Equal(Get("select count(*) from commodity"), r.dw_report.RowCount.ToString());
                Assert.Equal("测试面包", r.dw_report.GetItemString(r.dw_report.FindRow("code='RT2'", 1, r.dw_report.RowCount), "name"));
            }
            finally
            {
                lw_host.Dispose();
                frame.Dispose();
                // The finally removes the menu row and saved layout the designer wrote, even when
                // a step failed.
                Program.zg.ExecuteSQLTransaction("delete from sys_module where application='w_basic_crepo' and subapp_id='APP_0404'; delete from system_dws where name='测试商品报表';");
            }
        }
    }
}
