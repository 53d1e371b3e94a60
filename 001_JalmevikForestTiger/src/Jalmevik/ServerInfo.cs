namespace Jalmevik
{
    /// <summary>
    /// Fixed hosts for the vendor services.
    /// </summary>
    public static class ServerInfo
    {
        public static string ElephantHost => Setting("ElephantHost", "http://dc.vendor.example:3000");
        public static string ApiHost => Setting("ApiHost", "http://api2.vendor.example:3000");
        public static string VendorHost => Setting("VendorHost", "http://api.vendor.example:3000");
        public static string UpdateHost => Setting("UpdateHost", "update.example");
        public static string SupportHost => Setting("SupportHost", "support.vendor.example");
        public static string PortalHost => Setting("PortalHost", "http://portal.vendor.example");
        public static string DownloadHost => Setting("DownloadHost", "http://dl.example:3000");
        public static string CatalogHost => Setting("CatalogHost", "http://api.commodity-catalog.example");
        public static string MallHost => Setting("MallHost", "http://mall.example");

        // [ServerInfo] of the program's ini points a host elsewhere.
        static string Setting(string as_key, string as_default)
        {
            string ls_host = Jalmevik.Forest.Tiger.Program.Options?.GetString("ServerInfo", as_key) ?? string.Empty;
            return ls_host == string.Empty ? as_default : ls_host;
        }
    }
}
