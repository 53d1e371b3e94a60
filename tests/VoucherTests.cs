// Vouchers through their windows: the common accounts imported in 会计科目, templates typed and approved in 凭证模板设置, the vouchers of a receiving bill and a sales day made, approved and sent to the accounting stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// The collection runs these tests one after another on the shared Program state.
    /// </summary>
    [Collection("Program")]
    public class VoucherTests : IClassFixture<BillFixture>, IDisposable
    {
        /// <summary>
        /// Voucher and account tables are emptied whole. Other rows go only by their T31 codes,
        /// plus the token rows of organ 0001 that the sending test writes.
        /// </summary>
        const string Clean = @"delete from kd_facct; delete from kd_voucher_set_fath; delete from kd_voucher_set_chi; delete from kd_voucher_fath; delete from kd_voucher_chi; delete from kd_voucher_log;
            delete from billdata_chi where code='T3101'; delete from billdata_fath where provider='T31P'; delete from account where code='T3101'; delete from cur_stock where depart='T31D';
            delete from commodity where code='T3101'; delete from provider where code='T31P'; delete from sys_depart where code='T31D'; delete from sys_token where organ='0001';";

        public VoucherTests()
        {
            // Every organ setting points at 0001, the organ of all rows these tests insert.
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            // xUnit builds a new instance for each test, so this cleanup runs before each test and
            // Dispose runs after it.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        [Fact]
        public void CommonAccountsAreImportedOnceFromTheConfigHostByAStoreManagingItsData()
        {
            // Console.Out is kept so it can be restored, and the log writer catches what the
            // second import prints.
            TextWriter lw_out = Console.Out;
            StringWriter lw_log = new StringWriter();
            // the application-server stand-in where [ServerInfo] ConfigHost points (the start command's settings)
            var listener = AppServer.Program.Start(new xdic("Port", ServerInfo.ConfigHost.Split(':')[1], "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", "files"));
            try
            {
                using (w_facct_set w = Open<w_facct_set>("APP_180205"))
                {
                    // A new entry is made first; then the import fills the grid and the save
                    // writes it.
                    Assert.True(w.ue_addtive());
                    Press(w, "导入通用会计科目");
                    Assert.True(w.ue_save());
                    Assert.Equal("100001:库存商品", Get("select concat(corpid,':',name) from kd_facct where code='1405'"));
                    // The import copies every row of unpointx.kd_facct, checked by comparing the
                    // two counts.
                    Assert.Equal(Get("select count(*) from unpointx.kd_facct"), Get("select count(*) from kd_facct"));
                    // The console is redirected only now, so the log holds only the output of the
                    // second import.
                    Console.SetOut(lw_log);
                    Press(w, "导入通用会计科目");
                }
            }
            finally
            {
                // Restoring the console and closing the listener in finally means a failing
                // assertion leaves neither the console redirected nor the port held.
                Console.SetOut(lw_out);
                listener.Close();
            }
            // The second import is refused because accounts already exist, and the refusal is
            // written to the console.
            Assert.Contains("系统已录入会计科目,当前不允许导入!", lw_log.ToString());
        }

        [Fact]
        public void VoucherMakingListsTheBillsOfTheDatesAndSupplierTypedBeforeAnyTemplateIsApproved()
        {
            // Two approved receiving bills a month apart, each with its account row. Clean left no
            // templates.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,provider,verifier) values('T31B1','100001','商品验收单','2001-03-01','0001','T31P','admin'),('T31B2','100001','商品验收单','2001-04-01','0001','T31P','admin');
                insert into account(corpid,busdate,organ,depart,resume,billid,code,provider,amount,sum_cost) values('100001','2001-03-01','0001','T31D','进货','T31B1','T3101','T31P',1,5),('100001','2001-04-01','0001','T31D','进货','T31B2','T3101','T31P',1,5);"), Program.zg.ErrorMessage);
            using (w_voucher_make w = Open<w_voucher_make>("APP_180201"))
            {
                // The March range with the supplier keeps only T31B1.
                Assert.True(QueryInDialog(w, new xdic("busdate1", new DateTime(2001, 3, 1), "busdate2", new DateTime(2001, 3, 31), "provider", "T31P")));
                Assert.Equal(new[] { "T31B1" }, Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "id")));
            }
        }

        [Fact]
        public void VoucherMakingKeepsTheBillWhoseNumberRemarkOrVerifierIsTyped()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,provider,verifier,remark) values('T31B1','100001','商品验收单','2001-03-01','0001','T31P','admin','月底补货'),('T31B2','100001','商品验收单','2001-03-02','0001','T31P','T31V','');
                insert into account(corpid,busdate,organ,depart,resume,billid,code,provider,amount,sum_cost) values('100001','2001-03-01','0001','T31D','进货','T31B1','T3101','T31P',1,5),('100001','2001-03-02','0001','T31D','进货','T31B2','T3101','T31P',1,5);"), Program.zg.ErrorMessage);
            using (w_voucher_make w = Open<w_voucher_make>("APP_180201"))
            {
                // The bill number alone keeps T31B2.
                Assert.True(QueryInDialog(w, new xdic("busdate1", new DateTime(2001, 3, 1), "busdate2", new DateTime(2001, 3, 31), "id", "T31B2")));
                Assert.Equal(new[] { "T31B2" }, Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "id")));
                // The field used before is typed empty again, so each query filters on one field.
                // The remark 补货 matches part of 月底补货.
                Assert.True(QueryInDialog(w, new xdic("busdate1", new DateTime(2001, 3, 1), "busdate2", new DateTime(2001, 3, 31), "id", "", "remark", "补货")));
                Assert.Equal(new[] { "T31B1" }, Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "id")));
                // T31V is the verifier of T31B2 only.
                Assert.True(QueryInDialog(w, new xdic("busdate1", new DateTime(2001, 3, 1), "busdate2", new DateTime(2001, 3, 31), "remark", "", "verifier", "T31V")));
                Assert.Equal(new[] { "T31B2" }, Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "id")));
            }
        }

        [Fact]
        public void VoucherMakingKeepsToItsTransferDirectionWhenTheMadeFilterIsChanged()
        {
            // An approved template for 内部调出, plus two transfer bills whose account rows differ
            // only in resume: 内部调出 for T31B1 and 内部调入 for T31B2.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into kd_voucher_set_fath(id,billtype,verifier) values('内部调出','内部调出','admin');
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,provider,verifier) values('T31B1','100001','商品调拨单','2001-03-01','0001','T31P','admin'),('T31B2','100001','商品调拨单','2001-03-02','0001','T31P','admin');
                insert into account(corpid,busdate,organ,depart,resume,billid,code,provider,amount,sum_cost) values('100001','2001-03-01','0001','T31D','内部调出','T31B1','T3101','T31P',1,5),('100001','2001-03-02','0001','T31D','内部调入','T31B2','T3101','T31P',1,5);"), Program.zg.ErrorMessage);
            using (w_voucher_make w = Open<w_voucher_make>("APP_180201"))
            {
                // Focusing the template row in the tree picks the bill type that the list shows.
                w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_tree.FindRow("billtype='内部调出'", 1, w.dw_tree.RowCount)));
                Assert.True(QueryInDialog(w, new xdic("busdate1", new DateTime(2001, 3, 1), "busdate2", new DateTime(2001, 3, 31))));
                Func<string> ids = () => string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "id")));
                Assert.Equal("T31B1", ids());
                Choose(w, "全部"); // the outbound transfer alone, the inbound one not mixed in
                Assert.Equal("T31B1", ids());
            }
        }

        /// <summary>
        /// Adds and approves a template for one bill type. Each line is "code|fdc|source|type", so
        /// "1405|D|含税进价|门店" gives code 1405 and fdc D.
        /// </summary>
        static void Template(w_voucher_set w, string as_billtype, params string[] lines)
        {
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "billtype", as_billtype);
            // 9999 is not among the accounts, so typing it leaves the code null, as the next line
            // checks.
            Type(w.dw_2, 1, "code", "9999");
            Assert.True(w.dw_2.IsItemNull(1, "code"));
            for (int i = 1; i <= lines.Length; i++)
            {
                string[] c = lines[i - 1].Split('|');
                // The first line already exists, and each further line is added before it is
                // typed.
                if (i > 1) NextLine(w.dw_2);
                Type(w.dw_2, i, "code", c[0]);
                Type(w.dw_2, i, "fdc", c[1]);
                Type(w.dw_2, i, "source", c[2]);
                Type(w.dw_2, i, "type", c[3]);
            }
            // Each template is saved first and then approved.
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
        }

        [Fact]
        public void ApprovedTemplatesMakeTheVouchersOfAReceivingBillAndASalesDayThatTheAccountingPackageGetsBalanced()
        {
            string host = Host(), day = DateTime.Today.ToString("yyyy-MM-dd");
            // Adds the four accounts the templates use, and a commodity that costs 700 and sells
            // at 900.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into kd_facct(corpid,code,name) values('100001','1001','库存现金'),('100001','1405','库存商品'),('100001','2202','应付账款'),('100001','6001','主营业务收入');
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider) values('T3101','测试手机','6900000031011','台','单品',900,700,'T31P');
                insert into provider(code,name,jyfs) values('T31P','测试通讯','经销');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T31D','通讯部','0001','0001','S2');"), Program.zg.ErrorMessage);
            using (w_voucher_set w = Open<w_voucher_set>("APP_180203"))
            {
                // The receiving template puts the tax-included purchase price on 1405 and 2202.
                // The sales template puts the tax-included sale price on 1001 and 6001.
                Template(w, "进货单", "1405|D|含税进价|门店", "2202|C|含税进价|往来单位");
                Template(w, "销售", "1001|D|含税售价|门店", "6001|C|含税售价|门店");
            }
            string ls_bill;
            // A receiving bill of 2 units, found by barcode, so its cost is 2 × 700 = 1400. Its id
            // is kept to find the bill in the list.
            using (w_bill_receive r = Open<w_bill_receive>("APP_150204"))
            {
                Assert.True(r.ue_addtive());
                Type(r.dw_1, 1, "provider", "T31P");
                Type(r.dw_1, 1, "import", "T31D");
                Type(r.dw_2, 1, "code", "6900000031011");
                Type(r.dw_2, 1, "amount", "2");
                Assert.True(r.ue_save());
                Assert.True(r.ue_verify());
                ls_bill = r.is_billid;
            }
            // the sales day as 销售登帐 posts it into account
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into account(corpid,busdate,organ,depart,resume,billid,code,provider,amount,sum_cost,sum_price) values('100001','" + day + "','0001','T31D','销售','','T3101','T31P',1,700,900)"), Program.zg.ErrorMessage);

            // The main frame is created but never shown. The voucher window becomes its MDI child,
            // so each generated voucher lands in the frame's tabs.
            w_main_chrome frame = new w_main_chrome();
            Form lw_host = new Form { IsMdiContainer = true };
            lw_host.Show();
            // Queries start from the first day of this month, a range that holds today's bill and
            // sales row.
            DateTime ld_first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            using (w_voucher_make w = Open<w_voucher_make>("APP_180201"))
            {
                w.MdiParent = frame;
                foreach (string ls_type in new[] { "进货单", "销售" })
                {
                    w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_tree.FindRow("billtype='" + ls_type + "'", 1, w.dw_tree.RowCount)));
                    Assert.True(w.ue_query(new xdic("busdate1", ld_first, "busdate2", DateTime.Today), null, false));
                    // Receiving rows carry the bill id, while the sales day is listed as
                    // organ|yyyyMMdd.
                    Assert.Equal(ls_type == "销售" ? "0001|" + DateTime.Today.ToString("yyyyMMdd") : ls_bill, w.dw_report.GetItemString(1, "id"));
                    // All listed rows are ticked before generating.
                    Press(w, "全选");
                    Press(w, "开始生成凭证");
                    // the frame isn't shown under test, so the voucher sheet it got is shown in a host
                    w_bill_voucher v = frame.browserContainer1.TabForms.OfType<w_bill_voucher>().Last();
                    v.MdiParent = lw_host;
                    v.Show();
                    Assert.True(v.ue_save());
                    Assert.True(v.ue_verify());
                }
            }
            // The host and the frame are disposed once both vouchers are approved.
            lw_host.Dispose();
            frame.Dispose();

            // One connection entry is serialized to JSON and encrypted with v3encrypt before it is
            // stored. Its parm is the host the local accounting server listens on, and its login
            // matches that server's.
            string parm = xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "用友U8C", "LogID", "u8", "LogPass", "pw", "parm", host, "PartnerID", "01", "openID", "0101", "AgentID", "admin") }), "k3y");
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sys_token(corpid,organ,type,parm) values('100001','0001','SYSTEM','" + parm + "')"), Program.zg.ErrorMessage);
            // the start command's Finanace.ini names 用友U8C: it sends to the parm of the store's token entry
            using (AccountingStub.AccountingServer server = new AccountingStub.AccountingServer(host + "/", "u8", "pw", "-"))
            using (w_voucher_send w = Open<w_voucher_send>("APP_180202"))
            {
                // The whole month, from the first day to ld_first.AddMonths(1).AddDays(-1).
                Assert.True(w.ue_query(new xdic("busdate1", ld_first, "busdate2", ld_first.AddMonths(1).AddDays(-1)), null, true));
                Assert.Equal(2, w.dw_report.RowCount);
                for (int i = 1; i <= 2; i++) Type(w.dw_report, i, "ifchoosed", "1");
                Press(w, "开始传输");
                // Sums one side over a voucher's details, with a missing amount counting as 0.
                Func<Dictionary<string, object>, string, decimal> sum = (r, side) => (r["details"] as object[]).Cast<Dictionary<string, object>>().Sum(l => Convert.ToDecimal(l[side] ?? 0));
                // Each voucher balances: the receiving one at 1400 on each side and the sales one
                // at 900, in the order they were sent.
                Assert.Equal(new[] { "1400.00:1400.00", "900.00:900.00" }, server.Vouchers.Select(r => sum(r, "debitamount").ToString("0.00") + ":" + sum(r, "creditamount").ToString("0.00")));
                // Both rows are marked as sent, with ifsend at 1.
                Assert.Equal(new[] { 1m, 1m }, Enumerable.Range(1, 2).Select(i => w.dw_report.GetItemDecimal(i, "ifsend")));
            }
        }
    }
}
