/*
 * Base page for the site. It supplies configured image and API host strings and opens MySQL
 * connections from named connection strings. It also wraps a title and body into a minimal HTML5
 * document and exposes a session wrapper that reads its id from a cookie.
 */
using Open.Usual;
using System;
using System.Data.SqlClient;

namespace Jalmevik
{
	public class zgdatapage : xpage
	{
		// 静态图片
		public string HostImg { get; } = xapiwin.cfgstr( "host.img", "" );

		// API服务器
		public string HostApi { get; } = xapiwin.cfgstr( "host.api", "" );

		protected override Open.Data.xsql GetConnection()
		{
			return getcnn();
		}

		public static Open.Data.xsql getcnn()
		{
			return getcnn( "default" );
		}

		public static Open.Data.xsql getcnn( string cfgname )
		{
			// Each call builds a new connection from config; GetConnection uses the "default"
			// entry.
			return new Open.Data.mysql( xapiwin.cnnstr( cfgname ) );
		}

		public static string html5string( string title, string body )
		{
			return @"<!DOCTYPE html><html><head><meta charset=""utf-8""><meta name=""viewport"" content=""width=device-width,user-scalable=no""><title>" + title + @"</title></head><body>" + body + @"</body></html>";
		}

		private xSession __session = null;
		public xSession Session
		{
			get
			{
				// Created on first access and reused for the rest of this page's lifetime.
				if (__session == null)
				{
					__session = new xSession( this.Context );
				}
				return __session;
			}
		}
	}

	public class xSession
	{
		readonly System.Web.HttpContext __context;

		internal xSession( System.Web.HttpContext context )
		{
			__context = context;
		}

		/// <summary>
		/// Null when the request carries no zgsessid cookie.
		/// </summary>
		public string ID => __context.Request.Cookies[ "zgsessid" ]?.Value;

		[Obsolete("ID")]
		public string SessionID => ID;
	}
}
