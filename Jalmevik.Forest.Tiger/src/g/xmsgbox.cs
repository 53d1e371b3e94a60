// Message box called from the browser pages' script host.
namespace g
{
    public static class xmsgbox
    {
        public static void info(string text)
        {
            System.MsgBox.Show(text);
        }
    }
}
