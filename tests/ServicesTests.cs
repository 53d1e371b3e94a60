// Online payment, accounting vouchers, mail and the vendor-host windows through the project's own code, against the stand-ins on 127.0.0.1.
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
    // Not run beside the Program collection: n_onlinepay_dlb keeps its merchant numbers in static fields, which StockMoneyTests' statement download sets too.
    [Collection("Program")]
    public class ServicesTests
    {
        /// <summary>
        /// Taken once when the class is first used, so every request in these tests carries the
        /// same business date, formatted as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        static readonly string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Runs one order through its whole life against the payment stub: paid, queried, listed in
        /// the day's statement, then returned, after which both kinds of query report it as failed.
        /// </summary>
        [Fact]
        public void DuolabaoOrderIsPaidQueriedListedInTheStatementAndRefunded()
        {
            // The tick count makes a fresh order number on each run, so the stub never sees the
            // same order twice; the P prefix only keeps it readable.
            string host = Host(), order = "P" + DateTime.Now.Ticks;
            // The stub listens at host + "/" and accepts requests signed with this one key pair;
            // leaving the using block stops it.
            using (new PayProviderStub.PayServer(host + "/", new Dictionary<string, string> { { "<ACCESS_KEY_1>", "<SECRET_KEY_1>" } }))
            {
                // The class name passed as the second argument picks the provider implementation,
                // here the Duolabao one.
                n_onlinepay pay = n_onlinepay.GetInterFace("", "n_onlinepay_dlb");
                // cfg and pay.sys_config are the same dictionary, so later setting Func, busdate
                // and page on cfg changes the config the provider holds and also makes it the
                // request for the statement download.
                xdic cfg = pay.sys_config = new xdic("AppID", "C100001", "store_id", "S0001", "agentid", "<AGENT_NUM_1>", "ApiHost", host);
                // Right after creation the order answers WAIT, because the stub has not yet seen
                // the buyer confirm the payment.
                xdic res = pay.OnlinePay(new xdic("Func", "createandpay", "order_sn", order, "cur_pay", "12.50", "ScanPayNo", "134567890123456789", "busdate", now)) as xdic;
                Assert.Equal("WAIT", res["retcode"]);
                // An empty POST to the stub's buyer/pay endpoint marks the order as paid, standing
                // for the buyer confirming on the phone.
                new WebClient().UploadString(host + "/buyer/pay?order=" + order, string.Empty);
                // The query looks the order up by billid; after the buyer/pay call it answers OK
                // with Status 00.
                res = pay.GetOnlinePayResult(new xdic("billid", order, "busdate", now)) as xdic;
                Assert.Equal("OK", res["retcode"]);
                Assert.Equal("00", res["Status"]);

                // the statement download of w_repo_onlinepay: one day, page by page until a page is empty
                cfg["Func"] = "reconciliation"; cfg["busdate"] = DateTime.Today.ToString("yyyy-MM-dd"); cfg["page"] = 1;
                // ResultToTable turns the provider's answer into a table; the first page of
                // today's statement lists the order just paid.
                Assert.Contains(order, pay.ResultToTable(pay.OnlinePay(cfg)).ToString());
                cfg["page"] = 2;
                // A second page with no rows gives null, which is the point where the statement
                // download stops paging.
                Assert.Null(pay.ResultToTable(pay.OnlinePay(cfg)));

                // Func return reverses the paid order, and the provider answers OK for the return
                // itself.
                res = pay.OnlinePay(new xdic("Func", "return", "order_sn", order, "busdate", now)) as xdic;
                Assert.Equal("OK", res["retcode"]);
                res = pay.GetOnlinePayResult(new xdic("billid", order, "busdate", now)) as xdic;
                // Once returned, the plain query answers FAIL and reports the provider's message
                // that the order was revoked.
                Assert.Equal("FAIL", res["retcode"]);
                Assert.Equal("订单已撤销", res["result_message"]);
                // the refund query asks the provider for the order as the query does
                res = pay.GetOnlinePayResult(new xdic("Func", "return_query", "billid", order, "busdate", now)) as xdic;
                Assert.Equal("FAIL", res["retcode"]);
                Assert.Equal("订单已撤销", res["result_message"]);
            }
        }

        /// <summary>
        /// The Telecom provider signs its requests with the SecretKey from sys_config; the same
        /// paid order is refused once that secret no longer matches the one the stub holds.
        /// </summary>
        [Fact]
        public void TelecomPaymentIsSignedWithTheAppSecretAndAWrongSecretIsRefused()
        {
            string host = Host(), order = "T" + DateTime.Now.Ticks;
            // The stub knows app A100 with secret S100, the same pair set in sys_config below, so
            // signatures match until the secret is changed.
            using (new PayProviderStub.PayServer(host + "/", new Dictionary<string, string> { { "A100", "S100" } }))
            {
                n_onlinepay pay = n_onlinepay.GetInterFace("", "n_onlinepay_dx");
                pay.sys_config = new xdic("AppID", "A100", "SecretKey", "S100", "ApiHost", host);
                // This provider takes the amount as SaleMoney instead of cur_pay and also needs
                // the organ; its answer names the payment method in PayMent.
                xdic res = pay.OnlinePay(new xdic("Func", "createandpay", "order_sn", order, "SaleMoney", "8.00", "ScanPayNo", "284567890123456789", "organ", "0001", "busdate", now)) as xdic;
                Assert.Equal("WAIT", res["retcode"]);
                Assert.Equal("支付宝", res["PayMent"]);
                new WebClient().UploadString(host + "/buyer/pay?order=" + order, string.Empty);
                Assert.Equal("OK", (pay.GetOnlinePayResult(new xdic("billid", order, "organ", "0001", "busdate", now)) as xdic)["retcode"]);
                // The return_query path also answers OK for the paid order, because it queries the
                // order the same way the plain query does.
                Assert.Equal("OK", (pay.GetOnlinePayResult(new xdic("Func", "return_query", "billid", order, "organ", "0001", "busdate", now)) as xdic)["retcode"]);

                // Changing SecretKey in place on the live config makes the next request carry a
                // signature made with S101, which the stub, still holding S100, rejects.
                pay.sys_config["SecretKey"] = "S101";
                res = pay.GetOnlinePayResult(new xdic("billid", order, "organ", "0001", "busdate", now)) as xdic;
                Assert.Equal("FAIL", res["retcode"]);
                // The refusal text comes back under Message, not result_message as in the Duolabao
                // answers.
                Assert.Equal("签名错误", res["Message"]);
            }
        }

        /// <summary>
        /// The JD provider uses the same endpoints as Duolabao, but its config holds no access key
        /// and no agentid, so the key pair the stub accepts here must come from n_onlinepay_jd
        /// itself.
        /// </summary>
        [Fact]
        public void JdPaymentGoesThroughTheDuolabaoApiWithItsOwnAgentKeys()
        {
            string host = Host(), order = "J" + DateTime.Now.Ticks;
            using (new PayProviderStub.PayServer(host + "/", new Dictionary<string, string> { { "YOUR_ACCESS_KEY", "YOUR_SECRET_KEY" } }))
            {
                n_onlinepay pay = n_onlinepay.GetInterFace("", "n_onlinepay_jd");
                pay.sys_config = new xdic("AppID", "C100001", "store_id", "S0001", "ApiHost", host);
                Assert.Equal("WAIT", (pay.OnlinePay(new xdic("Func", "createandpay", "order_sn", order, "cur_pay", "3.00", "ScanPayNo", "134567890123456780", "busdate", now)) as xdic)["retcode"]);
                new WebClient().UploadString(host + "/buyer/pay?order=" + order, string.Empty);
                Assert.Equal("OK", (pay.GetOnlinePayResult(new xdic("billid", order, "busdate", now)) as xdic)["retcode"]);
            }
        }

        // DER with a length of one to three bytes, enough for the PKCS#8 form of a 1024-bit key
        static byte[] Der(byte tag, params byte[][] parts)
        {
            // With no parts the body is empty, so Der(5) gives the two bytes 05 00, a DER NULL.
            byte[] body = parts.SelectMany(p => p).ToArray();
            // The short form fits bodies under 128 bytes; 0x81 adds one length byte for 128 to
            // 255, and 0x82 adds two big-endian bytes, so a 300-byte body gets 82 01 2C.
            byte[] len = body.Length < 0x80 ? new[] { (byte)body.Length } : body.Length < 0x100 ? new byte[] { 0x81, (byte)body.Length } : new byte[] { 0x82, (byte)(body.Length >> 8), (byte)body.Length };
            // Each element is written as tag, then length, then body.
            return new[] { tag }.Concat(len).Concat(body).ToArray();
        }

        // the base64 PKCS#8 private key the providers take, and the key's public half to verify with
        static string Pkcs8(out System.Security.Cryptography.RSAParameters pub)
        {
            // Every call makes a new 1024-bit key, so two calls give two different key pairs.
            using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(1024))
            {
                // The private export carries the CRT values P, Q, DP, DQ and InverseQ that the
                // RSAPrivateKey sequence needs; the public export returned through pub holds only
                // the modulus and exponent.
                var p = rsa.ExportParameters(true);
                pub = rsa.ExportParameters(false);
                // The RSA values are unsigned big-endian numbers, so a zero byte goes in front of
                // each one, and a value with its top bit set is not read as a negative DER
                // INTEGER.
                Func<byte[], byte[]> n = v => Der(2, new byte[] { 0 }, v);
                // Layout: a SEQUENCE holding version INTEGER 0, an algorithm identifier SEQUENCE
                // of an OID and a NULL, and an OCTET STRING that wraps the RSAPrivateKey SEQUENCE
                // of version 0, n, e, d, p, q, dp, dq and qinv.
                return Convert.ToBase64String(Der(0x30, Der(2, new byte[] { 0 }), Der(0x30, Der(6, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), Der(5)),
                    Der(4, Der(0x30, Der(2, new byte[] { 0 }), n(p.Modulus), n(p.Exponent), n(p.D), n(p.P), n(p.Q), n(p.DP), n(p.DQ), n(p.InverseQ)))));
            }
        }

        /// <summary>
        /// Two provider instances sign the same text with different private keys, and each
        /// signature has to verify under its own public key, so a key set on one instance does not
        /// carry over to the other.
        /// </summary>
        [Fact]
        public void TwoProvidersSignWithTheirOwnPrivateKeysInOneProcess()
        {
            System.Security.Cryptography.RSAParameters pub1, pub2;
            string key1 = Pkcs8(out pub1), key2 = Pkcs8(out pub2), text = "order_sn=P1&total_amount=12.50";
            // Both instances are asked for the RSA signature type; the check below verifies with
            // SHA-256, so that is the hash the signature has to use.
            string sign1 = n_onlinepay.GetInterFace("", "n_onlinepay_dlb").RSASign(text, key1, "RSA");
            string sign2 = n_onlinepay.GetInterFace("", "n_onlinepay_dx").RSASign(text, key2, "RSA");
            foreach (var k in new[] { Tuple.Create(pub1, sign1), Tuple.Create(pub2, sign2) })
                using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(k.Item1);
                    // RSACryptoServiceProvider.VerifyData uses PKCS#1 v1.5 padding, so this passes
                    // only for a PKCS#1 v1.5 SHA-256 signature over the UTF-8 bytes of text.
                    Assert.True(rsa.VerifyData(System.Text.Encoding.UTF8.GetBytes(text), "SHA256", Convert.FromBase64String(k.Item2)));
                }
        }

        /// <summary>
        /// ExecFunction takes the till's request as newline-separated key:value lines and answers
        /// with text whose first line is the retcode, followed by further key:value lines.
        /// </summary>
        [Fact]
        public void TheTillsTextRequestPaysAndQueriesThroughTheProvidersOwnCalls()
        {
            // The modulo keeps only the last ten digits of the tick count, so the order number is
            // X followed by at most ten digits.
            string host = Host(), order = "X" + DateTime.Now.Ticks % 10000000000;
            using (new PayProviderStub.PayServer(host + "/", new Dictionary<string, string> { { "<ACCESS_KEY_1>", "<SECRET_KEY_1>" } }))
            {
                n_onlinepay pay = n_onlinepay.GetInterFace("", "n_onlinepay_dlb");
                pay.sys_config = new xdic("AppID", "C100001", "store_id", "S0001", "agentid", "<AGENT_NUM_1>", "ApiHost", host);
                // The text request carries no busdate, unlike the dictionary requests above.
                string ls_out = pay.ExecFunction("Func:createandpay\norder_sn:" + order + "\ncur_pay:2.00\nScanPayNo:134567890123456781");
                Assert.StartsWith("WAIT\n", ls_out);
                // Besides the retcode line, the answer includes a PayMent line naming the payment
                // method.
                Assert.Contains("PayMent:微信", ls_out);
                new WebClient().UploadString(host + "/buyer/pay?order=" + order, string.Empty);
                Assert.StartsWith("OK\n", pay.ExecFunction("Func:query\norder_sn:" + order));
                // refresh answers OK for the paid order just as query does.
                Assert.StartsWith("OK\n", pay.ExecFunction("Func:refresh\norder_sn:" + order));
            }
        }

        /// <summary>
        /// Voucher TV1 balances at 100 debit against 100 credit, but TV2 has 50 against 40; sending
        /// both sends TV1, marks TV2 FAIL and then throws a WarningException that stops the batch.
        /// </summary>
        [Fact]
        public void U8CloudGetsTheBalancedVoucherAndAnUnbalancedOneStopsTheBatch()
        {
            string host = Host();
            SQLDbConnection db = Db();
            // The login list is turned into JSON and encrypted with the key k3y, which is also the
            // AppSecrect stored in system_config below, so the sender can decrypt its login; parm
            // holds the accounting host.
            string parm = xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "用友U8C", "LogID", "u8", "LogPass", "pw", "parm", host, "PartnerID", "01", "openID", "0101", "AgentID", "admin") }), "k3y");
            // The rows are deleted before they are inserted, so a run that stopped halfway does
            // not leave duplicates behind for the next one.
            Assert.True(db.ExecuteSQLTransaction(@"delete from system_config where code='AppSecrect'; delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';
                insert into system_config(corpid,code,message) values('100001','AppSecrect','k3y');
                insert into sys_token(corpid,organ,type,parm) values('100001','0001','SYSTEM','" + parm + @"');
                insert into kd_voucher_chi(id,inid,ccode,cdigest,md,mc,Fclsname1,Fobjid1) values('TV1',1,'1405','进货',100,0,'',''),('TV1',2,'2202','进货',0,100,'供应商','P001'),
                    ('TV2',1,'1405','进货',50,0,'',''),('TV2',2,'2202','进货',0,40,'','');"), db.ErrorMessage);
            // Directory.CreateDirectory does nothing if the application's temp folder is already
            // there.
            Directory.CreateDirectory(NoName.ApplicationPath + "\\temp");
            // The accounting server accepts the login u8 with password pw, the same values as
            // LogID and LogPass in the encrypted parm.
            using (AccountingStub.AccountingServer server = new AccountingStub.AccountingServer(host + "/", "u8", "pw", "-"))
            {
                n_voucher_send mis = n_voucher_send.GetInstance("用友U8C", "Finanace.ini");
                mis.sqlca = db;
                mis.config = new xdic("corpid", "100001", "organ", "0001");
                // sqlca and config are assigned before init is called.
                mis.init();
                List<xdic> list = new List<xdic> { new xdic("id", "TV1", "busdate", now, "remark", "进货"), new xdic("id", "TV2", "busdate", now) };
                // The exception message is the unbalanced-entry text; ReturnCode is written on
                // each voucher before the throw reaches the test.
                Assert.Equal("借贷不平衡", Assert.Throws<Jalmevik.WarningException>(() => mis.SendVoucher(list)).Message);
                // TV1 went through and has no ReturnCode, and the server holds exactly one
                // voucher, so the failure of TV2 did not send it.
                Assert.False(list[0].ContainsKey("ReturnCode"));
                Assert.Equal("FAIL", list[1]["ReturnCode"]);
                var details = Assert.Single(server.Vouchers)["details"] as object[];
                // The second detail line is the 2202 credit entry with Fclsname1 set to the
                // supplier class and Fobjid1 P001, and it goes out with an ass entry whose
                // checktypecode is 73.
                Assert.Equal("73", (((details[1] as Dictionary<string, object>)["ass"] as object[])[0] as Dictionary<string, object>)["checktypecode"]);
            }
            // This cleanup is not in a finally block; the deletes at the start of the test clear
            // whatever a failed run leaves.
            db.ExecuteSQLTransaction("delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';");
        }

        /// <summary>
        /// Jingdouyun reads its API host from its own ini and sends the voucher as entries with a
        /// dc sign per line; a balanced 80/80 voucher is accepted with no ReturnCode.
        /// </summary>
        [Fact]
        public void JingdouyunGetsTheVoucherEntriesWithDebitAndCreditSides()
        {
            string host = Host(), ini = Path.Combine(Path.GetTempPath(), "Finanace_jdy.ini");
            // The [Main] section gives the accounting type and points ApiHost at the local host.
            File.WriteAllText(ini, "[Main]\r\nMisType=金蝶精斗云\r\nApiHost=" + host + "\r\n");
            SQLDbConnection db = Db();
            string parm = xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "用友U8C", "LogID", "u8", "LogPass", "pw") }), "k3y");
            Assert.True(db.ExecuteSQLTransaction(@"delete from system_config where code='AppSecrect'; delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';
                insert into system_config(corpid,code,message) values('100001','AppSecrect','k3y');
                insert into sys_token(corpid,organ,type,parm) values('100001','0001','SYSTEM','" + parm + @"');
                insert into kd_voucher_chi(id,inid,ccode,cdigest,md,mc,Fclsname1,Fobjid1) values('TV4',1,'1405','进货',80,0,'',''),('TV4',2,'2202','进货',0,80,'供应商','P001');"), db.ErrorMessage);
            Directory.CreateDirectory(NoName.ApplicationPath + "\\temp");
            // This server needs no login values, so "-" is passed for both and the fourth argument
            // is empty.
            using (AccountingStub.AccountingServer server = new AccountingStub.AccountingServer(host + "/", "-", "-", string.Empty))
            {
                n_voucher_send mis = n_voucher_send.GetInstance("金蝶精斗云", ini);
                mis.sqlca = db;
                mis.config = new xdic("corpid", "100001", "organ", "0001");
                mis.init();
                List<xdic> list = new List<xdic> { new xdic("id", "TV4", "busdate", now) };
                mis.SendVoucher(list);
                Assert.False(list[0].ContainsKey("ReturnCode"));
                object[] entries = Assert.Single(server.Vouchers)["entries"] as object[];
                // dc is 1 on the debit line and -1 on the credit line.
                Assert.Equal(new object[] { 1, -1 }, entries.Select(e => (e as Dictionary<string, object>)["dc"]).ToArray());
                // the credit line's amount is its credit column (mc), so the stand-in takes the voucher as balanced
                Assert.Equal(new[] { 0m, 80m }, entries.Select(e => Convert.ToDecimal((e as Dictionary<string, object>)["creditamount"])).ToArray());
                // The supplier class in Fclsname1 turns into an assist entry of type bd_supplier.
                Assert.Equal("bd_supplier", (((entries[1] as Dictionary<string, object>)["assist"] as object[])[0] as Dictionary<string, object>)["type"]);
            }
            db.ExecuteSQLTransaction("delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';");
        }

        /// <summary>
        /// KIS Cloud takes the token and session from a cached login file, and the server accepts
        /// only the token kt, so the voucher goes through only if that cached login is used.
        /// </summary>
        [Fact]
        public void KisCloudTakesTheVoucherAtTheGatewayOfTheAccountWithTheCachedLogin()
        {
            // The cache path is built with a backslash here; the cp call below writes the same
            // file through a forward-slash path.
            string host = Host(), ini = Path.Combine(Path.GetTempPath(), "Finanace_kis.ini"), cache = NoName.ApplicationPath + "\\temp\\jdkis.json";
            File.WriteAllText(ini, "[Main]\r\nMisType=金蝶KIS\r\nApiHost=" + host + "\r\n");
            Directory.CreateDirectory(NoName.ApplicationPath + "\\temp");
            // the session of an earlier SMS login; cp puts it in the lower-case temp too, where MONO_IOMAP's File.Exists looks when both temp and Temp exist
            string ls_session = Path.GetTempFileName();
            // Both expiry dates lie an hour after the test starts, so they are still in the future
            // when the sender reads the file.
            File.WriteAllText(ls_session, xjson.to_string(new xdic("data", new xdic("access_token", "kt", "session_id", "S1", "session_secret", "X1", "expiredate", DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), "session_id_expire_date", DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss")))));
            // true overwrites a cache left by an earlier run.
            File.Copy(ls_session, cache, true);
            // WaitForExit makes sure the copy is finished before the sender starts.
            System.Diagnostics.Process.Start("cp", ls_session + " " + NoName.ApplicationPath + "/temp/jdkis.json").WaitForExit();
            SQLDbConnection db = Db();
            // The KIS login carries a phone number as logid, the app id, the secret key and an
            // OpenID.
            string parm = xsec.v3encrypt(xjson.to_string(new object[] { new xdic("type", "金蝶KIS", "logid", "13800000000", "appid", "C1", "secretkey", "K1", "OpenID", "AIS1") }), "k3y");
            Assert.True(db.ExecuteSQLTransaction(@"delete from system_config where code='AppSecrect'; delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';
                insert into system_config(corpid,code,message) values('100001','AppSecrect','k3y');
                insert into sys_token(corpid,organ,type,parm) values('100001','0001','SYSTEM','" + parm + @"');
                insert into kd_voucher_chi(id,inid,ccode,cdigest,md,mc) values('TV5',1,'1405','进货',30,0),('TV5',2,'2202','进货',0,30);"), db.ErrorMessage);
            // The fourth argument kt is the access token the server expects, the same one written
            // into the cached session.
            using (AccountingStub.AccountingServer server = new AccountingStub.AccountingServer(host + "/", "-", "-", "kt"))
            {
                n_voucher_send mis = n_voucher_send.GetInstance("金蝶KIS", ini);
                mis.sqlca = db;
                mis.config = new xdic("corpid", "100001", "organ", "0001");
                mis.init();
                mis.SendVoucher(new List<xdic> { new xdic("id", "TV5", "busdate", now) });
                object[] entries = Assert.Single(server.Vouchers)["Entries"] as object[];
                // KIS marks debit lines with FDC 1 and credit lines with FDC 0, unlike
                // Jingdouyun's 1 and -1.
                Assert.Equal(new object[] { 1, 0 }, entries.Select(e => (e as Dictionary<string, object>)["FDC"]).ToArray());
            }
            // Both copies of the cache are removed so a later test does not start from this
            // session.
            File.Delete(cache);
            File.Delete(NoName.ApplicationPath + "/temp/jdkis.json");
            db.ExecuteSQLTransaction("delete from sys_token where corpid='100001' and organ='0001'; delete from kd_voucher_chi where id like 'TV%';");
        }

        /// <summary>
        /// The T3 sender writes voucher lines straight into a MySQL database named in its ini,
        /// instead of calling a web API.
        /// </summary>
        [Fact]
        public void T3VoucherLinesAreWrittenIntoThePackageDatabaseOfTheFinanceIni()
        {
            SQLDbConnection db = Db();
            // The cast works only if GetInstance returns an n_voucher_send_yy for this type.
            n_voucher_send_yy mis = n_voucher_send.GetInstance("用友T3", Path.Combine(Path.GetTempPath(), "Finanace.ini")) as n_voucher_send_yy;
            // The ini is written to the path the instance reports, after GetInstance returns and
            // before init is called, and gives the server, port, database and login.
            File.WriteAllText(mis.iniFile, "[Main]\r\nMisType=用友T3\r\nServer=127.0.0.1\r\nPort=3306\r\nDataBase=ufdata_t3\r\nLogID=maxmis\r\nLogPass=maxmis\r\n");
            // the package's own table, with the columns the sender writes
            Assert.True(db.ExecuteSQLTransaction("drop database if exists ufdata_t3; create database ufdata_t3; create table ufdata_t3.gl_accvouch(" + string.Join(",", mis.gl_accvouch.Split(',').Select(c => c + " varchar(80) null")) + @");
                delete from kd_voucher_chi where id='TV3'; insert into kd_voucher_chi(id,inid,ccode,cdigest,md,mc) values('TV3',1,'1405','进货',100,0),('TV3',2,'2202','进货',0,100);"), db.ErrorMessage);
            mis.sqlca = db;
            // No config is set before init here, unlike the web-based senders.
            mis.init();
            List<xdic> list = new List<xdic> { new xdic("id", "TV3") };
            mis.SendVoucher(list);
            Assert.False(list[0].ContainsKey("ReturnCode"));
            // Reading back in inid order gives the debit line's md of 100.00 first and then the
            // credit line's 0.00, with md written using two decimals.
            Assert.Equal("1405:100.00,2202:0.00", string.Join(",", (db.GetSQLJSon("select ccode,md from ufdata_t3.gl_accvouch order by inid") as List<xdic>).Select(r => r.GetString("ccode") + ":" + r.GetString("md"))));
            // The package database is dropped whole along with the voucher rows.
            db.ExecuteSQLTransaction("drop database ufdata_t3; delete from kd_voucher_chi where id='TV3';");
        }

        /// <summary>
        /// The mail goes through the project's Mail class to a local SMTP server that only accepts
        /// user bills with password pw; a wrong password is refused, and nothing more is delivered.
        /// </summary>
        [Fact]
        public void BillMailGoesThroughTheSendMailServerWithItsLogin()
        {
            // The server is created with port 0, and the ini below reads the port it actually
            // listens on from smtp.Port.
            using (SmtpStub.SmtpServer smtp = new SmtpStub.SmtpServer(0, "bills", "pw"))
            {
                string ini = Path.Combine(Path.GetTempPath(), "sendmail.ini");
                File.WriteAllText(ini, "[SendMail]\r\nMailFrom=bills@shop.example\r\nMailFromName=门店\r\nSMTP=127.0.0.1\r\nPassword=pw\r\nSmtpPort=" + smtp.Port + "\r\n");
                // MailTo lists two entries separated by a semicolon, and the second one is not an
                // address.
                Mail mail = new Mail { MailTo = "sales@provider.example;not-an-address", Subject = "2026-12-13门店商品退货单", Body = "退货单见附件" };
                // Initializtion reads the sender, server, password and port from the [SendMail]
                // section.
                mail.Initializtion(ini);
                Assert.True(mail.Send(), mail.ErrMsg);
                SmtpStub.SmtpServer.Message m = Assert.Single(smtp.Messages);
                Assert.Equal("bills", m.User);
                // Only the valid address reaches the server as a recipient; the invalid one is
                // dropped, and the send still succeeds.
                Assert.Equal(new[] { "sales@provider.example" }, m.To);

                // With the password changed on the same Mail object, the login fails, Send returns
                // false, and the server still holds only the first message.
                mail.MailFromPassword = "wrong";
                Assert.False(mail.Send());
                Assert.Single(smtp.Messages);
            }
        }

        [Fact]
        public void BillMailWithoutTheSendMailIniIsRefusedWithItsMessage()
        {
            // the sender and server stay empty when the ini is missing
            Mail mail = new Mail { MailFrom = string.Empty, MailFromSmtp = string.Empty, MailTo = "sales@provider.example", Subject = "退货单", Body = "退货单见附件" };
            // With an empty sender, Send returns false and leaves its reason in ErrMsg.
            Assert.False(mail.Send());
            Assert.Equal("发送地址为空!", mail.ErrMsg);
        }
    }
    /// <summary>
    /// These tests open the program's own windows against the vendor stub and the support server,
    /// with the start path set up by StartPathFixture.
    /// </summary>
    [Collection("Program")]
    public class ServicesWindowTests : IClassFixture<StartPathFixture>
    {
        /// <summary>
        /// The fixture is taken only so xUnit creates it for the class; the constructor does not
        /// use it.
        /// </summary>
        public ServicesWindowTests(StartPathFixture f) { }

        // the vendor API stand-in where the start command's [ServerInfo] host points; the company's signing secret is in the settings read
        static VendorApiStub.VendorApiServer Vendor(string as_key)
        {
            // Clearing ApplicationConfig and reading AppSecrect again loads the settings fresh,
            // and then the appsecrect entry is overwritten with k3y so signatures are made with a
            // known secret.
            Program.ApplicationConfig = null;
            Program.GetSystemConfig("AppSecrect", "message");
            Program.ApplicationConfig["appsecrect"] = new xdic("code", "AppSecrect", "message", "k3y");
            Program.SYS.corpid = Program.zg.CorpID;
            // The stub's address is the ServerInfo value under as_key in the start settings, so a
            // window calls it where it would call the real host.
            return new VendorApiStub.VendorApiServer(StartSettings().GetString("ServerInfo", as_key) + "/");
        }

        static void Done()
        {
            // The injected secret is dropped again so it does not carry over to later tests.
            Program.ApplicationConfig = null;
        }

        /// <summary>
        /// Saving a token row posts RegisterPay with a sign, filtering the grid by company reads
        /// the row back, and the channel switch menu posts ChangePayChannel for that company.
        /// </summary>
        [Fact]
        public void PayTokensAreRegisteredAtTheServiceHostAndReadBackForTheCompany()
        {
            try
            {
                using (VendorApiStub.VendorApiServer server = Vendor("ServiceHost"))
                using (w_sys_token_set w = new w_sys_token_set())
                {
                    w.Show();
                    // Reset empties the grid, so only the imported row is saved.
                    w.dw_report.Reset();
                    w.dw_report.ImportJson(new List<xdic> { new xdic("corpid", "100001", "organ", "0001", "type", "哆啦宝", "parm", "T9PARM") });
                    Assert.True(w.ue_save());
                    Assert.NotNull(Assert.Single(server.Posts("RegisterPay"))["sign"]);
                    w.dw_report.Reset();
                    w.QuickBox.Text = "100001";
                    // The handler is called directly with null arguments after setting the text,
                    // which reloads the grid filtered to company 100001.
                    w.QuickBox_EditChanged(null, null);
                    Assert.Equal(1, w.dw_report.RowCount);
                    Assert.Equal("T9PARM", w.dw_report.GetItemString(1, "parm"));
                    // Scrolling to row 1 makes it the current row, the one the menu item acts on.
                    w.dw_report.ScrollToRow(1);
                    w.RightMenuClicked(new ToolStripMenuItem("支付通道切换") { Tag = w.dw_report }, EventArgs.Empty); // the grid's menu item
                    Assert.Equal("100001", Assert.Single(server.Posts("ChangePayChannel"))["corpid"]);
                }
            }
            finally
            {
                Done();
                // The token saved by ue_save is deleted here even when an assert fails.
                Program.zg.ExecuteSQL("delete from sys_token where corpid='100001' and organ='0001'");
            }
        }

        /// <summary>
        /// Only the two ticked rows are sent, in a single SendSMS post; each row then shows the
        /// answer for its number, and every tick is cleared afterwards.
        /// </summary>
        [Fact]
        public void ServiceFeeNoticesOfTheTickedRowsAreTextedAndEachRowShowsItsAnswer()
        {
            try
            {
                using (VendorApiStub.VendorApiServer server = Vendor("SmsHost"))
                using (w_ServiceFee_sms w = new w_ServiceFee_sms())
                {
                    w.Show();
                    w.dw_report.Reset();
                    w.dw_report.ImportJson(new List<xdic> { new xdic("ifchoosed", 1, "provider", "100001", "mobile", "13800000001", "content", "服务费通知"),
                        new xdic("ifchoosed", 1, "provider", "100001", "mobile", "12345", "content", "服务费通知"), new xdic("ifchoosed", 0, "provider", "100002", "mobile", "13800000002") });
                    // The handler is given a Button with the menu text as its sender, so it goes
                    // by the text rather than the type of control.
                    w.RightMenuClicked(new Button { Text = "立即发送" }, EventArgs.Empty);
                    // One post carries both ticked rows, and the unticked third row is left out.
                    Assert.Equal(2, (Assert.Single(server.Posts("SendSMS"))["list"] as object[]).Length);
                    Assert.Equal("发送成功", w.dw_report.GetItemString(1, "sstate"));
                    Assert.Equal("手机号错误", w.dw_report.GetItemString(2, "sstate"));
                    // ifchoosed is back to 0 on all three rows, including the one that was never
                    // ticked.
                    Assert.Equal(new[] { 0m, 0m, 0m }, Enumerable.Range(1, 3).Select(i => w.dw_report.GetItemDecimal(i, "ifchoosed")));
                }
            }
            finally { Done(); }
        }
        [Fact]
        public void ServiceStatusPageOpensFromItsMenuRowForTheSignedInStore()
        {
            // The window is opened by its menu id and shows a page built from the signed-in
            // company and store.
            using (new VendorApiStub.VendorApiServer(ServerInfo.ServiceHost + "/"))
            using (w_shopex_pay w = Open<w_shopex_pay>("APP_190291"))
            {
                // The hash is computed over corpid and organ joined without a separator, 100001
                // followed by 0001.
                Assert.Equal(ServerInfo.ServiceHost + "/v4/service/shopex.html?corpid=100001&organ=0001&appname=Maxmis&hash=" + Helper.hash("1000010001"), w.Browser.Text);
                // The page is fetched with UTF-8 so its Chinese title compares correctly.
                string ls_page = new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(w.Browser.Text);
                Assert.Contains("<title>服务状态查询</title>", ls_page);
                // The stub's page echoes the query with & escaped as &amp;.
                Assert.Contains("corpid=100001&amp;organ=0001", ls_page);
            }
        }

            /// <summary>
            /// The help window opens a portal URL for the window it describes, and a help file
            /// missing locally is fetched from the support host, here the project's own AppServer
            /// serving files from a temp folder.
            /// </summary>
            [Fact]
        public void HelpPageOpensOnThePortalAndTheHelpFileComesFromTheSupportHost()
        {
            string ls_files = Path.Combine(Path.GetTempPath(), "T9help");
            Directory.CreateDirectory(Path.Combine(ls_files, "HelpFiles"));
            File.WriteAllText(Path.Combine(ls_files, "HelpFiles", "T9进货单.doc"), "进货单的帮助");
            // The local copy is deleted first, so the document can only come from the server.
            File.Delete(NoName.ApplicationPath + "\\HelpFiles\\T9进货单.doc");
            // The listener's port is the piece of SupportHost after its first colon.
            var listener = AppServer.Program.Start(new xdic("Port", ServerInfo.SupportHost.Split(':')[1], "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", ls_files));
            try
            {
                using (w_sys_help w = new w_sys_help { Tag = new xdic("WindowName", "w_bill_reced", "FormTitle", "进货单") })
                {
                    w.Show();
                    Assert.Equal(ServerInfo.PortalHost + "/go/help?Appname=maxmis&WindowName=w_bill_reced&FormTitle=进货单", w.Browser.Text);
                    // OpenWordFile answers with the file name it opened.
                    Assert.Equal("T9进货单.doc", w.OpenWordFile(xjson.to_string(new xdic("fname", "T9进货单", "md5", "-"))));
                }
                // The fetched document opens in a new w_basic_word window, and the last one open
                // is the one from this call.
                using (w_basic_word doc = Application.OpenForms.OfType<w_basic_word>().Last())
                    Assert.Equal("进货单的帮助", doc.rtb_doc.Text);
            }
            finally { listener.Close(); }
        }

        /// <summary>
        /// Asking for a help file that the support host does not have returns an empty name, and no
        /// document is opened.
        /// </summary>
        [Fact]
        public void HelpFileThatTheSupportHostDoesNotHoldOpensNoDocument()
        {
            string ls_files = Path.Combine(Path.GetTempPath(), "T9help");
            Directory.CreateDirectory(Path.Combine(ls_files, "HelpFiles"));
            File.Delete(NoName.ApplicationPath + "\\HelpFiles\\T9无此帮助.doc");
            var listener = AppServer.Program.Start(new xdic("Port", ServerInfo.SupportHost.Split(':')[1], "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", ls_files));
            try
            {
                using (w_sys_help w = new w_sys_help { Tag = new xdic("WindowName", "w_bill_reced", "FormTitle", "进货单") })
                {
                    w.Show();
                    Assert.Equal(string.Empty, w.OpenWordFile(xjson.to_string(new xdic("fname", "T9无此帮助", "md5", "-"))));
                }
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void BackupLogListsTheBackupsAndRemoteBackupIsRefusedOnTheServerItself()
        {
            string ls_ini = Path.GetTempFileName();
            File.WriteAllText(ls_ini, "[0001]\r\nServer=127.0.0.1\r\n");
            Program.Options = new OptionCarry(ls_ini);
            // A known backup row dated 2 March is inserted so the query over 1 to 3 March has to
            // list it.
            Program.zg.ExecuteSQLTransaction("delete from unpointx.sys_backup where appname='T9BK'; insert into unpointx.sys_backup(corpid,appname,busdate,filename) values('100001','T9BK','2026-03-02 01:00:00','db100001_0302.gz');");
            // The original console writer is kept so it can be restored in the finally block.
            TextWriter lw_out = Console.Out;
            StringWriter lw_log = new StringWriter();
            try
            {
                using (w_backup_log w = new w_backup_log())
                {
                    w.Show();
                    Assert.True(w.ue_query(new xdic("startdate", new DateTime(2026, 3, 1), "enddate", new DateTime(2026, 3, 3)), null, true));
                    Assert.Equal("db100001_0302.gz", w.dw_report.GetItemString(w.dw_report.FindRow("appname='T9BK'", 1, w.dw_report.RowCount), "filename"));
                    // The output is captured only from here on, so it holds just what the
                    // remote-backup menu prints.
                    Console.SetOut(lw_log);
                    w.RightMenuClicked(new ToolStripMenuItem("创建异机备份"), EventArgs.Empty);
                }
            }
            finally
            {
                Console.SetOut(lw_out);
                // StartSettings is called again after Program.Options was replaced for this test.
                StartSettings();
                Program.zg.ExecuteSQL("delete from unpointx.sys_backup where appname='T9BK'");
            }
            // The check runs after the finally block, once the console is back to normal and the
            // window is closed.
            Assert.Contains("异机备份不能在服务器上执行!", lw_log.ToString());
        }
            /// <summary>
            /// The read window takes the name of its report from its Text and queries it with no
            /// arguments.
            /// </summary>
            [Fact]
        public void ReadWindowShowsTheReportItsTitleNames()
        {
            // The row is dated now(), so it falls on the current day.
            Program.zg.ExecuteSQLTransaction("delete from unpointx.sys_backup where appname='T9RD'; insert into unpointx.sys_backup(corpid,appname,busdate,filename) values('100001','T9RD',now(),'t9.gz');");
            try
            {
                using (w_wpfread w = new w_wpfread { Text = "dw_backup_log" })
                {
                    w.Show();
                    Assert.Equal("dw_backup_log", w.dw_report.DataWindowObject);
                    Assert.True(w.ue_query(new xdic(), null, true));
                    // FindRow returns a row number greater than 0 only if the inserted row was
                    // loaded.
                    Assert.True(w.dw_report.FindRow("appname='T9RD'", 1, w.dw_report.RowCount) > 0);
                }
            }
            finally { Program.zg.ExecuteSQL("delete from unpointx.sys_backup where appname='T9RD'"); }
        }
    }
}
