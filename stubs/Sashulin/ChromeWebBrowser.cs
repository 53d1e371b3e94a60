// Stands in for the Sashulin CSharpBrowser (Chromium) control: a plain control that shows the address it opened; no page is loaded and no script runs.
using System;
using System.Windows.Forms;

namespace Sashulin
{
    public class CSharpBrowserSettings
    {
        public string DefaultUrl { get; set; }
    }

    public class ChromeWebBrowser : Label
    {
        bool loadPending;

        /// <summary>Raised on the UI thread after OpenUrl, as a page's load ends.</summary>
        public event EventHandler BrowserFrameLoadEnd;

        public void OpenUrl(string url)
        {
            Text = url;
            if (IsHandleCreated) BeginInvoke(new Action(LoadEnd));
            else loadPending = true;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (loadPending) BeginInvoke(new Action(LoadEnd));
            loadPending = false;
        }

        void LoadEnd() => BrowserFrameLoadEnd?.Invoke(this, EventArgs.Empty);

        // No script engine runs here, so a page's script has nothing to act on.
        public void ExecuteScript(string script) { }

        public void SetPopupMenu(ContextMenu menu) => ContextMenu = menu;

        public void SetPopupMenuVisible(bool visible)
        {
            if (!visible) ContextMenu = null;
        }
    }
}
