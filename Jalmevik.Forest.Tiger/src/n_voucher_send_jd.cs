// Base of the Kingdee senders: signs a gateway request the way if_jdy.APIClient does.
using System.Collections.Generic;
using System.Text;
using System.Web;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class n_voucher_send_jd : n_voucher_send
	{
		/// <summary>
		/// HMAC-SHA256 with the subclass's client_secret over method, encoded path, the twice-encoded query, nonce and timestamp, one per line.
		/// </summary>
		public string GenerateSign(xdic header, xdic qs)
		{
			StringBuilder sb = new StringBuilder();
			List<string> query = new List<string>();
			foreach (KeyValuePair<string, object> item in qs)
				query.Add(item.Key + "=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(item.Value.ToString()).Replace("+", "%20")));
			sb.Append(header.GetString("method").ToUpper()).Append('\n');
			sb.Append(HttpUtility.UrlEncode("/" + header.GetString("url").TrimStart('/')).Replace("%2f", "%2F").Replace("%2d", "%2D").Replace("(", "%28").Replace(")", "%29")).Append('\n');
			sb.Append(string.Join("&", query)).Append('\n');
			sb.Append("x-api-nonce:" + header.GetString("X-Api-Nonce")).Append('\n');
			sb.Append("x-api-timestamp:" + header.GetString("X-Api-TimeStamp")).Append('\n');
			return if_jdy.SHAHelper.HmacSHA256(System.Convert.ToString(GetType().GetProperty("client_secret")?.GetValue(this)), sb.ToString());
		}
	}
}
