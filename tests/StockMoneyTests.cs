// Inventory, promotions, members, settlement, vouchers and online payment: the jobs of their windows and services on data each test puts in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.Tiger;
using Jalmevik.OnlinePay;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class StockMoneyTests : IClassFixture<BillFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the current store,
        /// branch and system organ all set to "0001". Tests that change other program state put it
        /// back themselves.
        /// </summary>
        public StockMoneyTests()
        {
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
        }

        /// <summary>
        /// Turns each "code|FDC|source|type" row into one voucher rule for the 进货单 bill type, with
        /// type1 and type2 left empty. Every row needs all four pipe-separated fields, because c[3]
        /// is read; "1405|D|含税进价|" still has four, with an empty type.
        /// </summary>
        static List<xdic> Rules(params string[] rows)
        {
            // A row with fewer than three pipes makes c[3] throw IndexOutOfRangeException before
            // any voucher is made.
            return rows.Select(r => r.Split('|')).Select(c => new xdic("billtype", "进货单", "code", c[0], "FDC", c[1], "source", c[2], "type", c[3], "type1", "", "type2", "")).ToList();
        }

        [Fact]
        public void AReceivingBillBecomesABalancedVoucherNamedAfterStoreAndSupplier()
        {
            SQLDbConnection db = Db();
            // Clears earlier VM rows, the cAcc_Id setting and the VMP supplier, then seeds two
            // account lines of bill VM1 at store 0001 with costs 80 and 33.456. The voucher is
            // expected to total them.
            Assert.True(db.ExecuteSQLTransaction(@"delete from account where billid like 'VM%'; delete from kd_voucher_log where billid like 'VM%'; delete from system_config where code='cAcc_Id'; delete from provider where code='VMP';
                insert into system_config(corpid,code,message) values('100001','cAcc_Id','001'); insert into provider(corpid,code,name) values('100001','VMP','绿野食品');
                insert into account(corpid,busdate,organ,resume,billid,code,provider,tax,sum_cost) values('100001','2026-11-05','0001','进货','VM1','C1','VMP',13,80),('100001','2026-11-05','0001','进货','VM1','C2','VMP',13,33.456);"), db.ErrorMessage);
            // The maker is asked for by bill type, then given the connection, company, store and
            // operator before the month's accounts are loaded. StartMakeVoucher runs only after
            // GetAccountSub has been called for 2026-11.
            n_voucher_make make = n_voucher_make.CreateObject("进货单") as n_voucher_make;
            make.zg = db; make.is_corpid = "100001"; make.OrganCode = "0001"; make.Operator = "admin";
            make.GetAccountSub("0001", "2026-11");
            // billinfo is passed already quoted, as an SQL list of bill ids. The rules debit 1405
            // against the store and credit 2202 against the supplier.
            xdic res = make.StartMakeVoucher(new xdic("organ", "0001", "billinfo", "'VM1'", "resume", "进货", "billtype", "进货单",
                "rule", Rules("1405|D|含税进价|门店", "2202|C|含税进价|往来单位"))) as xdic;

            List<xdic> lines = res["Data"] as List<xdic>;
            // Both sides carry the summed cost: 80 + 33.456 = 113.456, shown to two places as
            // 113.46. The debit line names the store (总店) and the credit line names supplier VMP
            // by its name.
            Assert.Equal(new[] { "1405:113.46:0.00:总店", "2202:0.00:113.46:绿野食品" },
                lines.OrderBy(r => r.GetString("ccode")).Select(r => r.GetString("ccode") + ":" + r.GetDecimal("md").ToString("0.00") + ":" + r.GetDecimal("mc").ToString("0.00") + ":" + r.GetString("Fobjname1")));
            // A bill dated 2026-11-05 gives a voucher dated the last day of its month, 2026-11-30.
            Assert.Equal(new DateTime(2026, 11, 30), res.GetDateTime("busdate"));
            // Making the voucher also marks the bill as made in kd_voucher_log, with ismake set to
            // 1.
            Assert.Equal("1", db.GetString("select ismake from kd_voucher_log where billid='VM1'"));
        }

        [Fact]
        public void AVoucherRuleWithoutItsCreditSideIsRefusedAsUnbalanced()
        {
            SQLDbConnection db = Db();
            // Only a debit rule is given below, so the 50 of bill VM2 has nothing to balance
            // against.
            Assert.True(db.ExecuteSQLTransaction(@"delete from account where billid like 'VM%'; delete from system_config where code='cAcc_Id';
                insert into account(corpid,busdate,organ,resume,billid,code,provider,tax,sum_cost) values('100001','2026-11-05','0001','进货','VM2','C1','P001',13,50);"), db.ErrorMessage);
            n_voucher_make make = n_voucher_make.CreateObject("进货单") as n_voucher_make;
            make.zg = db; make.is_corpid = "100001"; make.OrganCode = "0001";
            make.GetAccountSub("0001", "2026-11");
            // The line count of GL_accvouch is taken before the attempt, so the check after it can
            // show that nothing was written.
            string ls_lines = db.GetString("select count(*) from GL_accvouch");
            // A rule set with no credit side throws a plain Exception rather than returning a
            // result.
            Exception e = Assert.Throws<Exception>(() => make.StartMakeVoucher(new xdic("organ", "0001", "billinfo", "'VM2'", "resume", "进货", "billtype", "进货单", "rule", Rules("1405|D|含税进价|"))));
            Assert.Equal("借贷不平,请联系系统支持!", e.Message);
            Assert.Equal(ls_lines, db.GetString("select count(*) from GL_accvouch")); // the refused voucher leaves no lines behind
        }
    
        [Fact]
        public void VoucherSendTransfersTheTickedUnsentVouchersAndMarksThemSent()
        {
            string host = Host();
            // The accounting connection settings are encrypted with the same key that is stored as
            // AppSecrect below. Without that match the send window could not read the SYSTEM token
            // of store 0001.
            string parm = xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "用友U8C", "LogID", "u8", "LogPass", "pw", "parm", host, "PartnerID", "01", "openID", "0101", "AgentID", "admin") }), "k3y");
            // Three vouchers are seeded for November. VS1 and VS2 have no send log, and VS3 is
            // already logged as sent (issend 1).
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from system_config where code in ('AppSecrect','FinanaceType'); delete from sys_token where corpid='100001' and organ='0001';
                delete from kd_voucher_fath where id like 'VS%'; delete from kd_voucher_chi where id like 'VS%'; delete from kd_voucher_log where billid like 'VS%'; delete from kd_voucher_set_fath where id='VSET';
                insert into kd_voucher_set_fath(corpid,id,billtype,verifier) values('100001','VSET','进货单','admin');
                insert into system_config(corpid,code,message) values('100001','AppSecrect','k3y');
                insert into sys_token(corpid,organ,type,parm) values('100001','0001','SYSTEM','" + parm + @"');
                insert into kd_voucher_fath(corpid,id,bill_type,type,busdate,organ,verifier,remark) values('100001','VS1','记帐凭证','进货单','2026-11-30','0001','admin','IN-1'),
                  ('100001','VS2','记帐凭证','进货单','2026-11-30','0001','admin','IN-2'),('100001','VS3','记帐凭证','进货单','2026-11-30','0001','admin','进货');
                insert into kd_voucher_chi(id,inid,ccode,cdigest,md,mc) values('VS1',1,'1405','进货一',100,0),('VS1',2,'2202','进货一',0,100),('VS2',1,'1405','进货二',60,0),('VS2',2,'2202','进货二',0,60),('VS3',1,'1405','进货',9,0),('VS3',2,'2202','进货',0,9);
                insert into kd_voucher_log(bill_type,billid,issend) values('进货单','VS3',1);"), Program.zg.ErrorMessage);
            // The accounting server listens on the host from the token and accepts the u8/pw
            // login. The vouchers it receives are collected in server.Vouchers.
            using (AccountingStub.AccountingServer server = new AccountingStub.AccountingServer(host + "/", "u8", "pw", "-"))
            using (w_voucher_send w = new w_voucher_send())
            {
                w.Show();
                Assert.True(w.ue_query(new xdic("busdate1", new DateTime(2026, 11, 1), "busdate2", new DateTime(2026, 11, 30)), null, true));
                // The query from 2026-11-01 to 2026-11-30 lists all three vouchers. Row 3 is VS3,
                // whose log already marks it as sent.
                Assert.Equal(3, w.dw_report.RowCount);
                Assert.Equal(1m, w.dw_report.GetItemDecimal(3, "ifsend"));
                // Rows 1 and 3 are ticked and row 2 is left unticked, so only row 1 is both ticked
                // and unsent.
                for (int i = 1; i <= 3; i++) Type(w.dw_report, i, "ifchoosed", i == 2 ? "0" : "1");
                // The menu entry is found by the button's Text "开始传输", not by its Tag.
                w.RightMenuClicked(new Button { Text = "开始传输" }, EventArgs.Empty);

                // Only VS1 reaches the server, under its remark IN-1 as the explanation. VS2 was
                // not ticked, and VS3 was already sent.
                Assert.Equal("IN-1", Assert.Single(server.Vouchers)["explanation"]);
                // After the transfer rows 1 and 3 show as sent and row 2 stays unsent.
                Assert.Equal(new[] { 1m, 0m, 1m }, Enumerable.Range(1, 3).Select(i => w.dw_report.GetItemDecimal(i, "ifsend")));
                Assert.Equal("1", Get("select issend from kd_voucher_log where billid='VS1'"));
                // The unticked VS2 gets no log row at all, not a row with issend 0.
                Assert.Equal("0", Get("select count(*) from kd_voucher_log where billid='VS2'"));
            }
            // The SYSTEM token carries the accounting host, so it is removed again for later tests
            // of the same store.
            Program.zg.ExecuteSQLTransaction("delete from sys_token where corpid='100001' and organ='0001';");
        }

        [Fact]
        public void RecommendedSettingImportsTheVerifiedTemplatesOfTheTemplateHost()
        {
            // The template rows sit in the unpointx schema under the id and bill type T9T单. This
            // same script both prepares the test and cleans up after it.
            const string clean = "delete from unpointx.kd_voucher_set_fath where id='T9T单'; delete from unpointx.kd_voucher_set_chi where id='T9T单';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into unpointx.kd_voucher_set_fath(id,billtype,verifier) values('T9T单','T9T单','SYSTEM');
                insert into unpointx.kd_voucher_set_chi(id,no,code,fdc,source,type) values('T9T单',1,'1405','D','含税进价','门店'),('T9T单',2,'2202','C','含税进价','往来单位');"), Program.zg.ErrorMessage);
            // Takes the port from the test host URL: the third piece when the URL is split at ':'.
            // The app server started on that port serves the templates.
            string ls_port = Host().Split(':')[2];
            HttpListener listener = AppServer.Program.Start(new xdic("Port", ls_port, "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", "files"));
            try
            {
                // TemplateHost points the program at that app server for as long as the action
                // runs.
                WithOptions("[ServerInfo]\r\nTemplateHost=127.0.0.1:" + ls_port + "\r\n", () =>
                {
                    w_voucher_set w = Open<w_voucher_set>("APP_180203");
                    // Every message box raised by 推荐设置 is answered Yes, so the import goes ahead
                    // without a person clicking.
                    WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => w.RightMenuClicked(new Button { Tag = "推荐设置" }, EventArgs.Empty));
                    int li_row = w.dw_1.FindRow("billtype='T9T单'", 1, w.dw_1.RowCount);
                    string ls_id = w.dw_1.GetItemString(li_row, "id");
                    // The imported template gets a new id that starts with 01; the host's id T9T单
                    // is not kept.
                    Assert.StartsWith("01", ls_id);
                    // Both lines of the template come over with their debit and credit side: 1405
                    // as D and 2202 as C.
                    Assert.True(w.dw_2.FindRow("id='" + ls_id + "' and code='1405' and fdc='D'", 1, w.dw_2.RowCount) > 0);
                    Assert.True(w.dw_2.FindRow("id='" + ls_id + "' and code='2202' and fdc='C'", 1, w.dw_2.RowCount) > 0);
                    w.Dispose();
                });
            }
            finally
            {
                // The listener is closed even when an assertion fails, so the port is free again
                // for the next test that uses Host().
                listener.Close();
                Program.zg.ExecuteSQLTransaction(clean);
            }
        }

        [Fact]
        public void VoucherMakeWindowMakesAVoucherPerBillThatTheVoucherSheetShowsAndSaves()
        {
            // A voucher rule for 进货单 (TV4S) and two verified 商品验收单 bills, TV4B1 costing 80 and
            // TV4B2 costing 30, give the make window two bills in November.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from kd_voucher_set_chi where id='TV4S'; delete from billdata_fath where id like 'TV4%'; delete from account where billid like 'TV4%'; delete from kd_voucher_log where billid like 'TV4%';
                replace into kd_voucher_set_fath(corpid,id,billtype,verifier) values('100001','TV4S','进货单','admin');
                insert into kd_voucher_set_chi(corpid,id,no,code,fdc,source,type) values('100001','TV4S',1,'1405','D','含税进价','门店'),('100001','TV4S',2,'2202','C','含税进价','往来单位');
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,provider,verifier) values('TV4B1','100001','商品验收单','2026-11-05','0001','T902','admin'),('TV4B2','100001','商品验收单','2026-11-06','0001','T902','admin');
                insert into account(corpid,busdate,organ,resume,billid,code,provider,tax,sum_cost) values('100001','2026-11-05','0001','进货','TV4B1','T9001','T902',13,80),('100001','2026-11-06','0001','进货','TV4B2','T9001','T902',13,30);"), Program.zg.ErrorMessage);
            // The make window hands its vouchers to an MDI frame. The frame is never shown, so
            // lw_host is a shown MDI container that can show the voucher sheet instead.
            w_main_chrome frame = new w_main_chrome();
            Form lw_host = new Form { IsMdiContainer = true };
            lw_host.Show();
            w_voucher_make w = Open<w_voucher_make>("APP_180201");
            w.MdiParent = frame;
            // Focusing the 进货单 row of the tree picks the bill type that the query and the voucher
            // making use.
            w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_tree.FindRow("billtype='进货单'", 1, w.dw_tree.RowCount)));
            Assert.True(w.ue_query(new xdic("busdate1", new DateTime(2026, 11, 1), "busdate2", new DateTime(2026, 11, 30)), null, false));
            w.chk1_CheckedChanged(new CheckBox(), EventArgs.Empty); // one voucher per bill
            // 全选 ticks every listed bill before 开始生成凭证 makes the vouchers.
            w.RightMenuClicked(new Button { Tag = "全选" }, EventArgs.Empty);
            w.RightMenuClicked(new Button { Tag = "开始生成凭证" }, EventArgs.Empty);
            // the frame isn't shown under test, so the voucher sheet it got is shown in a host
            w_bill_voucher v = frame.browserContainer1.TabForms.OfType<w_bill_voucher>().Single();
            v.MdiParent = lw_host;
            v.Show();
            // Reads the sheet's current voucher lines, sorted by account code, as
            // "code:debit:credit" with whole numbers.
            Func<string> lines = () => string.Join(",", v.dw_2.ExportJson(1, v.dw_2.RowCount).OrderBy(r => r.GetString("ccode")).Select(r => r.GetString("ccode") + ":" + r.GetDecimal("md").ToString("0") + ":" + r.GetDecimal("mc").ToString("0")));
            // The first voucher is TV4B1's 80: 1405 debit 80 and 2202 credit 80.
            Assert.Equal("1405:80:0,2202:0:80", lines());
            // Focusing tree row 2 loads the second voucher, the 30 of TV4B2.
            v.dw_tree_RowFocusChanged(v.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(2));
            Assert.Equal("1405:30:0,2202:0:30", lines());
            Assert.True(v.ue_save());
            string ids = "'" + v.dw_1.GetItemString(1, "id") + "','" + v.dw_1.GetItemString(2, "id") + "'";
            // Both vouchers are saved to kd_voucher_chi with period 11, the month of their
            // November bills.
            Assert.Equal("80.00:11,30.00:11", Get("select group_concat(md,':',iperiod order by id) from kd_voucher_chi where ccode='1405' and id in (" + ids + ")"));
            // The make window is queried again with its last conditions (jquery). Row 2 then shows
            // the sheet's operator as the maker.
            Assert.True(w.ue_query(w.jquery, null, false));
            Assert.Equal(v.op_name, w.dw_report.GetItemString(2, "maker"));
            // Removes the saved vouchers by their ids along with all seeded rows, so a rerun
            // starts from the same data.
            Program.zg.ExecuteSQLTransaction("delete from kd_voucher_fath where id in (" + ids + "); delete from kd_voucher_chi where id in (" + ids + "); delete from kd_voucher_set_fath where id='TV4S'; delete from kd_voucher_set_chi where id='TV4S'; delete from billdata_fath where id like 'TV4%'; delete from account where billid like 'TV4%'; delete from kd_voucher_log where billid like 'TV4%';");
            lw_host.Dispose();
            frame.Dispose();
        }

        [Fact]
        public void KisFirstLoginTakesTheSmsCodeTypedAndReachesTheGatewayWithItsSession()
        {
            // The ini points the KIS sender at the test host. The cached session file is deleted
            // first, so no token left from an earlier run skips the login dialog.
            string host = Host(), ini = Path.Combine(Path.GetTempPath(), "Finanace_kis1.ini"), cache = NoName.ApplicationPath + "\\temp\\jdkis.json";
            File.WriteAllText(ini, "[Main]\r\nMisType=金蝶KIS\r\nApiHost=" + host + "\r\n");
            Directory.CreateDirectory(NoName.ApplicationPath + "/temp");
            File.Delete(cache);
            // The same cache file is deleted under a forward-slash path as well.
            File.Delete(NoName.ApplicationPath + "/temp/jdkis.json");
            // The KIS account configuration, encrypted with the same key that is stored as
            // AppSecrect, is stored as the SYSTEM token of store 0001.
            string parm = xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "金蝶KIS", "logid", "13800000001", "appid", "C1", "secretkey", "K1") }), "k3y");
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from system_config where code='AppSecrect'; delete from sys_token where corpid='100001' and organ='0001';
                insert into system_config(corpid,code,message) values('100001','AppSecrect','k3y'); insert into sys_token(corpid,organ,type,parm) values('100001','0001','SYSTEM','" + parm + "');"), Program.zg.ErrorMessage);
            // GetInstance picks the sender by the MisType name. It gets the connection and the
            // company/store before init, which reads the token.
            n_voucher_send mis = n_voucher_send.GetInstance("金蝶KIS", ini);
            mis.sqlca = Program.zg;
            mis.config = new xdic("corpid", "100001", "organ", "0001");
            bool wrong_refused = false;
            // The accounting server issues the access token "kt" after a correct SMS code.
            // SmsCodes holds the code it sent to each phone number.
            using (AccountingStub.AccountingServer server = new AccountingStub.AccountingServer(host + "/", "-", "-", "kt"))
                WithDialog<w_basic_auth>(d =>
                {
                    Button send = d.Controls.OfType<Button>().First(b => b.Text == "获取验证码"), login = d.Controls.OfType<Button>().First(b => b.Text == "登录");
                    send.PerformClick();
                    d.Controls.OfType<TextBox>().Single().Text = "000000";
                    login.PerformClick();
                    // A wrong code "000000" must leave the dialog open, seen as DialogResult still
                    // None after the login click.
                    wrong_refused = d.DialogResult == DialogResult.None;
                    // The second login uses the code the server actually sent to 13800000001,
                    // which closes the dialog.
                    d.Controls.OfType<TextBox>().Single().Text = server.SmsCodes["13800000001"];
                    login.PerformClick();
                }, mis.init);
            Assert.True(wrong_refused);
            n_voucher_send_jdkis kis = (n_voucher_send_jdkis)mis;
            // After login the sender holds both the access token and the auth data returned by the
            // gateway.
            Assert.Equal("kt", kis.access_token);
            Assert.Equal("AUTH-A1", kis.auth_data);
            // The session is written to the cache file, so a later init can reuse it without a new
            // SMS code.
            Assert.Contains("\"access_token\":\"kt\"", File.ReadAllText(cache));
            File.Delete(cache);
            Program.zg.ExecuteSQLTransaction("delete from sys_token where corpid='100001' and organ='0001';");
        }

        [Fact]
        public void SettlementInvoiceReportSumsTheVerifiedSettlementsOfTheStoresListed()
        {
            // Four October settlements of TBIP are seeded. TBI3 has no verifier, and TBI4 belongs
            // to store 0009.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from balance_fath where id like 'TBI%';
                insert into balance_fath(id,corpid,organ,provider,busdate,sum_bala,sum_pay,sum_invoice,verifier) values('TBI1','100001','0001','TBIP','2026-10-03',100,60,50,'admin'),
                  ('TBI2','100001','0001','TBIP','2026-10-09',40,40,40,'admin'),('TBI3','100001','0001','TBIP','2026-10-09',7,7,7,null),('TBI4','100001','0009','TBIP','2026-10-09',5,5,5,'admin');"), Program.zg.ErrorMessage);
            // OrganList limits the report to store 0001 and is removed after the test.
            Program.OrganInfo["OrganList"] = ",0001,";
            using (w_r_balance_invoice_two w = Open<w_r_balance_invoice_two>("APP_021491"))
            {
                Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2026, 10, 1), "enddate", new DateTime(2026, 10, 31))));
                int row = w.dw_report.FindRow("provider='TBIP'", 1, w.dw_report.RowCount);
                // Only TBI1 and TBI2 are summed: sum_bala 100 + 40 = 140 and sum_invoice 50 + 40 =
                // 90.
                Assert.Equal("0001:140.00:90.00", w.dw_report.GetItemString(row, "organ") + ":" + w.dw_report.GetItemDecimal(row, "sum_bala").ToString("0.00") + ":" + w.dw_report.GetItemDecimal(row, "sum_invoice").ToString("0.00"));
                // FindRow returns 0 when no row matches, so store 0009's settlement is absent.
                Assert.Equal(0, w.dw_report.FindRow("provider='TBIP' and organ='0009'", 1, w.dw_report.RowCount));
            }
            Program.OrganInfo.Remove("OrganList");
            Program.zg.ExecuteSQLTransaction("delete from balance_fath where id like 'TBI%';");
        }

        [Fact]
        public void ConsignmentSettlementReportListsTheVouchersOfVerifiedConsignmentSettlements()
        {
            // TBLP is a 联营 supplier and TBLJ a 经销 one. TBL2 is unverified, so only TBL1 fits a
            // verified consignment settlement.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from balance_fath where id like 'TBL%'; delete from balance_chi where id like 'TBL%'; delete from provider where code in ('TBLP','TBLJ');
                insert into provider(corpid,code,name,jyfs) values('100001','TBLP','联营甲','联营'),('100001','TBLJ','经销乙','经销');
                insert into balance_fath(id,corpid,bill_type,organ,provider,busdate,sum_fee,sum_pay,verifier) values('TBL1','100001','厂商结算单','0001','TBLP','2026-10-03',5,95,'admin'),
                  ('TBL2','100001','厂商结算单','0001','TBLP','2026-10-03',0,9,null),('TBL3','100001','厂商结算单','0001','TBLJ','2026-10-03',0,8,'admin');
                insert into balance_chi(id,voucher,bill_type,occur_sum,reced_sum) values('TBL1','TBLV1','商品验收单',100,100),('TBL2','TBLV2','商品验收单',9,9),('TBL3','TBLV3','商品验收单',8,8);"), Program.zg.ErrorMessage);
            using (w_repo_blance_ly w = Open<w_repo_blance_ly>("APP_180141"))
            {
                // The provider condition "TBL" matches both suppliers by prefix, and the other
                // rules leave one row.
                Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2026, 10, 1), "enddate", new DateTime(2026, 10, 31), "provider", "TBL")));
                Assert.Equal("dw_repo_blance_ly", w.dw_report.DataWindowObject);
                Assert.Equal(1, w.dw_report.RowCount);
                // The row shows the receiving voucher TBLV1, the supplier's name and sum_pay 95,
                // which is the 100 received less the 5 fee.
                Assert.Equal("TBLV1:联营甲:95.00", w.dw_report.GetItemString(1, "voucher") + ":" + w.dw_report.GetItemString(1, "provider_name") + ":" + w.dw_report.GetItemDecimal(1, "sum_pay").ToString("0.00"));
            }
            Program.zg.ExecuteSQLTransaction("delete from balance_fath where id like 'TBL%'; delete from balance_chi where id like 'TBL%'; delete from provider where code in ('TBLP','TBLJ');");
        }

        [Fact]
        public void VoucherBillIsVerifiedOnlyWhenItsLinesBalance()
        {
            // The accounts give 1405 a debit direction and 2202 a credit direction for the voucher
            // lines typed below.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from kd_facct where code in ('1405','2202'); insert into kd_facct(corpid,code,name,value) values('100001','1405','库存商品','D'),('100001','2202','应付帐款','C');"), Program.zg.ErrorMessage);
            using (w_bill_voucher w = Open<w_bill_voucher>("APP_180204"))
            {
                Assert.True(w.ue_addtive());
                // Debit 50 against credit 40 is deliberately unbalanced. Row 2 is inserted only
                // when the new bill has a single line.
                foreach (var line in new[] { new { row = 1, code = "1405", md = 50m, mc = 0m }, new { row = 2, code = "2202", md = 0m, mc = 40m } })
                {
                    if (w.dw_2.RowCount < line.row) w.dw_2.InsertRow(0);
                    Type(w.dw_2, line.row, "cdigest", "进货");
                    w.dw_2.SetItem(line.row, "inid", line.row);
                    Type(w.dw_2, line.row, "ccode", line.code);
                    Type(w.dw_2, line.row, "md", line.md.ToString());
                    Type(w.dw_2, line.row, "mc", line.mc.ToString());
                }
                // An unbalanced voucher can still be saved; only verifying it is refused.
                Assert.True(w.ue_save());
                Assert.False(w.ue_verify());
                // Raising the credit to 50 balances the lines, and the saved bill then verifies.
                Type(w.dw_2, w.dw_2.FindRow("ccode='2202'", 1, w.dw_2.RowCount), "mc", "50");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // The verifier is stored as the operator's name, 系统管理员.
                Assert.Equal("系统管理员", Get("select verifier from kd_voucher_fath where id='" + w.is_billid + "'"));
                Program.zg.ExecuteSQLTransaction("delete from kd_voucher_fath where id='" + w.is_billid + "'; delete from kd_voucher_chi where id='" + w.is_billid + "'; delete from kd_facct where code in ('1405','2202');");
            }
        }

        [Fact]
        public void InvoiceRecordAddsItsAmountToTheInvoicedSumOfItsSettlementUntilCancelled()
        {
            // Settlement TBV1 starts with 20 already invoiced out of 100.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from balance_fath where id='TBV1'; insert into balance_fath(id,corpid,bill_type,organ,provider,busdate,sum_bala,sum_invoice,verifier) values('TBV1','100001','厂商结算单','0001','TBVP',curdate(),100,20,'admin');"), Program.zg.ErrorMessage);
            using (w_bill_invoice w = Open<w_bill_invoice>("APP_180114"))
            {
                Assert.True(w.ue_addtive());
                int li_row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, li_row, "provider", "TBVP");
                Type(w.dw_1, li_row, "sum_paid", "30");
                Assert.True(w.ue_save());
                // With no settlement id (balaid) the invoice record is saved but not verified.
                Assert.False(w.ue_verify());
                Type(w.dw_1, li_row, "balaid", "TBV1");
                Assert.True(w.ue_save());
                // Once linked to TBV1 the record verifies and adds its 30 to the settlement's
                // invoiced sum: 20 + 30 = 50.
                Assert.True(w.ue_verify());
                Assert.Equal("50.00", Get("select sum_invoice from balance_fath where id='TBV1'"));
                // Cancelling the record takes the 30 back off, leaving 20.
                Assert.True(w.ue_cancel());
                Assert.Equal("20.00", Get("select sum_invoice from balance_fath where id='TBV1'"));
                Program.zg.ExecuteSQLTransaction("delete from pay_record where id='" + w.dw_1.GetItemString(li_row, "id") + "'; delete from balance_fath where id='TBV1';");
            }
        }

        [Fact]
        public void InvoiceRecordMadeCurrentShowsTheInvoicePageTheMallHostFinds()
        {
            string host = Host();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            // The listener answers one request, since BeginGetContext is called only once. The
            // reply is a JSON ReturnCode OK whose InvoiceInfo url points at TBV2.png on the same
            // host.
            listener.BeginGetContext(r => // the mall host's invoice lookup: the page of the bill's invoice
            {
                // Close makes the pending callback fire; without this check EndGetContext would
                // throw on the closed listener.
                if (!listener.IsListening) return; // closed unasked
                HttpListenerContext ctx = listener.EndGetContext(r);
                byte[] lb_reply = System.Text.Encoding.UTF8.GetBytes(xjson.to_string(new xdic("ReturnCode", "OK", "InvoiceInfo", new object[] { new xdic("url", host + "/TBV2.png") })));
                ctx.Response.OutputStream.Write(lb_reply, 0, lb_reply.Length);
                ctx.Response.Close();
            }, null);
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into pay_record(id,corpid,bill_type,organ,provider,busdate,sum_paid) values('TBV2','100001','税票记录单','0001','TBVP',curdate(),3);"), Program.zg.ErrorMessage);
            try
            {
                // MallHost tells the invoice window where to look up the bill's invoice page.
                WithOptions("[ServerInfo]\r\nMallHost=" + host + "\r\n", () =>
                {
                    using (w_bill_invoice w = Open<w_bill_invoice>("APP_180114"))
                    {
                        Assert.True(w.ue_query(new xdic("id", "TBV2"), null, true));
                        // Making tree row 1 current starts the lookup and loads the returned url
                        // into the browser control in Panel2.
                        w.dw_tree_RowNumberFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(1));
                        Control browser = w.splitContainer1.Panel2.Controls.OfType<CefWebBrowser>().Single();
                        // The page loads without blocking, so messages are pumped for up to 100 ×
                        // 50 ms, about five seconds, until the browser reports its address.
                        for (int i = 0; i < 100 && browser.Text == string.Empty; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                        Assert.Equal(host + "/TBV2.png", browser.Text);
                        Assert.True(browser.Visible);
                    }
                });
            }
            finally
            {
                listener.Close();
                Program.zg.ExecuteSQLTransaction("delete from pay_record where id='TBV2';");
            }
        }

        [Fact]
        public void OnlinePayReportDownloadsTheProviderStatementIntoTheOrdersAndShowsIt()
        {
            // The order number carries the current tick count, so each run makes a new order. The
            // payment time is stamped now, so that day's statement lists it.
            string host = Host(), order = "OP" + DateTime.Now.Ticks, now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The payment server accepts the one key pair given here. It serves both the payment
            // calls and the statement download below.
            using (new PayProviderStub.PayServer(host + "/", new Dictionary<string, string> { { "<ACCESS_KEY_1>", "<SECRET_KEY_1>" } }))
            {
                // the till's payment, which the statement of the day then lists
                n_onlinepay pay = n_onlinepay.GetInterFace("", "n_onlinepay_dlb");
                pay.sys_config = new xdic("AppID", "C100001", "store_id", "S0001", "agentid", "<AGENT_NUM_1>", "ApiHost", host);
                pay.OnlinePay(new xdic("Func", "createandpay", "order_sn", order, "cur_pay", "12.50", "ScanPayNo", "134567890123456789", "busdate", now));
                // Posting to /buyer/pay completes the buyer's side of the order, so the statement
                // shows it paid.
                new WebClient().UploadString(host + "/buyer/pay?order=" + order, string.Empty);

                // These service settings are process-wide: the AppSecrect key and the 哆啦宝门店
                // merchant data used when the statement is downloaded.
                SQLDbConnection.ServiceSettings["AppSecrect"] = "k3y";
                SQLDbConnection.ServiceSettings["哆啦宝门店"] = xjson.to_string(new xdic("AgentID", "S0001", "AppID", "C100001", "agentid", "<AGENT_NUM_1>", "ApiHost", host));
                // Clears SYSTEM tokens of stores beginning 0001 and old OP orders, then adds a 哆啦宝
                // token for store 0002OP.
                Assert.True(Program.zg.ExecuteSQLTransaction("delete from sys_token where type='SYSTEM' and organ like '0001%'; delete from order_sn where order_sn like 'OP%'; insert into sys_token(corpid,organ,type,parm) values('100001','0002OP','SYSTEM','" + xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "哆啦宝") }), "k3y") + "');"), Program.zg.ErrorMessage);
                // the store's token: its interface typed in 支付通道令牌 and registered at the service host, which keeps it for the store
                string service = Host();
                // The vendor API server plays the service host at which a newly saved token is
                // registered.
                using (new VendorApiStub.VendorApiServer(service + "/"))
                    WithOptions("[ServerInfo]\r\nServiceHost=" + service + "\r\n", () =>
                    {
                        using (w_sys_token_set t = Open<w_sys_token_set>("APP_170202"))
                        {
                            Assert.True(t.ue_addtive());
                            int li_row = t.dw_report.il_CurrentRow;
                            // The new token row is for store 0001OP, with interface type 哆啦宝, and
                            // is saved through the token window.
                            Type(t.dw_report, li_row, "organ", "0001OP");
                            Type(t.dw_report, li_row, "type", "哆啦宝");
                            Assert.True(t.ue_save());
                        }
                    });
                // The download opens a 查询条件 dialog. This Idle handler confirms it with OK as soon
                // as the message loop goes idle.
                EventHandler ok = (o, e) => { Form q = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == "查询条件"); if (q != null) q.DialogResult = DialogResult.OK; };
                Application.Idle += ok;
                try
                {
                    using (w_repo_onlinepay w = new w_repo_onlinepay())
                    {
                        w.Show();
                        // RightMenuClicked is called here with the menu text itself as sender, not
                        // with a Button.
                        w.RightMenuClicked("下载对帐单", EventArgs.Empty);
                        // Downloading the statement writes the paid 12.50 and status 1 into the
                        // order's order_sn row.
                        Assert.Equal("12.50:1", Get("select concat(sum_paid,':',status) from order_sn where order_sn='" + order + "'"));
                        int row = w.dw_report.FindRow("order_sn='" + order + "'", 1, w.dw_report.RowCount);
                        Assert.True(row > 0);
                        Assert.Equal(12.5m, w.dw_report.GetItemDecimal(row, "sum_paid"));
                    }
                }
                finally
                {
                    // The Idle handler is removed even when the test fails, so it cannot confirm
                    // query dialogs in later tests.
                    Application.Idle -= ok;
                    Program.zg.ExecuteSQLTransaction("delete from sys_token where organ in ('0001OP','0002OP');");
                }
            }
        }
    
        [Fact]
        public void StoreWideDiscountIsSavedVerifiedIntoThePromotionListAndReopened()
        {
            using (w_bill_shopagio w = new w_bill_shopagio())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                // A new store-wide discount gets an id beginning 01QC. Its default end date is
                // seven days after today.
                Assert.StartsWith("01QC", ls_id);
                Assert.Equal(DateTime.Today.AddDays(7), w.dw_1.GetItemDateTime(1, "enddate"));
                Type(w.dw_1, 1, "agio", "90");
                // Typing the barcode into the code column resolves it to the goods code T9001, and
                // the header's agio of 90 is copied onto the line.
                Type(w.dw_2, 1, "code", "6900000090011");
                Assert.Equal("T9001", w.dw_2.GetItemString(1, "code"));
                Assert.Equal(90m, w.dw_2.GetItemDecimal(1, "agio"));
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Verifying writes the promotion price into pop_info as the goods price times 0.9,
                // rounded to two places.
                Assert.Equal(Get("select round(price*0.9,2) from commodity where code='T9001'"), Get("select price from pop_info where id='" + ls_id + "' and code='T9001'"));

                using (w_bill_shopagio w2 = new w_bill_shopagio())
                {
                    w2.Show();
                    // A second window reopened by id shows the bill verified, with its rate and
                    // its one line.
                    Assert.True(w2.ue_query(new xdic("id", ls_id), null, true));
                    Assert.True(w2.ib_verify);
                    Assert.Equal(90m, w2.dw_1.GetItemDecimal(1, "agio"));
                    Assert.Equal(1, w2.dw_2.RowCount);
                }
            }
        }

        [Fact]
        public void APromotionWithoutADiscountRateIsNotVerified()
        {
            using (w_bill_shopagio w = new w_bill_shopagio())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                Assert.True(w.ue_save());
                // With no discount rate the bill saves but is refused on verify, and adjust_fath
                // keeps an empty verifier.
                Assert.False(w.ue_verify());
                Assert.False(w.ib_verify);
                Assert.Equal(string.Empty, Get("select verifier from adjust_fath where id='" + w.is_billid + "'"));
            }
        }
    
        [Fact]
        public void StockCountSetsTheShelfStockToTheCountedQuantityOnVerifyAndReopens()
        {
            // Starts the shelf stock of T9001 in department 000101 at 10.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from cur_stock where code='T9001' and depart='000101'; insert into cur_stock(corpid,organ,depart,code,amount) values('100001','0001','000101','T9001',10);"), Program.zg.ErrorMessage);
            using (w_bill_check w = new w_bill_check())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                Assert.StartsWith("01PD", ls_id);
                Type(w.dw_1, 1, "busdate", DateTime.Today.ToString("yyyy-MM-dd"));
                Type(w.dw_1, 1, "organ", "0001");
                Type(w.dw_1, 1, "import", "000101");
                // The barcode resolves to T9001; the counted amount typed is 7.
                Type(w.dw_2, 1, "code", "6900000090011");
                Assert.Equal("T9001", w.dw_2.GetItemString(1, "code"));
                Type(w.dw_2, 1, "amount", "7");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Verifying sets the stock to the counted 7 rather than adding 7 to the 10.
                Assert.Equal("7.000", Get("select sum(amount) from cur_stock where organ='0001' and depart='000101' and code='T9001'"));

                using (w_bill_check w2 = new w_bill_check())
                {
                    w2.Show();
                    Assert.True(w2.ue_query(new xdic("id", ls_id), null, true));
                    Assert.True(w2.ib_verify);
                    // The reopened bill still shows the stock at count time, 10, next to the
                    // counted 7.
                    Assert.Equal(10m, w2.dw_2.GetItemDecimal(1, "stock_amou"));
                    Assert.Equal(7m, w2.dw_2.GetItemDecimal(1, "amount"));
                }
            }
        }
    
        [Fact]
        public void CardClassPointsPerCategoryBecomeThePointsRuleOnVerify()
        {
            // Clears every points rule of card class GOLD, so the row checked below can only come
            // from this bill.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from vip_integral_sort where type='GOLD';"), Program.zg.ErrorMessage);
            using (w_bill_integral_sort w = new w_bill_integral_sort())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                // A new bill with no card class and no lines is refused on verify.
                Assert.False(w.ue_verify());
                Type(w.dw_1, 1, "type", "GOLD");
                Type(w.dw_2, 1, "code", "01");
                Type(w.dw_2, 1, "integral", "2");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // The rule for category 01 gets 2 points, stored with the id of the bill that set
                // it.
                Assert.Equal("2.00:" + ls_id, Get("select concat(integral,':',billid) from vip_integral_sort where type='GOLD' and sort='01'"));
            }
        }
    
        [Fact]
        public void SettlementReportShowsOnlyTheUnpaidSettlementsOfTheSupplierWhenAsked()
        {
            // RB1 (70) has no payment, and RB2 (50) is paid in full by payment record RBP2.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from balance_fath where id like 'RB%'; delete from pay_record where id like 'RB%';
                insert into balance_fath(id,corpid,bill_type,organ,provider,busdate,sum_pay,verifier) values('RB1','100001','厂商结算单','0001','T902',curdate(),70,'admin'),('RB2','100001','厂商结算单','0001','T902',curdate(),50,'admin');
                insert into pay_record(id,corpid,bill_type,provider,balaid,busdate,sum_paid) values('RBP2','100001','付款记录单','T902','RB2',curdate(),50);"), Program.zg.ErrorMessage);
            using (w_repo_balance r = new w_repo_balance())
            {
                r.Show();
                Assert.True(r.ue_query(new xdic("provider", "T902", "paystatu", "未付款"), null, true));
                // Other settlements of T902 may be listed too, so only ids beginning RB are
                // compared.
                Assert.Equal("RB1", string.Join(",", Enumerable.Range(1, r.dw_report.RowCount).Select(i => r.dw_report.GetItemString(i, "id")).Where(id => id.StartsWith("RB"))));
                Assert.True(r.ue_query(new xdic("provider", "T902", "paystatu", "已付款"), null, true));
                Assert.Equal("RB2", string.Join(",", Enumerable.Range(1, r.dw_report.RowCount).Select(i => r.dw_report.GetItemString(i, "id")).Where(id => id.StartsWith("RB"))));
            }
        }
    
        [Fact]
        public void TransferBillMovesTheStockFromTheSendingToTheReceivingDepartmentOnVerify()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from sys_depart where code='000102'; delete from cur_stock where code='T9001' and depart in ('000101','000102');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','000102','日化部','0001','0001','S2');"), Program.zg.ErrorMessage);
            // An empty configuration entry is put in for w_bill_move before the window is built.
            Program.appconfig["w_bill_move"] = new xdic();
            using (w_bill_move w = new w_bill_move())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                Assert.StartsWith("01DB", ls_id);
                Type(w.dw_1, 1, "export", "000101");
                // With only the sending department typed, the transfer is refused on verify.
                Assert.False(w.ue_verify());
                Type(w.dw_1, 1, "import", "000102");
                Type(w.dw_2, 1, "code", "6900000090011");
                Assert.Equal("T9001", w.dw_2.GetItemString(1, "code"));
                Type(w.dw_2, 1, "amount", "3");
                Type(w.dw_2, 1, "costprice", "6");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Three units move: the sending department 000101 drops to -3 and the receiving
                // 000102 rises to 3.
                Assert.Equal("000101:-3.000,000102:3.000", Get("select group_concat(concat(depart,':',amount) order by depart) from cur_stock where code='T9001' and depart in ('000101','000102')"));
                // The receiving posting in account costs 3 units × 6 = 18.
                Assert.Equal("18.00", Get("select sum_cost from account where billid='" + ls_id + "' and amount>0"));

                using (w_bill_move w2 = new w_bill_move())
                {
                    w2.Show();
                    Assert.True(w2.ue_query(new xdic("id", ls_id), null, true));
                    Assert.True(w2.ib_verify);
                    Assert.Equal(3m, w2.dw_2.GetItemDecimal(1, "amount"));
                }
            }
        }
            [Fact]
        public void SupplierSettlementTakesTheTickedBalanceOfItsBillsOnVerify()
        {
            using (w_bill_balance w = new w_bill_balance())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                Assert.StartsWith("01JS", ls_id);
                Type(w.dw_1, 1, "provider", "T902");
                Type(w.dw_1, 1, "organ", "0001");
                // The line's voucher is made unique per run from the bill's own id.
                w.dw_2.SetItem(1, "voucher", "R" + ls_id);
                w.dw_2.SetItem(1, "occur_sum", 100);
                w.dw_2.SetItem(1, "sum_paid", 30);
                Type(w.dw_2, 1, "resu", "1");
                // The balance taken is what is left after earlier payments: 100 - 30 = 70.
                Assert.Equal(70m, w.dw_2.GetItemDecimal(1, "reced_sum"));
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Verifying records sum_bala 70 while sum_pay stays 0, since the settlement itself
                // pays nothing.
                Assert.Equal("70.00 0.00", Get("select concat(sum_bala,' ',sum_pay) from balance_fath where id='" + ls_id + "'"));
            }
        }
    

        [Fact]
        public void ExpenseClaimTakesTheTickedLinesAsItsAmountOnVerifyAndReopens()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from personnel where code='T9E1'; insert into personnel(corpid,code,name,organ,type) values('100001','T9E1','报销员甲','0001','职员');"), Program.zg.ErrorMessage);
            using (w_bill_fee w = new w_bill_fee())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                Assert.StartsWith("01BX", ls_id);
                // The claimant T9E1 is a staff member seeded in personnel; on this bill the
                // provider column carries staff codes.
                Type(w.dw_1, 1, "provider", "T9E1");
                Type(w.dw_2, 1, "voucher", "差旅费");
                Type(w.dw_2, 1, "occur_sum", "120");
                w.dw_2.SetItem(1, "sum_paid", 20);
                Type(w.dw_2, 1, "resu", "1");
                // The claim takes 120 less the 20 already paid, so 100.
                Assert.Equal(100m, w.dw_2.GetItemDecimal(1, "reced_sum"));
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Only a verified bill (non-empty verifier) carries the claimed 100 as sell_cost.
                Assert.Equal("100.00", Get("select sell_cost from balance_fath where id='" + ls_id + "' and verifier<>''"));
                using (w_bill_fee w2 = new w_bill_fee())
                {
                    w2.Show();
                    Assert.True(w2.ue_query(new xdic("id", ls_id), null, true));
                    Assert.True(w2.ib_verify);
                    Assert.Equal("差旅费", w2.dw_2.GetItemString(1, "voucher"));
                }
            }
            Program.zg.ExecuteSQLTransaction("delete from personnel where code='T9E1';");
        }

        [Fact]
        public void ExpenseClaimQueriedByALinesNameListsOnlyTheBillsWithSuchALine()
        {
            const string clean = "delete from balance_chi where id in (select id from balance_fath where provider='T9E2'); delete from balance_fath where provider='T9E2'; delete from personnel where code='T9E2';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into personnel(corpid,code,name,organ,type) values('100001','T9E2','报销员乙','0001','职员');"), Program.zg.ErrorMessage);
            // InFrame and Sheet open the expense sheet inside the main frame, and bar gives its
            // toolbar items by name.
            InFrame(frame =>
            {
                w_bill_fee w = Sheet<w_bill_fee>(frame, "费用报销单", out ToolStripItemCollection bar);
                string[] ls_ids = new string[2];
                for (int i = 0; i < 2; i++)
                {
                    // Each pass adds a new bill through the toolbar and saves it with one line of
                    // 50, so two bills differ only in their line name.
                    bar["m_new"].PerformClick();
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T9E2");
                    Type(w.dw_2, 1, "voucher", i == 0 ? "T9E2会议费" : "T9E2办公费");
                    Type(w.dw_2, 1, "occur_sum", "50");
                    bar["m_save"].PerformClick();
                    ls_ids[i] = w.is_billid;
                }
                // The name condition "T9E2会议" matches only the 会议费 line, so the tree keeps the
                // first bill alone.
                Assert.True(QueryInDialog(w, new xdic("name", "T9E2会议")));
                Assert.Equal(ls_ids[0], string.Join(",", Enumerable.Range(1, w.dw_tree.RowCount).Select(r => w.dw_tree.GetItemString(r, "id"))));
            });
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void BankPaymentPaysItsSettlementBillsOnVerifyAndRefusesMoreThanIsOwed()
        {
            // Settlement T9PS1 owes 300 - 100 = 200.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from balance_fath where id='T9PS1'; insert into balance_fath(id,corpid,bill_type,organ,provider,sum_bala,sum_pay,verifier) values('T9PS1','100001','厂商结算单','0001','T902',300,100,'admin');"), Program.zg.ErrorMessage);
            // The same payment is tried twice: 250 is more than the 200 owed, and 200 is exactly
            // what is owed.
            foreach (decimal ld_pay in new[] { 250m, 200m })
                using (w_bill_bankpay w = new w_bill_bankpay())
                {
                    w.Show();
                    Assert.True(w.ue_addtive());
                    Assert.StartsWith("01FQ", w.is_billid);
                    Type(w.dw_1, 1, "provider", "T902");
                    w.dw_2.SetItem(1, "voucher", "T9PS1");
                    w.dw_2.SetItem(1, "occur_sum", 300);
                    w.dw_2.SetItem(1, "sum_paid", 100);
                    Type(w.dw_2, 1, "reced_sum", ld_pay.ToString());
                    Type(w.dw_2, 1, "resu", "1");
                    Assert.True(w.ue_save());
                    // Only the 200 payment verifies; the 250 one saves but is refused.
                    Assert.Equal(ld_pay == 200m, w.ue_verify());
                }
            // Only the accepted payment is added: 100 + 200 = 300.
            Assert.Equal("300.00", Get("select sum_pay from balance_fath where id='T9PS1'"));
            Program.zg.ExecuteSQLTransaction("delete from balance_fath where id='T9PS1'; delete from account_prov where provider='T902' and bill_type='厂商付款确认登记单';");
        }

        [Fact]
        public void BankPaymentPicksTheTickedSettlementsOfItsSupplierAndPaysThemAndTheSupplierOnVerify()
        {
            // the supplier is owed 280 (300 less 100 paid, and 80) in 厂商未付款报表
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from account_prov where provider='T902' and (voucher like 'T9PR%' or bill_type='厂商付款确认登记单');
                insert into account_prov(corpid,voucher,bill_type,busdate,organ,provider,occur_sum,sum_paid) values('100001','T9PR2','商品验收单',curdate(),'0001','T902',300,100),('100001','T9PR3','商品验收单',curdate(),'0001','T902',80,0);
                delete from balance_fath where id like 'T9PS%'; insert into balance_fath(id,corpid,bill_type,organ,provider,busdate,sum_bala,sum_pay,verifier) values
                ('T9PS2','100001','厂商结算单','0001','T902','2026-03-02',300,100,'admin'),('T9PS3','100001','厂商结算单','0001','T902','2026-03-05',80,0,'admin'),('T9PS4','100001','厂商结算单','0001','T901','2026-03-05',50,0,'admin');"), Program.zg.ErrorMessage);
            // Holds the ids the batch dialog lists, captured inside the dialog handler for the
            // checks after it closes.
            List<string> listed = null;
            using (w_bill_bankpay w = Open<w_bill_bankpay>("APP_180107"))
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T902");
                // Every settlement except T9PS2 is unticked before the batch dialog is confirmed
                // with OK.
                WithDialog<w_basic_batch>(d =>
                {
                    listed = Enumerable.Range(1, d.dw_preview.RowCount).Select(i => d.dw_preview.GetItemString(i, "id")).ToList();
                    for (int i = 1; i <= d.dw_preview.RowCount; i++)
                        if (d.dw_preview.GetItemString(i, "id") != "T9PS2") Type(d.dw_preview, i, "ifchoosed", "0");
                    d.DialogResult = DialogResult.OK;
                }, () => Press(w, "检索数据"));
                // Only T902's open settlements are listed, T9PS3 before T9PS2; T9PS4 belongs to
                // T901.
                Assert.Equal(new[] { "T9PS3", "T9PS2" }, listed.Where(id => id.StartsWith("T9PS")));
                // The picked T9PS2 fills one line with what it still owes: 300 - 100 = 200.
                Assert.Equal("T9PS2 200.00", string.Join(",", Enumerable.Range(1, w.dw_2.RowCount).Select(i => w.dw_2.GetItemString(i, "voucher") + " " + w.dw_2.GetItemDecimal(i, "reced_sum").ToString("0.00"))));
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
            }
            // Verifying pays T9PS2 up to its 300, and the unticked T9PS3 keeps 0.
            Assert.Equal("300.00 0.00", Get("select group_concat(sum_pay order by id separator ' ') from balance_fath where id in ('T9PS2','T9PS3')"));
            xdic lx_today = new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "provider", "T902");
            // The supplier's unpaid total falls from 280 to 80: T9PR2's remaining 200 is paid and
            // T9PR3's 80 is still open.
            Assert.Equal("T902:80.00", StockAccountTests.Rows("APP_180133", lx_today, "provider,sum_wfk"));
            // The payment shows in the payment report as one 厂商付款确认登记单 line of 200.
            Assert.Contains("厂商付款确认登记单:200.00", StockAccountTests.Rows("APP_180129", lx_today, "bill_type,sum_paid").Split('|'));
            Program.zg.ExecuteSQLTransaction("delete from balance_fath where id like 'T9PS%'; delete from account_prov where provider='T902' and (voucher like 'T9PR%' or bill_type='厂商付款确认登记单');");
        }

        [Fact]
        public void PayablesReportShowsWhatIsUnpaidPerSupplierInTheDays()
        {
            // For T902 in March, 500 - 200 plus 80 is unpaid. T9AP3 is fully paid, and T9AP4 falls
            // in April.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from account_prov where voucher like 'T9AP%';
                insert into account_prov(corpid,voucher,bill_type,busdate,organ,provider,occur_sum,sum_paid) values
                ('100001','T9AP1','商品验收单','2026-03-02','0001','T902',500,200),('100001','T9AP2','商品验收单','2026-03-03','0001','T902',80,0),
                ('100001','T9AP3','商品验收单','2026-03-03','0001','T901',100,100),('100001','T9AP4','商品验收单','2026-04-09','0001','T902',70,0);"), Program.zg.ErrorMessage);
            using (w_repo_provider_wfk w = new w_repo_provider_wfk())
            {
                w.Show();
                Assert.True(w.ue_query(new xdic("startdate", new DateTime(2026, 3, 1), "enddate", new DateTime(2026, 3, 31)), null, true));
                // A single row is expected: T902 with 300 + 80 = 380 unpaid. T901 has nothing
                // unpaid, so it has no row.
                Assert.Equal(new[] { "T902:已有供应商:380.00" }, w.dw_report.ExportJson(1, w.dw_report.RowCount).Select(r => r.GetString("provider") + ":" + r.GetString("provider_name") + ":" + r.GetDecimal("sum_wfk").ToString("0.00")));
            }
            Program.zg.ExecuteSQLTransaction("delete from account_prov where voucher like 'T9AP%';");
        }

        [Fact]
        public void VoucherRuleTakesTheAccountOfItsCodeIsVerifiedOnlyWithBothSidesAndPostedOnce()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from kd_facct where code in ('T1405','T2202'); insert into kd_facct(corpid,code,name,value) values('100001','T1405','库存商品','D'),('100001','T2202','应付帐款','C');"), Program.zg.ErrorMessage);
            using (w_voucher_set w = new w_voucher_set())
            {
                w.Show();
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                Type(w.dw_1, 1, "billtype", "进货单");
                // Loads the line's drop-down of accounts, so that a typed account code fills in
                // its name and direction.
                w.DataWindowChildLoadInfo(null, w.dw_2);
                Type(w.dw_2, 1, "code", "T1405");
                // Account T1405 brings its name 库存商品 and direction D, and the line is numbered 1.
                Assert.Equal("库存商品:D:1", w.dw_2.GetItemString(1, "name") + ":" + w.dw_2.GetItemString(1, "fdc") + ":" + w.dw_2.GetItemDecimal(1, "no"));
                Assert.True(w.ue_save());
                // A rule with only a debit line saves but is refused on verify.
                Assert.False(w.ue_verify());
                NextLine(w.dw_2);
                Type(w.dw_2, 2, "code", "T2202");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                Assert.Equal("T1405D,T2202C", Get("select group_concat(concat(code,fdc) order by no) from kd_voucher_set_chi where id='" + ls_id + "'"));
                // The first treasurer sign-off is accepted and stores the operator's name.
                Assert.True(w.ue_treasurer(""));
                Assert.Equal("系统管理员", Get("select treasurer from kd_voucher_set_fath where id='" + ls_id + "'"));
                // Signing off a second time is refused.
                Assert.False(w.ue_treasurer(""));
            }
            Program.zg.ExecuteSQLTransaction("delete from kd_facct where code in ('T1405','T2202'); delete from kd_voucher_set_chi where code in ('T1405','T2202');");
        }

        [Fact]
        public void StandingStockBillTypedUnderItsTitlesMakesTheGoodsStandingWithItsLimits()
        {
            // Deletes the U5 goods, their sell_data and every adjust bill with a U5 line. The
            // adjust_fath rows are deleted before adjust_chi, because their ids are found through
            // adjust_chi.
            const string clean = "delete from commodity where code like 'U5%'; delete from sell_data where code like 'U5%'; delete from adjust_fath where id in (select id from adjust_chi where code like 'U5%'); delete from adjust_chi where code like 'U5%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('U5G1','测试常备','','个','单品',10,6);
                insert into sell_data(organ,depart,busdate,code,min_stock,max_stock) values('0001','000101',curdate(),'U5G1',1,9);"), Program.zg.ErrorMessage);
            try
            {
                w_bill_stock_prop w = Open<w_bill_stock_prop>("APP_150119"); // 常备库存设置单
                Assert.True(w.ue_addtive());
                Type(w.dw_2, 1, "code", "U5G1");
                // On this bill the columns price_new, memp_new and state carry the titles 新最小库存,
                // 新最大库存 and 常备. Typing the code fills them from sell_data's limits 1 and 9, and
                // state starts at 否.
                Assert.Equal("新最小库存:1|新最大库存:9|常备:否", string.Join("|", new[] { "price_new", "memp_new", "state" }.Select(c => w.dw_2.Describe(c + "_t.text") + ":" + (c == "state" ? w.dw_2.GetItemString(1, c) : w.dw_2.GetItemDecimal(1, c).ToString("0")))));
                Type(w.dw_2, 1, "price_new", "3");
                Type(w.dw_2, 1, "memp_new", "30");
                Type(w.dw_2, 1, "state", "是");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Verifying writes the new limits 3 and 30 into sell_data and sets mast_stock to 1
                // for the 是 typed.
                Assert.Equal("3.0000:30.0000:1", Get("select concat(min_stock,':',max_stock,':',mast_stock) from sell_data where code='U5G1'"));
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void CommissionSearchPutsTheStoresNewCategoriesUnderTheirColumnsAndSavesThem()
        {
            const string clean = "delete from comm_sort where code like 'U5%'; delete from percent_sort_set where sort like 'U5%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into comm_sort(code,name) values('U5','测试大类'),('U501','测试小类');"), Program.zg.ErrorMessage);
            try
            {
                w_percent_sort_set w = Open<w_percent_sort_set>("APP_190203"); // 提成设置
                // Clicking store 0001 in the tree selects the store that the new categories are
                // searched for.
                ClickCell(w.dw_tree, w.dw_tree.FindRow("code='0001'", 1, w.dw_tree.RowCount), "code");
                WithDialog<Form>(d =>
                {
                    // The handler only fills the 查询条件 dialog, and only until it has been confirmed
                    // once.
                    if (d.Text != "查询条件" || d.DialogResult == DialogResult.OK) return;
                    n_dwobject q = (n_dwobject)d.Controls.Find("dw_query", true)[0];
                    // The search asks for categories under U5, with a points line of 500 and a
                    // rate of 1.5.
                    foreach (string[] kv in new[] { new[] { "sort", "U5" }, new[] { "integral_line", "500" }, new[] { "integral", "1.5" } }) Type(q, 1, kv[0], kv[1]);
                    d.DialogResult = DialogResult.OK;
                }, () => Press(w, "自动检索新类别"));
                Assert.True(w.ue_save());
                // The search adds both U5 and its subcategory U501 for store 0001 as 类别提成设置 rows,
                // with the typed line and rate.
                Assert.Equal("0001:U5:类别提成设置:500.00:1.50,0001:U501:类别提成设置:500.00:1.50", Get("select group_concat(concat(organ,':',sort,':',bill_type,':',integral_line,':',integral) order by sort) from percent_sort_set where sort like 'U5%'"));
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void GoodsWithoutABarcodeTypedByCodeStayThemselvesOnARequestAndACount()
        {
            // Removes the U5 goods and every request and count bill with a U5 line. Each header
            // row is deleted before its lines, because the header ids are found through the lines.
            const string clean = @"delete from commodity where code like 'U5%'; delete from billdata_fath where id in (select id from billdata_chi where code like 'U5%'); delete from billdata_chi where code like 'U5%';
                delete from check_fath where id in (select id from check_chi where code like 'U5%'); delete from check_chi where code like 'U5%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('U5G1','测试甲','','个','单品',10,6),('U5G2','测试乙','','个','单品',10,6);"), Program.zg.ErrorMessage);
            try
            {
                w_bill_stockapply a = Open<w_bill_stockapply>("APP_150105"); // 要货申请单
                Assert.True(a.ue_addtive());
                // U5G2 is typed first and U5G1 second. The saved lines must keep each code with
                // its own amount, even though both goods have an empty barcode.
                Type(a.dw_2, 1, "code", "U5G2");
                Type(a.dw_2, 1, "amount", "2");
                NextLine(a.dw_2);
                Type(a.dw_2, 2, "code", "U5G1");
                Type(a.dw_2, 2, "amount", "3");
                Assert.True(a.ue_save());
                Assert.Equal("U5G1:3.000,U5G2:2.000", Get("select group_concat(concat(code,':',amount) order by code) from billdata_chi where id='" + a.is_billid + "'"));
                a.Close();
                w_bill_check c = Open<w_bill_check>("APP_160118"); // 商品实盘单
                Assert.True(c.ue_addtive());
                Type(c.dw_1, c.dw_1.il_CurrentRow, "import", "000101");
                Type(c.dw_2, 1, "code", "U5G2");
                Type(c.dw_2, 1, "amount", "4");
                Assert.True(c.ue_save());
                // The count bill keeps U5G2 with its amount of 4.
                Assert.Equal("U5G2:4.000", Get("select group_concat(concat(code,':',amount)) from check_chi where id='" + c.is_billid + "'"));
                c.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void CorrectionBillOfOnlyNegativeLinesIsApprovedAndTakesTheStockDown()
        {
            const string clean = @"delete from commodity where code like 'U5%'; delete from cur_stock where code like 'U5%'; delete from account where code like 'U5%';
                delete from billdata_fath where id in (select id from billdata_chi where code like 'U5%'); delete from billdata_chi where code like 'U5%';";
            // Starts both goods at 5 in department 000101.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('U5G1','测试甲','','个','单品',10,6),('U5G2','测试乙','','个','单品',10,6);
                insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','000101','U5G1',5,30),('100001','0001','000101','U5G2',5,30);"), Program.zg.ErrorMessage);
            try
            {
                w_bill_stockmodi w = Open<w_bill_stockmodi>("APP_160181"); // 库存修正单
                Assert.True(w.ue_addtive());
                Type(w.dw_1, w.dw_1.il_CurrentRow, "export", "000101");
                Type(w.dw_2, 1, "code", "U5G1");
                Type(w.dw_2, 1, "amount", "-1");
                NextLine(w.dw_2);
                Type(w.dw_2, 2, "code", "U5G2");
                Type(w.dw_2, 2, "amount", "-2");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Verifying lowers the stock by the negative amounts: 5 - 1 = 4 and 5 - 2 = 3.
                Assert.Equal("U5G1:4.000,U5G2:3.000", Get("select group_concat(concat(code,':',s) order by code) from (select code,sum(amount) s from cur_stock where depart='000101' and code like 'U5%' group by code) t"));
                w.Close();
                // the other postings still want a line above zero: a loss bill of a negative line is refused
                w_bill_lose l = Open<w_bill_lose>("APP_160111"); // 商品报损单
                Assert.True(l.ue_addtive());
                Type(l.dw_1, l.dw_1.il_CurrentRow, "export", "000101");
                Type(l.dw_2, 1, "code", "U5G1");
                Type(l.dw_2, 1, "amount", "-1");
                Assert.True(l.ue_save());
                // The same negative line on a loss bill saves but is refused on verify.
                Assert.False(l.ue_verify());
                l.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void CorrectionBillTakesTheStoresStockDepartmentTypedAfterAClickInItsCell()
        {
            w_bill_stockmodi w = Open<w_bill_stockmodi>("APP_160181"); // 库存修正单
            Assert.True(w.ue_addtive());
            int li_row = w.dw_1.il_CurrentRow;
            List<string> messages = new List<string>();
            // Every message box raised during the typing is recorded by its private msgbox_text
            // field and closed with OK.
            WithDialog<Form>(d =>
            {
                if (!d.GetType().Name.Contains("MessageBox")) return;
                messages.Add(Convert.ToString(d.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(d)));
                d.DialogResult = DialogResult.OK;
            }, () =>
            {
                // a click in 出库部门 narrows its list to the stock departments of the store's own stores (SYS.__sys_organ)
                ClickCell(w.dw_1, li_row, "export");
                // 000201 is outside the narrowed list, so it is refused with a message, and 000101
                // is then typed in its place.
                Type(w.dw_1, li_row, "export", "000201"); // a department of store 0002
                Type(w.dw_1, li_row, "export", "000101");
            });
            // Exactly one message is expected, raised by the refused department.
            Assert.Equal(new[] { "无效的出货部门！" }, messages);
            Assert.Equal("000101", w.dw_1.GetItemString(li_row, "export"));
            w.Dispose();
        }

        [Fact]
        public void FinanceDepartmentMapTakesAChangedAndANewRowOnSave()
        {
            // Deletes the U5D row and blanks every finance code beginning U5, so the check below
            // sees only what this test saves.
            const string clean = "delete from kd_depart_set where code='U5D'; update kd_depart_set set kd_code='' where kd_code like 'U5%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean), Program.zg.ErrorMessage);
            w_kd_depart_set w = Open<w_kd_depart_set>("APP_180206"); // 财务部门对照
            try
            {
                Assert.True(QueryInDialog(w, new xdic()));
                // An existing row, department 000101, is changed to finance code U5K1.
                Type(w.dw_report, w.dw_report.FindRow("code='000101'", 1, w.dw_report.RowCount), "kd_code", "U5K1");
                Assert.True(w.ue_addtive());
                Type(w.dw_report, w.dw_report.il_CurrentRow, "code", "U5D");
                Type(w.dw_report, w.dw_report.il_CurrentRow, "kd_code", "U5K2");
                Assert.True(w.ue_save());
                // One save writes both the changed 000101 row and the new U5D row.
                Assert.Equal("000101:U5K1|U5D:U5K2", Get("select group_concat(concat(code,':',kd_code) order by code separator '|') from kd_depart_set where kd_code like 'U5%'"));
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }
    }
}
