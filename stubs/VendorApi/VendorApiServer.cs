// Stand-in for the maker's web API (/lion/?Action=UploadSystemConfig, SaveOperatorPur ..., /v4_1/lion/RegisterPay|ReadServiceToken|ChangePayChannel, /v4_1/SMSInterface/SendSMS, /bite/api/wxaqrcode, the service-status page /v4/service/shopex.html): takes signed JSON posts of a company and keeps them by action;
// the interfaces registered by RegisterPay become each store's token (sys_token type SYSTEM) in the company's database.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using QRCoder;

namespace VendorApiStub
{
	public class VendorApiServer : IDisposable
	{
		readonly HttpListener __listener = new HttpListener();
		readonly JavaScriptSerializer __json = new JavaScriptSerializer();
		readonly Dictionary<string, List<Dictionary<string, object>>> __posts = new Dictionary<string, List<Dictionary<string, object>>>();

		// prefix: http://127.0.0.1:port/
		public VendorApiServer( string prefix )
		{
			__listener.Prefixes.Add( prefix );
			__listener.Start();
			new Thread( serve ) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			__listener.Close();
		}

		public List<Dictionary<string, object>> Posts( string action )
		{
			lock ( __posts )
				return __posts.ContainsKey( action ) ? new List<Dictionary<string, object>>( __posts[ action ] ) : new List<Dictionary<string, object>>();
		}

		static void Main( string[] args )
		{
			string prefix = args.Length > 0 ? args[ 0 ] : "http://127.0.0.1:7300/";
			using ( new VendorApiServer( prefix ) )
			{
				Console.WriteLine( "Vendor API stand-in on " + prefix );
				Thread.Sleep( Timeout.Infinite );
			}
		}

		// The companies' databases: MariaDB on 127.0.0.1, as the application-server stand-in's appserver.json.
		public static string Db = "Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;User=maxmis;Password=maxmis;CHARSET=utf8mb4;Database=db";

		// Each store's rows (one interface each, its organ or the post's) as the JSON array of its token, encrypted with the company's AppSecrect.
		private void Register( Dictionary<string, object> post )
		{
			using ( OdbcConnection cn = new OdbcConnection( Db + post[ "corpid" ] ) )
			{
				cn.Open();
				string secret = Convert.ToString( new OdbcCommand( "select message from system_config where code='AppSecrect'", cn ).ExecuteScalar() );
				foreach ( var store in ( ( object[] )post[ "data" ] ).Cast<Dictionary<string, object>>().GroupBy( r => Convert.ToString( r.ContainsKey( "organ" ) && Convert.ToString( r[ "organ" ] ) != "" ? r[ "organ" ] : post[ "organ" ] ) ) )
				{
					object[] entries = store.Select( r => r.Where( kv => kv.Key.ToLower() != "corpid" && kv.Key.ToLower() != "organ" ).ToDictionary( kv => kv.Key, kv => kv.Value ) ).ToArray();
					OdbcCommand cmd = new OdbcCommand( "replace into sys_token(corpid,organ,type,parm) values(?,?,'SYSTEM',?)", cn );
					cmd.Parameters.AddWithValue( "?", Convert.ToString( post[ "corpid" ] ) );
					cmd.Parameters.AddWithValue( "?", store.Key );
					cmd.Parameters.AddWithValue( "?", Jalmevik.xsec.v3encrypt( __json.Serialize( entries ), secret ) );
					cmd.ExecuteNonQuery();
				}
			}
		}

		private void serve()
		{
			while ( __listener.IsListening )
			{
				HttpListenerContext ctx;
				try { ctx = __listener.GetContext(); }
				catch ( Exception ) { return; }
				ThreadPool.QueueUserWorkItem( o =>
				{
					try { respond( ctx ); }
					catch ( IOException ) { } // the client went away before its answer was written
					catch ( HttpListenerException ) { }
				} );
			}
		}

		private void respond( HttpListenerContext ctx )
		{
			string body = new StreamReader( ctx.Request.InputStream, Encoding.UTF8 ).ReadToEnd();
			string action = ctx.Request.QueryString[ "Action" ] ?? ctx.Request.Url.Segments[ ctx.Request.Url.Segments.Length - 1 ];
			Dictionary<string, object> reply;
			Dictionary<string, object> post = null;
			try { post = __json.DeserializeObject( body ) as Dictionary<string, object>; }
			catch ( Exception ) { }
			// the service-status page (w_shopex_pay) in its plainest form, what was asked, for a store named by its company and hash
			if ( action == "shopex.html" && !string.IsNullOrEmpty( ctx.Request.QueryString[ "corpid" ] ) && ctx.Request.QueryString[ "hash" ] == Jalmevik.Helper.hash( ctx.Request.QueryString[ "corpid" ] + ctx.Request.QueryString[ "organ" ] ) )
			{
				byte[] page = Encoding.UTF8.GetBytes( "<html><head><meta charset=\"utf-8\"><title>服务状态查询</title></head><body>" + Uri.UnescapeDataString( ctx.Request.Url.Query.TrimStart( '?' ) ).Replace( "&", "&amp;" ).Replace( "<", "&lt;" ) + "</body></html>" );
				ctx.Response.ContentType = "text/html; charset=utf-8";
				ctx.Response.OutputStream.Write( page, 0, page.Length );
				ctx.Response.Close();
				return;
			}
			// a counter's mini-program code: a PNG of its store and counter id
			if ( action == "wxaqrcode" && post != null && post.ContainsKey( "magic" ) && post.ContainsKey( "site_id" ) )
				reply = new Dictionary<string, object> { { "buffer", Convert.ToBase64String( new PngByteQRCode( new QRCodeGenerator().CreateQrCode( "scene=" + post[ "organ" ] + "_" + post[ "site_id" ], QRCodeGenerator.ECCLevel.M ) ).GetGraphic( 8 ) ) } };
			else if ( post == null || !post.ContainsKey( "sign" ) || !post.ContainsKey( "corpid" ) )
				reply = new Dictionary<string, object> { { "ReturnCode", "FAIL" }, { "ErrorMessage", "签名或公司编号缺失" }, { "Message", "签名或公司编号缺失" }, { "__error_message", "签名或公司编号缺失" } };
			else
			{
				lock ( __posts )
				{
					if ( !__posts.ContainsKey( action ) ) __posts[ action ] = new List<Dictionary<string, object>>();
					__posts[ action ].Add( post );
				}
				reply = new Dictionary<string, object> { { "ReturnCode", "OK" } };
				// the tokens a company registered; each SMS is sent when its number is a mobile one
				if ( action == "RegisterPay" )
				{
					try { Register( post ); }
					catch ( Exception e ) { reply = new Dictionary<string, object> { { "ReturnCode", "FAIL" }, { "__error_message", e.Message } }; }
				}
				else if ( action == "ReadServiceToken" )
					reply[ "sys_token" ] = Posts( "RegisterPay" ).Where( p => Convert.ToString( p[ "corpid" ] ) == Convert.ToString( post[ "__corpid" ] ) ).SelectMany( p => ( object[] )p[ "data" ] ).ToArray();
				else if ( action == "SendSMS" )
					reply[ "list" ] = ( ( object[] )post[ "list" ] ).Select( o => ( Dictionary<string, object> )o ).Select( m => new Dictionary<string, object> { { "mobile", m[ "mobile" ] },
						{ "statu", Regex.IsMatch( Convert.ToString( m[ "mobile" ] ), "^1[0-9]{10}$" ) ? 1 : 0 }, { "message", "手机号错误" } } ).ToArray();
			}
			byte[] bytes = Encoding.UTF8.GetBytes( __json.Serialize( reply ) );
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
			ctx.Response.Close();
		}
	}
}
