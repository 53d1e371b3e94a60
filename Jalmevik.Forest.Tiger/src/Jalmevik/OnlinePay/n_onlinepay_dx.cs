/*
 * Runs scan-code payments, queries, refunds, reconciliation downloads and device binding against
 * one HTTP payment gateway, and turns the replies into the status fields the payment layer reads.
 * OnlinePay is the single entry point. The Func value, or PayType when Func is empty, picks a URL
 * and an allowed parameter list. A field dictionary is filtered by that list, signed with
 * GenerateSign and posted on a background thread that is waited on for up to 30 seconds.
 * Credentials are static and shared by every instance, and __vip_orders records createandpay
 * requests still in flight so that a query for the same order reports waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Linq;
using System.IO;
using g;
using System.Collections.Concurrent;
using Jalmevik.Forest;

namespace Jalmevik.OnlinePay
{
    public class n_onlinepay_dx : n_onlinepay
    {

        /// <summary>
        /// Static, so every instance shares these values; OnlinePay overwrites AppID, AppSecret and
        /// OpenID from sys_config on each call where sys_config is set.
        /// </summary>
        internal static string AppID { get; set; }
        internal static string AppSecret { get; set; }
        internal static string OpenID { get; set; }
        internal static string deviceNum { get; set; }
        /// <summary>
        /// When non-null, this takes precedence over the WeiXin/subject option for the body field.
        /// </summary>
        public static string Subject { get; set; }

        public n_onlinepay_dx()
        {
            InterFaceType = "翼商户";
        }

        /// <summary>
        /// Validates and fills in js, builds the request for the chosen function, signs and sends
        /// it, logs the exchange to a file, and maps the gateway's code and trade_state onto
        /// retcode (OK, WAIT or FAIL), Status, order_status and trade_status.
        /// </summary>
        public override object OnlinePay(xdic js)
        {
            string ls_method_param = string.Empty;
            string ls_method_self = string.Empty;
            string ls_self_desc = string.Empty;
            string ls_url = string.Empty;//支付地址
            string ls_result = string.Empty;
            string ls_method = "POST";
            string ls_data = string.Empty;//发送数据
            string ls_subject = string.Empty;
            string ls_orderid = string.Empty;
            string ls_billid = string.Empty;
            string ls_pay_type = string.Empty;
            string ls_for = string.Empty;
            string ls_desc = string.Empty;
            string ls_sign = string.Empty;//MD5签名
            string ls_func = string.Empty;
            string ls_busdate = string.Empty;
            double ld_suma = 0;
            string is_money = string.Empty;
            string is_rand = string.Empty;
            string keyValues = string.Empty;//字符串
            string ls_organ = string.Empty;
            string ls_sum = string.Empty;
            string ls_payment = ForestJson.GetItem(js, "payment");
            string ls_scanpayno = string.Empty;
            string ls_note = string.Empty;
            string ls_receipt = string.Empty;
            string os_file_log = string.Empty;
            DateTime dt_execut_time = DateTime.Now;

            // The subject falls back from the static Subject to the option and then to a fixed
            // text, and is written back into js.
            ls_subject = Subject == null ? string.Empty : Subject;
            if (ls_subject == string.Empty) ls_subject = this.Options?.GetString("WeiXin", "subject");
            if (ls_subject == string.Empty) ls_subject = "扫码支付付款";
            if (sys_config != null)
            {
                AppID = ForestJson.GetItem(sys_config, "AppID");
                AppSecret = ForestJson.GetItem(sys_config, "SecretKey");
                OpenID = ForestJson.GetItem(sys_config, "OpenID");
            }
            ForestJson.SetItem(js, "subject", ls_subject);
            is_money = ForestJson.GetItem(js, "SaleMoney");
            // The amount comes from SaleMoney unless it is empty or not numeric, in which case
            // sum_pay is used.
            if (is_money == string.Empty || !base_function.IsNumber(is_money)) is_money = ForestJson.GetItem(js, "sum_pay");
            ls_orderid = ForestJson.GetItem(js, "order_sn");

            if (ls_orderid.Length > 20) throw new Exception("订单号长度超长!");

            // An empty order_sn is replaced by billid, and js is updated so the request's
            // out_trade_no matches.
            if (ls_orderid == string.Empty) { ls_orderid = ForestJson.GetItem(js, "billid"); js["order_sn"] = ls_orderid; }


            ls_func = ForestJson.GetItem(js, "Func");
            if (ls_func == string.Empty) ls_func = ForestJson.GetItem(js, "PayType");

            // Short order numbers are replaced by a 20-character one: with an 18-digit tick
            // string, the first 2 characters of the yyyyMMddHHmmssfff timestamp are prepended (20
            // - 18 = 2).
            if (ls_orderid.Length < 10)
            {
                ls_orderid = DateTime.Now.Ticks.ToString();
                ls_result = DateTime.Now.ToString("yyyyMMddHHmmssfff").Substring(0, 20 - ls_orderid.Length);
                ls_orderid = ls_result + ls_orderid;
                ForestJson.SetItem(js, "order_sn", ls_orderid);
            }
            ls_organ = ForestJson.GetItem(js, "organ");
            if (ls_organ == string.Empty)
            {
                ls_organ = Options.GetString("Main", "Organ");
                ForestJson.SetItem(js, "organ", ls_organ);
            }
            if (string.IsNullOrEmpty(ls_organ)) ForestJson.SetItem(js, "organ", "0000");

            ls_scanpayno = ForestJson.GetItem(js, "ScanPayNo");
            // For everything but "return", the first two characters of the scanned code choose the
            // payment name recorded in the result, and for some prefixes they also set js
            // pay_type; any unlisted prefix throws.
            if (ls_scanpayno != string.Empty && ls_func != "return")
            {
                switch (ls_scanpayno.Substring(0, 2))
                {
                    case "28":
                        ls_payment = "支付宝";
                        js["pay_type"] = "2";
                        break;
                    case "10":
                    case "11":
                    case "12":
                    case "13":
                    case "14":
                    case "15":
                        ls_payment = "微信";
                        js["pay_type"] = "1";
                        break;
                    case "51":
                        ls_payment = "翼支付";
                        break;
                    case "62":
                        ls_payment = "银联云闪付";
                        break;
                    case "01":
                        ls_payment = "数币";
                        break;
                    case "xx":
                        ls_payment = "百度";
                        js["pay_type"] = "3";
                        break;
                    default:
                        throw new ServerWarningException("未能识别的支付码!");
                }
            }

            // No request is built without AppID, because it is both the first signed field and the
            // account identifier.
            if (AppID == null || AppID == string.Empty)
                throw new ServerWarningException("未能获取AppID，不能完成支付！");

            // Each function fixes the gateway path and the comma list of field names that may be
            // sent and signed; an unlisted Func leaves both empty.
            switch (ls_func)
            {
                case "createandpay":
                    ls_sum = is_money;
                    if (ls_sum == string.Empty || !base_function.IsNumber(ls_sum))
                        throw new Exception("微支付不允许空刷！"); 
                    // The amount must parse and be positive only for createandpay; the other
                    // functions accept an empty amount, which later becomes 0.
                    ld_suma = double.Parse(ls_sum);
                    if (ld_suma <= 0) throw new Exception("收银金额错误！");
                    ls_method_param = "appid,sign,total_amount,discountable_amount,discount_coupon,body,detail,auth_code,attach,pay_type,nonce_str,out_trade_no,version,openid,deviceNum,deviceType,modelNum,manufacturer,note";
                    ls_url = "https://pay.sc.189.cn/haipay/micropay";
                    break;
                case "cancel":
                    ls_method_param = "appid,refund_fee,out_trade_no,trade_id,out_refund_no,nonce_str,version,openid,deviceNum,deviceType,modelNum";
                    ls_url = "https://pay.sc.189.cn/haipay/refund";
                    throw new ServerWarningException("好码齐不支持撤单!");
                case "returnxx":
                    ls_method_param = "appid,sign,refund_fee,out_trade_no,trade_id,out_refund_no,nonce_str,version,openid,deviceNum,deviceType,modelNum,manufacturer,deviceIp,deviceMac";
                    ls_url = "https://pay.sc.189.cn/haipay/refund";
                    break;
                case "query":
                case "return_query":
                    ls_method_param = "appid,sign,out_trade_no,trade_id,nonce_str,version";
                    ls_url = "https://pay.sc.189.cn/haipay/refresh";
                    break;
                case "reconciliation":
                    // busdate must parse as a date here because it is sent as the time field.
                    ls_busdate = ForestJson.GetItem(js, "busdate");
                    if (!base_function.IsDateTime(ls_busdate))
                        throw new ServerWarningException("查询日期无效");
                    ls_method_param = "appid,sign,time,nonce_str,version";
                    ls_url = "https://pay.sc.189.cn/haipay/bill-order";
                    break;
                case "绑定设备":
                    ls_method_param = "appid,sign,nonce_str,version,deviceNum,manufacturer,devicePutAddress";
                    ls_url = "https://pay.sc.189.cn/haipay/device-binding";
                    break;
            }
            // A configured ApiHost replaces the default scheme and host while keeping the path.
            if (ForestJson.GetItem(sys_config, "ApiHost") != string.Empty) ls_url = ls_url.Replace("https://pay.sc.189.cn", ForestJson.GetItem(sys_config, "ApiHost"));

            // Sale lines are rewritten in place into the gateway's goods shape, and the same array
            // is then wrapped in js["detail"].
            if(js.ContainsKey("salesitems"))
            {
                var items = js["salesitems"] as object[];
                foreach (xdic goods in items)
                {
                    if (goods == null) continue;
                    goods["goods_id"] = goods.GetString("barcode");
                    goods["goods_name"] = goods.GetString("name");
                    goods["quantity"] = goods.GetDecimal("amount");
                    
                    // Unit price in cents, rounded down: sum_sell 10 over amount 3 gives 10 / 3 *
                    // 100 = 333.33, stored as 333.
                    goods["price"] = Math.Floor(goods.GetDecimal("sum_sell") / goods.GetDecimal("amount") * 100);

                    goods.Remove("barcode");
                    goods.Remove("code");
                    goods.Remove("name");
                    goods.Remove("amount");
                    goods.Remove("sum_sell");
                }
                // cost_price is Total in cents rounded down, so 12.345 becomes 1234.
                js["detail"] = new xdic(
                    "cost_price", Math.Floor(js.GetDecimal("Total") * 100),
                    "receipt_id", js["receipt"],
                    "goods_detail", items
                    );

            }

            // Holds every field any function might send; only the keys named in the chosen
            // parameter list reach the request and the signature.
            var dic = new xdic();
            dic["appid"] = AppID;
            // The amount is sent in cents, so "12.5" becomes 1250, and an empty amount becomes 0.
            dic["total_amount"] = double.Parse(is_money == string.Empty ? "0" : is_money) * 100;
            dic["discountable_amount"] = 0;
            dic["discount_coupon"] = "";
            dic["body"] = ls_subject;
            dic["detail"] = js["detail"];
            dic["auth_code"] = js["ScanPayNo"];
            dic["attach"] = ls_organ;
            dic["pay_type"] = "";
            // The nonce is the first 32 characters of the dash-free GUID followed by the current
            // ticks.
            dic["nonce_str"] = (base_function.GenerateGUID().Replace("-", "") + DateTime.Now.Ticks.ToString()).Substring(0, 32);
            dic["out_trade_no"] = js["order_sn"];
            dic["version"] = "V1.0";
            dic["note"] = "";
            dic["openid"] = OpenID;
            dic["time"] = js["busdate"];
            dic["deviceNum"] = deviceNum;
            dic["deviceType"] = "K0";
            dic["modelNum"] = "jalmevik";
            dic["manufacturer"] = "K0K";
            // A refund uses the full sale amount and a fresh timestamp as its refund number.
            dic["refund_fee"] = dic["total_amount"];
            dic["out_refund_no"] = DateTime.Now.ToString("yyyyMMddHHmmssffffff");

            // Wrapping the list in commas and lower-casing both sides lets IndexOf match whole
            // names only, without regard to case, so the key deviceNum matches ",devicenum,".
            ls_method_param = "," + ls_method_param.ToLower() + ",";

            ls_sign = string.Empty;
            ls_data = string.Empty;
            // Fields are signed in ascending key order; sign itself is never a dictionary key, so
            // it is never part of the signed text.
            var xitems = from s in dic orderby s.Key select s;
            foreach (KeyValuePair<string, object> item in xitems)
            {
                if (ls_method_param.IndexOf("," + item.Key.ToLower() + ",") < 0) continue;
                // Null or empty values are left out of both the body and the signature, so the
                // gateway gets matching field sets.
                if (item.Value == null || item.Value.ToString() == string.Empty) continue;
                // detail is serialized to JSON: URL-encoded in the body but raw in the signed
                // string.
                if (item.Key == "detail")
                {
                    ls_data += item.Key + "=" + n_httpobject.urlencode(xjson.to_string(item.Value)) + "&";
                    ls_sign += item.Key + "=" + xjson.to_string(item.Value) + "&";
                }
                else
                {
                    ls_data += item.Key + "=" + n_httpobject.urlencode(item.Value.ToString().Trim()) + "&";
                    ls_sign += item.Key + "=" + item.Value.ToString().Trim() + "&";
                }
            }
            // Drops the trailing ampersand before the secret is appended.
            if (ls_sign.Length > 0) ls_sign = ls_sign.Substring(0, ls_sign.Length - 1);
            ls_sign = GenerateSign(ls_sign, AppSecret);
            // The signature is appended last, after the signed fields.
            ls_data = ls_data + "sign=" + ls_sign;
            xdic ret = null;
            bool lb_dns_error = false;
            try
            {
                // Each call writes one log file under ResultFiles in a per-day folder, named from
                // the order number and the current ticks.
                os_file_log = NoName.ApplicationPath + "\\ResultFiles\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\";
                if (!System.IO.Directory.Exists(os_file_log)) System.IO.Directory.CreateDirectory(os_file_log);
                os_file_log += ToLogFileName(ls_orderid) +"_" + DateTime.Now.Ticks.ToString() + ".txt";
                // Marks the order as in flight so that a concurrent query or other call for it
                // reports waiting until the pay request ends.
                if (ls_func == "createandpay") __vip_orders[ls_orderid] = null;
                dt_execut_time = DateTime.Now;
                // The HTTP call runs on a background thread so the wait can be cut off at 30
                // seconds; the thread signals this event when it finishes.
                System.Threading.AutoResetEvent signal = new System.Threading.AutoResetEvent(false);
                new Thread(() =>
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        try
                        {
                            ls_result = Jalmevik.Forest.n_httpobject.GetWebMethodResult(ls_url, ls_method, null, ls_data);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            // Only for createandpay are connection-style failures turned into a
                            // "DNS Error!" result; any other failure leaves ls_result empty, which
                            // later raises the retry warning.
                            if (ls_func == "createandpay" && ( ex.Message.StartsWith("未能解析此远程名称:")
                                || ex.Message.StartsWith("The remote name could not be resolve")
                                || ex.Message.IndexOf("underlying connection was close") > 0
                                || ex.Message.IndexOf("Unable to connect to the remote server") >= 0))
                            {
                                ret = new xdic() { { "code", "DNS Error!" }, { "err_msg", ex.Message.Replace("'", "") } };
                                ls_result = xjson.to_string(ret);
                            }
                        }
                    }
                    finally
                    {
                        // The in-flight mark is removed whether the request succeeds or fails.
                        if (ls_func == "createandpay")
                        {
                            object empty = new object();
                            __vip_orders.TryRemove(ls_orderid, out empty);
                        }

                        // After a timeout the waiting side closes and clears the event, so Set can
                        // find null or a closed handle; the try keeps that from escaping the
                        // thread.
                        if (signal != null)
                        {
                            try
                            {
                                signal.Set();
                            }
                            catch { }
                        }
                    }
                }).Start();

                // A request that takes longer than 30 seconds is reported as trade_state 0, which
                // maps to WAIT, so the caller queries again.
                if (!signal.WaitOne(30000))
                {
                    ls_result = "{\"trade_state\":0}";
                }
                
                signal.Close();
                signal = null;
            }
            catch (Exception ex)
            {
                ls_result = ex.Message + "\r\n\r\n" + ex.StackTrace;
                // Connection-style errors on createandpay become a "DNS Error!" result and skip
                // the JSON parsing below; any other exception is rethrown.
                if (ls_func == "createandpay" && (ex.Message.StartsWith("未能解析此远程名称:") || ex.Message.StartsWith("The remote name could not be resolve") || ex.Message.IndexOf("underlying connection was close") > 0))
                {
                    ret = new xdic();
                    ret["code"] = "DNS Error!";
                    ret["err_msg"] = ex.Message.Replace("'", "");
                    lb_dns_error = true;
                }
                else
                    throw ex;
            }
            finally
            {
                try
                {
                    // The log holds the URL, the input, the start time, the posted body, the raw
                    // result and the end time; a failure to write the log is ignored.
                    File.WriteAllText(os_file_log,
                        ls_url + "\r\n\r\n"
                        + xjson.to_string(js) + "\r\n\r\nstart:\r\n"
                        + dt_execut_time.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        + "\r\n\r\n" + ls_data + "\r\n\r\n"
                        + ls_result + "\r\n\r\nend:\r\n"
                        + DateTime.Now.ToString("yyyy-MM-dd HH:mm.ss.fff"), Encoding.Default);
                }
                catch { }
            }

            if (!lb_dns_error)
            {
                ForestJson.SetItem(js, "SaleMoney", is_money);

                // A missing or very short reply cannot be a JSON result, so the caller is asked to
                // fetch it again.
                if (ls_result == null || ls_result.Length < 10) throw new ServerWarningException("获取支付结果失败,按任意键重新获取!");
                ls_result = ls_result.Replace("\r\n", "").Replace("\n", "").Replace("\t", "");

                ret = xjson.to_object(ls_result) as xdic;
            }

            // Status starts as FAIL and becomes 00 only when trade_state resolves to 1.
            ret["Status"] = "FAIL";
            ls_pay_type = ForestJson.GetItem(ret, "code");
            // The first pass turns the gateway's code into a trade_state: code 0 keeps the
            // trade_state from the reply, and other codes set it as below.
            switch (ls_pay_type)
            {
                case "300":
                    // For code 300, a duplicate order number error means the order already exists,
                    // so it is treated as pending (0) rather than failed.
                    ret["trade_state"] = ret.GetString("err_msg").IndexOf("订单号重复") >= 0 ? "0" : "ORDER_FAIL";
                    break;
                case "200":
                case "201":
                case "202":
                case "304":
                case "308":
                case "311":
                case "DNS Error!":
                    ret["trade_state"] = "ORDER_FAIL";
                    break;
                case "0":
                    break;
                // For code 302, a query is a failure, while other functions keep waiting.
                case "302":
                    if (ls_func == "query")
                    {
                        ret["trade_state"] = "ORDER_FAIL";
                        break;
                    }
                    ret["trade_state"] = "0";
                    break;
                // Unknown codes are treated as pending, so the caller keeps querying.
                default:
                    ret["trade_state"] = "0";
                    break;
            }
            ls_pay_type = ret.GetString("trade_state").ToUpper();
            // While a createandpay for the same order is still in flight, any other call reports
            // waiting, whatever the reply says.
            if (ls_func != "createandpay" && __vip_orders.ContainsKey(ls_orderid)) ls_pay_type = "0";
            switch (ls_pay_type)
            {
                // A pending query turns into a closed failure once 3 minutes have passed since
                // busdate; for example, a busdate of 10:00 fails from 10:03 on.
                case "0":
                case "":
                    ls_pay_type = "WAIT";
                    if (ls_func == "query")
                    {
                        ls_busdate = ForestJson.GetItem(js, "busdate");
                        if (base_function.IsDateTime(ls_busdate))
                        {
                            if (DateTime.Now >= DateTime.Parse(ls_busdate).AddMinutes(3))
                            {
                                ls_pay_type = "FAIL";
                                ret["code"] = "FAIL";
                                ret["order_status"] = "FAIL";
                                ret["trade_status"] = "TRADE_CLOSED";
                                break;
                            }
                        }
                    }
                    ret["code"] = "WAIT_BUYER_PAY";
                    ret["order_status"] = "TRADE_SUCCESS";
                    ret["trade_status"] = "WAIT_BUYER_PAY";
                    break;
                // trade_state 1 is the only success state, and only it sets Status 00.
                case "1":
                    ls_pay_type = "OK";
                    ret["code"] = "SUCCESS";
                    ret["Status"] = "00";
                    ret["order_status"] = "SUCCESS";
                    ret["trade_status"] = "TRADE_SUCCESS";
                    break;
                case "2":
                    ls_pay_type = "FAIL";
                    ret["code"] = "FAIL";
                    ret["order_status"] = "ORDER_FAIL";
                    ret["trade_status"] = "ORDER_FAIL";
                    ls_desc = "支付失败!";
                    if (ret.ContainsKey("err_msg"))
                    {
                        ls_desc = ret.GetString("err_msg");
                        // An err_msg containing a quote is treated as JSON, and its errMessage
                        // becomes the message; if parsing fails, the raw err_msg is kept.
                        if (ret.GetString("err_msg").IndexOf("\"") >= 0)
                        {
                            try
                            {
                                var x2 = xjson.to_object(ret.GetString("err_msg")) as xdic;
                                ls_desc = x2.GetString("errMessage");
                            }
                            catch { }
                        }
                    }
                    break;
                case "4":
                case "6":
                case "ORDER_FAIL":
                    ls_pay_type = "FAIL";
                    ret["code"] = "FAIL";
                    ret["order_status"] = "FAIL";
                    ret["order_status"] = "ORDER_FAIL";
                    ret["trade_status"] = "ORDER_FAIL";
                    break;
                default:
                    ls_pay_type = "FAIL";
                    ret["code"] = "FAIL";
                    ret["order_status"] = "FAIL";
                    ret["order_status"] = ls_func == "createandpay" ? "ORDER_FAIL" : "FAIL";
                    ret["trade_status"] = "ORDER_FAIL";
                    break;
            }

            // Functions that set no description take the gateway's err_msg as the message.
            if (ls_desc == string.Empty) ls_desc = ret.GetString("err_msg");

            // Every result carries the same normalized fields, whatever function ran.
            ret["retcode"] = ls_pay_type;
            ret["Message"] = ls_desc;
            ret["sub_msg"] = ls_desc;
            ret["PayMent"] = ls_payment;
            ret["total_amount"] = is_money;

            // A successful cancel is reported with Status 09; for other functions a success echoes
            // the amount back as SaleMoney.
            if (ls_func == "cancel")
            {
                if (ls_pay_type == "OK")
                {
                    ret["Status"] = "09";
                    ret["Message"] = "订单已取消!";
                }
            }
            else
            {
                if (ls_pay_type == "OK") ret["SaleMoney"] = is_money;
            }

            return ret;
        }

        /// <summary>
        /// Appends "&amp;appsecret=" and the secret to the signed string, then takes the upper-case
        /// MD5 hex digest; as_type and as_keepword are not used.
        /// </summary>
        public override string GenerateSign(string ls_str, string as_apb_nonce, string as_type = "", string as_keepword = "")
        {
            string ls_sign = string.Empty;
            ls_str +="&appsecret=" + as_apb_nonce;
            ls_sign = g.xapi.md5(ls_str).ToUpper();
            return ls_sign;
        }

        /// <summary>
        /// Turns a status request into an OnlinePay query, taking the order number from billid.
        /// </summary>
        public override object GetOnlinePayResult(xdic js)
        {
            ForestJson.SetItem(js, "PayType", "query");
            // return_query is kept so the caller can tell it apart; OnlinePay sends it with the
            // query's parameter list and URL.
            js["Func"] = js.GetString("Func") == "return_query" ? "return_query" : "query";
            ForestJson.SetItem(js, "order_sn", ForestJson.GetItem(js, "billid"));
            var ret = this.OnlinePay(js);
            return ret as xdic;
        }

        /// <summary>
        /// Sets Func and PayType to cancel and order_sn to billid, then runs OnlinePay.
        /// </summary>
        public override object OnlinePayCancel(xdic js)
        {
            ForestJson.SetItem(js, "PayType", "cancel");
            ForestJson.SetItem(js, "Func", "cancel");
            ForestJson.SetItem(js, "order_sn", ForestJson.GetItem(js, "billid"));
            var ret = this.OnlinePay(js);
            return ret as xdic;
        }

        /// <summary>
        /// Gives an error text of the form "FAIL\nStatus:01,Message:" followed by the exception
        /// message.
        /// </summary>
        public override string GetErrorReturnMessage(Exception ex)
        {
            string errMessage = string.Empty;
            errMessage = "FAIL\n";
            errMessage += "Status:01,Message:" + ex.Message;
            return errMessage;
        }

        public override string ExecFunction(object ls_input)
        {
            return DllExecuteOnlinePay(ls_input);
        }

        /// <summary>
        /// Maps each entry of order_lists onto the local payment columns and returns a
        /// StringBuilder holding one replace statement keyed on order_sn; it returns null when
        /// there is no order list or it is empty.
        /// </summary>
        public override object ResultToTable(object obj)
        {
            StringBuilder builder = new StringBuilder();
            string tsql = string.Empty;
            object[] orders = (obj as xdic)["order_lists"] as object[];
            string ls_payment = string.Empty;
            int li_paytype = 0;
            int counts = 0;
            if (orders == null || orders.Count() <= 0) return null;

            foreach (var x in orders)
            {
                var yy = x as xdic;
                li_paytype = yy.GetInt32("pay_type");
                // The reconciliation reply numbers pay types differently from the scan-code
                // prefixes: 0 and 1 map to the two named wallets, and 3 and 5 map to further
                // names.
                switch (li_paytype)
                {
                    case 0:
                        ls_payment = "微信";
                        break;
                    case 1:
                        ls_payment = "支付宝";
                        break;
                    case 3:
                        ls_payment = "翼支付";
                        break;
                    case 5:
                        ls_payment = "银联云闪付";
                        break;
                    default:
                        ls_payment = "其它";
                        break;
                }

                yy["busdate"] = yy["pay_time"];
                yy["order_sn"] = yy["out_trade_no"] ?? string.Empty;
                yy["online_sn"] = yy["trade_id"];
                yy["organ"] = "";
                yy["type"] = this.InterFaceType;
                yy["posid"] = "";
                yy["receid"] = "";
                yy["receipt"] = "";
                yy["payment"] = ls_payment;
                yy["returngoods"] = 1;
                yy["sum_sell"] = 0;
                // total_amount arrives in cents, so 1234 becomes 12.34.
                yy["sum_paid"] = yy.GetDecimal("total_amount") * 0.01M;
                yy["sum_fee"] = 0;
                yy["income"] = 0;
                yy["store_id"] = "";
                yy["paytime"] = yy["pay_time"];
                yy["status"] = yy["trade_state"];
                yy["pay_type"] = li_paytype;
                counts++;
            }
            if (counts > 0)
            {
                // Only the listed columns go into the statement, and rows with an existing
                // order_sn are replaced.
                tsql = ForestJson.to_sql(orders, "order_sn", "replace", "busdate,order_sn,online_sn,organ,type,posid,receid,receipt,payment,returngoods,sum_sell,sum_paid,sum_fee,income,store_id,paytime,status,pay_type", "",";");
                builder.AppendLine(tsql);
            }
            else
            {
                return null;
            }
            return builder;
        }

        /// <summary>
        /// Replaces every character that is invalid in file names with an underscore; null gives an
        /// empty name.
        /// </summary>
        private static string ToLogFileName(string value)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string((value ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Keys are order numbers of createandpay requests still running; the values are always
        /// null and only presence is checked.
        /// </summary>
        internal static ConcurrentDictionary<string, object> __vip_orders = new ConcurrentDictionary<string, object>();

    }
}
