/*
 * Sends text and label print jobs, and printer registrations, to a cloud printing HTTP API under
 * the base url. Each request is an xdic holding user, timestamp and an empty sign, plus the
 * request data. GenerateSign then computes the signature from user, secret and timestamp and
 * writes it over the empty sign, and the xdic is posted as JSON. AddPrinter also reads the JSON
 * reply and marks accepted result codes with ReturnCode "OK".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using g;
using System.Runtime;

namespace Jalmevik.Forest.Maxpos.DeviceInterface
{
    public class n_device_printer_xhyun : n_device_printer
    {
        /// <summary>
        /// Sent as "user" and used as the first part of the signature string.
        /// </summary>
        private string appid = "YOUR_APP_ID";

        /// <summary>
        /// Never sent itself; it only goes into the SHA-1 input, between user and timestamp.
        /// </summary>
        private string AppSecrect = "YOUR_APP_SECRET";
        public n_device_printer_xhyun()
        {
            url = "https://open.xpyun.net";
        }

        /// <summary>
        /// The device id becomes DevicePort, the serial used when a print call gives no printer.
        /// </summary>
        public n_device_printer_xhyun(string sDeviceid)
            : base(sDeviceid)
        {
            url = "https://open.xpyun.net";
            DevicePort = sDeviceid;
        }

        /// <summary>
        /// Builds a command script: a header, one TEXT command per input line, then PRINT 1. Lines
        /// go down 40 dots from y=20, so three lines land at 20, 60 and 100.
        /// </summary>
        public override void uf_print_text(string PrinterType,string PrinterName, string PrinterPort, object  obj1, bool CutPaper)
        {

            string apiUrl = string.Empty;

            xdic dic = new xdic();

            string xsign = string.Empty;

            string _str = string.Empty;

            StringBuilder str = new StringBuilder();
            //居左
            int x = 10;
            //行距
            int y = 20;

            apiUrl = this.url + "/api/openapi/xprinter/pos";//请求的API 不能错
            dic["user"] = appid;
            dic["timestamp"] = xapi.timestamp().ToString();
            dic["sign"] = "";
            // Only an exact empty string falls back to DevicePort.
            dic["sn"] = PrinterPort == string.Empty ? DevicePort : PrinterPort;
            dic["voiceType"] = "1";
            dic["volumeLevel"] = "1";
            
            //内容
            _str = "DIRECTION 1\r\nGAP 2 mm,0 mm\r\nCLS";
            str.AppendLine(_str);

            // obj1 must be a string; for anything else _str is null and Split throws.
            _str=obj1 as string;
            string[] strs = _str.Split('\n');
            foreach (string v in strs)
            {

                // The \r is stripped so CRLF input leaves no carriage return inside the quoted
                // text.
                _str = string.Format("TEXT {0},{1},\"TSS24.BF2\",0,1,1,\"{2}\"", x, y, v.Replace("\r",""));
                str.AppendLine(_str);
                y = y + 40;
            }
            str.AppendLine("PRINT 1");
            dic["content"] = xapi.base64_encode(str.ToString(), Encoding.Default); 
            // Any copies value below 2, including zero or negative, is sent as 1.
            dic["copies"] = this.copies > 1 ? this.copies : 1;
            // The signature covers only user and timestamp, so it must come after both are set;
            // the content does not affect it.
            xsign = GenerateSign(dic, this.AppSecrect);//签名规则   sha1(user+ak+timestamp)
            dic["sign"] = xsign;
            _str = n_httpobject.GetWebMethodResult(apiUrl, "POST", null, xjson.to_string(dic), "charset=UTF-8", "application/json");
        }

        /// <summary>
        /// Builds label markup instead: a 40,30 SIZE tag and one TEXT tag per line, with y stepping
        /// 50 from 10 (10, 60, 110). Unlike text jobs, the content is sent unencoded and no copies
        /// field is added. A null or empty PrinterName falls back to DevicePort.
        /// </summary>
        public override void uf_print_label(xdic cfg, string PrinterName,object obj1)
        {

            string apiUrl = string.Empty;

            xdic dic = new xdic();

            string xsign = string.Empty;

            string _str = string.Empty;

            StringBuilder str = new StringBuilder();

            int x = 10;//  (x,y)
            int y = 10;
            dic["user"] = this.appid;
            dic["timestamp"] = xapi.timestamp().ToString();
            dic["sign"] = "";
            dic["sn"] = string.IsNullOrEmpty(PrinterName) ? DevicePort : PrinterName;
            dic["voiceType"] = "1";
            dic["volumeLevel"] = "1";
            _str = "<SIZE>40,30</SIZE>";
            str.AppendLine(_str);

            string[] texts = (obj1 as string).Split('\n');

            foreach (string text in texts)
            {
                // Trim also removes the \r left by CRLF line breaks.
                _str = string.Format("<TEXT x=\"{0}\" y=\"{1}\" font=\"9\" w=\"1\" h=\"2\" r=\"0\">{2}</TEXT>", x, y, text.Trim());
                str.AppendLine(_str);
                y = y + 50;
            }
            dic["content"] = str.ToString();

            xsign = GenerateSign(dic, this.AppSecrect);

            dic["sign"] = xsign;

            apiUrl = this.url + "/api/openapi/xprinter/printLabel";
            _str = n_httpobject.GetWebMethodResult(apiUrl, "POST", null, xjson.to_string(dic), "charset=UTF-8", "application/json");
            Console.WriteLine(_str);
        }
        /// <summary>
        /// 实现签名算法
        /// </summary>
        /// <param name="rq"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GenerateSign(xdic rq, string key)
        {
            string result = string.Empty;
            string str_sign=string.Empty;
            str_sign = rq.GetString("user")+key+ rq.GetString("timestamp");
            result = xapi.sha1(str_sign);
            return result;
        }
        /// <summary>
        /// Registers every serial in list in one request; each item gets an empty name.
        /// </summary>
        public override xdic AddPrinter(List<xdic> list)
        {
            string apiUrl = string.Empty;
            xdic dic = new xdic();
            List<xdic> items = new List<xdic>();
            string _str = string.Empty;
            string xsign = string.Empty;

            xdic result = null;

            apiUrl = this.url + "/api/openapi/xprinter/addPrinters";
            dic["user"] = this.appid;
            dic["timestamp"] = xapi.timestamp().ToString();
            dic["sign"] = "";
            foreach (xdic rq in list)
            {
                xdic t = new xdic();
                t["sn"] = rq["sn"];
                t["name"] = "";
                // One entry with an empty sn throws and aborts the whole batch before any request
                // is sent.
                if (rq.GetString("sn") == string.Empty) throw new Exception("未正确配置打印机SN！");
                items.Add(t);
            }
            dic["items"] = items;
            xsign = GenerateSign(dic, this.AppSecrect);
            dic["sign"] = xsign;

            _str = n_httpobject.GetWebMethodResult(apiUrl, "POST", null, xjson.to_string(dic), "charset=UTF-8", "application/json");
            
            // If the reply is not a JSON object, result is null and the GetString below throws.
            result  = xjson.to_object(_str) as xdic;
            
            // Codes "0" and "31412" both count as success; for any other code ReturnCode stays
            // unset.
            switch (result.GetString("code"))
            {
                case "0"://执行 200 请求的API 代码错误为了处理方便统一给个OK

               case "31412":

                    result["ReturnCode"] = "OK";
                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
