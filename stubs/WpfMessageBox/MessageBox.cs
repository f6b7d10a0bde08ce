// Stand-in for WPF's MessageBox, compiled into the tests only, so that ExportService and
// UpdateService build on Linux. It records each message shown and answers None: nobody is there
// to click. The program itself uses the real WPF MessageBox.
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK,
        YesNo
    }

    public enum MessageBoxImage
    {
        Error,
        Information
    }

    public enum MessageBoxResult
    {
        None,
        Yes
    }

    public static class MessageBox
    {
        public static List<string> ShownMessages { get; } = new();

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            ShownMessages.Add(messageBoxText);
            return MessageBoxResult.None;
        }
    }
}

namespace System.Windows.Media.TextFormatting
{
    // ExportService imports this WPF namespace; the type only makes the namespace exist here.
    internal static class TextFormattingNamespace
    {
    }
}
