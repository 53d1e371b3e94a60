// Where the program runs from and under which name (maxmis, mislite, elvatix ... share the code).
using System;
using System.IO;
using System.Reflection;

namespace Jalmevik
{
    public static class NoName
    {
        /// <summary>
        /// Trailing slashes are trimmed, so callers add their own separator, as in ApplicationPath
        /// + "\\ResultFile\\...".
        /// </summary>
        public static readonly string ApplicationPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// Falls back to maxmis when there is no entry assembly.
        /// </summary>
        public static string ModuleFileName = Assembly.GetEntryAssembly() == null
            ? "maxmis" : Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// "Shop [A01] x" gives A01; with no [ or no ] after it the whole text comes back, and null
        /// or empty gives the empty string.
        /// </summary>
        public static string GetQuoteID(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            int li_start = text.IndexOf('[');
            int li_end = li_start < 0 ? -1 : text.IndexOf(']', li_start + 1);
            return li_end < 0 ? text : text.Substring(li_start + 1, li_end - li_start - 1);
        }
    }
}
