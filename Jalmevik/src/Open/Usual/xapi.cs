/*
 * Shared helpers: a test that treats null like an empty string, and an extension that writes an
 * exception as a trace warning.
 */
using System;
using System.Diagnostics;

namespace Open.Usual
{
	// 常用函数
	public static class xapi
	{
		public static bool empty( string value )
		{
			return string.IsNullOrEmpty( value );
		}

		// 记下异常: detail 为 true 时连同调用栈
		public static void save( this Exception e, bool detail )
		{
			Trace.TraceWarning( detail ? e.ToString() : e.Message );
		}
	}
}
