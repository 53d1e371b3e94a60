// The exe's folder under its older name.
namespace Jalmevik
{
    public static class ZGConvert
    {
        public static string ApplicationPath
        {
            get { return NoName.ApplicationPath; }
        }
    }
}
