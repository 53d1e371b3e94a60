// The connection classes against MariaDB (scripts/db.sh): straight over ODBC, and over HTTP through the application-server stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Jalmevik;
using Jalmevik.Forest;
using Xunit;

namespace Tests
{
    public class AppServerFixture : IDisposable
    {
        /// <summary>
        /// The field initializer picks the port before the constructor body runs, so the server
        /// starts on it.
        /// </summary>
        public readonly int Port = FreePort();
        readonly HttpListener listener;
        public AppServerFixture()
        {
            // Starts the application server in this process on that port, against the local
            // database. The returned listener is closed in Dispose.
            listener = AppServer.Program.Start(new g.xdic("Port", Port, "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", "files"));
        }
        static int FreePort()
        {
            // Binding to port 0 lets the system choose a free loopback port. Stopping the listener
            // releases the port for the server.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
        public void Dispose() => listener.Close();
    }

    public class ConnectionTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture server;
        public ConnectionTests(AppServerFixture f) => server = f;

        /// <summary>
        /// Each theory runs once over HTTP and once over ODBC.
        /// </summary>
        public static IEnumerable<object[]> Kinds => new[] { new object[] { "HTTP" }, new object[] { "ODBC" } };
        /// <summary>
        /// SQLDbConnection converts to HttpConnection, so both kinds go through one return type and
        /// the same tests.
        /// </summary>
        HttpConnection Conn(string kind) => kind == "HTTP"
            ? new HttpConnection { ServerName = "127.0.0.1", ServerPort = server.Port.ToString() }
            : new SQLDbConnection { ServerName = "127.0.0.1", ServerPort = "3306", Logid = "maxmis", LogPass = "maxmis" };

        [Theory, MemberData(nameof(Kinds))]
        public void StartPathSwitchesFromUnpointxToTheCompanyDatabase(string kind)
        {
            IForestConnection zg = Conn(kind);
            Assert.True(zg.Connect(), zg.ErrorMessage);
            // A fresh connection starts on database unpointx with corpid 100001.
            Assert.Equal("unpointx", zg.Database);
            Assert.Equal("100001", zg.CorpID);
            // The company database name is db followed by the CORPID read from unpointx. Close and
            // Connect follow, so the next queries run on it.
            zg.Database = "db" + zg.GetSQLString("select message from unpointx.system_config where corpid='SYSTEM' and code='CORPID'");
            zg.Close();
            Assert.True(zg.Connect());
            // The clone is queried without a Connect of its own and reads the same company
            // database.
            HttpConnection hc = zg.Clone() as HttpConnection;
            List<g.xdic> rows = hc.GetSQLJSon("select code,name from SYS_ORGAN where branch_id=(select message from system_config where code='MS')") as List<g.xdic>;
            Assert.Equal("总店", rows[0]["name"]);
            // GetSQLResult returns rows as tab-separated columns, each row ending in CR LF.
            Assert.Equal("0001\t总店\r\n", hc.GetSQLResult("select code,name from sys_organ where code='0001'"));
            Assert.Equal("0001", (((g.xdic)hc.GetSystemProperty("100001", "system_config"))["MS"] as g.xdic)["message"]);
        }

        [Theory, MemberData(nameof(Kinds))]
        public void ScriptIsAllOrNothingAndKeepsQuotedSemicolons(string kind)
        {
            IForestConnection zg = Conn(kind);
            // Database is set without calling Connect, and the execute calls below work on it
            // directly.
            zg.Database = "db100001";
            string code = "T" + kind;
            // The semicolon inside the quoted barcode stays part of the value rather than
            // splitting the script.
            Assert.True(zg.ExecuteSQLTransaction($"delete from comm_barcode where code='{code}'; insert into comm_barcode(code,barcode) values('{code}','{code};1');"), zg.ErrorMessage);
            // The second script fails on the missing table, and its delete is rolled back with it,
            // so the barcode from the first script remains.
            Assert.False(zg.ExecuteSQLTransaction($"delete from comm_barcode where code='{code}'; insert into no_such_table values(1)"));
            Assert.NotEqual(string.Empty, zg.ErrorMessage);
            Assert.Equal(code + ";1", zg.GetString($"select barcode from comm_barcode where code='{code}'"));
            zg.ExecuteSQL($"delete from comm_barcode where code='{code}'");
        }

        [Theory, MemberData(nameof(Kinds))]
        public void SummedCountsStayIntegersAndDecimalsKeepTheirPlaces(string kind)
        {
            IForestConnection zg = Conn(kind);
            Assert.True(zg.Connect(), zg.ErrorMessage);
            // Summing counts 1 and 2 must give 3 with no decimals, while 1.5 + 2.5 at scale 2 must
            // give 4.00.
            g.xdic row = (zg.GetSQLJSon("select sum(n) as n,sum(m) as m from (select count(*) as n,cast(1.5 as decimal(12,2)) as m union all select 2,2.5) t") as List<g.xdic>)[0];
            Assert.Equal("3|4.00", row.GetString("n") + "|" + row.GetString("m"));
        }

        [Fact]
        public void ServerBillidsFollowEachOther()
        {
            IForestConnection zg = Conn("HTTP");
            string first = zg.GetServerBillid("100001", "bill_test", "01DH");
            // An id is the prefix, then today's date as yyMMdd, then a counter. Two calls in a row
            // differ by one in the number after the prefix.
            Assert.StartsWith("01DH" + DateTime.Today.ToString("yyMMdd"), first);
            Assert.Equal(long.Parse(first.Substring(4)) + 1, long.Parse(zg.GetServerBillid("100001", "bill_test", "01DH").Substring(4)));
            // Asking for a length of 10 makes the whole id 10 characters long.
            Assert.Equal(10, zg.GetServerBillid("100001", "bill_test", "01DX", 10).Length);
        }

        [Fact]
        public void StandInRefusesTheLicenceQuestions()
        {
            IForestConnection zg = Conn("HTTP");
            // OutOfDate comes back more than three days before today, and both heartbeat paths
            // answer with a ReturnCode other than OK.
            Assert.True(DateTime.Parse(zg.GetServiceProperty("sys_config", "OutOfDate")) < DateTime.Today.AddDays(-3));
            Assert.NotEqual("OK", (g.xjson.to_object(zg.GetServiceProperty("Heartbeat", "{}")) as g.xdic)["ReturnCode"]);
            Assert.NotEqual("OK", (g.xjson.to_object(zg.SendHeartbeat(new g.xdic())) as g.xdic)["ReturnCode"]);
        }

        [Fact]
        public void ServerGoesOnAnsweringWhenAClientDropsItsConnectionMidAnswer()
        {
            // the stand-in as the start command runs it, in a process of its own (appserver.json's port, the start command's [Main] Port)
            string ls_port = ProgramSetup.StartSettings().GetString("Main", "Port");
            // Runs AppServer.exe under mono from the test directory. It listens on the port read
            // from the start settings.
            using (Process server = Process.Start(new ProcessStartInfo("mono", "AppServer.exe") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
            {
                try
                {
                    HttpConnection zg = new HttpConnection { ServerName = "127.0.0.1", ServerPort = ls_port };
                    // Waits up to about 30 seconds for the server to accept a connection.
                    for (int i = 0; i < 30 && !zg.Connect(); i++) Thread.Sleep(1000);
                    // Asks for ten rows of four million characters each, so the answer is still
                    // being sent when the client drops.
                    byte[] body = Encoding.UTF8.GetBytes("{\"database\":\"unpointx\",\"sql\":\"select repeat('x',4000000) from seq_1_to_10\"}");
                    byte[] head = Encoding.ASCII.GetBytes("POST /forest/text HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: " + body.Length + "\r\n\r\n");
                    for (int i = 0; i < 3; i++)
                        using (TcpClient client = new TcpClient("127.0.0.1", int.Parse(ls_port)) { LingerState = new LingerOption(true, 0) })
                        {
                            NetworkStream ls = client.GetStream();
                            ls.Write(head, 0, head.Length);
                            ls.Write(body, 0, body.Length);
                            ls.ReadByte(); // the long answer has begun; the client goes away with a reset
                        }
                    // After a second the server must still answer a fresh Connect and its process
                    // must still be running.
                    Thread.Sleep(1000);
                    Assert.True(zg.Connect(), zg.ErrorMessage);
                    Assert.False(server.HasExited);
                }
                finally { if (!server.HasExited) server.Kill(); }
            }
        }

        [Fact]
        public void OpenTakesTheStoreServerFromTheIniAndTheCompanyDatabase()
        {
            string ini = Path.GetTempFileName();
            // Main points to one address and section 0001 points to the test server, so Open must
            // take the store's entry over Main.
            File.WriteAllText(ini, "[Main]\r\nServer=127.0.0.2\r\n[0001]\r\nServer=127.0.0.1:" + server.Port + "\r\n");
            HttpConnection zg = new HttpConnection { ServerName = "127.0.0.2", ServerPort = "1" };
            // Open replaces the ServerName and ServerPort it was built with and ends on the
            // company database.
            zg.Open(ini, "0001", string.Empty);
            Assert.Equal("db100001", zg.Database);
            Assert.Equal("0001", zg.GetString("select message from system_config where code='MS'"));
            File.Delete(ini);
        }
    }
}
