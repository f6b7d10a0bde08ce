// Stand-in for MaterialDesignThemes' DialogHost, which no registry here serves. A loaded host is
// found by its Identifier, and Show opens the content in a window owned by the host's window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        private static readonly List<DialogHost> LoadedHosts = new();

        public object? Identifier { get; set; }

        public DialogHost()
        {
            Loaded += (s, e) => LoadedHosts.Add(this);
            Unloaded += (s, e) => LoadedHosts.Remove(this);
        }

        /// <summary>
        /// Shows the content for the loaded host with that identifier; the task completes when the
        /// dialog is closed. Throws when no such host is loaded.
        /// </summary>
        public static Task<object?> Show(object content, object dialogIdentifier)
        {
            var host = LoadedHosts.FirstOrDefault(h => Equals(h.Identifier, dialogIdentifier))
                ?? throw new InvalidOperationException($"No loaded DialogHost has the Identifier '{dialogIdentifier}'.");

            var completion = new TaskCompletionSource<object?>();
            var dialog = new Window
            {
                Content = content,
                Owner = Window.GetWindow(host),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
            dialog.Closed += (s, e) => completion.TrySetResult(null);
            dialog.Show();
            return completion.Task;
        }
    }
}
