/*
 * Collects column names and values one call at a time, then runs them as one parameterised INSERT
 * through xsql.exec, which binds the values in order to the ? marks.
 */
using System.Collections.Generic;
using System.Linq;

namespace Open.Data
{
	// 按字段逐个给值, 拼成一条带参数的 INSERT
	public class xcommand
	{
		readonly xsql __data;
		readonly string __table;
		readonly List<string> __names = new List<string>();
		readonly List<object> __values = new List<object>();

		internal xcommand( xsql data, string table )
		{
			__data = data;
			__table = table;
		}

		public xcommand addParam( string name, object value )
		{
			__names.Add( name );
			__values.Add( value );
			return this;
		}

		public int insert()
		{
			// For names a and b on table t this gives INSERT INTO t (a,b) VALUES (?,?); table and
			// names go into the text as given.
			string sql = "INSERT INTO " + __table + " (" + string.Join( ",", __names ) + ") VALUES (" + string.Join( ",", __names.Select( n => "?" ) ) + ")";
			return __data.exec( sql, __values.ToArray() );
		}
	}
}
