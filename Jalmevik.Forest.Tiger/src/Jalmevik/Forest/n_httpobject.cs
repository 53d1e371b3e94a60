// The maker's HTTP helper: one web request with its reply as text, URL encoding and file download.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Jalmevik.Forest
{
    public static class n_httpobject
    {
        // ao_header: a dictionary of headers, or "name=value&name=value".
        public static string GetWebMethodResult(string as_url, string as_method, Encoding aenc_text, string as_data, object ao_header = null, string as_contenttype = null)
        {
            // The request body is encoded with the given encoding, or UTF-8 when none is given.
            using (WebClient lwc_client = new WebClient { Encoding = aenc_text ?? Encoding.UTF8 })
            {
                if (ao_header is IDictionary<string, object> ld_header)
                    foreach (var kv in ld_header)
                        lwc_client.Headers[kv.Key] = Convert.ToString(kv.Value);
                else if (ao_header is string ls_header)
                    foreach (string ls_pair in ls_header.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                        lwc_client.Headers[ls_pair.Split('=')[0]] = ls_pair.Substring(ls_pair.IndexOf('=') + 1);
                // GET sends no body and returns before the content type is set, so as_data and
                // as_contenttype are ignored for it.
                if (as_method.ToUpper() == "GET")
                    return lwc_client.DownloadString(as_url);
                lwc_client.Headers[HttpRequestHeader.ContentType] = as_contenttype ?? "application/x-www-form-urlencoded";
                // Any other method, upper-cased, sends as_data or an empty body. HTTP error
                // statuses arrive as WebException, not as reply text.
                return lwc_client.UploadString(as_url, as_method.ToUpper(), as_data ?? string.Empty);
            }
        }
        public static string urlencode(string as_text)
        {
            // WebUtility.UrlEncode writes spaces as '+', which HttpUtility.UrlDecode in
            // ForestJson.ImportQueryString turns back into spaces.
            return WebUtility.UrlEncode(as_text);
        }
        public static bool DownloadFile(string as_url, string as_file)
        {
            using (WebClient lwc_client = new WebClient())
                lwc_client.DownloadFile(as_url, as_file);
            // A failed download throws, so the method returns true whenever it returns at all.
            return true;
        }
    }
}
