using System;
using System.Collections.Generic;

namespace g
{
    /// <summary>
    /// The framework's row and parameter bag: a string-keyed dictionary whose keys ignore case.
    /// </summary>
    public class xdic : Dictionary<string, object>
    {
        public xdic() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
        /// <summary>Built from key/value pairs: new xdic("code", "A", "title", "B").</summary>
        public xdic(params object[] pairs) : this()
        {
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                this[Convert.ToString(pairs[i])] = pairs[i + 1];
        }
    }
}
