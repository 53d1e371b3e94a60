// Writes caught exceptions to the log.
using System;

namespace g
{
    public static class xerr
    {
        public static void save_exception(Exception ex)
        {
            save(ex, true);
        }

        /// <summary>
        /// Only the message is logged unless ab_detail is set. Then ex.ToString() adds the type,
        /// inner exceptions and stack trace; save_exception always passes true.
        /// </summary>
        public static void save(Exception ex, bool ab_detail = false)
        {
            xlog.write(xloglevel.error, ab_detail ? ex.ToString() : ex.Message);
        }
    }
}
