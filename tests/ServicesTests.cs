// Online payment, accounting vouchers and mail through the project's own service classes, against the stand-ins on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.Tiger;
using Jalmevik.OnlinePay;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        static string Host()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port;
        }
        static readonly string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        [Fact]
        public void DuolabaoOrderIsPaidQueriedListedInTheStatementAndRefunded()
        {
            string host = Host(), order = "P" + DateTime.Now.Ticks;
            using (new PayProviderStub.PayServer(host + "/", new Dictionary<string, string> { { "<ACCESS_KEY_1>", "<SECRET_KEY_1>" } }))
            {
                n_onlinepay pay = n_onlinepay.GetInterFace("", "n_onlinepay_dlb");
                xdic cfg = pay.sys_config = new xdic("AppID", "C100001", "store_id", "S0001", "agentid", "<AGENT_NUM_1>", "ApiHost", host);
                xdic res = pay.OnlinePay(new xdic("Func", "createandpay", "order_sn", order, "cur_pay", "12.50", "ScanPayNo", "134567890123456789", "busdate", now)) as xdic;
                Assert.Equal("WAIT", res["retcode"]);
                new WebClient().UploadString(host + "/buyer/pay?order=" + order, string.Empty);
                res = pay.GetOnlinePayResult(new xdic("billid", order, "busdate", now)) as xdic;
                Assert.Equal("OK", res["retcode"]);
                Assert.Equal("00", res["Status"]);

                // the statement download of w_repo_onlinepay: one day, page by page until a page is empty
                cfg["Func"] = "reconciliation"; cfg["busdate"] = DateTime.Today.ToString("yyyy-MM-dd"); cfg["page"] = 1;
                Assert.Contains(order, pay.ResultToTable(pay.OnlinePay(cfg)).ToString());
                cfg["page"] = 2;
                Assert.Null(pay.ResultToTable(pay.OnlinePay(cfg)));

                res = pay.OnlinePay(new xdic("Func", "return", "order_sn", order, "busdate", now)) as xdic;
                Assert.Equal("OK", res["retcode"]);
                res = pay.GetOnlinePayResult(new xdic("billid", order, "busdate", now)) as xdic;
                Assert.Equal("FAIL", res["retcode"]);
                Assert.Equal("订单已撤销", res["result_message"]);
            }
        }

        [Fact]
        public void TelecomPaymentIsSignedWithTheAppSecretAndAWrongSecretIsRefused()
        {
            string host = Host(), order = "T" + DateTime.Now.Ticks;
            using (new PayProviderStub.PayServer(host + "/", new Dictionary<string, string> { { "A100", "S100" } }))
            {
                n_onlinepay pay = n_onlinepay.GetInterFace("", "n_onlinepay_dx");
                pay.sys_config = new xdic("AppID", "A100", "SecretKey", "S100", "ApiHost", host);
                xdic res = pay.OnlinePay(new xdic("Func", "createandpay", "order_sn", order, "SaleMoney", "8.00", "ScanPayNo", "284567890123456789", "organ", "0001", "busdate", now)) as xdic;
                Assert.Equal("WAIT", res["retcode"]);
                Assert.Equal("支付宝", res["PayMent"]);
                new WebClient().UploadString(host + "/buyer/pay?order=" + order, string.Empty);
                Assert.Equal("OK", (pay.GetOnlinePayResult(new xdic("billid", order, "organ", "0001", "busdate", now)) as xdic)["retcode"]);

                pay.sys_config["SecretKey"] = "S101";
                res = pay.GetOnlinePayResult(new xdic("billid", order, "organ", "0001", "busdate", now)) as xdic;
                Assert.Equal("FAIL", res["retcode"]);
                Assert.Equal("签名错误", res["Message"]);
            }
        }

        [Fact]
        public void U8CloudGetsTheBalancedVoucherAndAnUnbalancedOneStopsTheBatch()
        {
            string host = Host();
            SQLDbConnection db = new SQLDbConnection { ServerName = "127.0.0.1", ServerPort = "3306", Logid = "maxmis", LogPass = "maxmis" };
            db.Open(string.Empty, "0001", string.Empty);
            string parm = xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "用友U8C", "LogID", "u8", "LogPass", "pw", "parm", host, "PartnerID", "01", "openID", "0101", "AgentID", "admin") }), "k3y");
            Assert.True(db.ExecuteSQLTransaction(@"delete from system_config where code='AppSecrect'; delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';
                insert into system_config(corpid,code,message) values('100001','AppSecrect','k3y');
                insert into sys_token(corpid,organ,type,parm) values('100001','0001','SYSTEM','" + parm + @"');
                insert into kd_voucher_chi(id,inid,ccode,cdigest,md,mc,Fclsname1,Fobjid1) values('TV1',1,'1405','进货',100,0,'',''),('TV1',2,'2202','进货',0,100,'供应商','P001'),
                    ('TV2',1,'1405','进货',50,0,'',''),('TV2',2,'2202','进货',0,40,'','');"), db.ErrorMessage);
            Directory.CreateDirectory(NoName.ApplicationPath + "\\temp");
            using (AccountingStub.AccountingServer server = new AccountingStub.AccountingServer(host + "/", "u8", "pw", "-"))
            {
                n_voucher_send mis = n_voucher_send.GetInstance("用友U8C", "Finanace.ini");
                mis.sqlca = db;
                mis.config = new xdic("corpid", "100001", "organ", "0001");
                mis.init();
                List<xdic> list = new List<xdic> { new xdic("id", "TV1", "busdate", now, "remark", "进货"), new xdic("id", "TV2", "busdate", now) };
                Assert.Equal("借贷不平衡", Assert.Throws<Jalmevik.WarningException>(() => mis.SendVoucher(list)).Message);
                Assert.False(list[0].ContainsKey("ReturnCode"));
                Assert.Equal("FAIL", list[1]["ReturnCode"]);
                var details = Assert.Single(server.Vouchers)["details"] as object[];
                Assert.Equal("73", (((details[1] as Dictionary<string, object>)["ass"] as object[])[0] as Dictionary<string, object>)["checktypecode"]);
            }
            db.ExecuteSQLTransaction("delete from system_config where code='AppSecrect'; delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';");
        }

        [Fact]
        public void T3VoucherLinesAreWrittenIntoThePackageDatabaseOfTheFinanceIni()
        {
            SQLDbConnection db = new SQLDbConnection { ServerName = "127.0.0.1", ServerPort = "3306", Logid = "maxmis", LogPass = "maxmis" };
            db.Open(string.Empty, "0001", string.Empty);
            n_voucher_send_yy mis = n_voucher_send.GetInstance("用友T3", Path.Combine(Path.GetTempPath(), "Finanace.ini")) as n_voucher_send_yy;
            File.WriteAllText(mis.iniFile, "[Main]\r\nMisType=用友T3\r\nServer=127.0.0.1\r\nPort=3306\r\nDataBase=ufdata_t3\r\nLogID=maxmis\r\nLogPass=maxmis\r\n");
            // the package's own table, with the columns the sender writes
            Assert.True(db.ExecuteSQLTransaction("drop database if exists ufdata_t3; create database ufdata_t3; create table ufdata_t3.gl_accvouch(" + string.Join(",", mis.gl_accvouch.Split(',').Select(c => c + " varchar(80) null")) + @");
                delete from kd_voucher_chi where id='TV3'; insert into kd_voucher_chi(id,inid,ccode,cdigest,md,mc) values('TV3',1,'1405','进货',100,0),('TV3',2,'2202','进货',0,100);"), db.ErrorMessage);
            mis.sqlca = db;
            mis.init();
            List<xdic> list = new List<xdic> { new xdic("id", "TV3") };
            mis.SendVoucher(list);
            Assert.False(list[0].ContainsKey("ReturnCode"));
            Assert.Equal("1405:100.00,2202:0.00", string.Join(",", (db.GetSQLJSon("select ccode,md from ufdata_t3.gl_accvouch order by inid") as List<xdic>).Select(r => r.GetString("ccode") + ":" + r.GetString("md"))));
            db.ExecuteSQLTransaction("drop database ufdata_t3; delete from kd_voucher_chi where id='TV3';");
        }

        [Fact]
        public void BillMailGoesThroughTheSendMailServerWithItsLogin()
        {
            using (SmtpStub.SmtpServer smtp = new SmtpStub.SmtpServer(0, "bills", "pw"))
            {
                string ini = Path.Combine(Path.GetTempPath(), "sendmail.ini");
                File.WriteAllText(ini, "[SendMail]\r\nMailFrom=bills@shop.example\r\nMailFromName=门店\r\nSMTP=127.0.0.1\r\nPassword=pw\r\nSmtpPort=" + smtp.Port + "\r\n");
                Mail mail = new Mail { MailTo = "sales@provider.example;not-an-address", Subject = "2026-12-13门店商品退货单", Body = "退货单见附件" };
                mail.Initializtion(ini);
                Assert.True(mail.Send(), mail.ErrMsg);
                SmtpStub.SmtpServer.Message m = Assert.Single(smtp.Messages);
                Assert.Equal("bills", m.User);
                Assert.Equal(new[] { "sales@provider.example" }, m.To);

                mail.MailFromPassword = "wrong";
                Assert.False(mail.Send());
                Assert.Single(smtp.Messages);
            }
        }
    }
}
