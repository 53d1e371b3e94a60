// The program's server calls on its current connection (Program.zg).
namespace Jalmevik
{
    /// <summary>
    /// Each method hands its arguments unchanged to the same-named method of
    /// Forest.Tiger.Program.zg, so results and errors come from whichever connection that field
    /// holds at the time of the call.
    /// </summary>
    public static class PubFunction
    {
        public static string GetSQLResult(string sql)
        {
            return Forest.Tiger.Program.zg.GetSQLResult(sql);
        }

        public static string GetString(string sql)
        {
            return Forest.Tiger.Program.zg.GetString(sql);
        }

        public static object GetSQLJSon(string sql)
        {
            return Forest.Tiger.Program.zg.GetSQLJSon(sql);
        }

        public static string GetServerBillid(string corpid, string billCode, string title)
        {
            return Forest.Tiger.Program.zg.GetServerBillid(corpid, billCode, title);
        }
    }
}
