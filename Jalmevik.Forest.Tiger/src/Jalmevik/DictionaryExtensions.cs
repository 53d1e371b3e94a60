// Typed reads of a row dictionary.
using System.Collections.Generic;

namespace Jalmevik
{
    public static class DictionaryExtensions
    {
        public static double GetDouble(this IDictionary<string, object> row, string key)
        {
            object lo_value;
            return row != null && row.TryGetValue(key, out lo_value) ? (double)g.xdic.ToDecimal(lo_value) : 0;
        }
        // One more row of key/value pairs; the list comes back so that calls chain.
        public static List<g.xdic> Add(this List<g.xdic> list, params object[] pairs)
        {
            list.Add(new g.xdic(pairs));
            return list;
        }
    }
}
