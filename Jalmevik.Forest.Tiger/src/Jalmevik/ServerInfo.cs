namespace Jalmevik
{
    /// <summary>
    /// Hosts of the vendor services.
    /// </summary>
    public static class ServerInfo
    {
        public static string ElephantHost => Setting("ElephantHost", Vendor);
        public static string ApiHost => Setting("ApiHost", Vendor);
        public static string VendorHost => Setting("VendorHost", Vendor);
        public static string UpdateHost => Setting("UpdateHost", "127.0.0.1");
        public static string SupportHost => Setting("SupportHost", "127.0.0.1");
        public static string ConfigHost => Setting("ConfigHost", "127.0.0.1");
        public static string TemplateHost => Setting("TemplateHost", "127.0.0.1");
        public static string MaterialHost => Setting("MaterialHost", "127.0.0.1");
        public static string PortalHost => Setting("PortalHost", Server);
        public static string DownloadHost => Setting("DownloadHost", Server);
        public static string CatalogHost => Setting("CatalogHost", Server);
        public static string MallHost => Setting("MallHost", Server);
        public static string ServiceHost => Setting("ServiceHost", Vendor);
        public static string SmsHost => Setting("SmsHost", Vendor);
        public static string IotHost => Setting("IotHost", Vendor);

        // Unset hosts are the stand-ins here: the vendor API on 7300, the application server on 7295 (update and help files, common settings, voucher templates and the material library on 7299).
        const string Vendor = "http://127.0.0.1:7300", Server = "http://127.0.0.1:7295";

        // [ServerInfo] of the program's ini points a host elsewhere.
        static string Setting(string as_key, string as_default)
        {
            string ls_host = Jalmevik.Forest.Tiger.Program.Options?.GetString("ServerInfo", as_key) ?? string.Empty;
            return ls_host == string.Empty ? as_default : ls_host;
        }
    }
}
