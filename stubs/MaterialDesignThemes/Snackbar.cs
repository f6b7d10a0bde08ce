// Stand-in for MaterialDesignThemes' Snackbar and SnackbarMessageQueue, which no registry here
// serves. The bar shows each queued message with its action button for its duration, one at a time.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(3);
        private readonly LinkedList<SnackbarMessage> _pending = new();

        internal event EventHandler? MessageQueued;

        public void Enqueue(object content, object? actionContent, Action<object?>? actionHandler,
            object? actionArgument, bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
        {
            if (!neverConsiderToBeDuplicate && _pending.Any(m => Equals(m.Content, content)))
                return;

            var message = new SnackbarMessage(content, actionContent, actionHandler, actionArgument,
                durationOverride ?? DefaultDuration);
            if (promote)
                _pending.AddFirst(message);
            else
                _pending.AddLast(message);
            MessageQueued?.Invoke(this, EventArgs.Empty);
        }

        internal SnackbarMessage? TakeNext()
        {
            var next = _pending.First?.Value;
            if (next != null) _pending.RemoveFirst();
            return next;
        }
    }

    internal record SnackbarMessage(object Content, object? ActionContent, Action<object?>? ActionHandler,
        object? ActionArgument, TimeSpan Duration);

    public class Snackbar : ContentControl
    {
        private readonly DispatcherTimer _timer = new();
        private SnackbarMessageQueue? _messageQueue;

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            Foreground = Brushes.White;
            _timer.Tick += (s, e) => ShowNext();
        }

        /// <summary>
        /// A plain property in this stub, unlike MaterialDesignThemes, where MessageQueue is a
        /// dependency property; here it can be set from XAML with the markup extension but cannot
        /// be a binding target.
        /// </summary>
        public SnackbarMessageQueue? MessageQueue
        {
            get => _messageQueue;
            set
            {
                if (_messageQueue != null) _messageQueue.MessageQueued -= OnMessageQueued;
                _messageQueue = value;
                if (_messageQueue != null) _messageQueue.MessageQueued += OnMessageQueued;
            }
        }

        private void OnMessageQueued(object? sender, EventArgs e)
        {
            // The timer runs exactly while a message is shown.
            if (!_timer.IsEnabled) ShowNext();
        }

        private void ShowNext()
        {
            _timer.Stop();
            var message = _messageQueue?.TakeNext();
            if (message == null)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            var panel = new DockPanel();
            if (message.ActionContent != null)
            {
                var action = new Button { Content = message.ActionContent, Margin = new Thickness(16, 0, 0, 0) };
                action.Click += (s, e) =>
                {
                    message.ActionHandler?.Invoke(message.ActionArgument);
                    ShowNext();
                };
                DockPanel.SetDock(action, Dock.Right);
                panel.Children.Add(action);
            }
            panel.Children.Add(new ContentPresenter { Content = message.Content, VerticalAlignment = VerticalAlignment.Center });

            // Drawn as a fixed gray bar that simply appears and collapses, unlike
            // MaterialDesignThemes, which styles the Snackbar through its template and animates it
            // in and out.
            Content = new Border { Background = Brushes.DimGray, Padding = new Thickness(16, 8, 16, 8), Child = panel };
            Visibility = Visibility.Visible;
            _timer.Interval = message.Duration;
            _timer.Start();
        }
    }

    /// <summary>{materialDesign:MessageQueue}: a new message queue for a Snackbar.</summary>
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SnackbarMessageQueue();
        }
    }
}
