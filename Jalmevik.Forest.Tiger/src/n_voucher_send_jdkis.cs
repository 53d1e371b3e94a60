/*
 * Moves general-ledger vouchers from the local database into a remote KIS accounting service over
 * its signed HTTP API. init reads encrypted connection settings from the database, then reuses or
 * renews a session cached in temp\jdkis.json; renewal goes through an SMS-login dialog. It then
 * resolves the account, app and service gateway, which fills the auth_data and routing values that
 * SendVoucher puts into every request header. SendVoucher pages in vendor, department and
 * accounting-item lists once per instance, then posts one voucher per source row and throws at the
 * first rejected one. SHAHelper supplies both HMAC-SHA256 signatures, and init must run before
 * SendVoucher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Windows.Forms;

using Jalmevik;
using Jalmevik.Forest;

using g;
using if_jdy;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Connector for the KIS API. Credentials come from the decrypted sys_token entry, session
    /// values from the cache file or the login dialog, and routing values from the gateway call;
    /// every property is set by init and read by SendVoucher.
    /// </summary>
    public class n_voucher_send_jdkis : n_voucher_send_jd
    {
        public string MchtNo { get; set; }
        public string mobile { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }

        public string app_key { get; set; }
        public string appSecret { get; set; }
        public string app_token { get; set; }

        public string access_token { get; set; }
        public string session_id { get; set; }
        public string session_secret { get; set; }
        public string pid { get; set; }
        public string acctnumber { get; set; }
        public string icrmid { get; set; }        
        public string gateway { get; set; }
        /// <summary>
        /// Raw account response from /koas/user/account. While it is non-null, init does not query
        /// the account again, and pid and acctnumber keep their earlier values.
        /// </summary>
        public xdic kiss_account { get; set; }
        /// <summary>
        /// Authorization blob returned by the gateway call. Once it is set, init skips all three
        /// lookup calls. It is not written to the cache file, so a new instance repeats the
        /// lookups.
        /// </summary>
        public string auth_data { get; set; }

        public string refresh_auth_data_token { get; set; }
        public string gw_router_addr { get; set; }
        public string url { get; set; }
        public xdic data { get; set; }
        public string AccountDB { get; set; }
        /// <summary>
        /// Per-instance lookup caches for SendVoucher: null means not loaded yet, so each list is
        /// fetched only once per instance.
        /// </summary>
        public List<xdic> provider_list = null;
        public List<xdic> sys_depart = null;
        public List<xdic> sys_FItemClassID = null;

        /// <summary>
        /// Sets up the session in a fixed order: credentials, cached or fresh login, account, app,
        /// gateway, and finally writing the cache back. Each later call needs access_token,
        /// session_id and session_secret from the earlier steps, and the signed calls also need
        /// pid, acctnumber and icrmid.
        /// </summary>
        public override void init()
        {
            string ls_sql = string.Empty;

            string ls_PublicKey = string.Empty;
            string plainText = string.Empty;
            string pc_text = string.Empty;
            string path = string.Empty;
            string url = string.Empty;

            xdic body, posted = null;
            xdic header;
            xdic m = null, s = null;
            xdic application;

            // The value stored under AppSecrect is the key that v3decrypt uses to open the
            // sys_token entry below.
            ls_sql = "select message from system_config where code='AppSecrect'";
            ls_PublicKey = sqlca.GetString(ls_sql);

            // Single quotes are doubled so that corpid and organ cannot end the SQL literal.
            ls_sql = string.Format("select parm from sys_token where corpid='{0}' and organ='{1}' and type='SYSTEM'", Convert.ToString(config["corpid"]).Replace("'", "''"), Convert.ToString(config["organ"]).Replace("'", "''"));
            string ls_token = sqlca.GetString(ls_sql);
            if (ls_token == string.Empty) throw new WarningException("金蝶KIS服务器连接信息读取失败!");
            try
            {
                plainText = xsec.v3decrypt(ls_token, ls_PublicKey);

                // The decrypted text is a JSON array of service entries; only the one whose type
                // matches the KIS label is used, and a missing entry aborts with a warning.
                object[] list = xjson.to_object(plainText) as object[];
                xdic accountInfo = list.FirstOrDefault(row => (row as xdic).GetString("type") == "金蝶KIS") as xdic;
                if (accountInfo == null) throw new WarningException("未正确设置金蝶KIS服务器信息!");
                MchtNo = accountInfo.GetString("PartnerID");

                client_id = accountInfo.GetString("appid");
                client_secret = accountInfo.GetString("secretkey");
                app_key = accountInfo.GetString("logpass");

                appSecret = accountInfo.GetString("private_key");
                mobile = accountInfo.GetString("logid");
                
                // The OpenID field is reused as the AccountDB name that SendVoucher sends in every
                // list request.
                AccountDB = accountInfo.GetString("OpenID");
                if (string.IsNullOrEmpty(mobile)) throw new WarningException("未正确设置登录手机号");

                // Session cache shared by all instances on this machine. A read or parse failure
                // is swallowed, which leaves posted and s null and forces a fresh login below.
                path = NoName.ApplicationPath + "\\temp\\jdkis.json";
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        pc_text = base_function.ReadAllFormatText(path);

                        posted = xjson.to_object(pc_text) as xdic;
                        // m and s start as the same dictionary. s is later reassigned to other
                        // responses, while m stays the cache record that is written back at the
                        // end.
                        m = s = posted["data"] as xdic;
                    }
                    catch { }
                }

                access_token = s?.GetString("access_token");
                session_id = s?.GetString("session_id");
                session_secret = s?.GetString("session_secret");
                
                gateway = s?.GetString("gateway");
                gw_router_addr = s?.GetString("gw_router_addr");
                refresh_auth_data_token = s?.GetString("refresh_auth_data_token");

                // A new login is needed when there is no cache, no data node or an empty token, or
                // when either stored expiry time has passed. Both expiry times were stored 10 ms
                // early, so a token is renewed just before the server would reject it.
                if (posted == null || s == null || access_token == string.Empty || s?.GetDateTime("expiredate") < DateTime.Now || s?.GetDateTime("session_id_expire_date") < DateTime.Now)
                {
                    header = new xdic();
                    // Unix time in seconds. DateTime.Parse gives an Unspecified kind, which
                    // ToLocalTime treats as UTC, so at UTC+8 the epoch becomes 08:00 local time
                    // and the same +8 hours in Now cancels out.
                    header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                    header["KIS-State"] = xapi.nonce();
                    // The login request carries no KIS-Signature, because no session_secret exists
                    // until the login succeeds.
                    header["KIS-TraceID"] = base_function.GetMac();
                    header["KIS-Ver"] = "1.0";

                    body = new xdic();
                    body["mobile"] = mobile;
                    ObjectHandle objhandle;

                    try {
                        // A null assembly name makes Activator look in the executing assembly. If
                        // the dialog type cannot be loaded, init shows a warning and returns
                        // before anything is fetched or cached.
                        objhandle = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_basic_auth");  
                        
                    } catch (TypeLoadException) {
                        MsgBox.ShowWarning("请稍待，此功能()正在开发中。。。");
                        return;
                    }

                    url = ApiHost("https://api.kingdee.com") + string.Format("/koas/user/sms_login_vcode?client_id={0}&client_secret={1}", client_id, client_secret);

                    object obj = objhandle.Unwrap();
                    Form w = obj as Form;

                    // Handshake with the dialog: it receives url, header, body and accountInfo
                    // through Tag, and on OK it must replace Tag with the parsed login response as
                    // an xdic.
                    w.Tag = new object[] { url, header, body, accountInfo };
                    if (w.ShowDialog() != DialogResult.OK) return;
                    
                    posted = w.Tag as xdic;
                    if (posted == null) return;

                    m = s = posted["data"] as xdic;
                    // Lifetimes arrive in seconds. For example, access_token_expire_in = 7200
                    // stores a time 2 hours from now minus 10 ms.
                    m["expiredate"] = DateTime.Now.AddSeconds(s.GetDouble("access_token_expire_in")).AddMilliseconds(-10d);
                    m["session_id_expire_date"] = DateTime.Now.AddSeconds(s.GetDouble("session_id_expire_in")).AddMilliseconds(-10d);

                    access_token = s.GetString("access_token");
                    session_id = s.GetItemString("session_id");
                    session_secret = s.GetItemString("session_secret");
                }

                // Each of the three lookups below runs only while auth_data is empty, so a
                // completed gateway call makes later init calls on the same instance skip them
                // all.
                if (kiss_account == null && string.IsNullOrEmpty(auth_data))
                {
                    url = ApiHost("https://api.kingdee.com") + "/koas/user/account?access_token=" + access_token;

                    header = new xdic();
                    header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                    header["KIS-State"] = xapi.nonce().PadLeft(16, 'a');
                    header["KIS-TraceID"] = base_function.GetMac();
                    // The signature must be computed after State, TraceID and Timestamp are set,
                    // because the byte[] overload of HmacSHA256 reads those three values from this
                    // dictionary.
                    header["KIS-Signature"] = SHAHelper.HmacSHA256(header, session_id, session_secret);
                    header["KIS-Ver"] = "1.0";

                    body = new xdic();
                    body["session_id"] = session_id;

                    pc_text = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(body), header, "application/json");
                    kiss_account = xjson.to_object(pc_text) as xdic;

                    // Only the first organization, its first product instance and that instance's
                    // first account are used. An empty list at any level gives null and fails on
                    // the next member access.
                    application = ((kiss_account["data"] as xdic)["orglist"] as object[]).FirstOrDefault() as xdic;

                    var prodinstlist = (application["prodinstlist"] as Array).Cast<xdic>();
					xdic prodinst0 = prodinstlist.FirstOrDefault();

                    object[] accountlist = prodinst0["accountlist"] as object[];

                    pid = prodinst0.GetString("pid");
                    acctnumber = (accountlist.FirstOrDefault() as xdic).GetString("acctnumber");
                }

                if (string.IsNullOrEmpty(icrmid) && string.IsNullOrEmpty(auth_data))
                {
                    url = ApiHost("https://api.kingdee.com") + "/koas/user/account_applist?access_token=" + access_token;

                    header = new xdic();
                    header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                    header["KIS-State"] = xapi.nonce().PadLeft(16, 'a');
                    header["KIS-TraceID"] = base_function.GetMac();
                    header["KIS-Signature"] = SHAHelper.HmacSHA256(header, session_id, session_secret);
                    header["KIS-Ver"] = "1.0";

                    body = new xdic();
                    body["session_id"] = session_id;
                    body["client_id"] = client_id;
                    body["acctnumber"] = acctnumber;
                    body["pid"] = pid;

                    pc_text = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(body), header, "application/json");

                    // The first app in data.applist supplies icrmid, which the gateway request
                    // needs.
                    var applist = (((xjson.to_object(pc_text) as xdic)["data"] as xdic)["applist"] as Array).Cast<xdic>();
                    xdic applist_one = applist.FirstOrDefault();

                    icrmid = applist_one.GetString("icrmid");
                }

                if (string.IsNullOrEmpty(auth_data))
                {
                    url = ApiHost("https://api.kingdee.com") + "/koas/user/get_service_gateway?access_token=" + access_token;

                    header = new xdic();
                    header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                    header["KIS-State"] = xapi.nonce().PadLeft(16, 'a');
                    header["KIS-TraceID"] = base_function.GetMac();
                    header["KIS-Signature"] = SHAHelper.HmacSHA256(header, session_id, session_secret);
                    header["KIS-Ver"] = "1.0";

                    body = new xdic();
                    body["session_id"] = session_id;
                    body["client_id"] = client_id;
                    body["acctnumber"] = acctnumber;
                    body["pid"] = pid;
                    body["icrmid"] = icrmid;

                    pc_text = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(body), header, "application/json");
                    xdic gateway_ret = xjson.to_object(pc_text) as xdic;
                    // From here on, s holds the gateway response, and the values worth keeping are
                    // copied into m.
                    s = gateway_ret["data"] as xdic;


                    gateway = s.GetString("gateway");

                    gw_router_addr = s.GetString("gw_router_addr");
                    auth_data = s.GetString("auth_data");
                    refresh_auth_data_token = (s["extend_data"] as xdic).GetString("refresh_auth_data_token");

                    m["gateway"] = gateway;
                    m["gw_router_addr"] = gw_router_addr;
                    m["refresh_auth_data_token"] = refresh_auth_data_token;
                    m["refresh_auth_data_token_expire_in"] = (s["extend_data"] as xdic).GetString("refresh_auth_data_token_expire_in");
                    // The refresh token expiry is computed like the other expiries: seconds from
                    // the response, counted from now, minus 10 ms.
                    m["refresh_auth_data_token_expiredate"] = DateTime.Now.AddSeconds((s["extend_data"] as xdic).GetDouble("refresh_auth_data_token_expire_in")).AddMilliseconds(-10d);
                }

                // Writing back m, not s, keeps the login fields together with the new gateway
                // fields. The file is overwritten in full each time init gets this far.
                posted["data"] = m;

                string plainText1 = xjson.to_string(posted);

                System.IO.File.WriteAllText(path, plainText1);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Connector-token request on the jdyconnector path. It returns at once when access_token
        /// is already set; otherwise it reads the same encrypted settings. If the entry has no
        /// parm, it calls through APIClient; if it has one, it signs the request with X-Api headers
        /// and calls with GET. Both paths print the response to the console and keep none of it in
        /// a field.
        /// </summary>
        public void init1()
        {
            string ls_sql = string.Empty;
            string str = string.Empty;
            string plainText = string.Empty;
            string pc_text = string.Empty;
            string has_value = string.Empty;

            xdic header = null;
            string url = string.Empty;
            xdic qs = null;
            string path = string.Empty;

            ls_sql = "select message from system_config where code='AppSecrect'";
            str = sqlca.GetString(ls_sql);

            ls_sql = string.Format("select parm from sys_token where corpid='{0}' and organ='{1}' and type='SYSTEM'", Convert.ToString(config["corpid"]).Replace("'", "''"), Convert.ToString(config["organ"]).Replace("'", "''"));
            string ls_token = sqlca.GetString(ls_sql);
            if (ls_token == string.Empty) throw new WarningException("金蝶KIS服务器连接信息读取失败!");

			// https://service-development-doc.kws.kingdee.com/doc/CN_SMARTAPPS/7268.htm?category=7870#3140695065
			
            // https://service-development-doc.kws.kingdee.com/doc/CN_SMARTAPPS/7269.htm?category=7305&product=711

            if (!string.IsNullOrEmpty(access_token)) return;
            try
            {
                plainText = xsec.v3decrypt(ls_token, str);

                object[] list = xjson.to_object(plainText) as object[];
                xdic accountInfo = list.FirstOrDefault(row => (row as xdic).GetString("type") == "金蝶KIS") as xdic;
                if (accountInfo == null) throw new WarningException("未正确设置金蝶KIS服务器信息!");

                MchtNo = accountInfo.GetString("PartnerID");
                client_id = accountInfo.GetString("appid");
                client_secret = accountInfo.GetString("secretkey");
                app_key = accountInfo.GetString("logpass");

                appSecret = accountInfo.GetString("private_key");

                appSecret = "YOUR_APP_SECRET";

                // this.url is the url property; the plain url used later in this method is the
                // local request address.
                this.url = accountInfo.GetString("parm");
                if (this.url == string.Empty)
                {
                    APIClient client = new APIClient(client_id, client_secret) { _baseUrl = ApiHost("https://api.kingdee.com") };
                    APIRequest req = new APIRequest();
                    req.Params.Add("app_key", app_key);

                    // The key is appSecret and the message is app_key. The result is Base64 of the
                    // lowercase hex digest, so it is always 88 characters long.
                    str = SHAHelper.HmacSHA256(appSecret, app_key);
                    req.Params.Add("app_signature", str);

                    req.Path = "jdyconnector/app_management/kingdee_auth_token";

                    pc_text = client.Execute(req);
                    Console.WriteLine(pc_text);
                    // Because this return is inside try, the finally block below still writes its
                    // trace file.
                    return;
                }
                header = new xdic();
                header["url"] = "/jdyconnector/app_management/kingdee_auth_token";
                header["method"] = "GET";
                header["Content-Type"] = "application/json";

                header["X-Api-ClientID"] = client_id;
                header["X-Api-Auth-Version"] = "2.0";
                // Same Unix-seconds arithmetic as in init, but stored as an int, not a string.
                header["X-Api-TimeStamp"] = (int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds;
                header["X-Api-SignHeaders"] = "X-Api-TimeStamp,X-Api-Nonce";
                byte[] nonce_bytes = new byte[4];
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(nonce_bytes);
                }
                // Four random bytes give a uint, and the remainder modulo 899999999 lies between 0
                // and 899999998. Adding 100000000 always gives a nine-digit nonce from 100000000
                // to 999999998.
                header["X-Api-Nonce"] = 100000000 + (int)(BitConverter.ToUInt32(nonce_bytes, 0) % 899999999u);

                qs = new xdic();
                str = SHAHelper.HmacSHA256(appSecret, app_key);

                qs["app_key"] = app_key;
                qs["app_signature"] = str;


                // GenerateSign receives url, method and Content-Type together with the X-Api
                // headers; those three entries are removed before the dictionary is passed to the
                // GET call.
                pc_text = GenerateSign(header, qs);
                header["X-Api-Signature"] = pc_text;

                url = ApiHost("https://api.kingdee.com") + header.GetString("url") + "?";
                // Builds app_key=...&app_signature=... with URL-encoded values. The Substring call
                // then removes the trailing '&', and it relies on qs always having the two entries
                // set just above.
                foreach (KeyValuePair<string, object> item in qs)
                {
                    has_value += item.Key + "=" + n_httpobject.urlencode(item.Value.ToString()) + "&";
                }
                has_value = has_value.Substring(0, has_value.Length - 1);
                url += has_value;

                header.Remove("Content-Type");
                header.Remove("method");
                header.Remove("url");

                pc_text = n_httpobject.GetWebMethodResult(url, "GET", null, null, header, "application/json");

                Console.WriteLine(pc_text);
            }
            catch (Exception ex)
            {
                pc_text = ex.Message;
                MsgBox.ShowError("金蝶KIS服务器连接信息读取失败:" + ex.Message);
            }
            finally
            {
                // A trace file with the url, query string, headers and result (or error message)
                // is written for every attempt that reaches the try block. A write failure is
                // ignored so that it cannot hide the original outcome.
                path = NoName.ApplicationPath + "\\temp\\jdkis_init_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt";

                try { System.IO.File.WriteAllText(path, "url:\r\n" + url + "\r\n\r\nqs:\r\n" + has_value + "\r\n\r\nheader:\r\n" + xjson.to_string(header) + "\r\n\r\nResult:\r\n" + pc_text); }
                catch { }
            }
        }

        /// <summary>
        /// Posts vouchers one by one. Rows with an empty id are skipped. Each voucher's lines come
        /// from kd_voucher_chi, and a rejected response throws, which stops the loop; vouchers
        /// posted before that point stay posted.
        /// </summary>
        public override void SendVoucher(List<xdic> list)
        {
            xdic header = new xdic(), body = new xdic();
            
            string vid = string.Empty;
            string system_cyear = string.Empty;
            string pc_text = string.Empty;
            string ls_sql = string.Empty;
            
            string url = "/u8cloud/api/gl/voucher/insert";

            string msg = string.Empty;

            int page = 0;
            List<xdic> list_voucher;

            // Every lookup pages through its list endpoint 20 items at a time and stops at a null
            // response or an empty data.list, so the last request is always the one that returns
            // nothing.
            if (provider_list == null) 
            {
                url = ApiHost("https://api.kingdee.com") + "/koas/APP006992/api/Vendor/List?access_token=" + access_token;

                header = new xdic();
                header["KIS-TraceID"] = base_function.GetMac();
                // The lookup calls authenticate with KIS-AuthData and the gateway router address,
                // not with KIS-Signature.
                header["KIS-AuthData"] = auth_data;                
                header["KIS-Ver"] = "1.0";
                header["X-GW-Router-Addr"] = gw_router_addr;

                provider_list = new List<xdic>();
                while (true)
                {
                    page++;

                    header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                    header["KIS-State"] = xapi.nonce().PadLeft(16, 'a');

                    // The same body dictionary is reused by all three loops; each loop overwrites
                    // CurrentPage, AccountDB and ItemsOfPage before its first request.
                    body["CurrentPage"] = page;
                    body["AccountDB"] = AccountDB;
                    body["ItemsOfPage"] = 20;

                    pc_text = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(body), header, "application/json");
                    xdic ret = xjson.to_object(pc_text) as xdic;
                    if (ret == null)
                    {
                        break;
                    }
                    // If data.list is missing, the as-cast gives null and Cast throws, so the
                    // items == null test below never sees a null.
                    var items = (ret.query("data.list") as object[]).Cast<xdic>().ToList();

                    if (items == null || items.Count <= 0)
                    { 
                        break;
                    }

                    foreach (var item in items)
                    { 
                        xdic fItem = new xdic(); 
                        // Vendors are kept as code (FFullNumber) plus FItemID. Departments and
                        // accounting items below keep FItemID and FItemClassID.
                        fItem["code"] = item.GetString("FFullNumber");
                        fItem["FItemID"] = item.GetString("FItemID");
                        provider_list.Add(fItem);                        
                    }
                }
            }

            if (sys_depart == null)
            {
                url = ApiHost("https://api.kingdee.com") + "/koas/APP006992/api/Department/List?access_token=" + access_token;

                // header still holds the vendor-loop values when the vendor list was loaded, or
                // the empty dictionary from the top of the method when it was not, so the routing
                // fields are set again here.
                header["KIS-TraceID"] = base_function.GetMac();
                header["KIS-AuthData"] = auth_data;
                header["KIS-Ver"] = "1.0";
                header["X-GW-Router-Addr"] = gw_router_addr;

                sys_depart = new List<xdic>();
                // page is reset so that each list starts at page 1.
                page = 0;
                while (true)
                {
                    page++;

                    header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                    header["KIS-State"] = xapi.nonce().PadLeft(16, 'a');

                    body["AccountDB"] = AccountDB;
                    body["CurrentPage"] = page;
                    body["ItemsOfPage"] = 20;

                    pc_text = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(body), header, "application/json");
                    xdic ret = xjson.to_object(pc_text) as xdic;
                    if (ret == null)
                    {
                        break;
                    }
                    var items = (ret.query("data.list") as object[]).Cast<xdic>().ToList();

                    if (items == null || items.Count <= 0)
                    {
                        break;
                    }

                    foreach (var item in items)
                    {
                        xdic fItem = new xdic();
                        fItem["FItemID"] = item.GetString("FItemID");
                        fItem["FItemClassID"] = item.GetString("FItemClassID");
                        sys_depart.Add(fItem);
                    }
                }
            }

            if (sys_FItemClassID == null)
            {
                url = ApiHost("https://api.kingdee.com") + "/koas/APP006992/api/AccountingItem/List?access_token=" + access_token;

                header["KIS-TraceID"] = base_function.GetMac();
                header["KIS-AuthData"] = auth_data;
                header["KIS-Ver"] = "1.0";
                header["X-GW-Router-Addr"] = gw_router_addr;

                sys_FItemClassID = new List<xdic>();
                page = 0;
                while (true)
                {
                    page++;

                    header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                    header["KIS-State"] = xapi.nonce().PadLeft(16, 'a');

                    body["AccountDB"] = AccountDB;
                    body["CurrentPage"] = page;
                    body["ItemsOfPage"] = 20;

                    pc_text = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(body), header, "application/json");
                    xdic ret = xjson.to_object(pc_text) as xdic;
                    if (ret == null)
                    {
                        break;
                    }
                    var items = (ret.query("data.list") as object[]).Cast<xdic>().ToList();

                    if (items == null || items.Count <= 0)
                    {
                        break;
                    }

                    foreach (var item in items)
                    {
                        xdic fItem = new xdic();
                        fItem["FItemID"] = item.GetString("FItemID");
                        fItem["FItemClassID"] = item.GetString("FItemClassID");
                        sys_FItemClassID.Add(fItem);
                    }
                }
            }


            header["trantype"] = "code";
            header["system"] = "1001";

            list_voucher = list.FindAll(row => row.GetString("id") != string.Empty);
            foreach (var row in list_voucher)                  
            {
                vid = row.GetString("id");
                system_cyear = row.GetString("organ");

                // The voucher id is quoted with single quotes doubled, the same way as the config
                // queries in init.
                ls_sql = string.Format("select * from kd_voucher_chi where id='{0}'", (vid ?? string.Empty).Replace("'", "''"));
                var details = sqlca.GetSQLJSon(ls_sql) as List<xdic>;

                List<xdic> details_entry = new List<xdic>();
                foreach (var detail in details)
                {
                    xdic nrow_sub1 = new xdic();

                    nrow_sub1["FExplanation"] = detail["resume"];
                    nrow_sub1["FAccountID"] = 0;
                    nrow_sub1["FAccountNumber"] = detail["ccode"];
                    nrow_sub1["FCurrencyID"] = "";
                    // Amounts are sent unconverted, so FAmountFor and FAmount are equal and the
                    // rate is fixed at 1.
                    nrow_sub1["FExchangeRate"] = 1.0M;
                    // Direction comes from the credit column: a positive mc gives FDC 0 with mc as
                    // the amount, and otherwise FDC 1 with md. For example, mc = 0 and md = 150
                    // gives FDC 1 and 150, while mc = 80 gives FDC 0 and 80.
                    nrow_sub1["FDC"] = detail.GetDecimal("mc") > 0 ? 0 : 1;
                    nrow_sub1["FAmountFor"] = detail.GetDecimal("mc") > 0 ? detail.GetDecimal("mc") : detail.GetDecimal("md");
                    nrow_sub1["FAmount"] = detail.GetDecimal("mc") > 0 ? detail.GetDecimal("mc") : detail.GetDecimal("md");
                    nrow_sub1["FQuantity"] = 0;
                    nrow_sub1["FMeasureUnitID"] = "";
                    nrow_sub1["FUnitPrice"] = "";
                    nrow_sub1["FInternalInd"] = "";
                    nrow_sub1["FSettleTypeID"] = "";
                    nrow_sub1["FSettleNo"] = "";
                    nrow_sub1["FTransNo"] = "";

                    xdic det_item = new xdic();

                    det_item["FItemID"] = "gysnm";
                    det_item["FItemClassID"] = "gys/bm/lb";

                    nrow_sub1["FDetailAssists"] = det_item;

                    details_entry.Add(nrow_sub1);
                }

                xdic rows = new xdic();
                rows["FDate"] =  row["busdate"];
                rows["FTransDate"] = row["busdate"];
                rows["FYear"] = row["iyear"];
                rows["FPeriod"] = row["imodiperi"];
                rows["FGroupID"] =  row["ino_id"];
                rows["FReference"] = "";
                // The head totals are plain sums of md and mc over all detail lines. A line with
                // both columns zero adds nothing and is sent with FDC 1 and amount 0.
                rows["FDebitTotal"] = details.Sum(row1 => row1.GetDecimal("md"));
                rows["FCreditTotal"] = details.Sum(row1 => row1.GetDecimal("mc"));
                rows["FInternalInd"] = "";
                rows["FPreparerID"] = "";
                rows["FTranType"] = "";


                // A fresh header is built for each voucher so that its timestamp and state are new
                // on every request.
                header = new xdic();
                header["KIS-Timestamp"] = ((int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds).ToString();
                header["KIS-State"] = xapi.nonce().PadLeft(16, 'a');
                header["KIS-TraceID"] = base_function.GetMac();
                header["KIS-AuthData"] = auth_data;
                header["KIS-Ver"] = "1.0";
                header["X-GW-Router-Addr"] = gw_router_addr;

                body = new xdic("Head", rows, "Entries", details_entry);
                // Vouchers go to the gateway address from init, not to the API host that the
                // lookup lists use.
                url = gateway + "/koas/APP007155/api/Voucher/Create?access_token=" + access_token;

                pc_text = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(body), header, "application/json");

                msg = url + "\r\n\r\nheader:\r\n" + xjson.to_string(header) + "\r\n\r\nbody:\r\n" + xjson.to_string(body) + "\r\n\r\nResult:\r\n" + pc_text;
                // Every voucher leaves a trace file named after its id and a second-level
                // timestamp, written before the response is checked.
                System.IO.File.WriteAllText(NoName.ApplicationPath + "\\temp\\kiss_" + vid + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", msg);

                // Line breaks and some spacing are removed from the response before it is parsed,
                // so pretty-printed JSON becomes compact text.
                pc_text = pc_text.Replace("\r\n", "").Replace("\n", "").Replace("\",  \"", "\",\"").Replace(": \"", ":\"").Replace("{  \"", "{\"");
                xdic ret1 = xjson.to_object(pc_text) as xdic;

                // Only Result "200" counts as success; any other value throws with the server's
                // ErrMsg.
                if (ret1.GetString("Result") != "200" )
                {
                    throw new WarningException(ret1.GetString("ErrMsg"));
                }
                row.Remove("ReturnCode");
            }
        }
    }

    /// <summary>
    /// HMAC-SHA256 helpers for the two signing schemes used in this file.
    /// </summary>
    public class SHAHelper
    {
        /// <summary>
        /// Keys the HMAC with the UTF-8 bytes of secret and hashes signContent. The 32-byte digest
        /// becomes 64 lowercase hex characters, and those characters are Base64-encoded into 88
        /// characters.
        /// </summary>
        public static string HmacSHA256(string secret, string signContent)
        {
            string app_token = string.Empty;

            using (HMACSHA256 myhmacsha256 = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                byte[] hashValue = myhmacsha256.ComputeHash(Encoding.UTF8.GetBytes(signContent));
                app_token = ToHexString(hashValue);
            }
            byte[] utfBytes = System.Text.Encoding.UTF8.GetBytes(app_token);

            return Convert.ToBase64String(utfBytes);
        }

        /// <summary>
        /// Signs a KIS request by joining State, session_id, TraceID, session_secret and Timestamp
        /// in that order and keying the HMAC with session_secret (null is treated as empty). It
        /// returns the raw 32 bytes, which callers store in the header dictionary unchanged.
        /// </summary>
        public static byte[] HmacSHA256(xdic d, string session_id, string session_secret)
        {
            string s = string.Empty;

            s = d.GetString("KIS-State") + session_id + d.GetString("KIS-TraceID") + session_secret + d.GetString("KIS-Timestamp");

            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(session_secret ?? string.Empty)))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
        }
		
		/// <summary>
		/// Turns each byte into two lowercase hex digits, so 32 bytes give 64 characters. A null
		/// array gives an empty string.
		/// </summary>
		protected static string ToHexString(byte[] bytes)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                foreach (byte b in bytes)
                {
                    strB.AppendFormat("{0:x2}", b);
                }
                hexString = strB.ToString();
            }
            return hexString;
        }
    }
}
