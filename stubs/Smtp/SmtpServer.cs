// Stands in for the mail server the bills are mailed through (SMTP with AUTH LOGIN/PLAIN): checks the login and keeps each message it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpStub
{
	public class SmtpServer : IDisposable
	{
		public class Message
		{
			public string User, From, Data;
			public List<string> To = new List<string>();
		}

		readonly TcpListener __listener;
		readonly string __user, __password;
		public readonly List<Message> Messages = new List<Message>();
		public int Port => ( ( IPEndPoint )__listener.LocalEndpoint ).Port;

		// port 0 takes a free port
		public SmtpServer( int port, string user, string password )
		{
			__user = user;
			__password = password;
			__listener = new TcpListener( IPAddress.Loopback, port );
			__listener.Start();
			new Thread( serve ) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			__listener.Stop();
		}

		// args: port user password
		static void Main( string[] args )
		{
			using ( SmtpServer s = new SmtpServer( args.Length > 0 ? int.Parse( args[ 0 ] ) : 2525, args.Length > 1 ? args[ 1 ] : "mail", args.Length > 2 ? args[ 2 ] : "mail" ) )
			{
				Console.WriteLine( "SMTP stand-in on 127.0.0.1:" + s.Port );
				Thread.Sleep( Timeout.Infinite );
			}
		}

		private void serve()
		{
			while ( true )
			{
				TcpClient client;
				try { client = __listener.AcceptTcpClient(); }
				catch ( Exception ) { return; }
				ThreadPool.QueueUserWorkItem( o =>
				{
					using ( client )
					using ( StreamReader r = new StreamReader( client.GetStream(), Encoding.ASCII ) )
					using ( StreamWriter w = new StreamWriter( client.GetStream(), Encoding.ASCII ) { NewLine = "\r\n", AutoFlush = true } )
						try { session( r, w ); }
						catch ( IOException ) { } // the client went away
				} );
			}
		}

		static string b64( string s ) => Encoding.UTF8.GetString( Convert.FromBase64String( s ) );

		private void session( StreamReader r, StreamWriter w )
		{
			Message m = new Message();
			string user = null;
			w.WriteLine( "220 127.0.0.1 SMTP stand-in" );
			for ( string line; ( line = r.ReadLine() ) != null; )
			{
				string cmd = line.Split( ' ' )[ 0 ].ToUpper();
				// EHLO offers AUTH alone, so there is no STARTTLS; and RSET below answers 250 but
				// keeps the sender and recipients already given, whereas SMTP has RSET drop the
				// mail transaction.
				if ( cmd == "EHLO" ) { w.WriteLine( "250-127.0.0.1" ); w.WriteLine( "250 AUTH LOGIN PLAIN" ); }
				else if ( cmd == "HELO" || cmd == "RSET" || cmd == "NOOP" ) w.WriteLine( "250 OK" );
				else if ( cmd == "AUTH" )
				{
					string[] p = line.Split( ' ' );
					string[] login;
					if ( p[ 1 ].ToUpper() == "PLAIN" ) login = b64( p.Length > 2 ? p[ 2 ] : ask( r, w, "" ) ).Split( '\0' );
					else login = new[] { "", b64( p.Length > 2 ? p[ 2 ] : ask( r, w, "VXNlcm5hbWU6" ) ), b64( ask( r, w, "UGFzc3dvcmQ6" ) ) };
					bool ok = login.Length == 3 && login[ 1 ] == __user && login[ 2 ] == __password;
					user = ok ? login[ 1 ] : null;
					w.WriteLine( ok ? "235 Authentication successful" : "535 Authentication failed" );
				}
				else if ( user == null && ( cmd == "MAIL" || cmd == "RCPT" || cmd == "DATA" ) ) w.WriteLine( "530 Authentication required" );
				else if ( cmd == "MAIL" ) { m = new Message { User = user, From = address( line ) }; w.WriteLine( "250 OK" ); }
				else if ( cmd == "RCPT" ) { m.To.Add( address( line ) ); w.WriteLine( "250 OK" ); }
				else if ( cmd == "DATA" )
				{
					// DATA is taken even when no RCPT was given, where SMTP answers 503 for that
					// order of commands.
					w.WriteLine( "354 End data with <CR><LF>.<CR><LF>" );
					StringBuilder data = new StringBuilder();
					// Only a line beginning with two dots loses its first dot, while SMTP strips
					// the leading dot of any line that starts with one and has more after it.
					for ( string d; ( d = r.ReadLine() ?? throw new IOException( "the client went away" ) ) != "."; ) data.AppendLine( d.StartsWith( ".." ) ? d.Substring( 1 ) : d );
					m.Data = data.ToString();
					lock ( Messages ) Messages.Add( m );
					w.WriteLine( "250 OK queued" );
				}
				else if ( cmd == "QUIT" ) { w.WriteLine( "221 Bye" ); return; }
				else w.WriteLine( "502 Command not implemented" );
			}
		}

		static string ask( StreamReader r, StreamWriter w, string prompt )
		{
			w.WriteLine( "334 " + prompt );
			return r.ReadLine() ?? throw new IOException( "the client went away" );
		}

		static string address( string line ) => line.Substring( line.IndexOf( '<' ) + 1 ).TrimEnd( '>', ' ' );
	}
}
