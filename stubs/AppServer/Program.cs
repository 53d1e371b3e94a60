// Stands in for the maker's application server: JSON over HTTP on 127.0.0.1, the client's requests run on MariaDB through SQLDbConnection.Serve, the vendor's barcode catalogue (GetCommodityInfo) from the commodity table, the vendor portal's pages (/go/...) and the setup downloads from its Files folder; it holds no licence.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using g;
using Jalmevik;
using Jalmevik.Forest;

namespace AppServer
{
    public static class Program
    {
        public static void Main()
        {
            Start(ForestClient.FromJson(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appserver.json"))) as xdic);
            Thread.Sleep(Timeout.Infinite);
        }
        // Listens on 127.0.0.1 at the settings' Port; each request is answered on the thread pool.
        public static HttpListener Start(xdic ax_settings)
        {
            SQLDbConnection.ServiceSettings = ax_settings["Service"] as xdic ?? new xdic();
            SQLDbConnection.FileRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Convert.ToString(ax_settings["Files"]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + ax_settings["Port"] + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            try { Answer(ctx, ax_settings); }
                            catch (IOException) { } // the client went away before its answer was written
                            catch (HttpListenerException) { }
                        });
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }
        // The vendor's barcode catalogue (GetCommodityInfo): the commodity rows of the asking company that carry the barcodes; the mall page lookup gets them with no page url.
        static string Catalogue(SQLDbConnection engine, HttpListenerRequest request)
        {
            string ls_body;
            using (StreamReader lrd = new StreamReader(request.InputStream, Encoding.UTF8))
                ls_body = lrd.ReadToEnd();
            if (ls_body.StartsWith("data="))
                ls_body = Uri.UnescapeDataString(ls_body.Substring(5).Replace("+", " "));
            xdic lx_ask = xjson.to_object(ls_body) as xdic;
            object lo_barcodes = lx_ask["barcode"];
            System.Collections.Generic.List<xdic> ll_found = new System.Collections.Generic.List<xdic>();
            foreach (object lo_barcode in lo_barcodes as object[] ?? new object[] { lo_barcodes })
            {
                try
                {
                    xdic lx_row = ForestClient.FromJson(Convert.ToString(engine.Serve("commodity", new xdic("database", "db" + lx_ask["corpid"], "args", new xdic("barcode", lo_barcode))))) as xdic;
                    lx_row["barcode"] = lx_row["main_barcode"];
                    lx_row["url"] = string.Empty;
                    ll_found.Add(lx_row);
                }
                catch (Exception) { }
            }
            if (ll_found.Count == 0)
                return xjson.to_string(new xdic("ReturnCode", "FAIL", "Errmsg", "商品库中没有此条码"));
            return xjson.to_string(new xdic("ReturnCode", "OK", "CommodityList", ll_found.ToArray(), "CommodityInfo", ll_found.ToArray()));
        }
        // A store's portal page names its company and store with their hash.
        static bool Portal(System.Collections.Specialized.NameValueCollection ax_query)
        {
            return ax_query["hash"] == null || ax_query["corpid"] != string.Empty && ax_query["hash"] == Helper.hash(ax_query["corpid"] + ax_query["organ"]);
        }
        static void Answer(HttpListenerContext ctx, xdic ax_settings)
        {
            // the setup downloads (/download/...) are the files kept under Files
            string ls_download = Path.Combine(SQLDbConnection.FileRoot, ctx.Request.Url.AbsolutePath.TrimStart('/'));
            if (ctx.Request.Url.AbsolutePath.StartsWith("/download/") && File.Exists(ls_download))
            {
                byte[] lb_file = File.ReadAllBytes(ls_download);
                ctx.Response.OutputStream.Write(lb_file, 0, lb_file.Length);
                ctx.Response.Close();
                return;
            }
            SQLDbConnection engine = new SQLDbConnection
            {
                ServerName = Convert.ToString(ax_settings["DbServer"]),
                ServerPort = Convert.ToString(ax_settings["DbPort"]),
                Logid = Convert.ToString(ax_settings["Logid"]),
                LogPass = Convert.ToString(ax_settings["LogPass"])
            };
            string ls_path = ctx.Request.Url.AbsolutePath;
            string ls_reply, ls_type = "application/json; charset=utf-8";
            try
            {
                if (ls_path.StartsWith("/forest/"))
                {
                    xdic lx_args;
                    using (StreamReader lrd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        lx_args = ForestClient.FromJson(lrd.ReadToEnd()) as xdic;
                    ls_reply = xjson.to_string(new xdic("data", engine.Serve(ls_path.Substring(8), lx_args)));
                }
                else if (ls_path == "/Server/Token/TestHome")
                {
                    // The server search of w_server_config looks for "corpid:" and the store codes.
                    string ls_corpid = Convert.ToString((engine.Serve("connect", new xdic()) as xdic)["corpid"]);
                    ls_reply = "corpid:" + ls_corpid + " organ:" + engine.Serve("text", new xdic("database", "db" + ls_corpid, "sql", "select code from sys_organ"));
                }
                else if (ls_path.EndsWith("/GetCommodityInfo") || ls_path.EndsWith("/GetCommodityInfo.aspx"))
                    ls_reply = Catalogue(engine, ctx.Request);
                else if (ls_path.StartsWith("/go/") && Portal(ctx.Request.QueryString))
                {
                    // the vendor portal's pages (help, work order, Alipay authorisation) in their plainest form: what was asked
                    ls_type = "text/html; charset=utf-8";
                    ls_reply = "<html><head><meta charset=\"utf-8\"><title>" + ls_path.Substring(4) + "</title></head><body>"
                        + Uri.UnescapeDataString(ctx.Request.Url.Query.TrimStart('?')).Replace("&", "&amp;").Replace("<", "&lt;") + "</body></html>";
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    ls_reply = string.Empty;
                }
            }
            catch (Exception e)
            {
                ls_reply = xjson.to_string(new xdic("error", e.Message));
            }
            byte[] lb_reply = Encoding.UTF8.GetBytes(ls_reply);
            ctx.Response.ContentType = ls_type;
            ctx.Response.OutputStream.Write(lb_reply, 0, lb_reply.Length);
            ctx.Response.Close();
        }
    }
}
