/*
 * Reads web.config through ConfigurationManager; a missing appSetting falls back to the given
 * default, while cnnstr expects the named connection string to exist.
 */
using System.Configuration;

namespace Open.Usual
{
	// 站点配置: web.config 的 appSettings 和 connectionStrings
	public static class xapiwin
	{
		public static string cfgstr( string key, string defvalue )
		{
			return ConfigurationManager.AppSettings[ key ] ?? defvalue;
		}

		public static string cnnstr( string name )
		{
			return ConfigurationManager.ConnectionStrings[ name ].ConnectionString;
		}
	}
}
