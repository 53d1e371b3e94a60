using System.Windows.Forms;

namespace System
{
    /// <summary>
    /// The program's message boxes. With no interactive user (or MAXMIS_NOUI set) nothing is shown:
    /// the text goes to the console and the log, and AnswerYesNo answers Yes only when MAXMIS_NOUI is "yes".
    /// </summary>
    public static class MsgBox
    {
        /// <summary>The shared helpers under their other name (using base_function = System.MsgBox.CommonFunction).</summary>
        public class CommonFunction : Jalmevik.base_function
        {
        }

        internal static bool NoUI
        {
            get { return !Environment.UserInteractive || Environment.GetEnvironmentVariable("MAXMIS_NOUI") != null; }
        }

        public static void Show(string text)
        {
            Box(text, "提示", MessageBoxIcon.Information);
        }

        public static void ShowError(string text)
        {
            Box(text, "错误", MessageBoxIcon.Error);
        }

        public static void ShowWarning(string text)
        {
            Box(text, "警告", MessageBoxIcon.Warning);
        }

        /// <summary>A short note that closes itself after two seconds.</summary>
        public static void ShowToast(string text)
        {
            u_infobox.show(text, 2000);
        }

        public static DialogResult AnswerYesNo(string text)
        {
            if (NoUI)
            {
                Write("询问", text);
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
