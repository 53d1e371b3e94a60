// The program's message boxes; where no user can answer (MAXMIS_NOUI set, another host than the program, no display) the text goes to the console and the log.
using System.Windows.Forms;

namespace System
{
    /// <summary>
    /// Every box except ShowToast goes through NoUI, so the same call either opens a modal dialog
    /// or writes one line to the console and the log.
    /// </summary>
    public static class MsgBox
    {
        internal static bool NoUI
        {
            get
            {
                // NoUI is worked out again on every read, so setting or clearing MAXMIS_NOUI while
                // the program runs changes the next call. The entry-assembly test is true under a
                // test runner, because the runner's exe is the entry assembly, or there is none.
                return Environment.GetEnvironmentVariable("MAXMIS_NOUI") != null
                    || Reflection.Assembly.GetEntryAssembly() != typeof(MsgBox).Assembly
                    || (Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")));
            }
        }

        public static void Show(string text)
        {
            Box(text, "提示", MessageBoxIcon.Information);
        }

        public static void ShowError(string text, params object[] args)
        {
            // The text is formatted only when arguments are passed, so a message that holds
            // literal braces and has no arguments is shown as it is.
            Box(args.Length > 0 ? string.Format(text, args) : text, "错误", MessageBoxIcon.Error);
        }

        public static void ShowWarning(string text)
        {
            Box(text, "警告", MessageBoxIcon.Warning);
        }

        public static void ShowToast(string text, string caption = "")
        {
            // The toast hides itself after 2000 ms. A caption goes in front with a colon: caption
            // "Save" and text "ok" show "Save: ok".
            u_infobox.show(string.IsNullOrEmpty(caption) ? text : caption + ": " + text, 2000);
        }

        public static DialogResult AnswerYesNo(string text)
        {
            if (NoUI)
            {
                Write("询问", text);
                // With no user, the answer comes from the variable itself. Only the value yes, in
                // any case, gives Yes. So MAXMIS_NOUI=1, or an unset variable when NoUI holds for
                // another reason, answers No.
                return string.Equals(Environment.GetEnvironmentVariable("MAXMIS_NOUI"), "yes", StringComparison.OrdinalIgnoreCase) ? DialogResult.Yes : DialogResult.No;
            }
            return MessageBox.Show(text, "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        static void Box(string text, string title, MessageBoxIcon icon)
        {
            if (NoUI) Write(title, text);
            else MessageBox.Show(text, title, MessageBoxButtons.OK, icon);
        }

        internal static void Write(string title, string text)
        {
            Console.WriteLine("[" + title + "] " + text);
            g.xlog.write(title + ": " + text);
        }
    }
}
