// Stand-in for the cloud receipt printer services: Xinye (addPrinters, pos, printLabel; sign sha1(user+secret+timestamp)) and Trendit (printer/add, printer/print); keeps each printer's jobs in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace CloudPrinterStub
{
	public class CloudPrinterServer : IDisposable
	{
		readonly HttpListener __listener = new HttpListener();
		readonly JavaScriptSerializer __json = new JavaScriptSerializer();
		readonly string __user, __secret;
		// printer sn -> printed contents, oldest first
		readonly Dictionary<string, List<string>> __printers = new Dictionary<string, List<string>>();

		// prefix: http://127.0.0.1:port/; user and secret: the Xinye developer account
		public CloudPrinterServer( string prefix, string user, string secret )
		{
			__user = user;
			__secret = secret;
			__listener.Prefixes.Add( prefix );
			__listener.Start();
			new Thread( serve ) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			__listener.Close();
		}

		public List<string> Jobs( string sn )
		{
			lock ( __printers )
				return __printers.ContainsKey( sn ) ? new List<string>( __printers[ sn ] ) : null;
		}

		static void Main( string[] args )
		{
			string prefix = args.Length > 0 ? args[ 0 ] : "http://127.0.0.1:7298/";
			using ( new CloudPrinterServer( prefix, args.Length > 2 ? args[ 1 ] : "YOUR_APP_ID", args.Length > 2 ? args[ 2 ] : "YOUR_APP_SECRET" ) )
			{
				Console.WriteLine( "Cloud printer stand-in on " + prefix );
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
			string body = new StreamReader( ctx.Request.InputStream, Encoding.UTF8 ).ReadToEnd();
			object answer;
			lock ( __printers )
				answer = handle( ctx.Request.Url.AbsolutePath, __json.DeserializeObject( body ) as Dictionary<string, object> ?? new Dictionary<string, object>() );
			byte[] bytes = Encoding.UTF8.GetBytes( __json.Serialize( answer ) );
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
			ctx.Response.Close();
		}

		static Dictionary<string, object> reply( int code, string msg )
		{
			return new Dictionary<string, object> { { "code", code }, { "msg", msg }, { "errmsg", msg } };
		}

		string text( Dictionary<string, object> rq, string key )
		{
			return rq.ContainsKey( key ) ? Convert.ToString( rq[ key ] ) : string.Empty;
		}

		private object handle( string path, Dictionary<string, object> rq )
		{
			if ( path.StartsWith( "/api/openapi/xprinter/" ) )
			{
				string sign = BitConverter.ToString( SHA1.Create().ComputeHash( Encoding.UTF8.GetBytes( text( rq, "user" ) + __secret + text( rq, "timestamp" ) ) ) ).Replace( "-", "" );
				if ( text( rq, "user" ) != __user || !sign.Equals( text( rq, "sign" ), StringComparison.OrdinalIgnoreCase ) )
					return reply( -2, "签名错误" );
			}
			switch ( path )
			{
				case "/api/openapi/xprinter/addPrinters":
				{
					int added = 0;
					foreach ( Dictionary<string, object> item in rq.ContainsKey( "items" ) ? (object[])rq[ "items" ] : new object[ 0 ] )
						if ( !__printers.ContainsKey( text( item, "sn" ) ) )
						{
							__printers[ text( item, "sn" ) ] = new List<string>();
							added++;
						}
					return added > 0 ? reply( 0, "ok" ) : reply( 31412, "打印机已添加" );
				}
				case "/printer/add":
					if ( text( rq, "sn" ) == string.Empty ) return reply( 1, "缺少打印机编号" );
					if ( !__printers.ContainsKey( text( rq, "sn" ) ) ) __printers[ text( rq, "sn" ) ] = new List<string>();
					return reply( 0, "ok" );
				case "/api/openapi/xprinter/pos":
				case "/api/openapi/xprinter/printLabel":
				case "/printer/print":
					if ( !__printers.ContainsKey( text( rq, "sn" ) ) ) return reply( 1002, "打印机未添加" );
					// The job is only recorded here for Jobs to return; nothing is printed, unlike
					// the real services, which send it to the printer.
					__printers[ text( rq, "sn" ) ].Add( path.EndsWith( "/pos" ) ? Encoding.Default.GetString( Convert.FromBase64String( text( rq, "content" ) ) ) : text( rq, "content" ) );
					return reply( 0, "ok" );
				default:
					return reply( 404, "no such api" );
			}
		}
	}
}
