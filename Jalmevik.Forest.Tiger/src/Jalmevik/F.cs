// Start-up of the desktop program: visual styles, the title and the wait box shown while it connects.
using System;
using System.Windows.Forms;

namespace Jalmevik
{
    public static class F
    {
        public static string Title = string.Empty;

        public static void Init(string title)
        {
            Title = title;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        public static void ShowWaitBox()
        {
            u_infobox.setinfo(Title + " 正在启动,请稍候......");
        }

        public static void HideWaitBox()
        {
            u_infobox.setinfo(string.Empty);
        }
    }
}
