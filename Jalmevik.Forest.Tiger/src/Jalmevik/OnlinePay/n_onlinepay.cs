/*
 * Chooses, creates and serves online-payment provider objects: GetInterProvider reads the provider
 * name for a payment method from configuration, and GetInterFace maps payment type and provider
 * through GetInterClass and its per-type tables to a class in Jalmevik.OnlinePay, creates it by
 * reflection and calls Authen. The created class overrides the virtual hooks, which return null or
 * empty here. DllExecuteAlipay and DllExecuteOnlinePay turn caller text into an xdic, call those
 * hooks and format the answer as text. The rest are shared helpers: MD5 signatures picked by
 * runtime class name, DER RSA key decoding with one locked static private-key cache, AES, 3DES,
 * DES and hex.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.IO;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Jalmevik.Forest;
using g;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Jalmevik.OnlinePay
{
    /// <summary>
    /// Base of every provider class GetInterFace creates; being a SortedDictionary&lt;string,
    /// string&gt;, an instance can also hold string pairs that enumerate in key order. Instance
    /// fields belong to one provider object, while the static fields and the RSA cache are shared
    /// by all of them.
    /// </summary>
    public class n_onlinepay : SortedDictionary<string, string>
    {
        /// <summary>
        /// Static: one value for the whole process, seen by every provider instance.
        /// </summary>
        public static string BankmisType = string.Empty;
        public static string BankmisWeixinType = string.Empty;
        public static string BankmisAlipayType = string.Empty;
        public static string BankmisYsfType = string.Empty;
        public static string BankmisSbType = string.Empty;
        private xdic __sys_config = null;
        private xdic __store_config = null;
        /// <summary>
        /// Setting it also copies the new config's AgentID into the store_id entry of __sys_config
        /// when that dictionary exists; a null config writes null there.
        /// </summary>
        public xdic store_config
        {
            get { return __store_config; }
            set
            {
                __store_config = value;
                if (__sys_config != null) __sys_config["store_id"] = __store_config?.GetString("AgentID");
            }
        }
        /// <summary>
        /// Default for as_type in GetApbNonce and GenerateSign when the caller passes the empty
        /// string.
        /// </summary>
        public string InterFaceType = string.Empty;
        public OptionCarry Options = null;
        public string ErrorMessage = string.Empty;
        public string iniFile = string.Empty;
        public xdic sys_config = null;
        public string Token = string.Empty;
        public string corpid = string.Empty;
        public string organ = string.Empty;
        public string wxid = string.Empty;
        public string wkq_list = string.Empty;
        public IForestConnection hc = null;
        public string sProvider = string.Empty;
        /// <summary>
        /// Shared by every instance and guarded by _rsaLock; DecodePemPrivateKey replaces it only
        /// when given key text different from _rsaPemKey.
        /// </summary>
        protected static RSACryptoServiceProvider _rsaCryptoServiceProvider = null;
        protected static string _rsaPemKey = null;     //the key _rsaCryptoServiceProvider was decoded from
        /// <summary>
        /// Static, so one lock serialises private-key decoding across all instances and threads.
        /// </summary>
        private static readonly object _rsaLock = new object();

        /// <summary>
        /// 通过各种方式获取支付渠道(最优通道)
        /// </summary>
        public static string GetInterProvider(xdicstring cfg, string payment)
        {
            // Reads the provider name configured in cfg for one payment method. Card, instalment
            // and points payments, and any unlisted payment, give the empty string; for card types
            // that empty name later reaches the default of GetInterCardPayClass.
            string ls_provider = "";
            switch (payment)
            {
                // For example GetInterProvider(cfg, "储值卡") returns "", and GetInterFace("储值卡", "")
                // then reaches GetInterCardPayClass(""), whose default gives n_onlinepay_zhrj.
                case "储值卡":
                case "提货卡":
                case "分期到帐":
                    break;
                case "积分":
                    break;
                case "支付宝":
                    ls_provider = cfg["Alipay"];
                    break;
                case "微支付":
                case "微信":
                    ls_provider = cfg["Weixin"];
                    break;
                case "翼支付":
                    ls_provider = cfg["yzf"];
                    break;
                case "邮政支付":
                    ls_provider = cfg["yzzf"];
                    break;
                case "QQ钱包":
                    // The qqpay entry is used only when non-empty; an empty one falls back to the
                    // Weixin provider.
                    if (cfg["qqpay"] == String.Empty)
                    {
                        ls_provider = cfg["Weixin"];
                    }
                    else
                    {
                        ls_provider = cfg["qqpay"];
                    }
                    break;
                case "微卡券":
                    ls_provider = cfg["wkq"];
                    break;
                case "银联云闪付":
                    ls_provider = cfg["ysf"];
                    break;
                // The payment is its own provider name; GetInterFace handles this type before any
                // table lookup.
                case "正禾刷卡":
                    ls_provider = "正禾刷卡";
                    break;
            }
            return ls_provider;
        }
        /// <summary>
        /// Resolves a payment type and provider name to a class named
        /// Jalmevik.OnlinePay.&lt;name&gt;, creates it and requires Authen to succeed. A failed
        /// Authen throws ServerWarningException; an exception while choosing or creating the class
        /// is caught and dropped, leaving the result null, in which case Authen is not called and
        /// null is returned.
        /// </summary>
        public static n_onlinepay GetInterFace(string as_type, string as_provider, object[] sys_token = null, List<xdic> system_config = null)
        {

            // Stays null unless creation succeeds; the Authen check and the return both read it.
            n_onlinepay n_conlinepay = null;
            string ls_pay = string.Empty;
            string ls_classname = string.Empty;
            string ls_temp = string.Empty;
            string token = string.Empty;
            // Delay in milliseconds for the bank-channel path.
            int li_seed = 0;
            ObjectHandle objhandle = null;

            try
            {

                // The token lookup runs only when the provider is the bank channel and token rows
                // were passed; every element of sys_token must be an xdic.
                if (as_provider == "银行通道" && sys_token != null && sys_token.Length > 0)
                {
                    // Only the payment types listed below pick a token row; other types keep
                    // as_provider but still wait the random delay.
                    switch (as_type)
                    {
                        // Rows whose type starts with 生活圈 or 付呗, equals 正禾云平台 or contains 海信 are
                        // dropped. Each later OrderBy re-sorts the whole sequence stably, so the
                        // last one is the main key: type containing 支付 after its first character,
                        // then remark 银行通道, then AgentID 银行通道, then AgentID 银行通道(微信). Types 工行支付
                        // with empty remark and 建行支付 with remark 银行通道 tie on the main key, so 建行支付
                        // wins.
                        case "支付宝":
                        case "微支付":
                        case "微信":
                        case "云闪付":
                        case "银联云闪付":
                        case "数币":
                        case "数字货币":
                            //首尾中，最重要是"银行通道"在第一位置
                            token = (sys_token.Where(row => !(row as xdic).GetString("type").StartsWith("生活圈")
                                                        && !(row as xdic).GetString("type").StartsWith("付呗")
                                                        && (row as xdic).GetString("type") != "正禾云平台"
                                                        && (row as xdic).GetString("type").IndexOf("海信") < 0)
                                               .OrderBy(row => (row as xdic).GetString("AgentID") == "银行通道(微信)" ? 0 : 1) //AgentID
                                               .OrderBy(row => (row as xdic).GetString("AgentID") == "银行通道" ? 0 : 1)
                                               .OrderBy(row => (row as xdic).GetString("remark") == "银行通道" ? 0 : 1)  //remark字段
                                               .OrderBy(row => (row as xdic).GetString("type").IndexOf("支付") > 0 ? 0 : 1) //type:工行支付/农行支付/...
                                               .FirstOrDefault() as xdic)?.GetString("type");
                            break;
                    }
                    //增加随机延时
                    li_seed = new Random().Next(100, 800);
                    // Waits 100 to 799 ms, since Random.Next excludes its upper bound.
                    System.Threading.Thread.Sleep(li_seed);
                }
                // The chosen row's type replaces the provider name and is what the tables match:
                // 建行支付 under 支付宝 leads to n_onlinepay_ccb.
                if (token != string.Empty) as_provider = token;

                // This type bypasses the tables and always gets n_onlinepay_zhsk.
                if (as_type == "正禾刷卡")
                {
                    ls_classname = "n_onlinepay_zhsk";
                }
                else
                {
                    // Chooses the table by payment type, then the class by provider name.
                    ls_classname = GetInterClass(as_type, as_provider);


                }

                // An empty table result makes the provider name itself the class name, so a
                // provider stored as n_onlinepay_weixin matches no table entry and is created
                // directly.
                if (ls_classname == string.Empty) ls_classname = as_provider;

                // A null assembly name makes Activator search the executing assembly, so the class
                // must live in this assembly under Jalmevik.OnlinePay.
                objhandle = Activator.CreateInstance(null, "Jalmevik.OnlinePay." + ls_classname);

                // The cast fails for a class not derived from n_onlinepay, which also ends in the
                // catch below.
                n_conlinepay = (n_onlinepay)objhandle.Unwrap();

                // Keeps the chosen token type; it stays empty when no token lookup ran.
                n_conlinepay.sProvider = token;

            }
            catch
            {
            }

            // The base Authen returns true, so only a class that overrides it can reject creation
            // here.
            if (n_conlinepay != null && !n_conlinepay.Authen())
            {
                Console.WriteLine(n_conlinepay.ErrorMessage);
                // The thrown message is a fixed prefix followed by the provider's ErrorMessage,
                // which is also written to the console first.
                throw new ServerWarningException("服务器登录失败：" + n_conlinepay.ErrorMessage);
            }
            return n_conlinepay;
        }
        /// <summary>
        /// Routes by payment type to that type's provider table. Card and coupon types always get a
        /// class through their defaults; other listed types give the empty string for an unknown
        /// provider, and unlisted types such as 积分 or 云闪付 always give empty, leaving GetInterFace
        /// to use the provider name.
        /// </summary>
        public static string GetInterClass(string as_type, string as_provider)
        {
            string ls_classname = string.Empty;
            switch(as_type)
            {
                // 支付宝 alone uses the 支付宝 table.
                case "支付宝":
                    ls_classname = GetInterAlipayClass( as_provider );
                    break;
                // Both names of this payment share the 微信 table.
                case "微支付":
                case "微信":
                    ls_classname = GetInterWeixinClass( as_provider );
                    break;
                case "电子钱包":
                    ls_classname = GetInterWalletClass( as_provider);
                    break;
                case "翼支付":
                    ls_classname = GetInterYzfClass( as_provider);
                    break;
                case "邮政支付":
                    ls_classname = GetInterYzzfClass(as_provider);
                    break;
                case "QQ钱包":
                    ls_classname = GetInterQQpayClass(as_provider);
                    break;
                // Platform, stored-value and pickup cards share one table whose default is
                // n_onlinepay_zhrj.
                case "平台支付":
                case "储值卡":
                case "提货卡":
                    ls_classname = GetInterCardPayClass(as_provider);
                    break;
              // Both coupon types use the coupon table, which also defaults to n_onlinepay_zhrj.
              case "代金券":
                case "微卡券":
                    ls_classname = GetInterWkqPayClass(as_provider);
                    break;
                // Only this spelling is routed; the shorter 云闪付 accepted in GetInterFace's token
                // lookup finds no table here.
                case "银联云闪付":

                    ls_classname = GetInterYsfPayClass(as_provider);
                  break;
                // Only 数币 is routed; the 数字货币 spelling from GetInterFace's token lookup returns
                // empty here.
                case "数币":

                    ls_classname = GetInterSbPayClass(as_provider);
                    break;
            }
            return ls_classname;
        }
        /// <summary>
        /// Maps a provider name to the class for 支付宝 payments; an unmatched name gives the empty
        /// string. Several names often share a class, and one name can select different classes in
        /// different tables, such as 通联支付 giving n_onlinepay_tlzfb here but n_onlinepay_tlwf for
        /// 微信.
        /// </summary>
        public static string GetInterAlipayClass(string as_provider)
        {
            string ls_classname = string.Empty;

            // Matching is on the upper-cased name, so labels with Latin letters are written
            // upper-case and input in any case matches: 工行支付v2 finds the 工行支付V2 entry.
            switch( as_provider.ToUpper())
            {
                case "支付宝":
                    ls_classname = "n_onlinepay_alipay";
                    break;
                // Labels stacked on one case are aliases for the same class.
                case "杭州首展":
                case "首展支付宝":
                    ls_classname = "n_onlinepay_szzfb";
                    break;
                // 河南立讯 and 立讯支付宝 select n_onlinepay_lxzfb, which has no MD5 recipe in
                // GenerateSign.
                case "河南立讯":
                case "立讯支付宝":
                    ls_classname = "n_onlinepay_lxzfb";
                    break;
                // Here 立讯嗨付 selects n_onlinepay_lxhzf, while the 微信 and 电子钱包 tables send it to
                // n_onlinepay_lxhwf; GenerateSign treats both classes alike.
                case "立讯嗨付":
                case "立讯嗨支付":
                    ls_classname = "n_onlinepay_lxhzf";
                    break;
                // Three names, including the 支付宝-specific one, select n_onlinepay_wft.
                case "微付通":
                case "威富通":
                case "微付通支付宝":
                    ls_classname = "n_onlinepay_wft";
                    break;
                case "移领支付":
                    ls_classname = "n_onlinepay_ylzf";
                    break;
                // The bracketed 生活圈 variants each have their own class; GenerateSign gives
                // n_onlinepay_shq, n_onlinepay_shqzfb and n_onlinepay_shqwx the same secret-suffix
                // recipe.
                case "生活圈":
                    ls_classname = "n_onlinepay_shq";
                    break;
                // The (对公) and (对私) variants appear only in this table, so for any other payment
                // type they return empty.
                case "生活圈(对公)":
                    ls_classname = "n_onlinepay_shqdg";
                    break;
                case "生活圈(对私)":
                    ls_classname = "n_onlinepay_shqzds";
                    break;
                case "生活圈(微信)":
                    ls_classname = "n_onlinepay_shqwx";
                    break;
                case "生活圈(支付宝)":
                    ls_classname = "n_onlinepay_shqzfb";
                    break;

                // 通联支付 selects n_onlinepay_tlzfb, which GenerateSign hashes as is; the numbered
                // tlzf1 to tlzf3 classes are shared with the other tables and get the empty string
                // from the base GenerateSign.
                case "通联支付":
                    ls_classname = "n_onlinepay_tlzfb";
                    break;
                case "通联支付1":
                    ls_classname = "n_onlinepay_tlzf1";
                    break;
                case "通联支付2":
                    ls_classname = "n_onlinepay_tlzf2";
                    break;
                case "通联支付3":
                    ls_classname = "n_onlinepay_tlzf3";
                    break;
                case "优友宝聚合支付":
                    ls_classname = "n_onlinepay_yybjh";
                    break;

                // 好码齐 and 翼商户 select n_onlinepay_ysh, one of the classes signed with the appsecret
                // recipe.
                case "好码齐":
                case "翼商户":
                    ls_classname = "n_onlinepay_ysh";
                    break;
                // 中国电信 and its alias give n_onlinepay_hmq; the numbered entries 1 to 4 below each
                // have their own class.
                case "中国电信":
                case "电信好码齐":
                    ls_classname = "n_onlinepay_hmq";
                    break;
                case "中国电信1":
                    ls_classname = "n_onlinepay_hmq1";
                    break;
                case "中国电信2":
                    ls_classname = "n_onlinepay_hmq2";
                    break;
                case "中国电信3":
                    ls_classname = "n_onlinepay_hmq3";
                    break;
                case "中国电信4":
                    ls_classname = "n_onlinepay_hmq4";
                    break;
                case "四川电信":
                    ls_classname = "n_onlinepay_scdx";
                    break;
                case "莱米支付":
                    ls_classname = "n_onlinepay_lamic";
                    break;
                // Numbered variants map to classes with the same suffix, so 联拓富3 gives
                // n_onlinepay_ltfu3; a number outside the listed ones, such as 联拓富10, matches
                // nothing and returns empty.
                case "联拓富":
                    ls_classname = "n_onlinepay_ltfu";
                    break;
                case "联拓富1":
                    ls_classname = "n_onlinepay_ltfu1";
                    break;
                case "联拓富2":
                    ls_classname = "n_onlinepay_ltfu2";
                    break;
                case "联拓富3":
                    ls_classname = "n_onlinepay_ltfu3";
                    break;
                case "联拓富4":
                    ls_classname = "n_onlinepay_ltfu4";
                    break;
                case "联拓富5":
                    ls_classname = "n_onlinepay_ltfu5";
                    break;
                case "联拓富6":
                    ls_classname = "n_onlinepay_ltfu6";
                    break;
                case "联拓富7":
                    ls_classname = "n_onlinepay_ltfu7";
                    break;
                case "联拓富8":
                    ls_classname = "n_onlinepay_ltfu8";
                    break;
                case "联拓富9":
                    ls_classname = "n_onlinepay_ltfu9";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;

                // The V2 entry maps to n_onlinepay_icbcv2, while 3 and 4 use plain numeric
                // suffixes.
                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "惠支付":
                    ls_classname = "n_onlinepay_hzf";
                    break;
                case "银联商务":
                    ls_classname = "n_onlinepay_ylsw";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                // As with 工行, the V2 entry below has its own class, n_onlinepay_ccbv2.
                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                // 农行金网 and 农行支付 share n_onlinepay_abc; 农行BMP further down is a separate class.
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                // 四川农信 and its SDK spelling share n_onlinepay_scnx; SDK1 has its own class.
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                // 重庆农信 here and 重庆农商 further down both select n_onlinepay_cqns.
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                // 成都农商 and its numbered entries 1 to 4 map to classes with matching suffixes.
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;

                // 交通银行 and 交行支付 are aliases; 交行新一代 is a separate class.
                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                // 赣州银行 and 杭州信雅达 share n_onlinepay_xyd.
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;
                case "陕西邮政":
                    ls_classname = "n_onlinepay_sxyz";
                    break;
                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                // 邮储银行 and its numbered entries 1 to 4 each select a class with the same suffix.
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                // 扫呗支付 and its numbered entries 1 to 4 each select a class with the same suffix.
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                // 上海富友 and 富友支付 share n_onlinepay_shfy.
                case "上海富友":
                case "富友支付":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                // 上海杉昊 and 慧徕店 share n_onlinepay_shzf.
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
                case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                    break;
                case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                    break;
                case "掌优支付":
                    ls_classname = "n_onlinepay_zyoo";
                    break;
                // Four names, with and without the 支付 suffix, select n_onlinepay_wlk.
                case "网联客":
                case "易宝通":
                case "网联客支付":
                case "易宝通支付":
                    ls_classname = "n_onlinepay_wlk";
                    break;
            }
            // Empty when no case matched; GetInterFace then tries the provider name as the class
            // name.
            return ls_classname;
        }
        /// <summary>
        /// Table for 微信 and 微支付; it largely repeats the 支付宝 table, but names whose class differs
        /// between the two include 通联支付, 杭州首展 and 立讯嗨付, and the 生活圈 (对公) and (对私) variants are
        /// absent.
        /// </summary>
        public static string GetInterWeixinClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch( as_provider.ToUpper())
            {
                // Both payment names are accepted as provider names and select n_onlinepay_weixin.
                case "微信":
                case "微支付":
                    ls_classname = "n_onlinepay_weixin";
                    break;
                // 杭州首展 selects n_onlinepay_szwzf here but n_onlinepay_szzfb under 支付宝;
                // GenerateSign uses the apb_nonce recipe for both.
                case "杭州首展":
                case "首展微支付":
                    ls_classname = "n_onlinepay_szwzf";
                    break;
                // 立讯微支付 appears only in this table.
                case "立讯微支付":
                    ls_classname = "n_onlinepay_lxwzf";
                    break;
                case "立讯嗨付":
                case "立讯嗨微付":
                    ls_classname = "n_onlinepay_lxhwf";
                    break;
                // The two extra labels are 微信-specific aliases for n_onlinepay_wft.
                case "微付通":
                case "威富通":
                case "微付通微信":
                case "微付通微支付":
                    ls_classname = "n_onlinepay_wft";
                    break;
                case "移领支付":
                    ls_classname = "n_onlinepay_ylzf";
                    break;
                case "生活圈":
                    ls_classname = "n_onlinepay_shq";
                    break;
                case "生活圈(微信)":
                    ls_classname = "n_onlinepay_shqwx";
                    break;
                case "生活圈(支付宝)":
                    ls_classname = "n_onlinepay_shqzfb";
                    break;
                // Same provider, different class from the one under 支付宝 (n_onlinepay_tlzfb) and in
                // the 电子钱包, 银联云闪付 and 数币 tables (n_onlinepay_tlzf).
                case "通联支付":
                    ls_classname = "n_onlinepay_tlwf";
                    break;
                case "通联支付1":
                    ls_classname = "n_onlinepay_tlzf1";
                    break;
                case "通联支付2":
                    ls_classname = "n_onlinepay_tlzf2";
                    break;
                case "通联支付3":
                    ls_classname = "n_onlinepay_tlzf3";
                    break;
                case "优友宝聚合支付":
                    ls_classname = "n_onlinepay_yybjh";
                    break;

                case "好码齐":
                case "翼商户":
                    ls_classname = "n_onlinepay_ysh";
                    break;
                case "中国电信":
                case "电信好码齐":
                    ls_classname = "n_onlinepay_hmq";
                    break;
                case "中国电信1":
                    ls_classname = "n_onlinepay_hmq1";
                    break;
                case "中国电信2":
                    ls_classname = "n_onlinepay_hmq2";
                    break;
                case "中国电信3":
                    ls_classname = "n_onlinepay_hmq3";
                    break;
                case "中国电信4":
                    ls_classname = "n_onlinepay_hmq4";
                    break;
                case "四川电信":
                    ls_classname = "n_onlinepay_scdx";
                    break;
                case "莱米支付":
                    ls_classname = "n_onlinepay_lamic";
                    break;
                case "联拓富":
                    ls_classname = "n_onlinepay_ltfu";
                    break;
                case "联拓富1":
                    ls_classname = "n_onlinepay_ltfu1";
                    break;
                case "联拓富2":
                    ls_classname = "n_onlinepay_ltfu2";
                    break;
                case "联拓富3":
                    ls_classname = "n_onlinepay_ltfu3";
                    break;
                case "联拓富4":
                    ls_classname = "n_onlinepay_ltfu4";
                    break;
                case "联拓富5":
                    ls_classname = "n_onlinepay_ltfu5";
                    break;
                case "联拓富6":
                    ls_classname = "n_onlinepay_ltfu6";
                    break;
                case "联拓富7":
                    ls_classname = "n_onlinepay_ltfu7";
                    break;
                case "联拓富8":
                    ls_classname = "n_onlinepay_ltfu8";
                    break;
                case "联拓富9":
                    ls_classname = "n_onlinepay_ltfu9";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;

                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "惠支付":
                    ls_classname = "n_onlinepay_hzf";
                    break;
                case "银联商务":
                    ls_classname = "n_onlinepay_ylsw";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;

                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;
                case "陕西邮政":
                    ls_classname = "n_onlinepay_sxyz";
                    break;
                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                case "上海富友":
                case "富友支付":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
               case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                  break;
               case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                  break;
                case "掌优支付":
                    ls_classname = "n_onlinepay_zyoo";
                    break;
                case "网联客":
                case "易宝通":
                case "网联客支付":
                case "易宝通支付":
                    ls_classname = "n_onlinepay_wlk";
                    break;

            }
            // Empty when unmatched, as in the other tables.
            return ls_classname;
        }
        /// <summary>
        /// Table for 电子钱包, again matched on the upper-cased name; 移领支付 here gives n_onlinepay_ylwf
        /// instead of n_onlinepay_ylzf, and 通联支付 gives n_onlinepay_tlzf.
        /// </summary>
        public static string GetInterWalletClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToUpper())
            {
                // 立讯嗨付 selects the same class as in the 微信 table.
                case "立讯嗨付":
                case "立讯嗨微付":
                    ls_classname = "n_onlinepay_lxhwf";
                    break;
                case "移领支付":
                    ls_classname = "n_onlinepay_ylwf";
                    break;
                case "微付通":
                case "威富通":
                case "微付通微信":
                case "微付通微支付":
                    ls_classname = "n_onlinepay_wft";
                    break;

                case "生活圈":
                    ls_classname = "n_onlinepay_shq";
                    break;
                case "生活圈(微信)":
                    ls_classname = "n_onlinepay_shqwx";
                    break;
                case "生活圈(支付宝)":
                    ls_classname = "n_onlinepay_shqzfb";
                    break;

                // n_onlinepay_tlzf is signed by GenerateSign's plain recipe, like tlzfb and tlwf.
                case "通联支付":
                    ls_classname = "n_onlinepay_tlzf";
                    break;
                case "通联支付1":
                    ls_classname = "n_onlinepay_tlzf1";
                    break;
                case "通联支付2":
                    ls_classname = "n_onlinepay_tlzf2";
                    break;
                case "通联支付3":
                    ls_classname = "n_onlinepay_tlzf3";
                    break;
                case "优友宝聚合支付":
                    ls_classname = "n_onlinepay_yybjh";
                    break;

                case "好码齐":
                case "翼商户":
                    ls_classname = "n_onlinepay_ysh";
                    break;
                case "中国电信":
                case "电信好码齐":
                    ls_classname = "n_onlinepay_hmq";
                    break;
                case "中国电信1":
                    ls_classname = "n_onlinepay_hmq1";
                    break;
                case "中国电信2":
                    ls_classname = "n_onlinepay_hmq2";
                    break;
                case "中国电信3":
                    ls_classname = "n_onlinepay_hmq3";
                    break;
                case "中国电信4":
                    ls_classname = "n_onlinepay_hmq4";
                    break;
                case "四川电信":
                    ls_classname = "n_onlinepay_scdx";
                    break;
                case "莱米支付":
                    ls_classname = "n_onlinepay_lamic";
                    break;
                case "联拓富":
                    ls_classname = "n_onlinepay_ltfu";
                    break;
                case "联拓富1":
                    ls_classname = "n_onlinepay_ltfu1";
                    break;
                case "联拓富2":
                    ls_classname = "n_onlinepay_ltfu2";
                    break;
                case "联拓富3":
                    ls_classname = "n_onlinepay_ltfu3";
                    break;
                case "联拓富4":
                    ls_classname = "n_onlinepay_ltfu4";
                    break;
                case "联拓富5":
                    ls_classname = "n_onlinepay_ltfu5";
                    break;
                case "联拓富6":
                    ls_classname = "n_onlinepay_ltfu6";
                    break;
                case "联拓富7":
                    ls_classname = "n_onlinepay_ltfu7";
                    break;
                case "联拓富8":
                    ls_classname = "n_onlinepay_ltfu8";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;

                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "惠支付":
                    ls_classname = "n_onlinepay_hzf";
                    break;
                case "银联商务":
                    ls_classname = "n_onlinepay_ylsw";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;
                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;

                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                case "上海富友":
                case "富友支付":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
               case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                  break;
               case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                  break;
               case "掌优支付":
                    ls_classname = "n_onlinepay_zyoo";
                  break;
                case "网联客":
                case "易宝通":
                case "网联客支付":
                case "易宝通支付":
                    ls_classname = "n_onlinepay_wlk";
                    break;

            }
            // Empty when unmatched.
            return ls_classname;
        }
        /// <summary>
        /// Table for 翼支付: it opens with 电信翼支付, the only name in any table mapped to
        /// n_onlinepay_yzf, followed by the 电信 family and most bank names of the other tables.
        /// </summary>
        public static string GetInterYzfClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToUpper())
            {
                case "电信翼支付":
                    ls_classname = "n_onlinepay_yzf";
                    break;

                // n_onlinepay_ysh and n_onlinepay_hmq share GenerateSign's appsecret recipe.
                case "好码齐":
                case "翼商户":
                    ls_classname = "n_onlinepay_ysh";
                    break;
                case "中国电信":
                case "电信好码齐":
                    ls_classname = "n_onlinepay_hmq";
                    break;
                case "中国电信1":
                    ls_classname = "n_onlinepay_hmq1";
                    break;
                case "中国电信2":
                    ls_classname = "n_onlinepay_hmq2";
                    break;
                case "中国电信3":
                    ls_classname = "n_onlinepay_hmq3";
                    break;
                case "中国电信4":
                    ls_classname = "n_onlinepay_hmq4";
                    break;
                case "四川电信":
                    ls_classname = "n_onlinepay_scdx";
                    break;
                case "莱米支付":
                    ls_classname = "n_onlinepay_lamic";
                    break;

                // The 工行 entries and those after follow the same mapping as in the 支付宝 table.
                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;

                case "生活圈":
                    ls_classname = "n_onlinepay_shq";
                    break;
                case "生活圈(微信)":
                    ls_classname = "n_onlinepay_shqwx";
                    break;
                case "生活圈(支付宝)":
                    ls_classname = "n_onlinepay_shqzfb";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;
                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;
                case "陕西邮政":
                    ls_classname = "n_onlinepay_sxyz";
                    break;
                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                case "上海富友":
                case "富友支付":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
               case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                  break;
               case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                  break;
                case "掌优支付":
                    ls_classname = "n_onlinepay_zyoo";
                    break;
                case "网联客":
                case "易宝通":
                case "网联客支付":
                case "易宝通支付":
                    ls_classname = "n_onlinepay_wlk";
                    break;
            }
            // Empty when unmatched.
            return ls_classname;
        }
        /// <summary>
        /// Table for 邮政支付; it begins with the two 优友宝 entries and has no 生活圈, 通联 or 电信 names, so
        /// those providers return empty here.
        /// </summary>
        public static string GetInterYzzfClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToUpper())
            {
                // 优友宝 and 优友宝聚合支付 map to n_onlinepay_yyb and n_onlinepay_yybjh, both signed by
                // GenerateSign with the secret appended and no upper-casing.
                case "优友宝":
                    ls_classname = "n_onlinepay_yyb";
                    break;
                case "优友宝聚合支付":
                    ls_classname = "n_onlinepay_yybjh";
                    break;
                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;
                case "惠支付":
                    ls_classname = "n_onlinepay_hzf";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;
                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;
                case "陕西邮政":
                    ls_classname = "n_onlinepay_sxyz";
                    break;
                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                case "上海富友":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
                case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                  break;
                case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                  break;
                case "掌优支付":
                    ls_classname = "n_onlinepay_zyoo";
                    break;
                case "网联客":
                case "易宝通":
                case "网联客支付":
                case "易宝通支付":
                    ls_classname = "n_onlinepay_wlk";
                    break;
            }
            // Empty when unmatched.
            return ls_classname;
        }
        /// <summary>
        /// Table for QQ钱包; when GetInterProvider fell back to the Weixin entry because qqpay was
        /// empty, that 微信 provider name is what is matched here.
        /// </summary>
        public static string GetInterQQpayClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToUpper())
            {
                case "优友宝聚合支付":
                    ls_classname = "n_onlinepay_yyb";
                    break;
                case "莱米支付":
                    ls_classname = "n_onlinepay_lamic";
                    break;
                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;
                case "惠支付":
                    ls_classname = "n_onlinepay_hzf";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;
                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;
                case "陕西邮政":
                    ls_classname = "n_onlinepay_sxyz";
                    break;
                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                case "上海富友":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
               case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                  break;
               case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                  break;
                  case "掌优支付":
                      ls_classname = "n_onlinepay_zyoo";
                      break;
                  case "网联客":
                  case "易宝通":
                  case "网联客支付":
                  case "易宝通支付":
                      ls_classname = "n_onlinepay_wlk";
                      break;
                }
            // Empty when unmatched.
            return ls_classname;
        }
        /// <summary>
        /// Card-payment table matched on the lower-cased name, so Wusoft or WUSOFT select
        /// n_onlinepay_wusoft. Every other name, the empty one included, falls to n_onlinepay_zhrj,
        /// so card types never get an empty class name.
        /// </summary>
        public static string GetInterCardPayClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToLower())
            {
                // 每乐购 and 新时代 select n_onlinepay_mlg and n_onlinepay_xsd.
                case "每乐购":
                    ls_classname = "n_onlinepay_mlg";
                    break;
                case "新时代":
                    ls_classname = "n_onlinepay_xsd";
                    break;
                case "wusoft":
                    ls_classname = "n_onlinepay_wusoft";
                    break;
                // The jalmevik label shares the default branch.
                case "jalmevik":
                default:
                    ls_classname = "n_onlinepay_zhrj";
                    break;
            }
            return ls_classname;
        }
        /// <summary>
        /// Coupon table, matched on the lower-cased name: 莱米 and 莱米支付 select n_onlinepay_lamic, 微信
        /// n_onlinepay_weixin, 联科快付 n_onlinepay_lkkf.
        /// </summary>
        public static string GetInterWkqPayClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToLower())
            {
                case "莱米支付":
                case "莱米":
                    ls_classname = "n_onlinepay_lamic";
                    break;
                case "微信":
                    ls_classname = "n_onlinepay_weixin";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;
                // Any other name, empty included, gets n_onlinepay_zhrj.
                default:
                    ls_classname = "n_onlinepay_zhrj";
                    break;
            }
            return ls_classname;
        }
        /// <summary>
        /// Table for 银联云闪付: 通联支付 uses n_onlinepay_tlzf, both 优友宝 entries appear, and the bank and
        /// 电信 lists follow the other tables.
        /// </summary>
        public static string GetInterYsfPayClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToUpper())
            {
                case "通联支付":
                    ls_classname = "n_onlinepay_tlzf";
                    break;
                case "通联支付1":
                    ls_classname = "n_onlinepay_tlzf1";
                    break;
                case "通联支付2":
                    ls_classname = "n_onlinepay_tlzf2";
                    break;
                case "通联支付3":
                    ls_classname = "n_onlinepay_tlzf3";
                    break;

                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;
                // Both 优友宝 names are accepted here, each with its own class.
                case "优友宝聚合支付":
                    ls_classname = "n_onlinepay_yybjh";
                    break;
                case "优友宝":
                    ls_classname = "n_onlinepay_yyb";
                    break;
                case "惠支付":
                    ls_classname = "n_onlinepay_hzf";
                    break;
                case "银联商务":
                    ls_classname = "n_onlinepay_ylsw";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;

                // The three 生活圈 variants are listed; the (对公) and (对私) ones are not.
                case "生活圈":
                    ls_classname = "n_onlinepay_shq";
                    break;
                case "生活圈(微信)":
                    ls_classname = "n_onlinepay_shqwx";
                    break;
                case "生活圈(支付宝)":
                    ls_classname = "n_onlinepay_shqzfb";
                    break;
                case "微付通":
                case "威富通":
                case "微付通微信":
                case "微付通微支付":
                    ls_classname = "n_onlinepay_wft";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;

                case "好码齐":
                case "翼商户":
                    ls_classname = "n_onlinepay_ysh";
                    break;
                case "中国电信":
                case "电信好码齐":
                    ls_classname = "n_onlinepay_hmq";
                    break;
                case "中国电信1":
                    ls_classname = "n_onlinepay_hmq1";
                    break;
                case "中国电信2":
                    ls_classname = "n_onlinepay_hmq2";
                    break;
                case "中国电信3":
                    ls_classname = "n_onlinepay_hmq3";
                    break;
                case "中国电信4":
                    ls_classname = "n_onlinepay_hmq4";
                    break;
                case "四川电信":
                    ls_classname = "n_onlinepay_scdx";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;
                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;
                case "陕西邮政":
                    ls_classname = "n_onlinepay_sxyz";
                    break;
                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                case "上海富友":
                case "富友支付":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
               case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                  break;
               case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                  break;
                case "掌优支付":
                    ls_classname = "n_onlinepay_zyoo";
                    break;
                case "网联客":
                case "易宝通":
                case "网联客支付":
                case "易宝通支付":
                    ls_classname = "n_onlinepay_wlk";
                    break;

            }
            // Empty when unmatched.
            return ls_classname;
        }
        /// <summary>
        /// Table for 数币; its cases match the 银联云闪付 table one for one, so a provider resolves to the
        /// same class for both types.
        /// </summary>
        public static string GetInterSbPayClass(string as_provider)
        {
            string ls_classname = string.Empty;

            switch(as_provider.ToUpper())
            {
                case "通联支付":
                    ls_classname = "n_onlinepay_tlzf";
                    break;
                case "通联支付1":
                    ls_classname = "n_onlinepay_tlzf1";
                    break;
                case "通联支付2":
                    ls_classname = "n_onlinepay_tlzf2";
                    break;
                case "通联支付3":
                    ls_classname = "n_onlinepay_tlzf3";
                    break;

                case "工行支付":
                    ls_classname = "n_onlinepay_icbc";
                    break;
                case "工行支付V2":
                    ls_classname = "n_onlinepay_icbcv2";
                    break;
                case "工行支付3":
                    ls_classname = "n_onlinepay_icbc3";
                    break;
                case "工行支付4":
                    ls_classname = "n_onlinepay_icbc4";
                    break;
                case "哆啦宝":
                    ls_classname = "n_onlinepay_dlb";
                    break;
                case "京东支付":
                    ls_classname = "n_onlinepay_jd";
                    break;
                case "优友宝聚合支付":
                    ls_classname = "n_onlinepay_yybjh";
                    break;
                case "优友宝":
                    ls_classname = "n_onlinepay_yyb";
                    break;
                case "惠支付":
                    ls_classname = "n_onlinepay_hzf";
                    break;
                case "银联商务":
                    ls_classname = "n_onlinepay_ylsw";
                    break;
                case "蜀信E":
                    ls_classname = "n_onlinepay_sxe";
                    break;

                case "生活圈":
                    ls_classname = "n_onlinepay_shq";
                    break;
                case "生活圈(微信)":
                    ls_classname = "n_onlinepay_shqwx";
                    break;
                case "生活圈(支付宝)":
                    ls_classname = "n_onlinepay_shqzfb";
                    break;
                case "微付通":
                case "威富通":
                case "微付通微信":
                case "微付通微支付":
                    ls_classname = "n_onlinepay_wft";
                    break;
                case "正禾支付":
                    ls_classname = "n_onlinepay_zg";
                    break;
                case "中国银联":
                    ls_classname = "n_onlinepay_zgyl";
                    break;
                case "广电运通":
                    ls_classname = "n_onlinepay_gdyt";
                    break;
                case "河南农信":
                    ls_classname = "n_onlinepay_hnnx";
                    break;
                case "联科快付":
                    ls_classname = "n_onlinepay_lkkf";
                    break;

                case "好码齐":
                case "翼商户":
                    ls_classname = "n_onlinepay_ysh";
                    break;
                case "中国电信":
                case "电信好码齐":
                    ls_classname = "n_onlinepay_hmq";
                    break;
                case "中国电信1":
                    ls_classname = "n_onlinepay_hmq1";
                    break;
                case "中国电信2":
                    ls_classname = "n_onlinepay_hmq2";
                    break;
                case "中国电信3":
                    ls_classname = "n_onlinepay_hmq3";
                    break;
                case "中国电信4":
                    ls_classname = "n_onlinepay_hmq4";
                    break;
                case "四川电信":
                    ls_classname = "n_onlinepay_scdx";
                    break;
                case "自贡银行":
                    ls_classname = "n_onlinepay_zgyh";
                    break;

                case "建行支付":
                    ls_classname = "n_onlinepay_ccb";
                    break;
                case "建行支付1":
                    ls_classname = "n_onlinepay_ccb1";
                    break;
                case "建行支付2":
                    ls_classname = "n_onlinepay_ccb2";
                    break;
                case "建行支付3":
                    ls_classname = "n_onlinepay_ccb3";
                    break;
                case "建行支付4":
                    ls_classname = "n_onlinepay_ccb4";
                    break;
                case "建行支付V2":
                    ls_classname = "n_onlinepay_ccbv2";
                    break;
                case "农行金网":
                case "农行支付":
                    ls_classname = "n_onlinepay_abc";
                    break;
                case "陕西信合":
                    ls_classname = "n_onlinepay_sxxh";
                    break;
                case "江西农信":
                    ls_classname = "n_onlinepay_jxnx";
                    break;
                case "贵州农信":
                    ls_classname = "n_onlinepay_gznx";
                    break;
                case "四川农信":
                case "四川农信SDK":
                    ls_classname = "n_onlinepay_scnx";
                    break;
                case "四川农信SDK1":
                    ls_classname = "n_onlinepay_scnx1";
                    break;
                case "重庆农信":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "成都农商":
                    ls_classname = "n_onlinepay_cdns";
                    break;
                case "成都农商1":
                    ls_classname = "n_onlinepay_cdns1";
                    break;
                case "成都农商2":
                    ls_classname = "n_onlinepay_cdns2";
                    break;
                case "成都农商3":
                    ls_classname = "n_onlinepay_cdns3";
                    break;
                case "成都农商4":
                    ls_classname = "n_onlinepay_cdns4";
                    break;
                case "交通银行":
                case "交行支付":
                    ls_classname = "n_onlinepay_jhzf";
                    break;
                case "交行新一代":
                    ls_classname = "n_onlinepay_jhxyd";
                    break;
                case "金抖付":
                    ls_classname = "n_onlinepay_jdf";
                    break;
                case "赣州银行":
                case "杭州信雅达":
                    ls_classname = "n_onlinepay_xyd";
                    break;
                case "四川易生":
                    ls_classname = "n_onlinepay_scys";
                    break;
                case "陕西邮政":
                    ls_classname = "n_onlinepay_sxyz";
                    break;
                case "汇旺财":
                    ls_classname = "n_onlinepay_hwc";
                    break;
                case "重庆农商":
                    ls_classname = "n_onlinepay_cqns";
                    break;
                case "云南农信":
                    ls_classname = "n_onlinepay_ynnx";
                    break;
                case "银盛支付":
                    ls_classname = "n_onlinepay_yszf";
                    break;
                case "邮储银行":
                    ls_classname = "n_onlinepay_ycyh";
                    break;
                case "邮储银行1":
                    ls_classname = "n_onlinepay_ycyh1";
                    break;
                case "邮储银行2":
                    ls_classname = "n_onlinepay_ycyh2";
                    break;
                case "邮储银行3":
                    ls_classname = "n_onlinepay_ycyh3";
                    break;
                case "邮储银行4":
                    ls_classname = "n_onlinepay_ycyh4";
                    break;
                case "赢商通":
                    ls_classname = "n_onlinepay_yst";
                    break;
                case "扫呗支付":
                    ls_classname = "n_onlinepay_sbpay";
                    break;
                case "扫呗支付1":
                    ls_classname = "n_onlinepay_sbpay1";
                    break;
                case "扫呗支付2":
                    ls_classname = "n_onlinepay_sbpay2";
                    break;
                case "扫呗支付3":
                    ls_classname = "n_onlinepay_sbpay3";
                    break;
                case "扫呗支付4":
                    ls_classname = "n_onlinepay_sbpay4";
                    break;
                case "上海富友":
                case "富友支付":
                    ls_classname = "n_onlinepay_shfy";
                    break;
                case "上海杉昊":
                case "慧徕店":
                    ls_classname = "n_onlinepay_shzf";
                    break;
               case "农行BMP":
                    ls_classname = "n_onlinepay_bmp";
                  break;
               case "北京嘉利":
                    ls_classname = "n_onlinepay_bjjl";
                  break;
                case "掌优支付":
                    ls_classname = "n_onlinepay_zyoo";
                    break;
                case "网联客":
                case "易宝通":
                case "网联客支付":
                case "易宝通支付":
                    ls_classname = "n_onlinepay_wlk";
                    break;

            }
            // Empty when unmatched.
            return ls_classname;
        }
        /// <summary>
        /// A null config is ignored and keeps the earlier sys_config; otherwise the caller's
        /// dictionary object itself is kept, so later changes to it show through sys_config.
        /// </summary>
        public virtual void Init(xdic ji)
        {
            if (ji == null) return;
            string ldic_config = ForestJson.GetItem(ji, "type");

            sys_config = ji;
        }
        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        public virtual void Init(List<xdic> __system_config)
        {
        }
        /// <summary>
        /// The virtual members from here on return null, empty or true in the base class; the class
        /// GetInterFace creates overrides those its provider supports.
        /// </summary>
        public virtual string ExecFunction(object ls_input)
        {
            return string.Empty;
        }
        /// <summary>
        /// Returning true lets GetInterFace accept any class that does not override it.
        /// </summary>
        public virtual bool Authen()
        {
            return true;
        }
        /// <summary>
        /// The connection-taking form returns null here and is not called by GetInterFace.
        /// </summary>
        public virtual object Authen(IForestConnection sqlca, object as_parm)
        {
            return null;
        }
        public virtual object BrowserData(IForestConnection sqlca, object parm)
        {
            return null;
        }
        public virtual object BrowserVipReceiptList(IForestConnection sqlca, object parm)
        {
            return null;
        }
        /// <summary>
        /// Called by DllExecuteAlipay for createandpay and by DllExecuteOnlinePay for every
        /// request; DllExecuteOnlinePay needs an xdic answer holding retcode.
        /// </summary>
        public virtual object OnlinePay(xdic js)
        {
            return null;
        }
        public virtual object IntegralPay(xdic js)
        {
            return null;
        }
        public virtual object OnlineSupply(xdic js)
        {
            return null;
        }
        /// <summary>
        /// Called by DllExecuteAlipay for the query action.
        /// </summary>
        public virtual object GetOnlinePayResult(xdic js)
        {
            return null;
        }
        public virtual object GetIntegralPayPay(xdic js)
        {
            return null;
        }
        public virtual object GetWkqOnlinePayResult(xdic js)
        {
            return null;
        }
        public virtual object GetIntegralPayResult(IForestConnection sqlcn, xdic js)
        {
            return null;
        }
        public virtual object GetOnlineSupplyResult(xdic js)
        {
            return null;
        }
        /// <summary>
        /// Called by DllExecuteAlipay for the cancel action.
        /// </summary>
        public virtual object OnlinePayCancel(xdic js)
        {
            return null;
        }
        public virtual string GetErrorReturnMessage(Exception ex)
        {
            return string.Empty;
        }
        /// <summary>
        /// Only the 杭州首展 type gets a nonce; every other type gets the empty string.
        /// </summary>
        public virtual string GetApbNonce(string ls_str, string as_type = "")
        {
            string ls_nonce = string.Empty;
            if (as_type == string.Empty) as_type = this.InterFaceType;
            switch (as_type)
            {
                case "杭州首展":
                    // GUID text lower-cased with dashes removed and cut to 32 characters;
                    // Substring throws if fewer than 32 remain.
                    ls_nonce = base_function.GenerateGUID().ToLower().Replace("-", "").Substring(0,32);
                    break;
            }
            return ls_nonce;
        }
        /// <summary>
        /// Builds a request signature by MD5 over the parameter string, choosing the recipe by the
        /// runtime class name; as_apb_nonce is the secret or suffix added before hashing. A class
        /// not listed below gets the empty string unless it overrides the method.
        /// </summary>
        public virtual string GenerateSign(string ls_str, string as_apb_nonce, string as_type = "", string as_keepword = "")
        {

            string ls_md5 = string.Empty;
            int x = 0;
            string ls_sign = string.Empty;
            string key_class = string.Empty;

            if (as_type == string.Empty) as_type = InterFaceType;

            // The name of the class GetInterFace created, e.g. n_onlinepay_shq, not the base name.
            key_class = this.GetType().Name;
            switch (key_class)
            {
                // Removes the &sign={sign} placeholder, then appends &appsecret= and the secret:
                // a=1&sign={sign}&b=2 with secret K is hashed as a=1&b=2&appsecret=K and
                // upper-cased.
                case "n_onlinepay_lxhf":
                case "n_onlinepay_lxhzf":
                case "n_onlinepay_lxhwf":
                    ls_str = ls_str.Replace("&sign={sign}", "");
                    ls_str = ls_str + "&appsecret=" + as_apb_nonce;
                    ls_sign = xapi.md5(ls_str).ToUpper();
                    break;
                // The secret is appended with no separator and the digest upper-cased.
                case "n_onlinepay_shq":
                case "n_onlinepay_shqzfb":
                case "n_onlinepay_shqwx":
                    ls_sign = xapi.md5(ls_str + as_apb_nonce).ToUpper();
                    break;

                case "n_onlinepay_szzfb":
                case "n_onlinepay_szwzf":
                    // Everything before apb_nonce= is kept, stripped of every & and lower-cased,
                    // then the nonce and keep word are appended. For a=1&B=2&apb_nonce=x the kept
                    // part a=1&B=2& becomes a=1b=2. The string must contain apb_nonce=, or IndexOf
                    // gives -1 and Substring throws.
                    x = ls_str.IndexOf("apb_nonce=");
                    ls_md5 = ls_str.Substring(0,x).Replace("&","").ToLower();
                    ls_md5 = ls_md5 + as_apb_nonce + (as_keepword == string.Empty ? "&KEEPWORD_PLACEHOLDER" : as_keepword);
                    ls_sign = xapi.md5(ls_md5);

                    break;
                // These hash the string as given, upper-cased, with no secret added.
                case "n_onlinepay_tlzf":
                case "n_onlinepay_tlzfb":
                case "n_onlinepay_tlwf":
                    ls_sign = xapi.md5(ls_str).ToUpper();
                    break;
                // The secret is appended directly and the digest returned without upper-casing.
                case "n_onlinepay_yyb":
                case "n_onlinepay_yybjh":
                    ls_sign = xapi.md5(ls_str + as_apb_nonce);
                    break;
                case "n_onlinepay_yzf":
                    ls_sign = xapi.md5(ls_str).ToUpper();
                    break;
                // Like the first recipe but without removing a sign placeholder, so ls_str must
                // already lack any sign field.
                case "n_onlinepay_hmq":
                case "n_onlinepay_dx":
                case "n_onlinepay_ysh":
                    ls_str = ls_str + "&appsecret=" + as_apb_nonce;
                    ls_sign = xapi.md5(ls_str).ToUpper();
                    break;
                // Unlisted classes get the empty string.
                default:
                    break;
            }
            return ls_sign;
        }
        /// <summary>
        /// The xdic overloads return null in the base class.
        /// </summary>
        public virtual string GenerateSign(xdic rq, string as_apb_nonce)
        {
            return null;
        }
        public virtual string GenerateSign(xdic rq, string as_apb_nonce, string as_password)
        {
            return null;
        }
        /// <summary>
        /// Serves a line-based request: the first line names the action and the remaining key=value
        /// lines become an xdic passed to OnlinePay, GetOnlinePayResult or OnlinePayCancel. The
        /// answer is saved as JSON per order, then rewritten as a status word on the first line
        /// followed by key=value lines, each ended by \r\n. obj1 must be a string.
        /// </summary>
        public virtual string DllExecuteAlipay(object obj1)
        {
            string as_value = string.Empty;
            string[] ls_line = null;
            int x = 0;
            string ls_out_order = string.Empty;
            string ls_json = string.Empty;
            string token = string.Empty;
            string retcode = string.Empty;
            string sub_code = string.Empty;
            string user_id = string.Empty;
            string user_email = string.Empty;
            string user_pay_amount = string.Empty;
            string ls_result = string.Empty;
            object dic = null;
            string ls_value = string.Empty;
            string ls_file = string.Empty;
            as_value = obj1 as string;
            // Lines are split on \n only; the \r of \r\n endings is removed from the action and
            // from each value.
            ls_line = as_value.Split('\n');
            // Result folder under the program folder, created on first use.
            ls_file = NoName.ApplicationPath + "\\ResultFile\\Alipay\\";
            if (!Directory.Exists(ls_file)) Directory.CreateDirectory(ls_file);

            // The action is lower-cased, so CreateAndPay and createandpay are the same action.
            string ls_type = ls_line[0].Replace("\r", "").ToLower();
            xdic dic_pay = new xdic();
            // Only lines with = after at least one character become entries; the split is at the
            // first =, so a=b=c gives key a and value b=c, and the action line is skipped unless
            // it holds an =.
            foreach (string item in ls_line)
            {
                x = item.IndexOf("=");
                if (x < 1) continue;
                ForestJson.SetItem(dic_pay, item.Substring(0, x), item.Substring(x + 1).Replace("\r", ""));
            }
            // The order number and amount are copied under more keys: billid, order_sn and orderid
            // from out_trade_no, sum_pay and Total from total_fee, and PayType from the action.
            ls_out_order = ForestJson.GetItem(dic_pay, "out_trade_no");
            ForestJson.SetItem(dic_pay,"sum_pay",ForestJson.GetItem(dic_pay, "total_fee"));
            ForestJson.SetItem(dic_pay,"billid",ls_out_order);
            ForestJson.SetItem(dic_pay,"order_sn",ls_out_order);
            ForestJson.SetItem(dic_pay,"orderid",ls_out_order);
            ForestJson.SetItem(dic_pay,"PayType",ls_type);
            ForestJson.SetItem(dic_pay,"Total",ForestJson.GetItem(dic_pay , "total_fee"));
            //extend_params
            ls_value = ForestJson.GetItem(dic_pay, "extend_params");
            // Only text shaped as a JSON object is parsed; its STORE_ID and MACHINE_ID become
            // organ and posid.
            if (ls_value.StartsWith("{") && ls_value.EndsWith("}"))
            {
                var js = xjson.to_object(ls_value) as xdic;
                ForestJson.SetItem(dic_pay, "organ",  ForestJson.GetItem( js , "STORE_ID" ));
                ForestJson.SetItem(dic_pay, "posid", ForestJson.GetItem(js, "MACHINE_ID"));
            }
            // An unlisted action calls no hook.
            switch (ls_type)
            {
                case "createandpay":
                    dic = this.OnlinePay(dic_pay);
                    break;
                case "query":
                    dic = this.GetOnlinePayResult(dic_pay);
                    break;
                case "cancel":
                    dic = this.OnlinePayCancel(dic_pay);
                    break;
            }
            // Serializes whatever the hook returned; the saved file and the reply below both come
            // from this text.
            ls_json = xjson.to_string(dic);

            // Written only when the resolved path stays under the result folder: out_trade_no A1
            // writes A1.txt there, while ..\..\x resolves outside and is not written, though the
            // reply is still built.
            string ls_result_file = ls_file + "\\" + ls_out_order + ".txt";
            if (IsPathInsideFolder(ls_file, ls_result_file))
                base_function.ue_writeFile(ls_result_file, ls_json);
            var ans = xjson.to_object(ls_json ) as xdic;
            // retcode comes from code and sub_code holds sub_msg, which becomes retmsg when
            // present; otherwise retmsg repeats the code.
            retcode = ans.GetString("code");
            sub_code = ans.GetString("sub_msg");
            user_id = ans.GetString("buyer_user_id");
            user_pay_amount = ans.GetString("buyer_pay_amount");
            // Code SUCCESS or 10000 means the call completed and trade_status decides the result;
            // 10003 or WAIT_BUYER_PAY means waiting; every other code, 40004 included, is a
            // failure.
            switch (retcode)
            {
                case "SUCCESS":
                case "10000":

                    token = ForestJson.GetItem(ans, "trade_status");
                    // A closed trade is reported in the failure shape: ORDER_FAIL for
                    // createandpay, FAIL for the other actions, then retmsg and trade_status=FAIL.
                    if (token.ToUpper() == "TRADE_CLOSED")
                    {
                        if (ls_type == "createandpay")
                        {
                            ls_result = "ORDER_FAIL";
                        }
                        else
                        {
                            ls_result = "FAIL";
                        }
                        ls_result = ls_result + "\r\n";
                        ls_result += string.Format("retmsg={0}\r\n", sub_code == string.Empty ? retcode : sub_code);
                        ls_result += string.Format("trade_status=FAIL\r\n");
                    }
                    else if (token.ToUpper() == "WAIT_BUYER_PAY")
                    {
                        // Waiting carries the TRADE_SUCCESS header with
                        // trade_status=WAIT_BUYER_PAY, so callers must read trade_status, not only
                        // the first line.
                        ls_result = "TRADE_SUCCESS\r\n";
                        ls_result += "trade_status=WAIT_BUYER_PAY\r\n";
                    }
                    else
                    {
                        // buyer_user_id U7, buyer_pay_amount 12.50 and out_trade_no A1 give
                        // SUCCESS, buyer_logon_id=U7, extend_info_list=0000, the local time as
                        // send_pay_date, total_fee=12.50, trade_no=A1 and
                        // trade_status=TRADE_SUCCESS, one per line; trade_no is the caller's own
                        // order number.
                        ls_result = "SUCCESS\r\n";
                        ls_result += string.Format("buyer_logon_id={0}\r\n", user_id);
                        ls_result += string.Format("extend_info_list={0}\r\n", "0000");
                        ls_result += string.Format("send_pay_date={0}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        ls_result += string.Format("total_fee={0}\r\n", user_pay_amount);
                        ls_result += string.Format("trade_no={0}\r\n", ls_out_order);
                        ls_result += string.Format("trade_status=TRADE_SUCCESS\r\n");
                    }
                    break;
                case "10003":
                case "WAIT_BUYER_PAY":
                    // Same waiting shape as when a completed call reports WAIT_BUYER_PAY.
                    ls_result = "TRADE_SUCCESS\r\n";
                    ls_result += string.Format("trade_status=WAIT_BUYER_PAY\r\n");
                    break;
                case "40004":
                default:
                    // Same failure shape as for a closed trade.
                    if (ls_type == "createandpay")
                    {
                        ls_result = "ORDER_FAIL";
                    }
                    else
                    {
                        ls_result = "FAIL";
                    }
                    ls_result = ls_result + "\r\n";
                    ls_result += string.Format("retmsg={0}\r\n", sub_code == string.Empty ? retcode : sub_code);
                    ls_result += string.Format("trade_status=FAIL\r\n");
                    break;
            }
            return ls_result;
        }
        /// <summary>
        /// Serves an order-payment request given as an xdic or as loose key:value text: calls
        /// OnlinePay once, returns its retcode on the first line followed by the answer's remaining
        /// plain fields as comma-separated key:value pairs, and adds a filled print template when
        /// the payment returned OK.
        /// </summary>
        public virtual string DllExecuteOnlinePay(object obj1)
        {
            string ls_json = string.Empty;
            string ls_sale = string.Empty;
            string ls_order = string.Empty;
            string ls_file = string.Empty;
            string ret = string.Empty;
            string ls_payment = string.Empty;
            string token = string.Empty;
            string ls_posid = string.Empty;
            string ls_receipt = string.Empty;
            string ls_scanNno = string.Empty;
            string ls_value = string.Empty;
            // Field names left out of the output. A name is dropped when ,name, occurs here
            // ignoring case, so every name must sit between commas; more names are appended below.
            string as_pars = "merchantId,send_pay_date,extend_info_list,buyer_logon_id,merchantId,orderNo,orderReqNo,orderDate,transStatus,transAmt,ourTransNo,encodeType,sign,payerAccount,payeeAccount,payChannel,productDesc,refundFlag,customerId,coupon,scValue,mchntTmNum,deviceTmNum,attach,respCode,respDesc,fund_bill_list,pay_time,open_sign,open_appid,";
            xdic dic_pay = null;
            int x = 0;
            string ls_temp = string.Empty;

            xdic dic = null;

            if (obj1 is string)
            {

                // Commas become line breaks and all spaces are removed, so no value keeps a comma
                // or space. Each line with a colon is split at its first colon and rewritten as a
                // JSON string pair: order_sn:A1, posid: 03 becomes {"order_sn":"A1","posid":"03"}.
                ls_value = (obj1 as string).Replace(",", "\n").Replace(" ", "");

                string[] pars = ls_value.Split('\n');

                ls_value = string.Empty;
                foreach (string exp in pars)
                {
                    if (exp.IndexOf(":") < 0) continue;
                    if (exp.StartsWith(","))
                    {
                        ls_value += exp;
                        continue;
                    }

                    // A line already starting with a quote is copied as it stands.
                    if (exp.StartsWith("\""))
                    {
                        ls_value += exp;
                        continue;
                    }

                    ls_temp = exp.Replace("\r\n", "").Replace("\r","").Replace("\n","").Replace(",", "");

                    x = exp.IndexOf(":");
                    // A colon in first position leaves no key, so the line is dropped.
                    if (x <= 0) continue;
                    ls_temp = "\"" + exp.Substring(0, x) + "\":\"" + exp.Substring(x + 1) + "\",\n";
                    ls_value += ls_temp;
                }
                dic_pay = new xdic();
                // The two characters removed are the comma and line break after the final pair;
                // with no usable line ls_value is empty and Substring throws.
                ls_json = "{" + ls_value.Substring(0, ls_value.Length - 2) + "}";
                ls_json = ls_json.Replace("\r\n", "").Replace("\n","");
                dic_pay = xjson.to_object(ls_json) as xdic;
                // Text input starts as 微信; a ScanPayNo below can replace it.
                ForestJson.SetItem(dic_pay, "payment", "微信");
            }
            else if (obj1 is xdic)
            {
                dic_pay = obj1 as xdic;
            }

            // The order number also names the print file below.
            string ls_out_order = ForestJson.GetItem(dic_pay, "order_sn");
            ls_order = ls_out_order + ".txt";
            ls_posid = ForestJson.GetItem(dic_pay, "posid");
            ls_receipt = ForestJson.GetItem(dic_pay, "receipt");
            ls_scanNno = ForestJson.GetItem(dic_pay, "ScanPayNo");
            // The first two characters of ScanPayNo pick the payment name and any other prefix is
            // treated as 微信; a ScanPayNo shorter than two characters makes Substring throw.
            if (ls_scanNno != string.Empty)
            {
                    switch (ls_scanNno.Substring(0, 2))
                    {
                        case "28": //支付宝
                            ls_payment = "支付宝";
                            break;
                        case "13": //微支付
                            ls_payment = "微信";
                            break;
                        case "51": //翼支付
                            ls_payment = "翼支付";
                            break;
                        case "01": //数币
                            ls_payment = "数币";
                            break;
                        default:
                            ls_payment = "微信";
                            break;
                    }
                ForestJson.SetItem(dic_pay, "payment", ls_payment);
            }
            // OnlinePay must return an xdic holding retcode, so only derived classes that do so
            // can be used here.
            dic = this.OnlinePay(dic_pay) as xdic;
            ret = dic["retcode"] as string;
            // The answer's PayMent is kept under that key and any payment entry removed, so the
            // output carries the payment name once.
            ls_payment = ForestJson.GetItem(dic, "PayMent");
            dic.Remove("payment");
            dic["PayMent"] = ls_payment;

            // Output begins with retcode and a line break, then pairs joined by commas; isFirst
            // keeps a comma off the first pair.
            var builder = new System.Text.StringBuilder();
            builder.Append(dic.GetString("retcode"));
            builder.Append('\n');
            bool isFirst = true;

            // Each appended segment starts with a comma, so a name at the end of one segment is
            // still closed by the next: net_money followed by ,payment_list gives ,net_money, and
            // net_money is dropped.
            as_pars += ",trans_type,code,order_status,trade_status,merchant_name,trans_time,merchant_num,trans_amount,discount_fee,discount_var,pay_direct,result_msg,totalAmount,input_fee,dynamic_type,check_code,total_fee,trans_card_num,trade_no,result_code,external_num,trace_num,terminal_num,trans_type,";

            as_pars += ",errInfo,transactionTime,transactionDate,settlementDate,transactionDateWithYear,settlementDateWithYear,retrievalRefNum,transactionAmount,amount,orderId,thirdPartyDiscountInstrution,thirdPartyDiscountInstruction,thirdPartyName,userId,thirdPartyBuyerId,thirdPartyOrderId,thirdPartyPayInformation,cardAttr,";

            as_pars += ",bussinessType,completeTime,customerName,openId,orderAmount,orderNum,payWayEnum,refundTime,requestNum,source,order_status,tradeFee,type,";

            as_pars += ",activity_url,discountable_amount,"; //交行

            as_pars += ",body,user_id,platform_order_no,trade_no,merchant_order_sn,user_logon_id,coupon_fee,no_cash_coupon_fee,cash_coupon_fee,device_no,discount_money,buyer_pay_amount,net_money";
            as_pars += ",payment_list,finish_time,user_id,channel_order_sn,alipay_extend_params,cashier_id,attach,device_no,promotion_detail,sub_code,channel_tag,remark,finish_date_time,alipay_extend_params,sub_code,is_can_part_refund,channel_tag,remark,rate_fee,promotion_detail,finish_time,store_id,";

            // 微支付 is renamed 微信 in the output only; the print template uses the value read before
            // this.
            if (dic.GetString("PayMent") == "微支付") dic["PayMent"] = "微信";

            // Pairs follow the answer's own enumeration order.
            foreach (var v in dic)
            {
                // These keys are always left out, whether or not as_pars lists them.
                if (v.Key == "discount" || v.Key == "msg" || v.Key == "errorcode" || v.Key == "transaction_id" || v.Key == "store_name" || v.Key == "pay_time" || v.Key == "order_sn")
                    continue;
                if (v.Key == "detail")
                {
                    //not append detail
                    continue;
                }

                // Nested objects and arrays are never written.
                if (v.Value is xdic || v.Value is object[])
                    continue;
                
                // retcode is not in as_pars, so it appears again among the pairs.
                if (as_pars.ToLower().IndexOf("," + v.Key.ToLower() + ",") >= 0) continue;

                if (isFirst) isFirst = false;
                else builder.Append(',');

                builder.Append('\"');
                builder.Append(xjson.encode_string(v.Key));
                builder.Append("\":\"");
                
                // Commas are removed from values so they cannot split pairs; a null value throws
                // on ToString and is written as an empty value.
                try
                {
                    builder.Append(xjson.encode_string(v.Value.ToString().Replace(",", "")));
                }
                catch
                {
                    builder.Append(string.Empty);
                }
                builder.Append('\"');
            }
            // All double quotes are then removed, so the text reads as key:value pairs: retcode OK
            // and SaleMoney 1,000 give OK, a line break, then retcode:OK,SaleMoney:1000.
            ls_json = builder.ToString().Replace("\"", "");
            xlog.write(ls_json);

            // The template is used only when the file exists and retcode is exactly OK.
            string ls_print_path = NoName.ApplicationPath + "\\PrintFile\\PrintFile.txt";
            if( File.Exists( ls_print_path ) && ret=="OK") 
            {
                string ls_print_file = base_function.readFile(ls_print_path);
                // Each brace placeholder is replaced case-insensitively as a regular expression,
                // with cashier, receipt and order data from the request and the amount from the
                // answer's SaleMoney.
                ls_print_file = Regex.Replace(ls_print_file, "{收银机号}", ForestJson.GetItem(dic_pay, "posid"), RegexOptions.IgnoreCase);
                ls_print_file = Regex.Replace(ls_print_file, "{收银员号}", ForestJson.GetItem(dic_pay, "receid"), RegexOptions.IgnoreCase);
                ls_print_file = Regex.Replace(ls_print_file, "{收银流水}", ForestJson.GetItem(dic_pay, "receipt"), RegexOptions.IgnoreCase);
                ls_print_file = Regex.Replace(ls_print_file, "{订单号}", ls_out_order, RegexOptions.IgnoreCase);
                ls_print_file = Regex.Replace(ls_print_file, "{付款方式}", ls_payment, RegexOptions.IgnoreCase);
                ls_print_file = Regex.Replace(ls_print_file, "{刷卡金额}", ForestJson.GetItem(dic, "SaleMoney"), RegexOptions.IgnoreCase);
                ls_print_file = Regex.Replace(ls_print_file, "{刷卡时间}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), RegexOptions.IgnoreCase);
                // Appends ,PrintFile: then the file name twice on separate lines and the filled
                // template: order A1 gives ,PrintFile:A1.txt, A1.txt on the next line, then the
                // text.
                ls_json += ",PrintFile:" + ls_order + "\n" + ls_order + "\n" + ls_print_file;
            }
            
            return ls_json;
        }//DllExecute
        /// <summary>
        /// Same handling as DllExecuteOnlinePay.
        /// </summary>
        public virtual string DllExecuteWeiPay(object obj1)
        {
            return DllExecuteOnlinePay(obj1);            
        }
        /// <summary>
        /// The members from here to VipCardPay return null in the base class; their behaviour comes
        /// only from overrides in the class GetInterFace created.
        /// </summary>
        public virtual object GetCardMoney(object obj)
        {
            return null;
        }
        public virtual object GetSupplyRule(object obj)
        {
            return null;
        }
        public virtual object ResultToTable(object obj)
        {
            return null;
        }
        public virtual object RegisterWeixinVip(object obj, bool ab_multiple = true)
        {
            return null;
        }
        public virtual object BindWeixinVip(object obj)
        {
            return null;
        }
        public virtual object ActiveWeixinVip(object obj)
        {
            return null;
        }
        public virtual object GetCardListByMobile(object obj)
        {
            return null;
        }
        public virtual object GetCardListByAny(object obj)
        {
            return null;
        }
        public virtual object PointDetail(SQLDbConnection sqlconn, object obj)
        {
            return null;
        }
        public virtual object ReplaceCard(object obj)
        {
            return null;
        }
        public virtual object VipInfoTraffic(object sqlca, object sqlra, string as_start = "")
        {
            return null;
        }
        public virtual object UpdateOrAddCustomerInfo(object sqlca, object as_parm)
        {
            return null;
        }
        public virtual object UpdateCustomerInfo(object sqlca, object as_parm)
        {
            return null;
        }
        public virtual object VipcardRefundment(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object WkqProcess(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object PaymentProcess(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object GetExchangeRules(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object GetExchangeRuleInfo(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object ExchangeCoupon(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object GetCouponList(object __sqlca, object as_parm, string as_type = "")
        {
            return null;
        }
        public virtual object GetWkqTypeInfo(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object GetCouponInfo(object __sqlca, object as_parm)
        {
            return null;
        }
        public virtual object Logon(object sqlca, object as_parm)
        {
            return null;
        }
        public virtual object WkqOnlinePay(xdic js)
        {
            return null;
        }
        public virtual object CreateWkqType(xdic rs)
        {
            return null;
        }              
        public virtual object GetWkqTypeList(xdic rs)
        {
            return null;
        }        
        public virtual object WeixinVipKT(xdic rs)
        {
            return null;
        }
        public virtual object CreateWeixinVip(xdic rs)
        {
            return null;
        }
        public virtual object ExecuteFQ(xdic rs)
        {
            return null;
        }
        public virtual object AccountCardCalculate(object rs)
        {
            return null;
        }
        public virtual object VipCardChangePwd(object obj1)
        {
            return null;
        }
        public virtual object ModifyVipCardIntegral(object obj1)
        {
            return null;
        }
        public virtual object VipCardPay(object obj1)
        {
            return null;
        }        
        /// <summary>
        /// pemstr must be the Base64 body alone; header lines or other non-Base64 text make
        /// FromBase64String throw before any decoding.
        /// </summary>
        protected virtual RSACryptoServiceProvider DecodePemPublicKey(String pemstr)
        {
            byte[] pkcs8publickkey = Convert.FromBase64String(pemstr);
            if (pkcs8publickkey != null)
            {
                return DecodeRSAPublicKey(pkcs8publickkey);
            }
            else
                return null;
        }

        /// <summary>
        /// Reads a DER public key by hand: outer sequence, the fixed 15-byte SeqOID run, a bit
        /// string, the inner sequence, then the modulus and exponent integers. Each sequence and
        /// bit-string header must use one of the two long length forms checked; any other returns
        /// null, and a read past the end is caught and also gives null. The reader is closed on
        /// every path.
        /// </summary>
        protected virtual RSACryptoServiceProvider DecodeRSAPublicKey(byte[] publickey)
        {
            // The key must carry exactly these 15 bytes after the outer header; CompareBytearrays
            // rejects any difference.
            byte[] SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
            byte[] seq = new byte[15];
            var x509key = new MemoryStream(publickey);
            var binr = new BinaryReader(x509key);  //wrap   Memory   Stream   with   BinaryReader 
                                                    //   for   easy   reading 
            byte bt = 0;
            ushort twobytes = 0;
            try
            {
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data   read   as   little   endian   order   (actual   data   order   for   Sequence   is   30   81) 
                    binr.ReadByte();        //advance   1   byte 
                else if (twobytes == 0x8230)
                    binr.ReadInt16();       //advance   2   bytes 
                else
                    return null;

                seq = binr.ReadBytes(15);       //read   the   Sequence   OID 
                if (!CompareBytearrays(seq, SeqOID))    //make   sure   Sequence   for   OID   is   correct 
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8103) //data   read   as   little   endian   order   (actual   data   order   for   Bit   String   is   03   81) 
                    binr.ReadByte();        //advance   1   byte 
                else if (twobytes == 0x8203)
                    binr.ReadInt16();       //advance   2   bytes 
                else
                    return null;

                bt = binr.ReadByte();
                if (bt != 0x00)     //expect   null   byte   next 
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data   read   as   little   endian   order   (actual   data   order   for   Sequence   is   30   81) 
                    binr.ReadByte();        //advance   1   byte 
                else if (twobytes == 0x8230)
                    binr.ReadInt16();       //advance   2   bytes 
                else
                    return null;

                // The modulus header must use a long length form of one or two bytes; a short
                // length returns null.
                twobytes = binr.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;

                if (twobytes == 0x8102) //data   read   as   little   endian   order   (actual   data   order   for   Integer   is   02   81) 
                    lowbyte = binr.ReadByte();  //read   next   bytes   which   is   bytes   in   modulus 
                else if (twobytes == 0x8202)
                {
                    highbyte = binr.ReadByte(); //advance   2   bytes 
                    lowbyte = binr.ReadByte();
                }
                else
                    return null;
                // Builds the modulus length from its big-endian bytes: the stream 02 82 01 01
                // gives highbyte 1, lowbyte 1 and modsize 257; a leading zero byte is then
                // skipped, leaving a 256-byte modulus.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   //reverse   byte   order   since   asn.1   key   uses   big   endian   order 
                int modsize = BitConverter.ToInt32(modint, 0);
                byte firstbyte = binr.ReadByte();
                // Peeks at the first modulus byte by reading it and stepping back one position.
                binr.BaseStream.Seek(-1, SeekOrigin.Current);

                if (firstbyte == 0x00)
                {   //if   first   byte   (highest   order)   of   modulus   is   zero,   don't   include   it 
                    binr.ReadByte();    //skip   this   null   byte 
                    modsize -= 1;   //reduce   modulus   buffer   size   by   1 
                }

                byte[] modulus = binr.ReadBytes(modsize);   //read   the   modulus   bytes 

                if (binr.ReadByte() != 0x02)            //expect   an   Integer   for   the   exponent   data 
                    return null;
                int expbytes = binr.ReadByte();        // should   only   need   one   byte   for   actual   exponent   data   (for   all   useful   values) 
                // The length byte is used as the count directly: 02 03 01 00 01 gives a three-byte
                // exponent.
                byte[] exponent = binr.ReadBytes(expbytes);

                // Only modulus and exponent are imported, so the result holds no private part.
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSAParameters RSAKeyInfo;
                RSAKeyInfo = new RSAParameters();
                RSAKeyInfo.Modulus = modulus;
                RSAKeyInfo.Exponent = exponent;
                RSA.ImportParameters(RSAKeyInfo);

                return RSA;
            }
            catch (Exception)
            {
                return null;
            }

            finally { binr.Close(); }
        }

        /// <summary>
        /// Element by element; arrays of different length are unequal at once.
        /// </summary>
        protected virtual Boolean CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }

        /// <summary>
        /// Decodes a Base64 PKCS#8 private key and keeps it in the static cache, so repeated use of
        /// the same key text skips decoding. The cache holds one key for all instances: alternating
        /// two keys decodes on every switch, and callers share the returned provider object. A
        /// failed decode stores null, so the next call decodes again.
        /// </summary>
        protected virtual RSACryptoServiceProvider DecodePemPrivateKey(String pemstr)
        {
            // The lock covers the whole if/else, so the check, the decode and both field updates
            // happen as one step for all threads.
            lock (_rsaLock)
            if (_rsaCryptoServiceProvider == null || _rsaPemKey != pemstr)
            {
                byte[] pkcs8privatekey = Convert.FromBase64String(pemstr);
                _rsaCryptoServiceProvider = DecodePrivateKeyInfo(pkcs8privatekey);
                _rsaPemKey = pemstr;
                return _rsaCryptoServiceProvider;
            }
            else
                return _rsaCryptoServiceProvider;
        }


        /// <summary>
        /// Unwraps a PKCS#8 structure: outer sequence, version integer, the SeqOID run, then an
        /// octet string whose remaining bytes go to DecodeRsaPrivateKey. A wrong header returns
        /// null; unlike the other decoders there is no catch, so a read past the end throws to the
        /// caller.
        /// </summary>
        protected virtual RSACryptoServiceProvider DecodePrivateKeyInfo(byte[] pkcs8)
        {
            byte[] SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
            byte[] seq = new byte[15];

            var mem = new MemoryStream(pkcs8);
            int lenstream = (int)mem.Length;
            var binr = new BinaryReader(mem);    //wrap   Memory   Stream   with   BinaryReader   for   easy   reading 
            try
            {
                ushort twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data   read   as   little   endian   order   (actual   data   order   for   Sequence   is   30   81) 
                    binr.ReadByte();        //advance   1   byte 
                else if (twobytes == 0x8230)
                    binr.ReadInt16();       //advance   2   bytes 
                else
                    return null;

                byte bt = binr.ReadByte();
                if (bt != 0x02)
                    return null;

                // The version's length byte 01 and value byte 00, read little-endian as one pair,
                // give 0x0001, the only value accepted.
                twobytes = binr.ReadUInt16();

                if (twobytes != 0x0001)
                    return null;

                seq = binr.ReadBytes(15);       //read   the   Sequence   OID 
                if (!CompareBytearrays(seq, SeqOID))    //make   sure   Sequence   for   OID   is   correct 
                    return null;

                bt = binr.ReadByte();
                if (bt != 0x04) //expect   an   octet   string 
                    return null;

                // A byte below 0x81 is a short length and nothing more is read; in every case the
                // rest of the stream is taken as the inner key, whatever the stated length.
                bt = binr.ReadByte();       //read   next   byte,   or   next   2   bytes   is   0x81   or   0x82;   otherwise   bt   is   the   byte   count 
                if (bt == 0x81)
                    binr.ReadByte();
                else
                    if (bt == 0x82)
                    binr.ReadUInt16();
                //------  at   this   stage,   the   remaining   sequence   should   be   the   RSA   private   key 

                byte[] rsaprivkey = binr.ReadBytes((int)(lenstream - mem.Position));
                return DecodeRsaPrivateKey(rsaprivkey);
            }

            finally { binr.Close(); }

        }

        /// <summary>
        /// Same comparison for collections; calls with two byte arrays bind to the byte[] overload.
        /// </summary>
        protected virtual Boolean CompareBytearrays(ICollection<byte> a, IList<byte> b)
        {
            if (a.Count != b.Count)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }

        /// <summary>
        /// Reads an RSA private key sequence: header, version, then eight integers in fixed order
        /// (modulus, public exponent, private exponent, the two primes, the two prime exponents and
        /// the coefficient), each sized by GetIntegerSize. Any error returns null.
        /// </summary>
        protected virtual RSACryptoServiceProvider DecodeRsaPrivateKey(byte[] privkey)
        {
            var mem = new MemoryStream(privkey);
            var binr = new BinaryReader(mem);    //wrap   Memory   Stream   with   BinaryReader   for   easy   reading 
            try
            {
                ushort twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data   read   as   little   endian   order   (actual   data   order   for   Sequence   is   30   81) 
                    binr.ReadByte();        //advance   1   byte 
                else if (twobytes == 0x8230)
                    binr.ReadInt16();       //advance   2   bytes 
                else
                    return null;

                // Bytes 02 01 read little-endian give 0x0102: an integer tag with length 1, whose
                // single value byte, checked next, must be 0.
                twobytes = binr.ReadUInt16();
                if (twobytes != 0x0102) //version   number 
                    return null;
                byte bt = binr.ReadByte();
                if (bt != 0x00)
                    return null;

                // GetIntegerSize leaves the stream at the first value byte after any leading
                // zeros, so each ReadBytes takes exactly the value; a non-integer tag gives size 0
                // and an empty array.
                int m = GetIntegerSize(binr);
                byte[] MODULUS = binr.ReadBytes(m);

                m = GetIntegerSize(binr);
                byte[] E = binr.ReadBytes(m);

                m = GetIntegerSize(binr);
                byte[] D = binr.ReadBytes(m);

                m = GetIntegerSize(binr);
                byte[] P = binr.ReadBytes(m);

                m = GetIntegerSize(binr);
                byte[] Q = binr.ReadBytes(m);

                m = GetIntegerSize(binr);
                byte[] DP = binr.ReadBytes(m);

                m = GetIntegerSize(binr);
                byte[] DQ = binr.ReadBytes(m);

                m = GetIntegerSize(binr);
                byte[] IQ = binr.ReadBytes(m);

                // The eight values are imported together as one private key.
                var rsa = new RSACryptoServiceProvider();
                var rsaparams = new RSAParameters();
                rsaparams.Modulus = MODULUS;
                rsaparams.Exponent = E;
                rsaparams.D = D;
                rsaparams.P = P;
                rsaparams.Q = Q;
                rsaparams.DP = DP;
                rsaparams.DQ = DQ;
                rsaparams.InverseQ = IQ;
                rsa.ImportParameters(rsaparams);
                return rsa;
            }
            catch (Exception)
            {
                return null;
            }
            finally { binr.Close(); }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and encrypts it through the byte overload.
        /// </summary>
        public virtual string RSAEncrypt(string content, string pemKey, bool isPrivateKey)
        {
            byte[] data = Encoding.UTF8.GetBytes(content);
            return RSAEncrypt(data, pemKey, isPrivateKey);
        }

        /// <summary>
        /// Encrypts in blocks of at most 117 bytes with PKCS#1 v1.5 padding (OAEP off) and
        /// concatenates each block's Base64 text with no separator.
        /// </summary>
        public virtual string RSAEncrypt(byte[] content, string pemKey, bool isPrivateKey)
        {
            var rsaCsp = new RSACryptoServiceProvider();
            int MaxBlockSize = 117;
            int i = 0;
            string enData = string.Empty;
            List<byte[]> enBytes = new List<byte[]>();

            // Key text starting with <RSA is read as .NET XML key format; anything else is a
            // Base64 body, decoded as a PKCS#8 private key through the shared cache or as a public
            // key. A key that fails to decode leaves rsaCsp null and the first Encrypt throws.
            if (!pemKey.StartsWith( "<RSA" ) )
            {
                if (isPrivateKey)
                {
                    rsaCsp = DecodePemPrivateKey(pemKey);
                }
                else
                {
                    rsaCsp = DecodePemPublicKey(pemKey);
                }
            }
            else
            {
                rsaCsp.FromXmlString(pemKey);
            }

            // For 250 bytes of content the blocks are 117, 117 and 16 bytes; MaxBlockSize only
            // shrinks on the last block, so earlier blocks are full. Empty content returns the
            // empty string.
            while (i < content.Length)
            {
                MaxBlockSize = Math.Min(MaxBlockSize, content.Length - i);
                byte[] tmpdata = new byte[MaxBlockSize];
                Array.Copy(content, i, tmpdata, 0, MaxBlockSize);
                byte[] encryp = rsaCsp.Encrypt(tmpdata, false);
                enData += Convert.ToBase64String(encryp);
                i += MaxBlockSize;
            }

            return enData;
        }

        /// <summary>
        /// Decrypts a single block with a private key given as XML or Base64 PKCS#8 text; content
        /// must be the Base64 of one encrypted block, so multi-block output of RSAEncrypt cannot be
        /// passed in whole. The plain bytes are read as UTF-8.
        /// </summary>
        public string RSADecrypt(string privatekey, string content)
        {
            var decoder = new RSACryptoServiceProvider();
            if (!privatekey.StartsWith("<RSA"))
            {
                decoder = DecodePemPrivateKey(privatekey);
            }
            else
            {
                decoder.FromXmlString(privatekey);
            }

            byte[] data = decoder.Decrypt(Convert.FromBase64String(content), false);

            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// as_apb_nonce carries the private key text, decoded through the shared cache.
        /// </summary>
        public virtual string RSASign(string ls_str, string as_apb_nonce, string as_type = "", string as_keepword = "")
        {
            string ls_rtn = string.Empty;

            var rsaCsp = DecodePemPrivateKey(as_apb_nonce);
            ls_rtn = RSASign(rsaCsp, ls_str, as_type, as_keepword);
            return ls_rtn;
        }

        public virtual string RSASign(RSACryptoServiceProvider rsa, string ls_str, string as_type = "", string as_keepword = "")
        {
            var ls_rtn = string.Empty;
            //SHA256WithRSA
            var content = Encoding.GetEncoding("UTF-8").GetBytes(ls_str);
            // Only as_type RSA produces a signature, SHA-256 with Base64 output; any other type
            // returns the empty string.
            switch(as_type)
            {
                case "RSA":
                    var data = rsa.SignData(content, "SHA256");
                    ls_rtn = Convert.ToBase64String(data);
                    break;
            }

            return ls_rtn;
        }

        public virtual string AesEncrypt(string str, string key)
        {
            // The key text becomes its UTF-8 bytes.
            return AesEncrypt(str, Encoding.UTF8.GetBytes(key));
        }
        public virtual string AesEncrypt(string str, byte[] key)
        {
            // Null or empty input returns null. The key bytes must be 16, 24 or 32 long, as a
            // 16-character ASCII key is, or setting Key throws; the cipher text is returned as
            // Base64.
            if (string.IsNullOrEmpty(str)) return null;
            var toEncryptArray = Encoding.UTF8.GetBytes(str);
            var rm = new RijndaelManaged
            {
                Key = key,
                Mode = CipherMode.ECB,                
                Padding = PaddingMode.PKCS7
            };

            var cTransform = rm.CreateEncryptor();
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Reverse of AesEncrypt for a string key: str must be Base64 and the result is read as
        /// UTF-8; null or empty input returns null.
        /// </summary>
        public virtual string AesDecrypt(string str, string key)
        {
            if (string.IsNullOrEmpty(str)) return null;
            var toEncryptArray = Convert.FromBase64String(str);
            var rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,                
                Padding = PaddingMode.PKCS7
            };

            var cTransform = rm.CreateDecryptor();
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Reads one DER integer header and returns its value length: 02 03 01 00 01 gives 3, and
        /// 02 81 81 00 followed by 128 bytes gives 129 less one skipped zero, 128. A tag other than
        /// 02 returns 0 after consuming only that byte.
        /// </summary>
        protected virtual int GetIntegerSize(BinaryReader binr)
        {
            byte bt = 0;
            int count = 0;
            bt = binr.ReadByte();
            if (bt != 0x02) //expect   integer 
                return 0;
            bt = binr.ReadByte();

            if (bt == 0x81)
                count = binr.ReadByte();    //data   size   in   next   byte 
            else
                if (bt == 0x82)
            {
                byte highbyte = binr.ReadByte();    //data   size   in   next   2   bytes 
                byte lowbyte = binr.ReadByte();
                // The big-endian pair is reversed for BitConverter: 82 01 00 gives 256.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
                count = BitConverter.ToInt32(modint, 0);
            }
            else
            {
                count = bt; //we   already   have   the   data   size 
            }



            // Each leading zero byte is consumed and subtracted; the byte that ends the loop is
            // then stepped back over.
            while (binr.ReadByte() == 0x00)
            {   //remove   high   order   zeros   in   data
                count -= 1;
            }
            binr.BaseStream.Seek(-1, SeekOrigin.Current);   //last   ReadByte   wasn't   a   removed   zero,   so   back   up   a   byte
            return count;
        }

        /// <summary>
        /// 字符串转16进制字节数组
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public byte[] hex2byte(string str)
        {
            // str must have even length and use digits and upper-case A–F, as byte2hex writes
            // them: 1F gives 31, and an odd length throws on the last pair.
            int len = str.Length;
            byte[] buf = new byte[len / 2];
            for (int i = 0; i < len; i += 2)
            {
                buf[i / 2] = (byte)((HexValue(str[i]) << 4) +
                                     HexValue(str[i + 1]));
            }
            return buf;
        }

        /// <summary>
        /// Two upper-case hex digits per byte, so { 1, 31 } gives 011F.
        /// </summary>
        public string byte2hex(byte[] bytes) => string.Join("", bytes.Select(x => x.ToString("X02")));

        public string ConvertPfxToString( string path, string as_pwd)
        {
            X509Certificate2 cert = new X509Certificate2(path, as_pwd, X509KeyStorageFlags.Exportable);
            RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)cert.PrivateKey;
            RSAParameters keyInfo = privateKey.ExportParameters(true);

            return null;
        }

        /// <summary>
        /// Encrypts UTF-8 text with Triple DES and returns Base64. The UTF-8 key must be a valid
        /// Triple DES length or setting Key throws; any exception is printed and turns into the
        /// empty string, so empty output means failure.
        /// </summary>
        public string Encrypt3Des(string aStrString, string aStrKey, CipherMode mode = CipherMode.ECB, string iv = "")
        {
            try
            {
                // Keys longer than 24 characters are cut to their first 24.
                if (aStrKey.Length > 24) aStrKey = aStrKey.Substring(0, 24);
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = Encoding.UTF8.GetBytes(aStrKey);
                tdes.Mode = mode;
                // The IV is set only for CBC with a non-empty iv.
                if (mode == CipherMode.CBC && !string.IsNullOrEmpty(iv))
                {
                    tdes.IV = Encoding.UTF8.GetBytes(iv);
                }

                ICryptoTransform cTransform = tdes.CreateEncryptor();
                Byte[] data = Encoding.UTF8.GetBytes(aStrString);
                return Convert.ToBase64String(cTransform.TransformFinalBlock(data, 0, data.Length));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Reverse of Encrypt3Des with the same key rules; bad Base64, a wrong key or bad padding
        /// all give the empty string after the message is printed.
        /// </summary>
        public string Decrypt3Des(string aStrString, string aStrKey, CipherMode mode = CipherMode.ECB, string iv = "")
        {
            try
            {
                if (aStrKey.Length > 24) aStrKey = aStrKey.Substring(0, 24);
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = Encoding.UTF8.GetBytes(aStrKey);
                tdes.Mode = mode;
                tdes.Padding = PaddingMode.PKCS7;
                if (mode == CipherMode.CBC && !string.IsNullOrEmpty(iv))
                {
                    tdes.IV = Encoding.UTF8.GetBytes(iv);
                }

                ICryptoTransform cTransform = tdes.CreateDecryptor();
                String aResult = "";
                Byte[] data = Convert.FromBase64String(aStrString);
                aResult = Encoding.UTF8.GetString(cTransform.TransformFinalBlock(data, 0, data.Length));

                return aResult;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns raw cipher bytes, not Base64, or null when anything fails, such as an unknown
        /// charset or a key that is not 8 bytes; DESDecrypt expects Base64, so the bytes must be
        /// converted before passing them back.
        /// </summary>
        public byte[] DESEncrypt(string dataCharset, string data, string keyCharset, string key)
        {
            byte[] EncryptBuff = null;

            try
            {
                // The key text is encoded with keyCharset and the data with dataCharset, so both
                // sides must use the same charsets.
                byte[] keyBytes = Encoding.GetEncoding(keyCharset).GetBytes(key);
                byte[] Key = keyBytes;

                byte[] dataBytes = Encoding.GetEncoding(dataCharset).GetBytes(data);

                DESCryptoServiceProvider dES = new DESCryptoServiceProvider();
                dES.Mode = CipherMode.ECB;//指定模式 
                dES.Padding = PaddingMode.PKCS7; //指定 PaddingMode 方式 

                MemoryStream mStream = new MemoryStream();

                CryptoStream cStream = new CryptoStream(mStream, dES.CreateEncryptor(keyBytes, Key), CryptoStreamMode.Write);
                cStream.Write(dataBytes, 0, dataBytes.Length);
                cStream.FlushFinalBlock();

                EncryptBuff = mStream.ToArray();
            }
            catch
            {
                EncryptBuff = null;
            }
            return EncryptBuff;
        }

        /// <summary>
        /// Takes Base64 cipher text, decrypts it with the key text encoded by keyCoding, and
        /// decodes the plain bytes with dataCharset; any failure gives null.
        /// </summary>
        public string DESDecrypt(string dataCharset, string data, string keyCoding, string key)
        {
            string buffOk;

            try
            {
                byte[] keyBytes = Encoding.GetEncoding(keyCoding).GetBytes(key);
                byte[] Key = keyBytes;

                byte[] encData = Convert.FromBase64String(data);

                DESCryptoServiceProvider dES = new DESCryptoServiceProvider();
                dES.Mode = CipherMode.ECB;//指定模式 
                dES.Padding = PaddingMode.PKCS7; //指定 PaddingMode 方式

                MemoryStream ms = new MemoryStream();

                CryptoStream dCryptostream = new CryptoStream(ms, dES.CreateDecryptor(keyBytes, Key), CryptoStreamMode.Write);
                dCryptostream.Write(encData, 0, encData.Length);
                dCryptostream.FlushFinalBlock();

                buffOk = Encoding.GetEncoding(dataCharset).GetString(ms.ToArray());
            }
            catch
            {
                buffOk = null;
            }
            return buffOk;
        }

        /// <summary>
        /// 0–9 give 0–9 and A–F give 10–15; any other character, lower-case hex included, gives a
        /// value outside 0–15.
        /// </summary>
        internal static int HexValue(char c) => (c >= '0' && c <= '9') ? c - '0' : c - 'A' + 10;

        /// <summary>
        /// Both paths are made absolute and the folder gets one trailing separator, so C:\R\Alipay
        /// does not accept C:\R\Alipay2\x.txt; the comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            try
            {
                string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // An invalid path gives false, so nothing is written.
                return false;
            }
        }
    }
}
