// Supplier bills and dialogs behind the licence check: the order and the return bill mailed to their supplier, the tabbed supplier record, the supplier chooser, the supplier/contract-fee/nature correction bills, the pay record, fee and consignment bills and the supplier account reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, suppliers T95P1/T95P2, goods T9501, a verified order, a contract fee and a settlement.</summary>
    public class SupplierFixture : IDisposable
    {
        /// <summary>
        /// Ids of bills the tests create. Dispose deletes them from the adjust, fee-line and pay
        /// tables, where the prefixes in Clean would not catch them.
        /// </summary>
        public readonly List<string> Bills = new List<string>();
        /// <summary>
        /// Covers three prefixes: T95 for the mail, contract and pay tests, TS4 for the consignment
        /// and account tests, TU5 for the contract and cost tests.
        /// </summary>
        const string Clean = @"delete from contract_fee where id in (select id from contract where provider='T95P1'); delete from contract_organ where id in (select id from contract where provider='T95P1'); delete from contract where provider='T95P1'; delete from code_list where class='55' and code like 'T95F%';
            delete from provider where code like 'T95%'; delete from commodity where code='T9501'; delete from account_bank where billid in (select id from pay_record where provider like 'T95%'); delete from pay_record where provider like 'T95%'; delete from account_prov where provider like 'T95%'; delete from sys_finance where code='T95A'; delete from billdata_fath where id like 'T95%'; delete from billdata_chi where id like 'T95%';
            delete from provider_send where id like 'T95%'; delete from contract where id like 'T95%'; delete from contract_fee where kd like 'T95%'; delete from balance_fath where id like 'T95%';
            delete from provider where code like 'TS4%'; delete from account_prov where provider like 'TS4%'; delete from pay_record where provider like 'TS4%'; delete from balance_fath where id like 'TS4%'; delete from balance_chi where id like 'TS4%';
            delete from shopsell_fath where id like 'TS4%'; delete from shopsell_chi where id like 'TS4%'; delete from account where provider like 'TS4%'; delete from fee_fath where provider like 'TS4%'; delete from fee_chi where provider like 'TS4%'; delete from account_fee where provider like 'TS4%'; delete from account_client where client like 'TS4%';
            delete from provider where code like 'TU5%'; delete from contract where id like 'TU5%'; delete from contract_fee where id like 'TU5%'; delete from contract_organ where id like 'TU5%'; delete from provider_license where kd like 'TU5%'; delete from costadjust_fath where id like 'TU5%'; delete from costadjust_chi where id like 'TU5%';";

        public SupplierFixture()
        {
            SignIn();
            // T95P1 has an email and T95P2 an empty one. Fee codes T95F1 and T95F2 carry 10 and 20
            // in option1. TS4P1's first payable is 100 less a fee of 10 and a payment of 30, so 60
            // is unpaid. Of the expense claims, only TS4BX1 is verified. The two consignment sales
            // add up to 3 units, price 30 and cost 25.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into provider(code,corpid,name,jyfs,phone,email) values('T95P1','100001','测试食品厂','经销','0571-1111','orders@t95.example'),('T95P2','100001','测试饮料厂','代销','0571-2222','');
                insert into commodity(code,name,main_barcode,nature,price,costprice,provider) values('T9501','测试果汁','6900000095011','经销',9,6,'T95P1');
                insert into billdata_fath(id,corpid,bill_type,organ_code,organ,busdate,provider,operator,verifier) values('T95DH01','100001','商品订货单','0001','0001',curdate(),'T95P1','admin','admin');
                insert into billdata_fath(id,corpid,bill_type,organ_code,organ,busdate,provider,operator,verifier) values('T95TH01','100001','商品退货单','0001','0001',curdate(),'T95P1','admin','admin');
                insert into billdata_chi(id,code,amount,costprice,price) values('T95DH01','T9501',24,6,9),('T95TH01','T9501',5,6,9);
                insert into contract(id,corpid,provider) values('T95HT1','100001','T95P1');
                insert into contract_fee(kd,id,code,item,amount,sum_pay,paystyle) values('T95KD1','T95HT1','F01','进场费',500,500,'现金');
                insert into code_list(corpid,class,code,name,unit,option1,state) values('100001','55','T95F1','条码费','元',10,'正常'),('100001','55','T95F2','堆头费','元',20,'正常');
                insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,sum_bala) values('T95JS1','100001','厂商结算单','0001','0001','T95P1',1000);
                insert into provider(code,corpid,name,jyfs) values('TS4P1','100001','测试专柜','联营');
                insert into account_prov(corpid,voucher,bill_type,busdate,organ,provider,resume,occur_sum,sum_fee,sum_paid) values('100001','TS4YS1','商品验收单','2001-05-02','0001','TS4P1','验收',100,10,30),('100001','TS4YS2','商品验收单','2001-06-02','0001','TS4P1','验收',5,0,0);
                insert into pay_record(id,corpid,bill_type,organ_code,organ,provider,balaid,busdate,sum_paid,operator,verifier) values('TS4FK1','100001','付款记录单','0001','0001','TS4P1','TS4JS1','2001-05-02',30,'admin','admin');
                insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,busdate,operator,verifier) values('TS4BX1','100001','费用报销单','0001','0001','TS4P1','2001-05-02','admin','admin'),('TS4BX2','100001','费用报销单','0001','0001','TS4P1','2001-05-02','admin','');
                insert into balance_chi(id,voucher,bill_type,reced_sum) values('TS4BX1','水电','水电费',60),('TS4BX2','电话','电话费',8);
                insert into shopsell_fath(id,corpid,bill_type,organ_code,organ,provider,busdate,operator,verifier) values('TS4DZ1','100001','联营成本对帐单','0001','0001','TS4P1','2001-05-02','admin','admin');
                insert into shopsell_chi(id,code,amount,sum_source,rate,sum_cost) values('TS4DZ1','T9501',2,20,20,16);
                insert into account(corpid,busdate,organ,depart,billid,code,provider,jyfs,amount,sum_cost,sum_price) values('100001','2001-05-02','0001','000101','TS4XS1','T9501','TS4P1','联营',2,16,20),('100001','2001-05-02','0001','000101','TS4XS2','T9501','TS4P1','联营',1,9,10);"), Program.zg.ErrorMessage);
        }

        public void Dispose()
        {
            // Quotes and joins the ids for an IN list. With no bills the list is '' and matches
            // only an empty id.
            string ls_ids = "'" + string.Join("','", Bills) + "'";
            // Clean runs in the same transaction as the deletes of the collected bill ids.
            Program.zg.ExecuteSQLTransaction(Clean + string.Format("delete from adjust_fath where id in ({0}); delete from adjust_chi where id in ({0}); delete from contract_fee_chi where id in ({0}); delete from pay_record where id in ({0});", ls_ids));
        }
    }

    [Collection("Program")]
    public class SupplierTests : IClassFixture<SupplierFixture>
    {
        readonly SupplierFixture fixture;
        /// <summary>
        /// xUnit passes in the one fixture shared by every test of the class, so Bills collects ids
        /// across all of them.
        /// </summary>
        public SupplierTests(SupplierFixture f) { fixture = f; }

        string NewBill(w_basic_zgdatum w)
        {
            // ue_addtive starts a new bill, and its id is read from the current header row.
            Assert.True(w.ue_addtive());
            string ls_id = w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "id");
            // The id is recorded before any assertion on the bill, so Dispose still removes it if
            // the test fails later.
            fixture.Bills.Add(ls_id);
            return ls_id;
        }

        /// <summary>Bill as_id sent by the menu item as_menu of its window to the SMTP stand-in (login bills/pw), the ini giving as_password; the messages it kept.</summary>
        static List<SmtpStub.SmtpServer.Message> Send<W>(string as_module, string as_id, string as_menu, string as_password, xdic query = null, Action<w_bill_sendchoose> choose = null) where W : w_basic_bill
        {
            // The ini's text is read before it is overwritten, so finally can write it back.
            string ls_ini = NoName.ApplicationPath + "\\maxmis.ini", ls_start = File.ReadAllText(ls_ini);
            // Clears earlier send records, so the state the caller reads reflects this send only.
            Program.zg.ExecuteSQLTransaction("delete from provider_send where id like 'T95%'");
            // The server is built with port 0 and login bills/pw; the port it reports is what goes
            // into the ini.
            using (SmtpStub.SmtpServer smtp = new SmtpStub.SmtpServer(0, "bills", "pw"))
                try
                {
                    // The ini points mail at the local server with the given password. Passing a
                    // wrong password makes the server refuse the login.
                    File.WriteAllText(ls_ini, "[SendMail]\r\nMailFrom=bills@shop.example\r\nMailFromName=门店\r\nSMTP=127.0.0.1\r\nPassword=" + as_password + "\r\nSmtpPort=" + smtp.Port + "\r\n");
                    W w = Open<W>(as_module);
                    // By default the window is queried for the one bill id; a caller can pass a
                    // wider query instead.
                    Assert.True(w.ue_query(query ?? new xdic("id", as_id), null, true));
                    // The optional callback can tick rows in the send chooser before it is
                    // accepted with OK; the menu item is pressed while the handler is armed.
                    WithDialog<w_bill_sendchoose>(d => { choose?.Invoke(d); d.DialogResult = DialogResult.OK; }, () => Press(w, as_menu));
                    w.Close();
                    // The messages are read before the using block disposes the server. Finally
                    // still restores the ini if any step throws.
                    return smtp.Messages;
                }
                finally { File.WriteAllText(ls_ini, ls_start); }
        }

        /// <summary>
        /// Mails the seeded verified order T95DH01 with the given SMTP password.
        /// </summary>
        static List<SmtpStub.SmtpServer.Message> SendOrder(string as_password) => Send<w_bill_provider_order>("APP_150101", "T95DH01", "发送订单", as_password);

        [Fact]
        public void VerifiedReturnBillIsMailedToItsSupplier()
        {
            // Single fails unless exactly one message was kept.
            SmtpStub.SmtpServer.Message m = Assert.Single(Send<w_bill_reced>("APP_150209", "T95TH01", "发送邮件", "pw"));
            Assert.Equal(new[] { "orders@t95.example" }, m.To);
            Assert.Contains("T95TH01.xls", m.Data);
            using (File.Open(NoName.ApplicationPath + "\\temp\\T95TH01.xls", FileMode.Open, FileAccess.ReadWrite)) { } // released once sent, so the bill can be mailed again
            // The send record of the bill must show the sent state.
            Assert.Equal("已发送", Get("select state from provider_send where id='T95TH01'"));
        }

        [Fact]
        public void ReturnBillsTickedWithOneOfASupplierWithoutEmailLastStillMailTheOthers()
        {
            // A second verified return bill of the same goods for T95P2, which has no email.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into billdata_fath(id,corpid,bill_type,organ_code,organ,busdate,provider,operator,verifier) values('T95TH02','100001','商品退货单','0001','0001',curdate(),'T95P2','admin','admin'); insert into billdata_chi(id,code,amount,costprice,price) values('T95TH02','T9501',1,6,9);"), Program.zg.ErrorMessage);
            try
            {
                // The query by goods lists both return bills, and the callback ticks every row of
                // the chooser.
                SmtpStub.SmtpServer.Message m = Assert.Single(Send<w_bill_reced>("APP_150209", "T95TH01", "发送邮件", "pw", new xdic("code", "T9501"),
                    d => { for (int i = 1; i <= d.dw_1.RowCount; i++) d.dw_1.SetItem(i, "ifchoosed", 1); }));
                // The supplier without an email gets no message, and this does not stop the other
                // bill going out.
                Assert.Equal(new[] { "orders@t95.example" }, m.To);
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from billdata_chi where id='T95TH02'; delete from billdata_fath where id='T95TH02';"); }
        }

        [Fact]
        public void VerifiedOrderIsMailedToItsSupplierWithTheBillAttached()
        {
            SmtpStub.SmtpServer.Message m = Assert.Single(SendOrder("pw"));
            Assert.Equal(new[] { "orders@t95.example" }, m.To);
            Assert.Contains("T95DH01.xls", m.Data);
            DevExpress.XtraSpreadsheet.SpreadsheetControl sp = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
            sp.LoadDocument(NoName.ApplicationPath + "\\temp\\T95DH01.xls");
            // The search has default options, so any cell merely containing a brace would match;
            // none may.
            Assert.Empty(sp.Document.Worksheets[0].Search("{", new DevExpress.Spreadsheet.SearchOptions()));
            // The goods code must fill a whole cell, and exactly once.
            Assert.Single(sp.Document.Worksheets[0].Search("T9501", new DevExpress.Spreadsheet.SearchOptions { MatchEntireCellContents = true }));
            Assert.Equal("已发送", Get("select state from provider_send where id='T95DH01'"));
        }

        [Theory]
        [InlineData("APP_150101", "商品订货单", "T95DH6", "发送订单")]
        [InlineData("APP_150209", "商品退货单", "T95TH6", "发送邮件")]
        public void TwoVerifiedBillsMailedAtOnceEachCarryTheirOwnLines(string as_module, string as_type, string as_id, string as_menu)
        {
            const string clean = "delete from commodity where code in ('T9506','T9507','T9508'); delete from provider where code in ('T95P6','T95P7');";
            // Bills 1 and 2 are verified and go to two different suppliers. Bill 3 is unverified
            // and shares bill 1's supplier, so sending it would give that supplier a second
            // message.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"
                insert into provider(code,corpid,name,jyfs,email) values('T95P6','100001','测试粮油厂','经销','grain@t95.example'),('T95P7','100001','测试调料厂','经销','spice@t95.example');
                insert into commodity(code,name,main_barcode,nature,price,costprice) values('T9506','测试大米','6900000095066','经销',50,40),('T9507','测试酱油','6900000095073','经销',12,8),('T9508','测试食醋','6900000095080','经销',9,6);
                insert into billdata_fath(id,corpid,bill_type,organ_code,organ,busdate,provider,operator,verifier) values('" + as_id + @"1','100001','" + as_type + @"','0001','0001','2001-03-05','T95P6','admin','admin'),('" + as_id + @"2','100001','" + as_type + @"','0001','0001','2001-03-05','T95P7','admin','admin'),('" + as_id + @"3','100001','" + as_type + @"','0001','0001','2001-03-05','T95P6','admin','');
                insert into billdata_chi(id,code,amount,costprice,price) values('" + as_id + @"1','T9506',3,40,50),('" + as_id + @"2','T9507',7,8,12),('" + as_id + @"3','T9508',2,6,9);"), Program.zg.ErrorMessage);
            string ls_ini = NoName.ApplicationPath + "\\maxmis.ini", ls_start = File.ReadAllText(ls_ini);
            using (SmtpStub.SmtpServer smtp = new SmtpStub.SmtpServer(0, "bills", "pw"))
                try
                {
                    File.WriteAllText(ls_ini, "[SendMail]\r\nMailFrom=bills@shop.example\r\nMailFromName=门店\r\nSMTP=127.0.0.1\r\nPassword=pw\r\nSmtpPort=" + smtp.Port + "\r\n");
                    w_basic_bill w = Open<w_basic_bill>(as_module);
                    // The date query lists all three bills.
                    Assert.True(w.ue_query(new xdic("startdate", "2001-03-05", "enddate", "2001-03-05"), null, true));
                    w.dw_tree.ScrollToRow(w.dw_1.FindRow("id='" + as_id + "3'", 1, w.dw_1.RowCount)); // the third, unverified bill chosen in the list
                    // The line grid now shows the third bill's goods, so sending must not take the
                    // lines of whichever bill is current.
                    Assert.Equal("T9508", w.dw_2.GetItemString(1, "code"));
                    WithDialog<w_bill_sendchoose>(d => d.DialogResult = DialogResult.OK, () => Press(w, as_menu));
                    w.Close();
                    foreach (string[] order in new[] { new[] { "grain@t95.example", as_id + "1", "T9506" }, new[] { "spice@t95.example", as_id + "2", "T9507" } })
                    {
                        // Single throws unless exactly one message went to that supplier.
                        string ls_data = smtp.Messages.Single(m => m.To.Contains(order[0])).Data;
                        string ls_file = Path.Combine(Path.GetTempPath(), order[1] + ".xls");
                        // The regex takes the base64 body that follows the attachment named after
                        // the bill and the blank line after its headers, and writes it out as a
                        // file.
                        File.WriteAllBytes(ls_file, Convert.FromBase64String(Regex.Match(ls_data, "name=\"?" + order[1] + "\\.xls[\\s\\S]*?\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+)").Groups[1].Value));
                        DevExpress.XtraSpreadsheet.SpreadsheetControl sp = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
                        sp.LoadDocument(ls_file);
                        // Of the three goods, only this bill's own code may appear in its
                        // attachment.
                        Assert.Equal(new[] { order[2] }, new[] { "T9506", "T9507", "T9508" }.Where(c => sp.Document.Worksheets[0].Search(c, new DevExpress.Spreadsheet.SearchOptions { MatchEntireCellContents = true }).Any()));
                    }
                }
                finally
                {
                    // The ini is restored before the goods and suppliers are deleted, even when a
                    // check above fails.
                    File.WriteAllText(ls_ini, ls_start);
                    Program.zg.ExecuteSQLTransaction(clean);
                }
        }

        [Fact]
        public void OrderIsMailedFromItsWindowOnceTheSupplierRecordHasAnEmail()
        {
            // The goods already names supplier T95P4, which the test creates next.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,main_barcode,nature,price,costprice,provider) values('T9504','测试酸奶','6900000095042','经销',5,3,'T95P4')"), Program.zg.ErrorMessage);
            try
            {
                w_datum_provider p = Open<w_datum_provider>("APP_010101");
                Assert.True(p.ue_addtive());
                // The supplier is saved without an email.
                foreach (var kv in new xdic("code", "T95P4", "name", "测试乳品厂", "jyfs", "经销")) Type(p.dw_1, p.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
                Assert.True(p.ue_save());
                w_bill_provider_order w = Open<w_bill_provider_order>("APP_150101");
                Assert.True(w.ue_addtive());
                // The new order's id is read right after ue_addtive, before anything is typed.
                string ls_id = w.is_billid;
                Type(w.dw_1, 1, "provider", "T95P4");
                // The goods line is entered by barcode in the next line.
                Type(w.dw_1, 1, "import", "000101");
                Type(w.dw_2, 1, "code", "6900000095042");
                Type(w.dw_2, 1, "amount", "12");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                w.Close();
                // the supplier has no email yet: nothing is sent, and the window says so
                TextWriter lw_out = Console.Out;
                // Console output is redirected to capture the message the window writes when
                // nothing is sent.
                StringWriter lw_log = new StringWriter();
                Console.SetOut(lw_log);
                // The original writer is restored in finally, so a failure does not leave later
                // output going to this StringWriter.
                try { Assert.Empty(Send<w_bill_provider_order>("APP_150101", ls_id, "发送订单", "pw")); }
                finally { Console.SetOut(lw_out); }
                Assert.Contains("未发送任何订单!", lw_log.ToString());

                // The email is typed into the supplier window that is still open, and saved there.
                Type(p.dw_1, p.dw_1.il_CurrentRow, "email", "dairy@t95.example");
                Assert.True(p.ue_save());
                p.Close();
                SmtpStub.SmtpServer.Message m = Assert.Single(Send<w_bill_provider_order>("APP_150101", ls_id, "发送订单", "pw"));
                Assert.Equal(new[] { "dairy@t95.example" }, m.To);
                Assert.Contains(ls_id + ".xls", m.Data);
                // The send record stores the order under the bill type 厂商订货申请单 and marks it sent.
                Assert.Equal("厂商订货申请单:已发送", Get("select concat(bill_type,':',state) from provider_send where id='" + ls_id + "'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from commodity where code='T9504'; delete from billdata_chi where code='T9504'; delete from billdata_fath where provider='T95P4'; delete from provider_send where provider='T95P4';"); }
        }

        [Fact]
        public void OrderDueYesterdayAndNotReceivedIsListedAsOverdueAndNotAsOnTime()
        {
            // The order is dated yesterday, verified, and has no receipt.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,organ_code,organ,busdate,provider,operator,verifier) values('T95DH9','100001','商品订货单','0001','0001',date_sub(curdate(),interval 1 day),'T95P1','admin','admin');
                insert into billdata_chi(id,code,amount,costprice,price) values('T95DH9','T9501',2,6,9);"), Program.zg.ErrorMessage);
            w_bill_provider_order w = Open<w_bill_provider_order>("APP_150101");
            // The 已逾期 (overdue) status must find it.
            Assert.True(w.ue_query(new xdic("id", "T95DH9", "status", "已逾期"), null, true));
            Assert.True(w.dw_1.FindRow("id='T95DH9'", 1, w.dw_1.RowCount) > 0);
            // The result of this query is not asserted; only the absence of the row under the 正常
            // status is.
            w.ue_query(new xdic("id", "T95DH9", "status", "正常"), null, true);
            Assert.True(w.dw_1.FindRow("id='T95DH9'", 1, w.dw_1.RowCount) <= 0);
            w.Close();
        }

        [Fact]
        public void OrderTheMailServerRefusesIsNotMarkedSent()
        {
            // With the wrong password the server refuses, so no message is kept.
            Assert.Empty(SendOrder("wrong"));
            // The send record of the order must not hold the sent state.
            Assert.Equal(string.Empty, Get("select state from provider_send where id='T95DH01'"));
        }

        [Fact]
        public void SupplierRecordOfTheTabbedWindowIsSavedAndReadBack()
        {
            w_datum_provider_tab w = Open<w_datum_provider_tab>("APP_140101");
            Assert.True(w.ue_addtive());
            foreach (var kv in new xdic("code", "T95P3", "name", "测试纸品厂", "phone", "0571-3333"))
                Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            w.Close();
            // Reads the saved row straight from the database before the window is opened again.
            Assert.Equal("测试纸品厂|0571-3333", Get("select concat(name,'|',phone) from provider where code='T95P3'"));
            w = Open<w_datum_provider_tab>("APP_140101");
            // A fresh window is queried by code, so the name checked comes from the database and
            // not from the window that typed it.
            Assert.True(w.ue_query(new xdic("code", "T95P3"), null, true));
            Assert.Equal("测试纸品厂", w.dw_1.GetItemString(w.dw_1.FindRow("code='T95P3'", 1, w.dw_1.RowCount), "name"));
            w.Close();
        }

        [Fact]
        public void SupplierChooserReturnsTheDoubleClickedSupplier()
        {
            // The chooser is built directly; its rows come from the JSON put in Tag, and dwobject
            // names the grid layout.
            w_provider_choose w = new w_provider_choose { dwobject = "dw_datum_provider_list" };
            // Ordered by code, T95P1 is row 1 and T95P2 is row 2.
            w.Tag = Program.zg.GetSQLJSon("select * from provider where code like 'T95P%' order by code");
            WithDialog<w_provider_choose>(d =>
            {
                d.dw_1.ScrollToRow(2);
                // OnDoubleClick is protected, so it is invoked through reflection to raise the
                // grid's double-click.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d.dw_1, new object[] { EventArgs.Empty });
            }, () => Assert.Equal(DialogResult.OK, w.ShowDialog()));
            // After OK, Tag holds the chosen supplier's code in place of the JSON.
            Assert.Equal("T95P2", w.Tag);
        }

        [Fact]
        public void SupplierCorrectionBillIsSavedVerifiedAndChangesTheSupplier()
        {
            w_bill_provider_modify w = Open<w_bill_provider_modify>("APP_140107");
            string ls_id = NewBill(w);
            // The correction type 电话 selects the phone field of the supplier.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "type", "电话");
            // A name fragment typed into the code column resolves to supplier T95P2, and its
            // current phone is filled in as item_source.
            Type(w.dw_2, 1, "code", "测试饮料");
            Assert.Equal("T95P2", w.dw_2.GetItemString(1, "code"));
            Assert.Equal("0571-2222", w.dw_2.GetItemString(1, "item_source"));
            Type(w.dw_2, 1, "item_target", "0571-9999");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            Assert.Equal("0571-9999", Get("select phone from provider where code='T95P2'"));
            // The verifier stored on the bill is the signed-in operator's name.
            Assert.Equal(w.op_name, Get("select verifier from adjust_fath where id='" + ls_id + "'"));
            w_bill_provider_modify w2 = Reopened<w_bill_provider_modify>("APP_140107", ls_id);
            Assert.Equal("0571-9999", w2.dw_2.GetItemString(1, "item_target"));
            w.Close();
            w2.Close();
        }

        [Fact]
        public void AccountTypeBillGivesTheSupplierTheNewMethodTyped()
        {
            w_bill_adjustacctype w = Open<w_bill_adjustacctype>("APP_140112");
            string ls_id = NewBill(w);
            Type(w.dw_1, w.dw_1.il_CurrentRow, "organ", "0001");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "type", "结算方式");
            Type(w.dw_2, 1, "provider", "T95P2");
            // the column a user sees titled 新结算方式
            string ls_column = w.dw_2.Controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "新结算方式").Name;
            Type(w.dw_2, 1, ls_column, "月结");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying writes the typed method into the supplier's disc_type.
            Assert.Equal("月结", Get("select disc_type from provider where code='T95P2'"));
            w.Close();
        }

        [Fact]
        public void ContractFeeCorrectionIsVerifiedIntoTheContractFee()
        {
            w_bill_contract_fee_modify w = Open<w_bill_contract_fee_modify>("APP_140106");
            NewBill(w);
            // Typing the contract id opens the batch chooser. The handler ticks the fee line with
            // kd T95KD1 and accepts.
            WithDialog<w_basic_batch>(d =>
            {
                Type(d.dw_preview, d.dw_preview.FindRow("contract_kd='T95KD1'", 1, d.dw_preview.RowCount), "ifchoosed", "1");
                d.DialogResult = DialogResult.OK;
            }, () => Type(w.dw_2, 1, "billid", "T95HT1"));
            // The picked fee line fills the bill's code and item.
            Assert.Equal("F01 进场费", w.dw_2.GetItemString(1, "code") + " " + w.dw_2.GetItemString(1, "item"));
            foreach (var kv in new xdic("paystyle", "现金", "amount", "800", "sum_pay", "800"))
                Type(w.dw_2, 1, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying overwrites the contract fee's sum_pay, which was 500, with 800.
            Assert.Equal("800.00", Get("select sum_pay from contract_fee where kd='T95KD1'"));
            w.Close();
        }

        [Fact]
        public void ContractFeeCorrectionChangesOnlyThePickedLineOfTheFeesTypedInTheContract()
        {
            w_datum_contract lw_contract = Open<w_datum_contract>("APP_140102");
            Assert.True(lw_contract.ue_addtive());
            string ls_contract = lw_contract.is_billid;
            foreach (var kv in new xdic("provider", "T95P1", "startdate", "2026-01-01", "enddate", "2026-12-31"))
                Type(lw_contract.dw_1, lw_contract.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            // The fee page is selected before the save, so the saved contract's fee grid is ready
            // for lines.
            lw_contract.tabControl1.SelectedTab = (TabPage)lw_contract.dw_4.Parent; // 合同费用
            Assert.True(lw_contract.ue_save()); // the saved contract's fee page gets its empty line
            Type(lw_contract.dw_4, 1, "code", "T95F1");
            // The cursor is put on the last column before Enter, so Enter moves to a new line.
            lw_contract.dw_4.SetColumn("enddate");
            PressEnter(lw_contract.dw_4); // the next line
            Type(lw_contract.dw_4, 2, "code", "T95F2");
            Assert.Equal("true", lw_contract.MenuState["m_save.enabled"]); // the typed fee lines can be saved with 保存
            Assert.True(lw_contract.ue_save());
            lw_contract.Close();
            w_bill_contract_fee_modify w = Open<w_bill_contract_fee_modify>("APP_140106");
            NewBill(w);
            WithDialog<w_basic_batch>(d =>
            {
                // Only the T95F2 line of the new contract is ticked.
                Type(d.dw_preview, d.dw_preview.FindRow("billid='" + ls_contract + "' and code='T95F2'", 1, d.dw_preview.RowCount), "ifchoosed", "1");
                d.DialogResult = DialogResult.OK;
            }, () => Type(w.dw_2, 1, "billid", ls_contract));
            Type(w.dw_2, 1, "amount", "150");
            Type(w.dw_2, 1, "sum_pay", "150");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // T95F1 keeps the amount 10 taken from its fee code with nothing paid; only T95F2
            // becomes 150/150. Lines are ordered by their no column.
            Assert.Equal("T95F1:10.00:0.00|T95F2:150.00:150.00", Get("select group_concat(concat(code,':',amount,':',sum_pay) order by no separator '|') from contract_fee where id='" + ls_contract + "'"));
            w.Close();
        }

        [Fact]
        public void ContractTermReportShowsATypedContractOncePerStoreWithItsStartDate()
        {
            w_datum_contract lw_contract = Open<w_datum_contract>("APP_140102");
            Assert.True(lw_contract.ue_addtive());
            string ls_contract = lw_contract.is_billid;
            foreach (var kv in new xdic("provider", "T95P1", "startdate", "2026-01-01", "enddate", "2026-12-31"))
                Type(lw_contract.dw_1, lw_contract.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(lw_contract.ue_save());
            lw_contract.Close();
            w_repo_fylq w = Open<w_repo_fylq>("APP_140125");
            Assert.True(QueryInDialog(w, new xdic("provider", "T95P1")));
            // Among the report's rows of the new contract, each store must appear exactly once,
            // 0001 before 0002, each with the start date typed.
            Assert.Equal("0001:2026-01-01|0002:2026-01-01", string.Join("|", Enumerable.Range(1, w.dw_report.RowCount).Where(i => w.dw_report.GetItemString(i, "id") == ls_contract)
                .Select(i => w.dw_report.GetItemString(i, "organ") + ":" + w.dw_report.GetItemDate(i, "startdate").ToString("yyyy-MM-dd"))));
            w.Close();
        }

        [Fact]
        public void ContractQueryForAListOfSuppliersFindsTheContractsOfEach()
        {
            w_datum_contract w = Open<w_datum_contract>("APP_140102");
            // The provider condition is a comma-separated list, and the contract of T95P1 must be
            // among the results.
            Assert.True(w.ue_query(new xdic("provider", "T95P1,T95P2"), null, true));
            Assert.True(w.dw_tree.FindRow("id='T95HT1'", 1, w.dw_tree.RowCount) > 0);
            w.Close();
        }

        [Fact]
        public void NatureChangeBillIsVerifiedIntoTheGoods()
        {
            w_bill_nature_modify w = Open<w_bill_nature_modify>("APP_130130");
            NewBill(w);
            foreach (var kv in new xdic("provider", "T95P1", "contractid", "T95HT1", "organ", "0001"))
                Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            foreach (var kv in new xdic("code", "T9501", "item_target", "代销"))
                Type(w.dw_2, 1, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying writes the target nature into the goods record.
            Assert.Equal("代销", Get("select nature from commodity where code='T9501'"));
            w.Close();
        }

        [Fact]
        public void PayRecordIsVerifiedIntoItsSettlement()
        {
            w_bill_pay_record w = Open<w_bill_pay_record>("APP_180191");
            string ls_id = NewBill(w);
            // Pay record ids start with 01FK.
            Assert.StartsWith("01FK", ls_id);
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T95P1");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "balaid", "T95JS1");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "sum_paid", "300");
            Assert.True(w.ue_save());
            // Saving stores the paid amount before verification.
            Assert.Equal("300.00", Get("select sum_paid from pay_record where id='" + ls_id + "'"));
            Assert.True(w.ue_verify());
            // Verification adds the payment to the settlement: T95JS1 had no payment, so its
            // sum_pay becomes 300.
            Assert.Equal("300.00", Get("select sum_pay from balance_fath where id='T95JS1'"));
            w.Close();
        }

        [Fact]
        public void PayRecordTakesAnAccountOfItsListAndWithItsInvoiceOptionPaysOnlyAnInvoicedSettlement()
        {
            // Removes the invoice option and the test account. It runs before the inserts and in
            // finally.
            const string option = "delete from window_config where `window`='w_bill_pay_record' and code='InvoicePay'; delete from sys_finance where code='T95B';";
            Assert.True(Program.zg.ExecuteSQLTransaction(option + @"insert into sys_finance(corpid,organ,type,code,name,bank,account) values('100001','0001','银行帐户','T95B','测试付款帐户','测试银行','T95-6222');
                insert into window_config(corpid,`window`,code,title,message) values('100001','w_bill_pay_record','InvoicePay','有发票才能付款','YES');
                insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,sum_bala,verifier) values('T95JS3','100001','厂商结算单','0001','0001','T95P1',200,'admin');"), Program.zg.ErrorMessage);
            // The cached window options are dropped so that the new InvoicePay row is read.
            // Finally drops them again, so later tests read the options without it.
            Program.appconfig.Remove("window_config"); // the options as read again
            w_bill_pay_record w = Open<w_bill_pay_record>("APP_180191");
            try
            {
                string ls_id = NewBill(w);
                int li_row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, li_row, "provider", "T95P1");
                Type(w.dw_1, li_row, "balaid", "T95JS3");
                // T95X is not an account in the list, so the typed code is not kept.
                Type(w.dw_1, li_row, "bank_code", "T95X");
                // Treats a null and an empty code alike.
                Assert.Equal(string.Empty, w.dw_1.IsItemNull(li_row, "bank_code") ? string.Empty : w.dw_1.GetItemString(li_row, "bank_code"));
                Type(w.dw_1, li_row, "bank_code", "T95B");
                Type(w.dw_1, li_row, "sum_paid", "50");
                Assert.True(w.ue_save());
                // T95JS3 has no invoiced sum yet, so the option refuses verification.
                Assert.False(w.ue_verify()); // no invoice of the settlement yet
                // An invoiced sum of 200 covers the settlement, after which verification succeeds.
                Program.zg.ExecuteSQL("update balance_fath set sum_invoice=200 where id='T95JS3'");
                Assert.True(w.ue_verify());
                // The join checks bank code, paid amount and the settlement's sum_pay together.
                // The row exists only if the verifier is not empty.
                Assert.Equal("T95B|50.00|50.00", Get("select concat_ws('|',p.bank_code,p.sum_paid,b.sum_pay) from pay_record p join balance_fath b on b.id=p.balaid where p.id='" + ls_id + "' and p.verifier<>''"));
            }
            finally
            {
                w.Close();
                Program.zg.ExecuteSQLTransaction(option);
                Program.appconfig.Remove("window_config");
            }
        }

        [Fact]
        public void SupplierCommandsOfTheSupplierRecordAndTheContractsOpenForTheSupplierClicked()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract_organ(id,organ,state) values('T95HT1','0001','正常')"), Program.zg.ErrorMessage);
            InFrame(frame =>
            {
                foreach (string ls_sheet in new[] { "供应商资料", "经销合同" })
                {
                    // Sheet opens the sheet by title in the frame and hands back its toolbar
                    // items, so the commands are clicked on that sheet's own bar.
                    w_basic_zgdatum w = ls_sheet == "供应商资料" ? Sheet<w_datum_provider>(frame, ls_sheet, out ToolStripItemCollection bar) : Sheet<w_datum_contract_jy>(frame, ls_sheet, out bar);
                    Assert.True(QueryInDialog(w, new xdic()));
                    // The supplier record lists suppliers by code; the contract sheet lists them
                    // in its provider column.
                    string ls_column = ls_sheet == "供应商资料" ? "code" : "provider";
                    ClickCell(w.dw_tree, w.dw_tree.FindRow(ls_column + "='T95P1'", 1, w.dw_tree.RowCount), ls_column);
                    bar.Cast<ToolStripItem>().First(i => i.Text == "供应商证照及合同管理").PerformClick();
                    // The licence command must open exactly one picture window in the frame,
                    // showing the clicked supplier.
                    w_bill_provider_picture p = frame.browserContainer1.TabForms.OfType<w_bill_provider_picture>().Single();
                    Assert.Equal("T95P1", p.dw_tree.GetItemString(1, "code"));
                    p.Close();
                    string ls_chosen = string.Empty;
                    // The attribute command's chooser is read and then cancelled, so nothing is
                    // saved.
                    WithDialog<w_basic_multiple_choose>(d => { ls_chosen = d.dw_1.GetItemString(1, "provider") + " " + d.dw_1.GetItemString(1, "organ"); d.DialogResult = DialogResult.Cancel; }, () => bar.Cast<ToolStripItem>().First(i => i.Text == "设置供应商属性").PerformClick());
                    Assert.Equal("T95P1 0001", ls_chosen);
                }
            });
        }

        [Fact]
        public void PaymentsStartedFromTheSupplierSettlementPayWhatIsStillOwed()
        {
            // Settlement of 300 with a fee of 20 and 30 already paid, so 300 - 20 - 30 = 250 is
            // still owed.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,contractid,sum_bala,sum_fee,sum_pay,verifier) values('T95JS2','100001','厂商结算单','0001','0001','T95P1','T95HT1',300,20,30,'admin');"), Program.zg.ErrorMessage);
            w_bill_balance_prov w = Open<w_bill_balance_prov>("APP_180181");
            Assert.True(w.ue_query(new xdic("id", "T95JS2"), null, true));
            WithDialog<w_basic_multiple_choose>(d =>
            {
                d.dw_1.SetItem(d.dw_1.FindRow("id='T95JS2'", 1, d.dw_1.RowCount), "ifchoosed", 1);
                d.DialogResult = DialogResult.OK;
            }, () => w.RightMenuClicked(new Button { Text = "开始付款" }, EventArgs.Empty));
            // The new pay record carries 250 both as the paid amount and as sum_pay.
            Assert.Equal("付款记录单 T95P1 250.00 250.00", Get("select concat_ws(' ',bill_type,provider,sum_paid,sum_pay) from pay_record where balaid='T95JS2'"));
            w.Close();
            // The started pay record is deleted here because its id never went through NewBill.
            Program.zg.ExecuteSQL("delete from pay_record where balaid='T95JS2'");
        }

        [Fact]
        public void PaymentsShowInTheSupplierPaymentReportWithTheirStoreAndComeOutOfThePayingAccountButARefusedOneDoesNot()
        {
            // Adds account T95A and two verified settlements of T95P2, 400 and 150.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sys_finance(corpid,organ,type,code,name,bank,account) values('100001','0001','银行帐户','T95A','测试付款帐户乙','测试银行','T95-6201');
                insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,sum_bala,operator,verifier) values('T95JS4','100001','厂商结算单','0001','0001','T95P2',400,'admin','admin'),('T95JS5','100001','厂商结算单','0001','0001','T95P2',150,'admin','admin');"), Program.zg.ErrorMessage);
            w_bill_balance_prov w = Open<w_bill_balance_prov>("APP_180181");
            Assert.True(w.ue_query(new xdic("id", "T95JS4"), null, true));
            WithDialog<w_basic_multiple_choose>(d =>
            {
                Type(d.dw_1, d.dw_1.FindRow("id='T95JS4'", 1, d.dw_1.RowCount), "ifchoosed", "1");
                d.DialogResult = DialogResult.OK;
            }, () => Press(w, "开始付款"));
            // The payment started from the settlement is created outside the pay window, so its id
            // is read from the database.
            string ls_started = Get("select id from pay_record where balaid='T95JS4'");
            w_bill_pay_record p = Open<w_bill_pay_record>("APP_180191");
            Assert.True(p.ue_query(new xdic("id", ls_started), null, true));
            // The started payment is verified in the pay window.
            Assert.True(p.ue_verify());
            // A second payment of 100 is typed against T95JS5 from account T95A.
            string ls_typed = NewBill(p);
            foreach (var kv in new xdic("provider", "T95P2", "balaid", "T95JS5", "bank_code", "T95A", "sum_paid", "100")) Type(p.dw_1, p.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(p.ue_save());
            Assert.True(p.ue_verify());
            NewBill(p);
            foreach (var kv in new xdic("provider", "T95P2", "sum_paid", "300")) Type(p.dw_1, p.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(p.ue_save());
            // The third payment names no settlement and is refused. It is saved but unverified, so
            // it must not show in the report or the account.
            Assert.False(p.ue_verify()); // no settlement named
            p.Close();
            w.Close();
            string ls_rows = StockAccountTests.Rows("APP_180132", new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "provider", "T95P2"), "id,organ,sum_paid");
            // Both rows come from today's payments of T95P2, each in store 0001, compared in
            // ordinal order.
            Assert.Equal(string.Join("|", new[] { ls_started + ":0001:400.00", ls_typed + ":0001:100.00" }.OrderBy(r => r, StringComparer.Ordinal)), ls_rows);
            foreach (string ls_id in new[] { ls_started, ls_typed })
                Assert.Equal(Get("select sum_paid from pay_record where id='" + ls_id + "'"), Get("select a.sum_out from account_bank a inner join pay_record p on p.id=a.billid and p.bank_code=a.code where a.billid='" + ls_id + "'"));
        }

        [Fact]
        public void ClientExpenseIsChargedAgainstTheClientAccountAndTakenBack()
        {
            w_bill_customer_fee w = Open<w_bill_customer_fee>("APP_180119");
            string ls_id = NewBill(w);
            // The header client is TS4K, and the line repeats it.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TS4K");
            foreach (var kv in new xdic("provider", "TS4K", "code", "F01", "money", "30")) Type(w.dw_2, 1, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The fee is booked against the client as a negative sum: 30 becomes -30.00.
            Assert.Equal("TS4K:-30.00", Get("select concat(client,':',sum_fee) from account_client where voucher='" + ls_id + "'"));
            // Cancelling removes the client account line.
            Assert.True(w.ue_cancel());
            Assert.Equal("0", Get("select count(*) from account_client where voucher='" + ls_id + "'"));
            w.Close();
        }

        [Fact]
        public void CashFeeIsBookedAsAnUncollectedFeeOfTheSupplier()
        {
            w_bill_cashfee w = Open<w_bill_cashfee>("APP_180118");
            string ls_id = NewBill(w);
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TS4P1");
            foreach (var kv in new xdic("feecode", "进场费", "money", "50")) Type(w.dw_2, 1, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // ifnull makes a null and an empty payid print alike; either way the fee is unpaid.
            Assert.Equal("进场费:50.00:", Get("select concat(feecode,':',money,':',ifnull(payid,'')) from account_fee where id='" + ls_id + "'"));
            w.Close();
        }

        [Fact]
        public void ConsignmentStatementBecomesAPayableOfTheCounterAndIsTakenBack()
        {
            // Open takes a bill id and seed SQL; the statement is inserted unverified with a cost
            // of 24.
            w_bill_shopsell w = Open<w_bill_shopsell>("APP_180106", "TS4DZ2", @"insert into shopsell_fath(id,corpid,bill_type,organ_code,organ,provider,busdate,operator) values('TS4DZ2','100001','联营成本对帐单','0001','0001','TS4P1','2001-06-02','admin');
                insert into shopsell_chi(id,code,amount,sum_source,rate,sum_cost) values('TS4DZ2','T9501',3,30,20,24);");
            Assert.True(w.ue_verify());
            // Verifying books the cost of 24 as a payable of the counter supplier TS4P1.
            Assert.Equal("24.00", Get("select occur_sum from account_prov where voucher='TS4DZ2' and provider='TS4P1'"));
            Assert.True(w.ue_cancel());
            Assert.Equal("0", Get("select count(*) from account_prov where voucher='TS4DZ2'"));
            w.Close();
        }

        /// <summary>
        /// Passes the condition for provider TS4P1 through StockAccountTests.May and returns the
        /// chosen columns as a string.
        /// </summary>
        static string Rows(string as_module, string as_cols) => StockAccountTests.Rows(as_module, StockAccountTests.May("provider", "TS4P1"), as_cols);

        /// <summary>
        /// Both receiving vouchers of the supplier are listed with their sums.
        /// </summary>
        [Fact]
        public void SupplierLedgerShowsTheAccountOfTheSupplier() => Assert.Equal("TS4YS1:100.00|TS4YS2:5.00", Rows("APP_180129", "billid,occur_sum"));

        /// <summary>
        /// Only the first voucher falls in the queried days; the second is later.
        /// </summary>
        [Fact]
        public void SupplierBalanceShowsTheAccountOfTheSupplierInTheDays() => Assert.Equal("TS4YS1:100.00:30.00", Rows("APP_180130", "billid,occur_sum,sum_paid"));

        /// <summary>
        /// 100 less the fee of 10 and the 30 paid leaves 60.
        /// </summary>
        [Fact]
        public void PayablesWriteOffShowsWhatIsStillUnpaidPerBill() => Assert.Equal("TS4YS1:60.00", Rows("APP_180134", "billid,sum_wfk"));

        [Fact]
        public void SupplierPaymentsReportListsThePaymentsOfTheSupplier() => Assert.Equal("TS4FK1:TS4JS1:30.00", Rows("APP_180132", "id,balaid,sum_paid"));

        /// <summary>
        /// TS4BX2 is unverified, so only TS4BX1's line of 60 is listed.
        /// </summary>
        [Fact]
        public void StoreExpenseReportShowsTheLinesOfVerifiedExpenseClaims() => Assert.Equal("TS4BX1:水电费:60.00", Rows("APP_180137", "id,depart,sum_paid"));

        [Fact]
        public void SupplierListsTakeTheSupplierAndBillNumbersTypedInTheirQueryWindows()
        {
            // The adjust bills are added to Bills so that Dispose deletes them.
            fixture.Bills.AddRange(new[] { "TS4SH1", "TS4SH2" });
            // Statement TS4DZ3 carries the settlement number TS4JS3, which the first query looks
            // up.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into shopsell_fath(id,corpid,bill_type,organ_code,organ,provider,busdate,billid,operator,verifier) values('TS4DZ3','100001','联营成本对帐单','0001','0001','TS4P1','2001-05-03','TS4JS3','admin','admin');
                insert into shopsell_chi(id,code,amount,sum_source,rate,sum_cost) values('TS4DZ3','T9501',1,10,20,8);
                insert into adjust_fath(id,corpid,bill_type,organ_code,organ,busdate,operator) values('TS4SH1','100001','供应商显示隐藏','0001','0001',curdate(),'admin'),('TS4SH2','100001','供应商显示隐藏','0001','0001',curdate(),'admin');
                insert into adjust_chi(id,code,provider) values('TS4SH1','T95P1','T95P1'),('TS4SH2','T95P2','T95P2');"), Program.zg.ErrorMessage);
            using (w_repo_shopsell w = Open<w_repo_shopsell>("APP_180138")) // 联营成本对帐报表
            {
                // Only the statement with that settlement number may be listed.
                Assert.True(QueryInDialog(w, StockAccountTests.May("billid", "TS4JS3")));
                Assert.Equal("TS4DZ3", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "id"))));
            }
            using (w_datum_provider_tab w = Open<w_datum_provider_tab>("APP_140101")) // 供应商资料(分页)
            {
                Assert.True(QueryInDialog(w, new xdic("provider", "T95P2")));
                // The provider condition must narrow the list to the one supplier.
                Assert.Equal("T95P2", string.Join(",", Enumerable.Range(1, w.dw_1.RowCount).Select(r => w.dw_1.GetItemString(r, "code"))));
            }
            using (w_bill_provider_sh w = Open<w_bill_provider_sh>("APP_140111")) // 供应商显示隐藏设置单: the supplier of its lines
            {
                Assert.True(QueryInDialog(w, new xdic("code", "T95P2")));
                Assert.True(w.dw_1.FindRow("id='TS4SH2'", 1, w.dw_1.RowCount) > 0);
                // FindRow returns 0, so the bill whose line names T95P1 is excluded.
                Assert.Equal(0, w.dw_1.FindRow("id='TS4SH1'", 1, w.dw_1.RowCount));
            }
        }

        [Fact]
        public void ConsignmentStatementReportListsTheLinesOfTheStatements() => Assert.Equal("TS4DZ1:T9501:测试果汁:16.00", Rows("APP_180138", "id,code,name,sum_cost"));

        /// <summary>
        /// Two sales rows are summed: 2 + 1 units, price 20 + 10, cost 16 + 9.
        /// </summary>
        [Fact]
        public void ConsignmentSalesAreSummedPerGoodsOfTheCounter() => Assert.Equal("T9501:3.000:30.00:25.00", Rows("APP_180139", "code,amount,sum_price,sum_cost"));

        /// <summary>
        /// The day's sales cost of 25 is set against the statement's 16; Replace strips the time
        /// that the date column prints.
        /// </summary>
        [Fact]
        public void ConsignmentCheckSetsTheDaysSalesCostAgainstItsStatements() => Assert.Equal("2001-05-02:25.00:16.00", Rows("APP_180140", "busdate,sum_cost,sum_bill").Replace(" 00:00:00", ""));

        [Fact]
        public void ContractMadeCurrentShowsItsOwnFeesStoresAndLicences()
        {
            // TU5HT1 has a fee but no store row and no licence. TU5HT2 has a fee, one store and a
            // licence of its supplier.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into provider(code,corpid,name,jyfs) values('TU5P1','100001','测试纸巾厂','经销'),('TU5P2','100001','测试牙膏厂','经销');
                insert into contract(id,corpid,provider) values('TU5HT1','100001','TU5P1'),('TU5HT2','100001','TU5P2'); insert into contract_organ(id,organ) values('TU5HT2','0001');
                insert into contract_fee(kd,id,no,organ,code,item,amount) values('TU5K1','TU5HT1','1','0001','F1','条码费',10),('TU5K2','TU5HT2','1','0001','F2','堆头费',20);
                insert into provider_license(kd,provider,id_no,name,enddate) values('TU5L2','TU5P2','TU5-2','营业执照','2099-01-01');"), Program.zg.ErrorMessage);
            w_datum_contract_jy w = Open<w_datum_contract_jy>("APP_140102");
            Assert.True(w.ue_query(new xdic("id", "TU5HT2"), null, true));
            // Querying by id returns only that contract.
            Assert.Equal(1, w.dw_1.RowCount);
            // A raw SQL condition lists both TU5 contracts in the sheet.
            Assert.True(w.ue_query(" and contract.id like 'TU5%'", null, true));
            n_dwobject dw_8 = w.dwctrls.Find(d => d.Name == "dw_8");
            string Shown(string as_id)
            {
                // Calls the row-focus handler for the contract's row, then reports the first fee
                // item and the row counts of dw_3 and dw_8.
                w.dw_tree_RowNumberFocusChanged(w.dw_1, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_1.FindRow("id='" + as_id + "'", 1, w.dw_1.RowCount)));
                return w.dw_4.GetItemString(1, "item") + "|" + w.dw_3.RowCount + "|" + dw_8.RowCount;
            }
            Assert.Equal("条码费|0|0", Shown("TU5HT1"));
            // TU5HT2 shows its own fee, its one store row and its one licence, not those of the
            // contract shown before.
            Assert.Equal("堆头费|1|1", Shown("TU5HT2"));
            w.Close();
        }

        [Fact]
        public void CostAdjustmentReportShowsTheLinesOfTheSupplierInTheDays()
        {
            // Three adjustments: TU5CT1 lies in the days for TU5P1, TU5CT2 a year earlier, and
            // TU5CT3 belongs to another supplier.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into costadjust_fath(id,corpid,busdate,provider,export) values('TU5CT1','100001','2026-03-02','TU5P1','000101'),('TU5CT2','100001','2025-03-02','TU5P1','000101'),('TU5CT3','100001','2026-03-02','TU5P2','000101');
                insert into costadjust_chi(id,code,amount,costprice,cost_new) values('TU5CT1','T9501',10,6,5.5),('TU5CT2','T9501',1,6,5),('TU5CT3','T9501',1,6,5);"), Program.zg.ErrorMessage);
            w_repo_costadjust r = Open<w_repo_costadjust>("APP_140221");
            Assert.True(r.ue_query(new xdic("provider", "TU5P1", "busdate1", new DateTime(2026, 3, 1), "busdate2", new DateTime(2026, 3, 31)), null, true));
            // Only TU5CT1 is listed: 10 units from cost 6 down to 5.5 gives 10 × (5.5 - 6) =
            // -5.00.
            Assert.Equal("TU5CT1|-5.00", string.Join(",", Enumerable.Range(1, r.dw_report.RowCount).Select(i => r.dw_report.GetItemString(i, "billid") + "|" + r.dw_report.GetItemDecimal(i, "sum_cost").ToString("0.00"))));
            r.Close();
        }

        [Fact]
        public void LeaseContractTakesOnlyALeaseSupplier()
        {
            // Deletes the U5P suppliers and their contracts. It runs before the inserts and in
            // finally.
            const string clean = "delete from contract_organ where id in (select id from contract where provider like 'U5P%'); delete from contract where provider like 'U5P%'; delete from provider where code like 'U5P%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into provider(code,corpid,name,jyfs) values('U5P1','100001','测试经销商','经销'),('U5P2','100001','测试租赁商','租赁');"), Program.zg.ErrorMessage);
            try
            {
                w_datum_contract_zl w = Open<w_datum_contract_zl>("APP_140104"); // 租赁合同
                Assert.True(w.ue_addtive());
                int li_row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, li_row, "provider", "U5P1");
                // A supplier whose jyfs is not 租赁 is not kept in a lease contract; the column
                // stays null or empty.
                Assert.True(w.dw_1.IsItemNull(li_row, "provider") || w.dw_1.GetItemString(li_row, "provider") == string.Empty);
                foreach (string[] kv in new[] { new[] { "provider", "U5P2" }, new[] { "startdate", "2026-01-01" }, new[] { "enddate", "2030-12-31" } }) Type(w.dw_1, li_row, kv[0], kv[1]);
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // The stored verifier is the super user's display name 系统管理员.
                Assert.Equal("U5P2:系统管理员", Get("select concat(provider,':',verifier) from contract where id='" + w.is_billid + "'"));
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void LicencesTypedInAContractGetItsSupplierAndShowInTheLicenceReport()
        {
            const string clean = "delete from provider_license where provider like 'U9P%'; delete from contract_organ where id in (select id from contract where provider like 'U9P%'); delete from contract where provider like 'U9P%'; delete from provider where code like 'U9P%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into provider(code,corpid,name,jyfs) values('U9P1','100001','证照经销商','经销'),('U9P2','100001','证照代销商','代销');"), Program.zg.ErrorMessage);
            try
            {
                w_datum_contract_jy w = Open<w_datum_contract_jy>("APP_140102"); // 经销合同
                n_dwobject dw_8 = w.dwctrls.Find(d => d.Name == "dw_8");
                // Both contracts are added in the same open sheet, so the second one's licences
                // must not take the first contract's supplier.
                foreach (string ls_provider in new[] { "U9P1", "U9P2" }) // a second contract in the same sheet
                {
                    Assert.True(w.ue_addtive());
                    foreach (var kv in new xdic("provider", ls_provider, "startdate", "2026-01-01", "enddate", "2030-12-31")) Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
                    Assert.True(w.ue_save());
                    w.tabControl1.SelectedTab = (TabPage)dw_8.Parent; // 供应商证照
                    // Enter in the empty licence grid opens its first line, and NextLine adds the
                    // second.
                    PressEnter(dw_8); // its first line
                    for (int i = 1; i <= 2; i++)
                    {
                        if (i > 1) NextLine(dw_8);
                        foreach (var kv in new xdic("id_no", ls_provider + "-" + i, "name", "许可证", "startdate", DateTime.Today.ToString("yyyy-MM-dd"), "enddate", "2030-01-01")) Type(dw_8, i, kv.Key, (string)kv.Value);
                    }
                    // The typed licence lines must enable saving.
                    Assert.Equal("true", w.MenuState["m_save.enabled"]);
                    Assert.True(w.ue_save());
                }
                w.Close();
                // All four licences are stored, each under the supplier of the contract it was
                // typed in.
                Assert.Equal("U9P1 U9P1-1,U9P1 U9P1-2,U9P2 U9P2-1,U9P2 U9P2-2", Get("select group_concat(concat(provider,' ',id_no) order by id_no) from provider_license where provider like 'U9P%'"));
                w_repo_provider_license r = Open<w_repo_provider_license>("APP_140122"); // 供应商证照到期报表
                Assert.True(QueryInDialog(r, new xdic("provider", "U9P2")));
                // The report filtered to U9P2 lists only that supplier's two licences, compared
                // after sorting.
                Assert.Equal(new[] { "U9P2-1", "U9P2-2" }, Enumerable.Range(1, r.dw_report.RowCount).Select(i => r.dw_report.GetItemString(i, "id_no")).OrderBy(x => x));
                r.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }
    }
}
