// The hash that the support and service pages check for a corporation and store.
namespace Jalmevik
{
    public static class Helper
    {
        public static string hash(string text)
        {
            return g.xapi.md5(text);
        }
    }
}
