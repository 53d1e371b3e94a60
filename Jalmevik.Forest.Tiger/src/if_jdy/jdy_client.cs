/*
 * Sends signed HTTP GET calls. Execute builds nonce, timestamp, client-id and signature headers,
 * appends the singly encoded query to _baseUrl and request.Path, and returns the body as UTF-8
 * text from WebClient. GetSignature joins the upper-case method, encoded path, double-encoded
 * query, nonce and timestamp with newlines. SHAHelper then signs that text with HMAC-SHA256 keyed
 * by _clientSecret and Base64-encodes the lowercase hex digest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;

namespace if_jdy
{
    public class APIClient
    {
        public string _baseUrl = "https://api.kingdee.com/";
        public string _clientId = string.Empty;
        public string _clientSecret = string.Empty;

        public APIClient()
        {

        }
        public APIClient(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }
        public string Execute(APIRequest request)
        {
            Dictionary<string, string> header = new Dictionary<string, string>();
            // A nine-digit random number; the same string goes into the header and into the signed
            // text, so the two must agree.
            int nonce = new Random().Next(100000000, 999999999);
            //NOTE: .net和java不同，时间戳需转化成北京时间
            int timestamp = (int)(DateTime.Now.ToLocalTime() - DateTime.Parse("1970-01-01").ToLocalTime()).TotalSeconds;
            header.Add("X-Api-Nonce", nonce.ToString());
            header.Add("X-Api-Auth-Version", "2.0");
            header.Add("X-Api-TimeStamp", timestamp.ToString());
            header.Add("X-Api-ClientID", _clientId);
            // X-Api-SignHeaders names the two headers that GetSignature folds into the signed
            // text.
            header.Add("X-Api-Signature", GetSignature(request, nonce.ToString(), timestamp.ToString()));
            header.Add("X-Api-SignHeaders", "X-Api-Nonce,X-Api-TimeStamp");

            // The query is encoded once here but twice in the signature. With no Params the URL
            // ends in a bare "?".
            string fullUrl = _baseUrl.TrimEnd('/') + "/" + request.Path + "?" + GetQueryString(request);

            using (var webClient = new WebClient())
            {
                webClient.Encoding = System.Text.Encoding.UTF8;
                foreach (var item in header)
                {
                    webClient.Headers[item.Key] = item.Value;
                }
                // WebClient raises WebException when the request fails or returns an error status.
                return webClient.DownloadString(fullUrl);
            }
        }
        /// <summary>
        /// The order of the lines matters, and the text ends with a newline after the timestamp;
        /// any change alters the HMAC.
        /// </summary>
        private string GetSignature(APIRequest request, string nonce, string timestamp)
        {
            string queryString = GetQueryString(request, true);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            //HTTP方法大写
            sb.Append(request.Method.ToString().ToUpper());
            sb.Append('\n');
            //1. path encode2. 首字母需要是/
            sb.Append(PathEncode(request.Path));
            sb.Append('\n');
            //带上query params的二次编码和urlencode的小括号不编码的字符串
            sb.Append(queryString);
            sb.Append('\n');

            //noce
            sb.Append("x-api-nonce:" + nonce);
            sb.Append('\n');
            //时间戳
            sb.Append("x-api-timestamp:" + timestamp);
            sb.Append('\n');

            return SHAHelper.HmacSHA256(_clientSecret, sb.ToString());
        }

        /// <summary>
        /// Keys are appended as they are, and values are encoded in the dictionary's enumeration
        /// order. UrlEncode turns a space into "+", which becomes "%20", so "a b" gives "a%20b".
        /// With doubleEncode it is encoded again to "a%2520b".
        /// </summary>
        private static string GetQueryString(APIRequest request, bool doubleEncode = false)
        {
            string queryString = string.Empty;
            // Null Params yield an empty query string.
            if (request.Params != null && request.Params.Keys != null)
            {
                foreach (var key in request.Params.Keys)
                {
                    if (doubleEncode)
                    {
                        queryString += "&" + key + "=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(request.Params[key]).Replace("+", "%20"));
                    }
                    else
                    {
                        queryString += "&" + key + "=" + HttpUtility.UrlEncode(request.Params[key]).Replace("+", "%20");
                    }
                }
                // Removes the "&" that was put before the first pair.
                queryString = queryString.TrimStart('&');
            }
            return queryString;
        }

        //path编码，小括号也编码
        private static string PathEncode(string path) =>
            HttpUtility.UrlEncode("/" + path.TrimStart('/')).Replace("%2f", "%2F").Replace("%2d", "%2D").Replace("(", "%28").Replace(")", "%29");
    }

    public class APIRequest
    {
        private string _path = "";
        public string Method { get; set; } = "GET";
        /// <summary>
        /// Leading and trailing slashes are stripped, so "/v1/items/" reads back as "v1/items"; a
        /// null path stays null.
        /// </summary>
        public string Path
        {
            get
            {
                return _path?.TrimStart('/').TrimEnd('/');
            }
            set
            {
                _path = value;
            }
        }
        public string ContentType { get; set; } = "application/json";
        public IDictionary<string, string> Params { get; set; } = new Dictionary<string, string>();
        public IDictionary<string, string> Header { get; set; } = new Dictionary<string, string>();
        public object Body { get; set; }
        public string File { get; set; }
    }

    public class SHAHelper
    {
        public static string HmacSHA256(string secret, string signContent)
        {
            string signature = string.Empty;
            byte[] keyByte = Encoding.UTF8.GetBytes(secret);

            byte[] messageBytes = Encoding.UTF8.GetBytes(signContent);
            using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                signature = ToHexString(hashmessage);
            }
            //二次编码
            byte[] hexByte = Encoding.UTF8.GetBytes(signature);
            // Base64 of the hex text rather than of the raw hash, so a 32-byte hash becomes 64 hex
            // characters and then 88 Base64 characters.
            return Convert.ToBase64String(hexByte);
        }

        /// <summary>
        /// Two lowercase hex digits per byte; null input gives an empty string.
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
