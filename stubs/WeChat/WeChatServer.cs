// Stand-in for the WeChat Official Account card API (card/batchget, get, create, update, membercard/activateuserform/set); keeps each account's cards in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace WeChatStub
{
	public class WeChatServer : IDisposable
	{
		readonly HttpListener __listener = new HttpListener();
		readonly JavaScriptSerializer __json = new JavaScriptSerializer();
		// access_token -> card_id -> card
		readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> __accounts = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();

		// prefix: http://127.0.0.1:port/
		public WeChatServer( string prefix )
		{
			__listener.Prefixes.Add( prefix );
			__listener.Start();
			new Thread( serve ) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			__listener.Close();
		}

		static void Main( string[] args )
		{
			string prefix = args.Length > 0 ? args[ 0 ] : "http://127.0.0.1:7296/";
			using ( new WeChatServer( prefix ) )
			{
				Console.WriteLine( "WeChat card API stand-in on " + prefix );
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

				string body = new StreamReader( ctx.Request.InputStream, Encoding.UTF8 ).ReadToEnd();
				object answer;
				lock ( __accounts )
					answer = handle( ctx.Request.Url.AbsolutePath.Trim( '/' ), ctx.Request.QueryString[ "access_token" ], __json.DeserializeObject( body ) as Dictionary<string, object> );
				byte[] bytes = Encoding.UTF8.GetBytes( __json.Serialize( answer ) );
				ctx.Response.ContentType = "application/json; charset=utf-8";
				ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
				ctx.Response.Close();
			}
		}

		private object handle( string path, string token, Dictionary<string, object> req )
		{
			// Any non-empty access_token is accepted and gets its own empty card store on first
			// use, whereas WeChat rejects tokens it did not issue with 40001.
			if ( string.IsNullOrEmpty( token ) || req == null )
				return error( 40001, "invalid credential, access_token is invalid or not latest" );
			Dictionary<string, Dictionary<string, object>> cards;
			if ( !__accounts.TryGetValue( token, out cards ) )
				__accounts[ token ] = cards = new Dictionary<string, Dictionary<string, object>>();

			if ( path == "card/create" )
			{
				string id = "p" + Guid.NewGuid().ToString( "N" ).Substring( 0, 27 );
				Dictionary<string, object> card = ( Dictionary<string, object> )req[ "card" ];
				// New cards pass review at once here, whereas WeChat first gives them
				// CARD_STATUS_NOT_VERIFY until they are reviewed.
				card[ "status" ] = "CARD_STATUS_VERIFY_OK";
				cards[ id ] = card;
				return ok( "card_id", id );
			}
			if ( path == "card/batchget" )
			{
				object[] status = req.ContainsKey( "status_list" ) ? ( object[] )req[ "status_list" ] : null;
				string[] ids = cards.Where( c => status == null || status.Contains( c.Value[ "status" ] ) ).Select( c => c.Key ).ToArray();
				int offset = Convert.ToInt32( req[ "offset" ] ), count = Convert.ToInt32( req[ "count" ] );
				return ok( "card_id_list", ids.Skip( offset ).Take( count ).ToArray(), "total_num", ids.Length );
			}

			Dictionary<string, object> found;
			if ( !req.ContainsKey( "card_id" ) || !cards.TryGetValue( Convert.ToString( req[ "card_id" ] ), out found ) )
				return error( 40056, "invalid serial code" );
			if ( path == "card/get" )
				return ok( "card", found );
			if ( path == "card/update" )
			{
				string type = Convert.ToString( found[ "card_type" ] ).ToLowerInvariant();
				merge( ( Dictionary<string, object> )found[ type ], ( Dictionary<string, object> )req[ type ] );
				// send_check is always false here, so no update ever sends a card back for review.
				return ok( "send_check", false );
			}
			if ( path == "card/membercard/activateuserform/set" )
			{
				found[ "required_form" ] = req[ "required_form" ];
				found[ "optional_form" ] = req[ "optional_form" ];
				return ok();
			}
			return error( 48001, "api unauthorized" );
		}

		private static void merge( Dictionary<string, object> to, Dictionary<string, object> from )
		{
			foreach ( var pair in from )
			{
				object old;
				if ( to.TryGetValue( pair.Key, out old ) && old is Dictionary<string, object> && pair.Value is Dictionary<string, object> )
					merge( ( Dictionary<string, object> )old, ( Dictionary<string, object> )pair.Value );
				else
					to[ pair.Key ] = pair.Value;
			}
		}

		private static Dictionary<string, object> ok( params object[] pairs )
		{
			Dictionary<string, object> answer = error( 0, "ok" );
			for ( int i = 0; i + 1 < pairs.Length; i += 2 ) answer[ ( string )pairs[ i ] ] = pairs[ i + 1 ];
			return answer;
		}

		private static Dictionary<string, object> error( int code, string message )
		{
			return new Dictionary<string, object> { { "errcode", code }, { "errmsg", message } };
		}
	}
}
