using System.Collections.Generic;

namespace Jalmevik
{
    /// <summary>Typed reads of a row dictionary.</summary>
    public static class DictionaryExtensions
    {
        /// <summary>The value as a number; 0 when missing, null or not a number.</summary>
        public static double GetDouble(this IDictionary<string, object> row, string key)
        {
            object lo_value;
            return row != null && row.TryGetValue(key, out lo_value) ? (double)g.xdic.ToDecimal(lo_value) : 0;
        }
    }
}
