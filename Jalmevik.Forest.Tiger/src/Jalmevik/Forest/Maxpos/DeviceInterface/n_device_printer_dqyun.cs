// Trendit (大趋) cloud receipt printer: JSON over HTTP at the address set in maxmis.ini [CloudPrinter] n_device_printer_dqyun (no vendor address is known here).
using System;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest.Maxpos.DeviceInterface
{
    public class n_device_printer_dqyun : n_device_printer
    {
        public n_device_printer_dqyun(string sDeviceid)
            : base(sDeviceid)
        {
            // Assigning through the url setter reads the address from [CloudPrinter]
            // n_device_printer_dqyun when the options are loaded; otherwise it stays empty.
            url = string.Empty;
        }

        private xdic Post(string as_path, xdic as_data)
        {
            if (url == string.Empty) throw new Exception("未设置大趋云打印服务地址！");
            // The fifth argument is header text, so the request carries a header named charset
            // with value UTF-8, and the body is the data as JSON.
            string ls_result = n_httpobject.GetWebMethodResult(url + as_path, "POST", null, xjson.to_string(as_data), "charset=UTF-8", "application/json");
            xdic result = xjson.to_object(ls_result) as xdic;
            // A code of 0 adds ReturnCode OK, the one key the callers here check; the reply must
            // be a JSON object.
            if (result.GetString("code") == "0") result["ReturnCode"] = "OK";
            return result;
        }

        public override xdic AddPrinter(List<xdic> list)
        {
            // Printers are registered in order and the first failure stops the loop. That failing
            // reply is returned, or else the last reply, or null for an empty list.
            xdic result = null;
            foreach (xdic rq in list)
            {
                if (rq.GetString("sn") == string.Empty) throw new Exception("未正确配置打印机SN！");
                result = Post("/printer/add", new xdic("sn", rq.GetString("sn"), "name", rq.GetString("name")));
                if (result.GetString("ReturnCode") != "OK") break;
            }
            return result;
        }

        public override void uf_print_text(string PrinterType, string PrinterName, string PrinterPort, object obj1, bool CutPaper = true)
        {
            // An empty PrinterPort falls back to DevicePort. Content that is not a string is sent
            // as null, and copies below 2 send 1.
            xdic result = Post("/printer/print", new xdic("sn", PrinterPort == string.Empty ? DevicePort : PrinterPort, "content", obj1 as string, "copies", copies > 1 ? copies : 1, "cut", CutPaper));
            if (result.GetString("ReturnCode") != "OK") throw new Exception("云打印失败：" + result.GetString("errmsg"));
        }
    }
}
