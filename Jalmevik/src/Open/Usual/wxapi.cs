/*
 * Calls WeChat endpoints. The constructor reads the company's stored access_token once. fetch
 * posts a JSON body to the configured host plus path, with that token URL-encoded in the query
 * string, and converts the parsed reply into nested xdic values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Open.Data;

namespace Open.Usual
{
	// 微信公众号接口: 以公众号授权后存在 wvt_token 的 access_token 调用, 接口地址取自配置 host.wxapi
	public class wxapi
	{
		readonly string __token;
		static readonly JavaScriptSerializer __json = new JavaScriptSerializer();

		public wxapi( xsql data, string corpcode )
		{
			// With no row for corpcode, str gives an empty string, and that is the token every
			// later fetch sends.
			__token = data.sql_to_dic( "SELECT access_token FROM wxvip2.wvt_token WHERE code=?", corpcode ).str( "access_token" );
		}

		// POST 一个 JSON 对象到接口, 返回应答的 JSON 对象 (下层对象为 xdic, 数组为 object[])
		public xdic fetch( string path, xdic data )
		{
			using ( WebClient client = new WebClient() )
			{
				client.Encoding = Encoding.UTF8;
				client.Headers[ HttpRequestHeader.ContentType ] = "application/json; charset=utf-8";
				string url = xapiwin.cfgstr( "host.wxapi", "http://127.0.0.1:7296" ) + "/" + path + "?access_token=" + WebUtility.UrlEncode( __token );
				return ( xdic )todic( __json.DeserializeObject( client.UploadString( url, __json.Serialize( data ) ) ) );
			}
		}

		/// <summary>
		/// Walks the parsed reply depth first: dictionaries become case-insensitive xdic, arrays
		/// are rebuilt element by element, and other values are kept as they are.
		/// </summary>
		private static object todic( object value )
		{
			Dictionary<string, object> dic = value as Dictionary<string, object>;
			if ( dic != null )
			{
				xdic result = new xdic();
				foreach ( var pair in dic ) result[ pair.Key ] = todic( pair.Value );
				return result;
			}
			object[] list = value as object[];
			return list != null ? list.Select( todic ).ToArray() : value;
		}
	}
}
