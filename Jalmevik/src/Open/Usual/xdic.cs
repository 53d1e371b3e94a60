using System;
using System.Collections.Generic;

namespace Open.Usual
{
	// 数据字典: 键不分大小写, 存放一行数据或一个 JSON 对象
	public class xdic : Dictionary<string, object>
	{
		public xdic() : base( StringComparer.OrdinalIgnoreCase )
		{
		}

		// new xdic( "card_id", cardid, "member_card", dic )
		public xdic( params object[] pairs ) : this()
		{
			for ( int i = 0; i + 1 < pairs.Length; i += 2 )
				this[ Convert.ToString( pairs[ i ] ) ] = pairs[ i + 1 ];
		}

		// 没有这个键或值为空时返回 string.Empty
		public string str( string key )
		{
			object value;
			return TryGetValue( key, out value ) ? Convert.ToString( value ) : string.Empty;
		}

		public int int32( string key )
		{
			object value;
			if ( !TryGetValue( key, out value ) || value == null || value is DBNull ) return 0;
			return Convert.ToInt32( value );
		}

		// 按 "card.member_card.base_info" 这样的路径取下层的值, 没有时返回 null
		public object query( string path )
		{
			object value = this;
			foreach ( string key in path.Split( '.' ) )
			{
				xdic dic = value as xdic;
				if ( dic == null || !dic.TryGetValue( key, out value ) ) return null;
			}
			return value;
		}

		// 微信接口的应答: errcode 为 0 表示成功
		public bool wxok()
		{
			return int32( "errcode" ) == 0;
		}
	}
}
