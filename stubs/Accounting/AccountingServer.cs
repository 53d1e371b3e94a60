// Stands in for the accounting packages' web APIs (Yonyou U8 Cloud /u8cloud/api/gl/voucher/insert and uapbd/custdoc/insert|update, Kingdee 精斗云 /jdy/gl/voucher_save, Kingdee KIS cloud /koas/user/* with the SMS-code login and /koas/APP*/api/*): checks the login, keeps vouchers and suppliers, refuses an unbalanced voucher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace AccountingStub
{
	public class AccountingServer : IDisposable
	{
		readonly HttpListener __listener = new HttpListener();
		readonly JavaScriptSerializer __json = new JavaScriptSerializer();
		readonly string __user, __password, __token, __prefix;
		// the vouchers posted, as received; suppliers by code
		public readonly List<Dictionary<string, object>> Vouchers = new List<Dictionary<string, object>>();
		public readonly Dictionary<string, object> Suppliers = new Dictionary<string, object>();
		// KIS: the SMS login code last sent to each mobile
		public readonly Dictionary<string, string> SmsCodes = new Dictionary<string, string>();

		// prefix: http://127.0.0.1:port/; U8 Cloud answers usercode/password, 精斗云 and KIS the access_token
		public AccountingServer( string prefix, string user, string password, string token )
		{
			__user = user;
			__password = password;
			__token = token;
			__prefix = prefix.TrimEnd( '/' );
			__listener.Prefixes.Add( prefix );
			__listener.Start();
			new Thread( serve ) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			__listener.Close();
		}

		// args: prefix user password token
		static void Main( string[] args )
		{
			using ( new AccountingServer( args.Length > 0 ? args[ 0 ] : "http://127.0.0.1:7298/", args.Length > 1 ? args[ 1 ] : "admin", args.Length > 2 ? args[ 2 ] : "admin", args.Length > 3 ? args[ 3 ] : "token" ) )
			{
				Console.WriteLine( "Accounting API stand-in on " + ( args.Length > 0 ? args[ 0 ] : "http://127.0.0.1:7298/" ) );
				Thread.Sleep( Timeout.Infinite );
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
			HttpListenerRequest rq = ctx.Request;
			Dictionary<string, object> body = __json.DeserializeObject( new StreamReader( rq.InputStream, Encoding.UTF8 ).ReadToEnd() ) as Dictionary<string, object>;
			object answer;
			lock ( Vouchers )
				answer = rq.Url.AbsolutePath.StartsWith( "/koas/" ) ? kis( rq.Url.AbsolutePath, rq.QueryString[ "access_token" ] == __token, rq.Headers[ "KIS-AuthData" ], body )
					: handle( rq.Url.AbsolutePath, rq.Url.AbsolutePath.StartsWith( "/jdy/" ) ? rq.QueryString[ "access_token" ] == __token : rq.Headers[ "usercode" ] == __user && rq.Headers[ "password" ] == __password, body );
			byte[] bytes = Encoding.UTF8.GetBytes( __json.Serialize( answer ) );
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
			ctx.Response.Close();
		}

		static object answer( string code, string msg ) => code == null ? new Dictionary<string, object> { { "status", "success" } }
			: new Dictionary<string, object> { { "status", "failed" }, { "errorcode", code }, { "errormsg", msg } };

		private object handle( string path, bool login, Dictionary<string, object> body )
		{
			if ( !login ) return answer( "-1", "用户名或密码错误" );
			if ( body == null ) return answer( "-2", "请求数据格式错误" );
			switch ( path )
			{
				case "/u8cloud/api/gl/voucher/insert":
				case "/jdy/gl/voucher_save":
					Dictionary<string, object> v = ( Dictionary<string, object> )body[ path.StartsWith( "/jdy/" ) ? "items" : "voucher" ];
					object[] lines = ( object[] )( v.ContainsKey( "details" ) ? v[ "details" ] : v[ "entries" ] );
					if ( lines.Length == 0 ) return answer( "-3", "凭证没有分录" );
					decimal debit = lines.Sum( l => Convert.ToDecimal( ( ( Dictionary<string, object> )l )[ "debitamount" ] ?? 0 ) );
					decimal credit = lines.Sum( l => Convert.ToDecimal( ( ( Dictionary<string, object> )l )[ "creditamount" ] ?? 0 ) );
					if ( debit != credit ) return answer( "-4", "借贷不平衡" );
					Vouchers.Add( v );
					return answer( null, null );
				case "/u8cloud/api/uapbd/custdoc/insert":
				case "/u8cloud/api/uapbd/custdoc/update":
					string code = Convert.ToString( ( ( Dictionary<string, object> )( ( Dictionary<string, object> )body[ "cbdocvo" ] )[ "parentvo" ] )[ "custcode" ] );
					if ( path.EndsWith( "insert" ) && Suppliers.ContainsKey( code ) ) return answer( "-32000", "客商编码重复" );
					Suppliers[ code ] = body[ "cbdocvo" ];
					return answer( null, null );
			}
			return answer( "-404", "接口不存在" );
		}

		static Dictionary<string, object> kv( params object[] a )
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			for ( int i = 0; i < a.Length; i += 2 ) d[ ( string )a[ i ] ] = a[ i + 1 ];
			return d;
		}

		// KIS: the account, its app and the service gateway (this host), one page of base data, and vouchers that need the gateway's auth data and balance
		private object kis( string path, bool login, string auth, Dictionary<string, object> body )
		{
			if ( path == "/koas/user/sms_login_vcode" )
			{
				// The code is only kept in SmsCodes for a test to read; no SMS is sent, unlike the
				// real KIS login, which texts it to the mobile.
				SmsCodes[ Convert.ToString( body[ "mobile" ] ) ] = new Random().Next( 100000, 999999 ).ToString();
				return kv( "errcode", 0, "description", "success" );
			}
			if ( path == "/koas/user/sms_login" )
				return SmsCodes.TryGetValue( Convert.ToString( body[ "mobile" ] ), out string sent ) && sent.Equals( body[ "vcode" ] )
					? kv( "errcode", 0, "data", kv( "access_token", __token, "access_token_expire_in", 7200, "session_id", "S1", "session_secret", "X1", "session_id_expire_in", 7200 ) )
					: kv( "errcode", 10002, "description", "验证码错误" );
			if ( !login ) return kv( "errcode", 10001, "description", "access_token无效" );
			if ( path == "/koas/user/account" )
				return kv( "data", kv( "orglist", new object[] { kv( "prodinstlist", new object[] { kv( "pid", "P1", "accountlist", new object[] { kv( "acctnumber", "A1" ) } ) } ) } ) );
			if ( path == "/koas/user/account_applist" )
				return kv( "data", kv( "applist", new object[] { kv( "icrmid", "I1" ) } ) );
			if ( path == "/koas/user/get_service_gateway" )
				return kv( "data", kv( "gateway", __prefix, "gw_router_addr", "R1", "auth_data", "AUTH-" + body[ "acctnumber" ], "extend_data", kv( "refresh_auth_data_token", "RT", "refresh_auth_data_token_expire_in", 7200 ) ) );
			if ( auth != "AUTH-A1" ) return kv( "Result", "401", "ErrMsg", "授权无效" );
			if ( path.EndsWith( "/List" ) )
				return kv( "data", kv( "list", Convert.ToInt32( body[ "CurrentPage" ] ) > 1 ? new object[ 0 ] : new object[] { kv( "FItemID", "1", "FItemClassID", "8", "FFullNumber", "P001" ) } ) );
			if ( path != "/koas/APP007155/api/Voucher/Create" ) return kv( "Result", "404", "ErrMsg", "接口不存在" );
			Dictionary<string, object> head = ( Dictionary<string, object> )body[ "Head" ];
			if ( Convert.ToDecimal( head[ "FDebitTotal" ] ) != Convert.ToDecimal( head[ "FCreditTotal" ] ) ) return kv( "Result", "500", "ErrMsg", "借贷不平衡" );
			Vouchers.Add( body );
			return kv( "Result", "200" );
		}
	}
}
