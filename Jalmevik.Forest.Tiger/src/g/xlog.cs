// The log file userdata/log/yyyyMMdd.log beside the exe; the pipe log copies each line to the console.
using System;
using System.IO;

namespace g
{
    public enum xloglevel { debug, info, error }

    public static class xlog
    {
        static readonly object io_lock = new object();
        static string is_pipe_name = null;
        static xloglevel il_level = xloglevel.info;

        /// <summary>
        /// Sets both fields at once; the level filters only the console copy, while the file gets
        /// every line.
        /// </summary>
        public static void enable_pipe_log(xloglevel level, string name)
        {
            il_level = level;
            is_pipe_name = name;
        }

        public static void write(string text)
        {
            write(xloglevel.info, text);
        }

        internal static void write(xloglevel level, string text)
        {
            // The timestamp is taken before the lock, so file order follows lock order rather than
            // strict time order.
            string ls_line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + text;
            lock (io_lock)
            {
                try
                {
                    string ls_dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "userdata", "log");
                    Directory.CreateDirectory(ls_dir);
                    // The file name comes from today's date at each write, so lines written after
                    // midnight go to the next day's file.
                    File.AppendAllText(Path.Combine(ls_dir, DateTime.Today.ToString("yyyyMMdd") + ".log"), ls_line + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                // This runs even when the file write failed. It compares enum order debug < info <
                // error, so an info line is dropped when the pipe level is error.
                if (is_pipe_name != null && level >= il_level) Console.Error.WriteLine(is_pipe_name + ": " + ls_line);
            }
        }
    }
}
