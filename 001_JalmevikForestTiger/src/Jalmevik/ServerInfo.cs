namespace Jalmevik
{
    /// <summary>
    /// Fixed hosts for the vendor services.
    /// </summary>
    public static class ServerInfo
    {
        public static string ElephantHost { get; } = "http://dc.vendor.example:3000";
        public static string ApiHost { get; } = "http://api2.vendor.example:3000";
    }
}
