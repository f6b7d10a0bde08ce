/*
 * Collects a four-digit PIN from the keyboard or from on-screen number buttons, and exposes it
 * through EnteredPin once the dialog closes with DialogResult true. Typed text and button clicks
 * both change PinBox, whose PasswordChanged event keeps the hint text and OK button in step.
 * Enter, OK, Escape and Cancel close the dialog, and PositionDialog places it over the button that
 * opened it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace SimplePunchTimeTracker.Views
{
    public partial class PinDialog : Window
    {
        /// <summary>
        /// Matches any run of non-digits, so a match means the input must be rejected.
        /// </summary>
        private static readonly Regex NumericOnly = new Regex("[^0-9]+");

        public string EnteredPin => PinBox.Password;

        public PinDialog()
        {
            InitializeComponent();
            // Focus is set once the window is loaded so typing goes straight into the PIN box.
            Loaded += (s, e) => PinBox.Focus();

            // Handled at window level so Escape cancels wherever focus is.
            PreviewKeyDown += PinDialog_PreviewKeyDown;

            PinBox.PasswordChanged += PinBox_PasswordChanged;
        }

        private void PinBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdatePinIndicator();
        }

        private void UpdatePinIndicator()
        {
            // Length 1 gives "Enter 3 more digits" and length 3 gives "Enter 1 more digit"; OK is
            // enabled only at exactly four.
            var needed = 4 - PinBox.Password.Length;
            PinLengthIndicator.Text = needed <= 0 ? "PIN complete" :
                $"Enter {needed} more digit{(needed != 1 ? "s" : "")}";
            OkButton.IsEnabled = PinBox.Password.Length == 4;
        }

        public void PositionDialog(Button sourceButton)
        {
            if (sourceButton == null) return;

            var buttonPosition = sourceButton.PointToScreen(new Point(0, 0));

            // Centres the dialog over the button and its middle on the button's top edge: a button
            // at X 500 and 100 wide with a 300-wide dialog gives X 400.
            double xPosition = buttonPosition.X + (sourceButton.ActualWidth - this.Width) / 2;
            double yPosition = buttonPosition.Y - (this.Height / 2);

            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;

            // Clamping keeps the dialog within the primary screen's bounds on each axis.
            if (xPosition < 0) xPosition = 0;
            if (xPosition + this.Width > screenWidth)
                xPosition = screenWidth - this.Width;

            if (yPosition < 0) yPosition = 0;
            if (yPosition + this.Height > screenHeight)
                yPosition = screenHeight - this.Height;

            Left = xPosition;
            Top = yPosition;
        }

        private void PinBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects non-digits and any character once four are entered, matching the cap in
            // NumberButton_Click.
            e.Handled = NumericOnly.IsMatch(e.Text) || PinBox.Password.Length >= 4;
        }

        private void PinBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (PinBox.Password.Length == 4)
                {
                    DialogResult = true;
                    Close();
                }
                // Enter is consumed even when the PIN is short, so it goes no further.
                e.Handled = true;
            }
        }

        private void PinDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
                e.Handled = true;
            }
        }

        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && PinBox.Password.Length < 4)
            {
                // Appends the button's label text, so each number button's Content is expected to
                // be a single digit.
                PinBox.Password += button.Content.ToString();
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            PinBox.Password = "";
        }

        private void BackspaceButton_Click(object sender, RoutedEventArgs e)
        {
            if (PinBox.Password.Length > 0)
            {
                PinBox.Password = PinBox.Password.Substring(0, PinBox.Password.Length - 1);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the length check so the dialog only closes with four digits.
            if (PinBox.Password.Length == 4)
            {
                DialogResult = true;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
