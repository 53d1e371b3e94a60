// Stands in for the payment providers' web APIs (Duolabao open API /v1|v2/agent/..., China Telecom /haipay/...): checks each request's signature, keeps the orders, answers the fields the client reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace PayProviderStub
{
	public class PayServer : IDisposable
	{
		readonly HttpListener __listener = new HttpListener();
		readonly JavaScriptSerializer __json = new JavaScriptSerializer();
		// accessKey (Duolabao) or appid (China Telecom) -> secret
		readonly Dictionary<string, string> __secrets;
		// order number -> order; an order stays unpaid until the buyer's call /buyer/pay?order= pays it
		readonly Dictionary<string, Dictionary<string, object>> __orders = new Dictionary<string, Dictionary<string, object>>();

		// prefix: http://127.0.0.1:port/
		public PayServer( string prefix, Dictionary<string, string> secrets )
		{
			__secrets = secrets;
			__listener.Prefixes.Add( prefix );
			__listener.Start();
			new Thread( serve ) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			__listener.Close();
		}

		// args: prefix, then key=secret pairs
		static void Main( string[] args )
		{
			string prefix = args.Length > 0 ? args[ 0 ] : "http://127.0.0.1:7297/";
			using ( new PayServer( prefix, args.Skip( 1 ).Select( a => a.Split( new[] { '=' }, 2 ) ).ToDictionary( a => a[ 0 ], a => a[ 1 ] ) ) )
			{
				Console.WriteLine( "Payment provider stand-in on " + prefix );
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
			string body = new StreamReader( rq.InputStream, Encoding.UTF8 ).ReadToEnd();
			string path = Uri.UnescapeDataString( rq.Url.AbsolutePath );
			object answer;
			lock ( __orders )
				answer = path.StartsWith( "/haipay/" ) ? haipay( path.Substring( 8 ), HttpUtility.ParseQueryString( body ) )
					: path == "/buyer/pay" ? pay( rq.QueryString[ "order" ] )
					: agent( path, body, rq.Headers );
			byte[] bytes = Encoding.UTF8.GetBytes( __json.Serialize( answer ) );
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
			ctx.Response.Close();
		}

		private object pay( string order )
		{
			Dictionary<string, object> o;
			if ( order == null || !__orders.TryGetValue( order, out o ) ) return false;
			o[ "status" ] = "SUCCESS";
			o[ "completeTime" ] = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" );
			return true;
		}

		static string hex( HashAlgorithm h, string text )
		{
			using ( h ) return string.Concat( h.ComputeHash( Encoding.UTF8.GetBytes( text ) ).Select( b => b.ToString( "X2" ) ) );
		}

		// Duolabao: header token = SHA-1 of secretKey, timestamp, path and the body (when there is one); JSON in, {result, data|error} out.
		private object agent( string path, string body, System.Collections.Specialized.NameValueCollection h )
		{
			string secret;
			string sign = "secretKey=" + ( __secrets.TryGetValue( h[ "accessKey" ] ?? string.Empty, out secret ) ? secret : "?" ) + "&timestamp=" + h[ "timestamp" ] + "&path=" + path + ( body == string.Empty ? string.Empty : "&body=" + body );
			if ( secret == null || hex( SHA1.Create(), sign ) != h[ "token" ] ) return fail( "签名错误" );
			Dictionary<string, object> rq = body == string.Empty ? new Dictionary<string, object>( StringComparer.OrdinalIgnoreCase )
				: new Dictionary<string, object>( __json.Deserialize<Dictionary<string, object>>( body ), StringComparer.OrdinalIgnoreCase );
			Dictionary<string, object> o = null;
			if ( path.StartsWith( "/v1/agent/order/payresult/" ) ) rq[ "requestNum" ] = path.Split( '/' ).Last();
			if ( rq.ContainsKey( "requestNum" ) ) __orders.TryGetValue( Convert.ToString( rq[ "requestNum" ] ), out o );
			switch ( path.StartsWith( "/v1/agent/order/payresult/" ) ? "payresult" : path )
			{
				case "/v1/agent/passive/create":
					if ( o != null ) return fail( "订单号重复" );
					string code = Convert.ToString( rq[ "authCode" ] );
					__orders[ Convert.ToString( rq[ "requestNum" ] ) ] = o = new Dictionary<string, object> {
						{ "requestNum", rq[ "requestNum" ] }, { "orderNum", "D" + DateTime.Now.Ticks }, { "customerNum", rq[ "customerNum" ] },
						{ "shopNum", rq[ "shopNum" ] }, { "orderAmount", rq[ "amount" ] }, { "fee", 0 }, { "status", "USERPAYING" },
						{ "payWay", code.StartsWith( "28" ) ? "ALIPAY" : "WX" } };
					return ok( o );
				case "payresult":
					return o == null ? fail( "订单不存在" ) : ok( o );
				case "/v2/agent/order/cancel":
				case "/v1/agent/order/refund":
					bool refund = path.EndsWith( "refund" );
					if ( o == null || Convert.ToString( o[ "status" ] ) != ( refund ? "SUCCESS" : "USERPAYING" ) ) return fail( "订单状态不允许" + ( refund ? "退款" : "撤销" ) );
					o[ "status" ] = refund ? "REFUND" : "CANCEL";
					return ok( new Dictionary<string, object> { { "requestNum", o[ "requestNum" ] }, { "status", "SUCCESS" } } );
				case "/v1/agent/order/customer/batch/query":
					DateTime from = DateTime.Parse( Convert.ToString( rq[ "startTime" ] ) ), to = DateTime.Parse( Convert.ToString( rq[ "endTime" ] ) );
					int page = Convert.ToInt32( rq[ "pageNum" ] ?? 1 );
					var list = __orders.Values.Where( x => Equals( x[ "customerNum" ], rq[ "customerNum" ] ) && x.ContainsKey( "completeTime" ) && Convert.ToString( x[ "status" ] ) == Convert.ToString( rq[ "status" ] ) )
						.Where( x => DateTime.Parse( Convert.ToString( x[ "completeTime" ] ) ) >= from && DateTime.Parse( Convert.ToString( x[ "completeTime" ] ) ) <= to );
					return ok( new Dictionary<string, object> { { "OrderList", list.Skip( ( page - 1 ) * 20 ).Take( 20 ).ToArray() } } );
			}
			return fail( "接口不存在" );
		}

		static object ok( object data ) => new Dictionary<string, object> { { "result", "success" }, { "data", data } };
		static object fail( string msg ) => new Dictionary<string, object> { { "result", "fail" }, { "error", new Dictionary<string, object> { { "errorCode", "FAIL" }, { "errorMsg", msg } } } };

		// China Telecom: form in, sign = MD5 of the sorted non-empty fields and &appsecret=; answers code (0 ok), trade_state (0 waiting, 1 paid, 2 failed), err_msg.
		private object haipay( string fn, System.Collections.Specialized.NameValueCollection f )
		{
			string secret;
			string sign = string.Join( "&", f.AllKeys.Where( k => k != "sign" ).OrderBy( k => k ).Select( k => k + "=" + f[ k ] ) ) + "&appsecret=";
			if ( !__secrets.TryGetValue( f[ "appid" ] ?? string.Empty, out secret ) || hex( MD5.Create(), sign + secret ) != f[ "sign" ] )
				return new Dictionary<string, object> { { "code", "201" }, { "err_msg", "签名错误" } };
			Dictionary<string, object> o = null;
			if ( f[ "out_trade_no" ] != null ) __orders.TryGetValue( f[ "out_trade_no" ], out o );
			switch ( fn )
			{
				case "micropay":
					if ( o != null ) return new Dictionary<string, object> { { "code", "300" }, { "err_msg", "订单号重复" } };
					// As with passive/create, an auth code beginning 28 gives pay_type 1 and any
					// other gives 0; no wallet is asked, so a new order always waits for
					// /buyer/pay.
					__orders[ f[ "out_trade_no" ] ] = o = new Dictionary<string, object> { { "requestNum", f[ "out_trade_no" ] }, { "customerNum", f[ "appid" ] },
						{ "orderAmount", f[ "total_amount" ] }, { "status", "USERPAYING" }, { "pay_type", f[ "auth_code" ].StartsWith( "28" ) ? 1 : 0 } };
					return haipay_order( o );
				case "refresh":
					return o == null ? new Dictionary<string, object> { { "code", "302" }, { "err_msg", "订单不存在" } } : haipay_order( o );
				case "bill-order":
					DateTime day = DateTime.Parse( f[ "time" ] );
					return new Dictionary<string, object> { { "code", "0" }, { "order_lists", __orders.Values.Where( x => Equals( x[ "customerNum" ], f[ "appid" ] ) && x.ContainsKey( "completeTime" )
						&& DateTime.Parse( Convert.ToString( x[ "completeTime" ] ) ).Date == day.Date ).Select( haipay_order ).ToArray() } };
			}
			return new Dictionary<string, object> { { "code", "304" }, { "err_msg", "接口不存在" } };
		}

		/// <summary>
		/// trade_state is 1 only for a paid order and 0 for every other status, cancelled or
		/// refunded included, so the failed state 2 is never answered.
		/// </summary>
		static Dictionary<string, object> haipay_order( Dictionary<string, object> o ) => new Dictionary<string, object> {
			{ "code", "0" }, { "out_trade_no", o[ "requestNum" ] }, { "trade_id", "T" + o[ "requestNum" ] }, { "total_amount", o[ "orderAmount" ] }, { "pay_type", o[ "pay_type" ] },
			{ "pay_time", o.ContainsKey( "completeTime" ) ? o[ "completeTime" ] : null }, { "trade_state", Convert.ToString( o[ "status" ] ) == "SUCCESS" ? 1 : 0 } };
	}
}
