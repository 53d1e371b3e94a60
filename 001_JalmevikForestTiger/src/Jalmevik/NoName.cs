using System;
using System.IO;
using System.Reflection;

namespace Jalmevik
{
    /// <summary>Where the program runs from and under which name (maxmis, mislite, elvatix ... share the code).</summary>
    public static class NoName
    {
        /// <summary>The exe's folder, without a trailing separator.</summary>
        public static readonly string ApplicationPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>The exe's file name without extension ("maxmis" when there is no entry assembly).</summary>
        public static string ModuleFileName = Assembly.GetEntryAssembly() == null
            ? "maxmis" : Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

        /// <summary>The code in a "[code]name" text; the text itself when it has no brackets.</summary>
        public static string GetQuoteID(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            int li_start = text.IndexOf('[');
            int li_end = li_start < 0 ? -1 : text.IndexOf(']', li_start + 1);
            return li_end < 0 ? text : text.Substring(li_start + 1, li_end - li_start - 1);
        }
    }
}
