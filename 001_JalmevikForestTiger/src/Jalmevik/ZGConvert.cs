namespace Jalmevik
{
    /// <summary>The exe's folder under its older name.</summary>
    public static class ZGConvert
    {
        public static string ApplicationPath
        {
            get { return NoName.ApplicationPath; }
        }
    }
}
