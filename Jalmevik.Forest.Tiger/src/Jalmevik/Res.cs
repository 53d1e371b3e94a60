// The cloud platform's picture store: POST ApiHost/lion/?Action=UploadPicture (appid, file, md5, timestamp, sign), answer {ReturnCode, url}.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using g;

namespace Jalmevik
{
    public static class Res
    {
        public static class ShopPic
        {
            public static string Upload(string appid, string secret, string fileName)
            {
                // The picture's name, its file MD5 and a timestamp go into the signed arguments,
                // so the file itself has to exist and be readable before any request is sent.
                xdic ld_args = new xdic("appid", appid, "file", Path.GetFileName(fileName), "md5", xapi.md5_file(fileName), "timestamp", xapi.timestamp());
                // GenerateSign is called on ld_args before the query string is built from them.
                Forest.ForestJson.GenerateSign(ld_args, secret);
                // Each value is turned to text by xdic.ToText and URL-escaped; keys go into the
                // query as they are.
                string ls_url = ServerInfo.ApiHost + "/lion/?Action=UploadPicture&"
                    + string.Join("&", ld_args.Select(kv => kv.Key + "=" + Uri.EscapeDataString(xdic.ToText(kv.Value))));
                using (WebClient lo_client = new WebClient())
                {
                    xdic ld_ret = xjson.to_object(Encoding.UTF8.GetString(lo_client.UploadFile(ls_url, "POST", fileName))) as xdic;
                    // A reply that is not a JSON object leaves ld_ret null and raises a
                    // WarningException.
                    if (ld_ret == null) throw new WarningException("图片服务器未能应答!");
                    // Any ReturnCode other than "OK" throws with the server's ErrorMessage; only
                    // an OK reply returns the url field.
                    if (ld_ret.GetString("ReturnCode") != "OK") throw new WarningException(ld_ret.GetString("ErrorMessage"));
                    return ld_ret.GetString("url");
                }
            }
        }
    }
}
