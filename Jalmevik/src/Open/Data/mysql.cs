/*
 * Supplies xsql with MySqlConnector connections, each built from the one connection string given.
 */
using System.Data.Common;
using MySqlConnector;

namespace Open.Data
{
	// MySQL / MariaDB 连接
	public class mysql : xsql
	{
		readonly string __cnnstr;

		public mysql( string cnnstr )
		{
			__cnnstr = cnnstr;
		}

		protected override DbConnection connect()
		{
			return new MySqlConnection( __cnnstr );
		}
	}
}
