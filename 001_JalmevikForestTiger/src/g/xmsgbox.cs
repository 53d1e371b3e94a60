namespace g
{
    /// <summary>Message box called from the browser pages' script host.</summary>
    public static class xmsgbox
    {
        public static void info(string text)
        {
            System.MsgBox.Show(text);
        }
    }
}
