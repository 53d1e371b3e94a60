// Settings text by name (keys ignore case; a missing key reads as null).
using System;
using System.Collections.Generic;

namespace g
{
    public class xdicstring : Dictionary<string, string>
    {
        public xdicstring() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new string this[string key]
        {
            get
            {
                string ls_value;
                return TryGetValue(key, out ls_value) ? ls_value : null;
            }
            set { base[key] = value; }
        }
    }
}
