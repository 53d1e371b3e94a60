/*
 * Runs SQL with positional ? parameters on a connection that a subclass supplies through connect.
 * Each public method opens its own connection and builds its command through command, then
 * disposes reader, command and connection before returning. createCommand hands out an xcommand
 * that comes back to exec.
 */
using System;
using System.Data.Common;
using Open.Usual;

namespace Open.Data
{
	// 数据库访问: SQL 里的参数写作 ?, 按顺序给值; 每条语句从连接池取一个连接
	public abstract class xsql
	{
		protected abstract DbConnection connect();

		// 第一行数据, 没有数据时为空字典
		public xdic sql_to_dic( string sql, params object[] args )
		{
			xdic dic = new xdic();
			using ( DbConnection cnn = connect() )
			using ( DbCommand cmd = command( cnn, sql, args ) )
			using ( DbDataReader reader = cmd.ExecuteReader() )
			{
				if ( reader.Read() )
					for ( int i = 0; i < reader.FieldCount; i++ )
						dic[ reader.GetName( i ) ] = reader.GetValue( i );
			}
			return dic;
		}

		// 第一行第一列的整数, 没有数据时为 0
		public int int32( string sql, params object[] args )
		{
			using ( DbConnection cnn = connect() )
			using ( DbCommand cmd = command( cnn, sql, args ) )
			{
				object value = cmd.ExecuteScalar();
				// A query with no rows and a NULL first cell both give 0.
				return value == null || value is DBNull ? 0 : Convert.ToInt32( value );
			}
		}

		// 返回影响的行数
		public int exec( string sql, params object[] args )
		{
			using ( DbConnection cnn = connect() )
			using ( DbCommand cmd = command( cnn, sql, args ) )
			{
				return cmd.ExecuteNonQuery();
			}
		}

		public xcommand createCommand( string table )
		{
			return new xcommand( this, table );
		}

		private static DbCommand command( DbConnection cnn, string sql, object[] args )
		{
			cnn.Open();
			DbCommand cmd = cnn.CreateCommand();
			cmd.CommandText = sql;
			foreach ( object arg in args )
			{
				DbParameter param = cmd.CreateParameter();
				// A null argument is sent as DBNull, so the parameter still keeps its place in the
				// order.
				param.Value = arg ?? DBNull.Value;
				cmd.Parameters.Add( param );
			}
			return cmd;
		}
	}
}
