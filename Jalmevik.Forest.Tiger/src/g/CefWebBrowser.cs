// The maker's browser control and its settings, on top of the Sashulin browser control.
namespace g
{
    public class CefWebBrowserSettings : Sashulin.CSharpBrowserSettings
    {
    }

    public class CefWebBrowser : Sashulin.ChromeWebBrowser
    {
        public string Url { get; set; }

        /// <summary>Opens the settings' default page, if they name one.</summary>
        public void Initialize(CefWebBrowserSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.DefaultUrl)) OpenUrl(settings.DefaultUrl);
        }
    }
}
