/*
 * Sends signed HTTP requests to a remote payment gateway and turns its replies into a result
 * dictionary for the caller. The operations are scanned-code payment, result query, cancel,
 * refund, reconciling one day's orders and merchant registration. OnlinePay is the single entry
 * point: it fills defaults into the request dictionary, picks an endpoint and a field whitelist
 * from Func, signs with GenerateSign, sends the request, logs the exchange to a file and maps the
 * gateway status. GetOnlinePayResult and OnlinePayCancel only preset Func and order_sn before
 * calling it. Keys and merchant numbers are static, so every instance shares them and they keep
 * whatever the last sys_config set. ResultToTable turns a reconciliation order list into a SQL
 * batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Jalmevik.Forest;
using g;

namespace Jalmevik.OnlinePay
{
    public class n_onlinepay_dlb : n_onlinepay
    {
        /// <summary>
        /// The constructor and OnlinePay overwrite this pair according to agentNum. An agentNum
        /// that matches none of their branches leaves whichever pair was set last.
        /// </summary>
        internal static string AccessKey = "<ACCESS_KEY_1>"; //合作方识别码
        internal static string SecretKey = "<SECRET_KEY_1>"; //合作方生成签名时使用，切勿外泄
        /// <summary>
        /// Static, so an agentid read from one sys_config stays in force for later calls and
        /// instances until another non-empty agentid replaces it.
        /// </summary>
        public static string agentNum = "<AGENT_NUM_1>";  //合作方编号

        /// <summary>
        /// Taken from sys_config's AppID and store_id on each OnlinePay call that has a sys_config.
        /// They are sent as customerNum and shopNum and also go into the query path.
        /// </summary>
        internal static string CustomerNum { get; set; }
        internal static string ShopNum { get; set; }
        internal static string MachineNum { get; set; }
        public static string Subject { get; set; }

        /// <summary>
        /// Only two agent numbers are recognised here. OnlinePay picks among five once sys_config
        /// is known.
        /// </summary>
        public n_onlinepay_dlb()
        {
            InterFaceType = "哆啦宝";
            //判断服务商
            if (agentNum == "<AGENT_NUM_1>")
            {
                AccessKey = "<ACCESS_KEY_1>"; //合作方识别码
                SecretKey = "<SECRET_KEY_1>"; //合作方生成签名时使用，切勿外泄
            }
            else if (agentNum == "<AGENT_NUM_2>")
            {
                AccessKey = "<ACCESS_KEY_2>"; //合作方识别码                      
                SecretKey = "<SECRET_KEY_2>"; //合作方生成签名时使用，切勿外泄
            }
        }

        /// <summary>
        /// Func, or PayType when Func is empty, selects the operation. js is changed in place: it
        /// gains subject, nonce_str, a possibly generated order_sn, cur_pay and organ, and its
        /// salesitems entries are rewritten for the gateway.
        /// </summary>
        public override object OnlinePay(xdic js)
        {
            string ls_valiablename = string.Empty;
            string ls_apb_nonce = string.Empty;
            string ls_url = string.Empty;
            string ls_curl = string.Empty, ls_type = "POST", ls_num = string.Empty;
            string ls_str = string.Empty;
            string ls_appname = string.Empty, ls_subject = string.Empty, ls_body = string.Empty, ls_content = string.Empty;
            string ls_server = string.Empty, ls_organ = string.Empty;
            string ls_total_fee = string.Empty, ls_SaleMoney = string.Empty, ls_nonce_str = string.Empty, ls_wx_url = null, ls_sub_appid = null, ls_retcode = null, ls_retmsg = null, ls_appid = null, ls_mch_id = null, ls_sub_mch_id = null, ls_nonce_str2 = null, ls_sign = null, ls_result_code = null, ls_prepay_id = null, ls_trade_type = "JSAPI", ls_openid = null;
            string ls_order_sn = string.Empty, ls_Func = string.Empty, ls_PayType = string.Empty, ls_billid = string.Empty,ls_ScanPayNo=null, ls_ScanPayType = "";
            string ls_payment = Forest.ForestJson.GetItem(js, "payment");
            string ls_cur_pay = string.Empty;
            string ls_LOG_FILE = "";
            string ls_busdate = '"' + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '"';
            string ls_OrderStatus = string.Empty;

            xdic ljs_item = new xdic();
            xdic ljs_prod = new xdic();

            string ls_json = string.Empty;
            string key = string.Empty;          
            string timestamp = string.Empty;
            int Timestamp = 0;
            int i = 0;
            string ls_status = null;

            xdic res = null;

            // A Subject set on the class wins. Otherwise the WeiXin/subject option is used, then a
            // fixed default text.
            ls_subject = Subject == null ? string.Empty : Subject;
            if (ls_subject == string.Empty && Options != null)
                ls_subject = Options.GetString("WeiXin", "subject");
            if (ls_subject == string.Empty)
                ls_subject = "微信支付付款";

            // Without sys_config, the merchant numbers and key pair left by an earlier call are
            // used unchanged.
            if (sys_config != null)
            {
                CustomerNum = Jalmevik.Forest.ForestJson.GetItem(sys_config, "AppID");
                ShopNum = sys_config.GetString("store_id");
                if (sys_config.GetString("agentid") != string.Empty)
                    agentNum = sys_config.GetString("agentid"); //合作方编号
                if (agentNum == "<AGENT_NUM_1>")
                {
                    AccessKey = "<ACCESS_KEY_1>"; //合作方识别码
                    SecretKey = "<SECRET_KEY_1>"; //合作方生成签名时使用，切勿外泄
                }
                else if (agentNum == "<AGENT_NUM_2>")
                {
                    AccessKey = "<ACCESS_KEY_2>"; //合作方识别码                      
                    SecretKey = "<SECRET_KEY_2>"; //合作方生成签名时使用，切勿外泄
                }
                else if (agentNum == "<AGENT_NUM_3>")
                {
                    AccessKey = "<ACCESS_KEY_3>"; //合作方识别码
                    SecretKey = "<SECRET_KEY_3>"; //合作方生成签名时使用，切勿外泄
                }
                else if (agentNum == "<AGENT_NUM_4>")
                {
                    AccessKey = "<ACCESS_KEY_4>"; //合作方识别码
                    SecretKey = "<SECRET_KEY_4>"; //合作方生成签名时使用，切勿外泄
                }
                else if (agentNum == "<AGENT_NUM_5>")
                {
                    AccessKey = "<ACCESS_KEY_5>"; //合作方识别码
                    SecretKey = "<SECRET_KEY_5>"; //合作方生成签名时使用，切勿外泄
                }
            }
            
            ForestJson.SetItem(js, "subject", ls_subject);
            // Keeps the first 32 characters of the GUID text (hyphens removed) followed by the
            // current tick count.
            ForestJson.SetItem(js, "nonce_str", (base_function.GenerateGUID().Replace("-", "") + DateTime.Now.Ticks.ToString()).Substring(0, 32));

            // SaleMoney falls back to sum_pay when it is empty or not numeric. The chosen value is
            // written back after the request and returned as SaleMoney and total_amount.
            ls_SaleMoney = ForestJson.GetItem(js, "SaleMoney");
            if (ls_SaleMoney == string.Empty || !base_function.IsNumber(ls_SaleMoney))
                ls_SaleMoney = ForestJson.GetItem(js, "sum_pay");

            ls_order_sn = ForestJson.GetItem(js, "order_sn");
            // Only a supplied order_sn is limited to 20 characters; an empty one is replaced by
            // billid just below.
            if (ls_order_sn.Length > 20)
                throw new Exception("订单号长度超长!");
            if (ls_order_sn == string.Empty)
            {
                ls_order_sn = ForestJson.GetItem(js, "billid");
                js["order_sn"] = ls_order_sn;
            }

            ls_Func = ForestJson.GetItem(js, "Func");
            if (ls_Func == string.Empty)
                ls_Func = ForestJson.GetItem(js, "PayType");

            // cur_pay, the amount sent to the gateway, is taken from the first non-empty of
            // total_fee, SaleMoney, pay_total and Total.
            if (ForestJson.GetItem(js, "cur_pay") == string.Empty)
            {
                js["cur_pay"] = js["total_fee"];

                if (ForestJson.GetItem(js, "cur_pay") == string.Empty)
                {
                    js["cur_pay"] = js["SaleMoney"];
                }
                if (ForestJson.GetItem(js, "cur_pay") == string.Empty)
                {
                    js["cur_pay"] = js["pay_total"];
                }
                if (ForestJson.GetItem(js, "cur_pay") == string.Empty)
                {
                    js["cur_pay"] = js["Total"];
                }
            }

            // Order numbers shorter than 10 characters are replaced by a 20-character number. With
            // an 18-digit tick count, the first 2 characters of the yyyyMMddHHmmssfff timestamp
            // are put in front to make up 20.
            if (ls_order_sn.Length < 10)
            {
                ls_order_sn = System.DateTime.Now.Ticks.ToString();
                ls_nonce_str = System.DateTime.Now.ToString("yyyyMMddHHmmssfff").Substring(0, 20 - ls_order_sn.Length);
                ls_order_sn = ls_nonce_str + ls_order_sn;
                ForestJson.SetItem(js, "order_sn", ls_order_sn);
            }

            ls_organ = ForestJson.GetItem(js, "organ");
            if (ls_organ == string.Empty && Options != null)
            {
                ForestJson.SetItem(js, "organ", Options.GetString("Main", "Organ"));
            }
            if (ls_organ == string.Empty)
                ForestJson.SetItem(js, "organ", "0000");
            // The first two characters of the scanned code choose the payment label and, for most
            // prefixes, the bankType. An unlisted prefix keeps the payment value from js, and a
            // one-character code makes Substring throw.
            ls_ScanPayNo = ForestJson.GetItem(js, "ScanPayNo");
            if (ls_ScanPayNo != string.Empty)
            {
                switch (ls_ScanPayNo.Substring(0, 2))
                {
                    case "28":
                        ls_payment = "支付宝";
                        js["bankType"] = "ALIPAY";
                        break;
                    case "13":
                        ls_payment = "微信";
                        js["bankType"] = "WX";
                        break;
                    case "91":
                        ls_payment = "QQ";
                        js["bankType"] = "QQ";
                        break;
                    case "62":
                        ls_payment = "银联云闪付";
                        break;
                    case "JD":
                        ls_payment = "翼支付";
                        js["bankType"] = "JS";
                        break;

                    case "01":
                        ls_payment = "数币";
                        break;
                    case "xx":
                        ls_payment = "百度";
                        js["bankType"] = "3";
                        break;
                    default:
                        break;
                }
            }

            // RegisterDLB and ShopList are exempt from both checks. A missing customerNum throws,
            // while a missing ShopNum jumps straight to the status mapping with a FAIL result.
            if ((CustomerNum == null || CustomerNum == string.Empty) && ls_Func != "RegisterDLB" && ls_Func != "ShopList")
                throw new ServerWarningException("未能获取customerNum，不能完成支付！");
            if ((ShopNum == null || ShopNum == string.Empty) && ls_Func != "RegisterDLB" && ls_Func != "ShopList")
            {
                res = new xdic("status", "FAIL", "result_message", "未能获取ShopNum，不能完成支付！");
                goto Goto_end;
            }

            // Re-entry point. After a create, and while polling an INIT status, control jumps back
            // here with ls_Func set to query to build and send the next request.
            _:
            switch (ls_Func)
            {
                // The amount must be numeric and above zero, so an empty, non-numeric or 0 cur_pay
                // throws before any request is sent.
                case "createandpay":
                    ls_cur_pay = ForestJson.GetItem(js, "cur_pay");
                    if (ls_cur_pay == string.Empty || !base_function.IsNumber(ls_cur_pay))
                    {
                        throw new Exception("微支付不允许空刷！");
                    }
                    else if (double.Parse(ls_cur_pay) <= 0)
                        throw new Exception("收银金额错误！");

                    ls_cur_pay = ForestJson.GetItem(js, "cur_pay");
                    if (base_function.IsNumber(ls_cur_pay))
                        js["Total"] = ls_cur_pay;
                    // Each case lists the ljs_prod keys allowed into the request body; the filter
                    // further down drops every other key.
                    ls_valiablename = "agentNum,customerNum,authCode,machineNum,shopNum,requestNum,amount,source,tableNum";
                    ls_curl = "/v1/agent/passive/create";     //扫描支付
                    break;
                case "query":
                case "refresh":
                case "return_query":
                    ls_valiablename = "agentNum,customerNum,shopNum,orderNum,requestNum,tradeNum,refundRequestNum";

                    ls_curl = "/v1/agent/order/payresult";  //支付结果查询
                    break;
                case "close":
                case "cancel":
                    ls_valiablename = "agentNum,customerNum,requestNum";
                    ls_curl = "/v2/agent/order/cancel";      //订单取消
                    break;
                case "return":
                    ls_valiablename = "agentNum,customerNum,shopNum,requestNum,refundRequestNum";
                    ls_curl = "/v1/agent/order/refund";      //退款
                    break;
                case "RegisterDLB":
                    ls_valiablename = "agentNum,fullName,shortName,industry,province,city,email,linkMan,linkPhone,customerType,certificateType,certificateCode,district,certificateName,organizationCode,taxCertification,accountOpenLicense,certificateStartDate,certificateEndDate";
                    ls_curl = "/v2/agent/declare/customerinfo/create";
                    // The request dictionary itself becomes the field source, so the agent and
                    // order fields assigned below are also written into js. Only the listed
                    // registration fields pass the filter.
                    ljs_prod = js;
                    break;
                case "reconciliation":
                    // Asks for successful orders from busdate's time of day to 23:59:59 of the
                    // same day; a busdate at 08:30 gives 08:30:00 to 23:59:59. The page number
                    // comes from page, and an unparseable busdate throws.
                    ls_busdate = Forest.ForestJson.GetItem(js, "busdate");
                    if (!base_function.IsDateTime(ls_busdate))
                        throw new ServerWarningException("查询日期无效");
                    ljs_prod["Status"] = "SUCCESS";
                    ljs_prod["startTime"] = DateTime.Parse(ls_busdate).ToString("yyyy-MM-dd HH:mm:ss");
                    ljs_prod["endTime"] = DateTime.Parse(ls_busdate).ToString("yyyy-MM-dd 23:59:59");
                    ljs_prod["pageNum"] = js["page"];
                    ls_valiablename = "agentNum,customerNum,shopNum,status,startTime,endTime,pageNum";
                    ls_curl = "/v1/agent/order/customer/batch/query";
                    break;
                default:
                    break;
            }

            try
            {
                // Renames item fields for the gateway and derives the unit price, for example
                // sum_sell 10 with amount 3 gives 3.33. A zero amount makes the decimal division
                // throw, and the empty catch ends the loop there, leaving later items unconverted.
                if (js["salesitems"] != null && js["salesitems"] is object[])
                {
                    object[] ar = js["salesitems"] as object[];
                    foreach (object o in ar)
                    {
                        xdic goods = o as xdic;
                        goods["goodsId"] = goods["code"];
                        goods["goodsName"] = goods.GetString("name") == string.Empty 
                            ? "无名" 
                            : goods.GetString("name").Replace("\"","#").Replace("&","").Replace("=","");
                        goods["quantity"] = goods["amount"];
                        goods["price"] = Math.Round(goods.GetDecimal("sum_sell") / goods.GetDecimal("amount"), 2);
                        goods.Remove("barcode");
                        goods.Remove("name");
                        goods.Remove("amount");
                        goods.Remove("sum_sell");
                        goods.Remove("code");
                    }
                }
            }
            catch { }

            // These fields are filled for every function; the whitelist decides which of them are
            // sent. authCode comes from ScanPayNo, requestNum from the order number, amount from
            // cur_pay and tableNum from posid.
            ljs_prod["agentNum"] = agentNum;
            ljs_prod["customerNum"] = CustomerNum;

            ljs_prod["authCode"] = js["ScanPayNo"];
            ljs_prod["machineNum"] = MachineNum;
            ljs_prod["shopNum"] = ShopNum;
            ljs_prod["requestNum"] = ls_order_sn;
            ljs_prod["amount"] = js["cur_pay"];
            ljs_prod["source"] = "API";

            ljs_prod["tableNum"] = js["posid"];

            // Commas on both sides make the match whole-word and case-insensitive. For cancel,
            // ",agentnum,customernum,requestnum," keeps requestNum but drops shopNum and amount;
            // reconciliation's Status key matches the listed status.
            ls_valiablename = "," + ls_valiablename.Trim() + ",";
            xdic ljs = new xdic();
            foreach (KeyValuePair<string, object> k in ljs_prod)
            {
                if (ls_valiablename.ToLower().IndexOf("," + k.Key.ToLower() + ",") < 0)
                    continue;
                ljs[k.Key] = k.Value;
            }

            ls_str = xjson.to_string(ljs);
            // Unix time in seconds; the same value is signed and sent in the header, so both must
            // come from this one variable.
            Timestamp = xapi.unixtime(DateTime.Now);

            // Query (also as refresh), the refund query and ShopList are GET requests with the
            // identifiers in the path and a null body, so the signature leaves out the body part.
            if (ls_Func == "query" || ls_Func == "refresh" || ls_Func == "return_query")
            {
                ls_curl = string.Format("/v1/agent/order/payresult/{0}/{1}/{2}/{3}", ljs_prod["agentNum"], CustomerNum, ShopNum, ls_order_sn);
                ls_str = null;
                ls_type = "GET";
                timestamp = GenerateSign(ls_str, ls_curl, Timestamp.ToString(), "");
            }
            else if (ls_Func == "ShopList")
            {
                //商户管理-门店查询
                ls_curl = string.Format("/v1/customer/shop/list/{0}", js.GetString("customerNum"));
                ls_str = null;
                ls_type = "GET";
                timestamp = GenerateSign(ls_str, ls_curl, Timestamp.ToString(), "");
            }
            else
            {
                timestamp = GenerateSign(ls_str, ls_curl, Timestamp.ToString(), "");
            }

            // An ApiHost in sys_config replaces the built-in host, and the path chosen above is
            // appended to it.
            ls_url = (ForestJson.GetItem(sys_config, "ApiHost") == string.Empty ? "https://openapi.duolabao.com" : ForestJson.GetItem(sys_config, "ApiHost")) + ls_curl;
            // The header string carries accessKey, the timestamp and the token that GenerateSign
            // returned into the variable named timestamp.
            key = string.Format("accessKey={0}&timestamp={1}&token={2}", AccessKey, Timestamp, timestamp);

            // Each request is logged to its own file, ResultFiles\<day>\<order>_<ticks>.txt,
            // holding the URL, js, the body and the response.
            ls_LOG_FILE = NoName.ApplicationPath + "\\ResultFiles\\" + System.DateTime.Now.ToString("yyyy-MM-dd") + "\\";
            if (!Directory.Exists(ls_LOG_FILE))
                Directory.CreateDirectory(ls_LOG_FILE);

            try
            {
                ls_LOG_FILE = ls_LOG_FILE + ls_order_sn + "_" + System.DateTime.Now.Ticks.ToString() + ".txt";
                // Called with the URL, GET or POST, the body (null for GET paths) and the header
                // string, and expects a JSON text back.
                ls_num = n_httpobject.GetWebMethodResult(ls_url, ls_type, null, ls_str, key, "application/json");

                try
                {
                    System.IO.File.WriteAllText(ls_LOG_FILE, ls_url + @"

" + xjson.to_string(js) + @"

" + ls_str + @"

" + ls_num, Encoding.Default);
                }
                catch { }
            }
            catch (Exception ex)
            {
                try
                {
                    System.IO.File.WriteAllText(ls_LOG_FILE, ls_url + @"

" + xjson.to_string(js) + @"

" + ls_str + @"

" + ls_num + @"


" + ex.Message + @"


" + ex.StackTrace, Encoding.Default);
                }
                catch { }
                // Only for a payment, a DNS failure (Chinese or English message) is not thrown. It
                // becomes a DNSERROR result so the status mapping reports the server as
                // unreachable. Every other error is logged and rethrown.
                if (ls_Func == "createandpay" && (ex.Message.IndexOf("未能解析此远程名称") >= 0 || ex.Message.IndexOf("The remote name could not be resolve") >= 0))
                {
                    res = new xdic();
                    res["code"] = "DNS Error!";
                    res["status"] = "DNSERROR";
                    res["err_msg"] = ex.Message.Replace("'", "");
                    goto Goto_end;
                }
                throw ex;
            }

            // Puts back the SaleMoney chosen at the start, after the request has gone out.
            ForestJson.SetItem(js, "SaleMoney", ls_SaleMoney);

            // A null reply or one under 10 characters is not parsed and throws a retry prompt
            // instead.
            if (ls_num == null || ls_num.Length < 10)
                throw new ServerWarningException("获取支付结果失败,按任意键重新获取!");

            xdic ljs_back = xjson.to_object(ls_num) as xdic;
            // Registration and shop listing return the parsed reply as is, without the status
            // mapping.
            if (ls_Func == "RegisterDLB" || ls_Func == "ShopList")
            {
                //商户管理-门店查询
                return ljs_back;
            }
            // After the create call, waits 500 ms, switches to query, sets the poll counter to 1
            // and jumps back to rebuild the request. The payment's final status therefore comes
            // from the query reply.
            if (ls_Func == "createandpay")
            {
                res = ljs_back["data"] as xdic;
                System.Threading.Thread.Sleep(500);
                ls_Func = "query";
                if (res == null)
                    res = new xdic();
                res["Status"] = "WAIT_BUYER_PAY";
                i = 1;
                goto _;
            }

            // A reply without a data object counts as REVOKED for a query whose result is success,
            // and as still waiting otherwise.
            if (!(ljs_back["data"] is xdic))
            {
                if (ls_Func == "query" && ljs_back.GetString("result") == "success")
                {
                    res = new xdic("Status", "REVOKED");
                }
                else
                {
                    res = new xdic("Status", "WAIT_BUYER_PAY");
                }
            }
            else
            {
                res = ljs_back["data"] as xdic;

                // An empty data object is treated the same way as a missing one.
                if (res.Keys.Count <= 0)
                {
                    if (ls_Func == "query" && ljs_back.GetString("result") == "success")
                    {
                        res = new xdic("Status", "REVOKED");
                    }
                    else
                    {
                        res = new xdic("Status", "WAIT_BUYER_PAY");
                    }
                }
            }
            Goto_end:
            ls_status = res.GetString("status").ToUpper();
            res["Status"] = "01";
            switch (ls_status)
            {
                case "USERPAYING":
                case "REVOKING":
                case "REVOKED_ERROR":
                case "REFUNDING":
                case "":
                    ls_status = "WAIT";

                    // A direct query still pending 3 minutes after busdate counts as failed;
                    // busdate 10:00:00 fails from 10:03:00 on. Calls without a valid busdate
                    // always report waiting.
                    if (ls_Func == "query")
                    {
                        ls_busdate = js["busdate"] as string;
                        if (ls_busdate != null && ls_busdate != string.Empty && ls_busdate != "null" && base_function.IsDateTime(ls_busdate))
                        {
                            if (DateTime.Now >= DateTime.Parse(ls_busdate).AddMinutes(3))
                            {
                                res["result_message"] = "订单支付超时失败！";
                                res["result_message"] = "订单支付超时失败！";
                                ls_OrderStatus = "ORDER_FAIL";
                                goto case "FAIL";     //检查是否是超时失败
                            }
                        }
                        
                        res["result_message"] = "正在等待用户输入密码！";
                        res["code"] = "WAIT_BUYER_PAY";            //支付中
                        res["order_status"] = "TRADE_SUCCESS";     //交易成功
                        res["trade_status"] = "WAIT_BUYER_PAY";
                        
                    }
                    else
                    {
                        res["result_message"] = "正在等待用户输入密码！";
                        res["code"] = "WAIT_BUYER_PAY";            //支付中
                        res["order_status"] = "TRADE_SUCCESS";     //交易成功
                        res["trade_status"] = "WAIT_BUYER_PAY";
                    }
                    break;
                case "INIT":
                    ls_status = "WAIT";
                    // Polling after a create: i starts at 1, and each INIT reply with i from 1 to
                    // 6 waits 500 ms, increments i and queries again. That allows up to 7 queries;
                    // an INIT at i = 7 reports waiting. The 3-minute timeout applies only when i
                    // is 0.
                    if (!(i <= 6 && i != 0) || ls_Func != "query")
                    {
                        ls_busdate = ForestJson.GetItem(js, "busdate");
                        if (base_function.IsDateTime(ls_busdate))
                        {
                            if (i == 0)
                            {
                                if (DateTime.Now >= DateTime.Parse(ls_busdate).AddMinutes(3))
                                {
                                    res["result_message"] = "订单支付超时失败！";
                                    res["result_message"] = "订单支付超时失败！";
                                    ls_OrderStatus = "ORDER_FAIL";
                                    goto case "FAIL";
                                }
                            }
                            res["result_message"] = "正在等待用户输入密码！";
                            res["code"] = "WAIT_BUYER_PAY";            //支付中
                            res["order_status"] = "TRADE_SUCCESS";     //交易成功
                            res["trade_status"] = "WAIT_BUYER_PAY";
                        }
                        else
                        {
                            res["result_message"] = "正在等待用户输入密码！";
                            res["code"] = "WAIT_BUYER_PAY";            //支付中
                            res["order_status"] = "TRADE_SUCCESS";     //交易成功
                            res["trade_status"] = "WAIT_BUYER_PAY";
                        }
                    }
                    else if (ls_Func == "query" && i > 0)
                    {
                        System.Threading.Thread.Sleep(500);
                        i++;
                        goto _;
                    }
                    break;
                // Only this case sets Status to 00. It removes the raw status and payRecordList
                // from the returned data.
                case "SUCCESS":
                    ls_status = "OK";
                    res["code"] = "SUCCESS";
                    res.Remove("status");
                    res.Remove("payRecordList");                       
                    
                    res["Status"] = "00";
                    res["order_status"] = "SUCCESS";
                    res["trade_status"] = "TRADE_SUCCESS";
                    break;
                // Cancelled, refunded or revoked orders report a closed trade. A query whose reply
                // had no data but result success ends up here via REVOKED.
                case "CANCEL":
                case "REFUND":
                case "REVOKED":
                    ls_status = "FAIL";
                    res["code"] = "FAIL";
                    res["order_status"] = "FAIL";       //订单已撤销
                    res["order_status"] = "ORDER_FAIL";       //订单已撤销
                    res["trade_status"] = "TRADE_CLOSED";     //已关闭
                    res["result_message"] = "订单已撤销";
                    break;
                // Reached only from the DNS branch during a payment.
                case "DNSERROR":
                    ls_status = "FAIL";
                    res["code"] = "FAIL";
                    res["order_status"] = "FAIL";        
                    res["order_status"] = "ORDER_FAIL";        
                    res["trade_status"] = "ORDER_FAIL";   
                    res["result_message"] = "支付服务器无法访问!";
                    res["subMsg"] = "支付服务器无法访问!";
                    break;
                case "FAIL":
                    ls_status = "FAIL";
                    res["code"] = "FAIL";
                    res["order_status"] = "ORDER_FAIL";
                    res["trade_status"] = "ORDER_FAIL";                          
                    res["order_status"] = "ORDER_FAIL";  
                    break;
                // Unknown statuses fail. order_status becomes ORDER_FAIL for a payment or a
                // timed-out order, and FAIL for everything else.
                default:
                    ls_status = "FAIL";
                    res["code"] = "FAIL";
                    res["order_status"] = "ORDER_FAIL";    //订单状态失败
                    res["trade_status"] = "ORDER_FAIL";    //交易关闭
                    res["order_status"] = (ls_Func=="createandpay" || ls_OrderStatus== "ORDER_FAIL") ? "ORDER_FAIL": "FAIL";
                    break;
            }

            // Common fields added to every mapped result. Message and sub_msg copy the gateway's
            // subMsg, which is empty when absent.
            res["InterFace"] = "京东支付";
            res["retcode"] = ls_status;   //有OK则表示支付正常完成
            res["SaleMoney"] = ls_SaleMoney;
            res["total_amount"] = ls_SaleMoney;
            ls_content = res.GetString("subMsg");
            res["Message"] = ls_content;
            res["sub_msg"] = ls_content;
            res["PayMent"] = ls_payment;

            // A cancel the gateway reports as SUCCESS is returned with Status 09 instead of 00.
            if (ls_Func == "cancel")
            {
                if (ls_status == "OK")
                {
                    res["Status"] = "09";
                    res["Message"] = "订单已取消!";
                }
            }
            return res;
        }

        /// <summary>
        /// ls_str is the JSON body, as_apb_nonce the request path and as_type the unix timestamp.
        /// They build
        /// "secretKey=K&amp;timestamp=1000&amp;path=/v2/agent/order/cancel&amp;body={...}". The
        /// body part is left out when the body is null or empty, as for GET requests. The text is
        /// hashed with xapi.sha1 and upper-cased.
        /// </summary>
        public override string GenerateSign(string ls_str, string as_apb_nonce, string as_type = "", string as_keepword = "")
        {
            string ls_subject = string.Empty;
            string ls_nonce_str = string.Empty;
            string ls_timestamp = as_type;

            ls_nonce_str = as_apb_nonce;
            if (string.IsNullOrEmpty(ls_str))
            {
                ls_subject = string.Format("secretKey={0}&timestamp={1}&path={2}",
                    SecretKey, ls_timestamp, ls_nonce_str, ls_str);
            }
            else
            {
                ls_subject = string.Format("secretKey={0}&timestamp={1}&path={2}&body={3}",
                    SecretKey, ls_timestamp, ls_nonce_str, ls_str);
            }

            return xapi.sha1(ls_subject, null, null).ToUpper();
        }

        /// <summary>
        /// Sets up a status query and runs it through OnlinePay. The poll counter is 0 there, so a
        /// pending order older than 3 minutes after busdate is reported as failed.
        /// </summary>
        public override object GetOnlinePayResult(g.xdic js)
        {
            Forest.ForestJson.SetItem(js, "PayType", "query");
            // return_query is kept, and OnlinePay sends it on the query's path. Any other function
            // becomes a query, and billid is used as the order number.
            js["Func"] = js.GetString("Func") == "return_query" ? "return_query" : "query";
            Forest.ForestJson.SetItem(js, "order_sn", Forest.ForestJson.GetItem(js, "billid"));
            return OnlinePay(js);
        }

        /// <summary>
        /// Sends billid as requestNum to the cancel endpoint as a POST. A SUCCESS reply comes back
        /// with Status 09.
        /// </summary>
        public override object OnlinePayCancel(g.xdic js)
        {
            Forest.ForestJson.SetItem(js, "PayType", "cancel");
            Forest.ForestJson.SetItem(js, "Func", "cancel");
            Forest.ForestJson.SetItem(js, "order_sn", Forest.ForestJson.GetItem(js, "billid"));
            return OnlinePay(js);
        }
        /// <summary>
        /// Produces two lines, for example "FAIL" then "Status:01,Message:timeout" for an exception
        /// with message timeout.
        /// </summary>
        public override string GetErrorReturnMessage(Exception ex)
        {
            string ls_back = string.Empty;
            ls_back = "FAIL\n";
            ls_back += "Status:01,Message:" + ex.Message;
            return ls_back;
        }

        /// <summary>
        /// Passes the raw input straight to DllExecuteOnlinePay and returns its string.
        /// </summary>
        public override string ExecFunction(object ls_input)
        {
            return DllExecuteOnlinePay(ls_input);
        }    

        /// <summary>
        /// Expects a dictionary whose OrderList holds gateway order records. It returns null when
        /// OrderList is missing or empty, and otherwise a StringBuilder holding one SQL statement.
        /// </summary>
        public override object ResultToTable(object obj)
        {
            StringBuilder sb = new StringBuilder();
            string ls_sql;
            string ls_sql1;
            object[] hjs = (obj as xdic)["OrderList"] as object[];
            string ls_organ;
            string ls_requestNum;
            string ls_receipt;
            string ls_salesId;
            string ls_posid;
            string ls_receid;
            string ls_orderNum;
            string ls_payWay;
            string ls_payment;
            int returngoods = 1;
            string ls_busdate = "";
            int p1 = 0;
            int pay_type = 0;
            if (hjs == null)
                return null;
            ls_organ = Forest.ForestJson.GetItem(obj as xdic, "organ");
            foreach (xdic k in hjs)
            {
                // WX gives pay_type 1, AL or ALIPAY gives 2, and anything else is labelled other
                // with 9.
                switch (k.GetString("payWay"))
                {
                    case "WX":
                        ls_payment = "微信";
                        pay_type = 1;
                        break;
                    case "AL":
                    case "ALIPAY":
                        ls_payment = "支付宝";
                        pay_type = 2;
                        break;
                    default:
                        ls_payment = "其它";
                        pay_type = 9;
                        break;
                }
                // A missing, zero or negative returngoods becomes 1.
                returngoods = k.GetInt32("returngoods");
                returngoods = returngoods <= 0 ? 1 : returngoods;

                k["busdate"] = k["completeTime"];
                k["order_sn"] = k["requestNum"];
                k["online_sn"] = k["orderNum"];
                k["organ"] = ls_organ;
                k["posid"] = k.GetString("posid");
                k["receid"] = k.GetString("receid");
                k["receipt"] = k.GetString("receipt");
                k["payment"] = ls_payment;
                k["returngoods"] = returngoods;
                k["sum_sell"] = k.GetDecimal("orderAmount");
                k["sum_paid"] = k.GetDecimal("orderAmount");
                k["sum_fee"] = k.GetDecimal("fee");
                k["income"] = k.GetDecimal("income");
                k["store_id"] = ForestJson.GetItem(k, "shopNum");
                k["paytime"] = DateTime.Now;
                // Only SUCCESS orders get status 1; every other gateway status is stored as 0.
                // paytime is the time of conversion, not of payment.
                k["status"] = k.GetString("status") == "SUCCESS" ? 1 : 0;
                k["pay_type"] = pay_type;
                p1++;
            }
            if (p1 > 0)
            {
                // Builds the statement for MariaDB with replace-style inserts keyed on order_sn,
                // so reloading the same orders overwrites the earlier rows. Only the listed
                // columns are written.
                ls_sql = Forest.ForestJson.to_sql(hjs, "order_sn", "dbms=mariadb&insertfs=replace", "busdate,order_sn,online_sn,organ,posid,receid,receipt,payment,returngoods,sum_sell,sum_paid,sum_fee,income,store_id,paytime,status,pay_type", "", ";", 0);

                sb.AppendLine(ls_sql);
            }
            else
            {
                return null;
            }

            return sb;
        }
    }
}
