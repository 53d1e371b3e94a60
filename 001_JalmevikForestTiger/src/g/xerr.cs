using System;

namespace g
{
    /// <summary>Writes caught exceptions to the log.</summary>
    public static class xerr
    {
        public static void save_exception(Exception ex)
        {
            save(ex, true);
        }

        /// <summary>Logs the message, and with ab_detail the stack trace as well.</summary>
        public static void save(Exception ex, bool ab_detail = false)
        {
            xlog.write(xloglevel.error, ab_detail ? ex.ToString() : ex.Message);
        }
    }
}
