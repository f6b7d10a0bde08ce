/*
 * Lets the user enter an email address and license key, checks both formats as they type, and
 * passes them to LicenseService for activation. The dialog builds its own SettingsService and
 * gives it to the LicenseService, and shows the remaining trial days at the top. Text edits
 * reformat the key into dash-separated groups and enable the activate button only when both fields
 * match their patterns. A successful activation closes the dialog with DialogResult true; a
 * failure shows the service's message and keeps it open.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;
using System.Text.RegularExpressions;
using SimplePunchTimeTracker.Services;

namespace SimplePunchTimeTracker.Views
{
    public partial class LicenseActivationDialog : Window
    {
        private readonly SettingsService _settingsService;
        private readonly LicenseService _licenseService;
        /// <summary>
        /// Six groups of four uppercase letters or digits joined by dashes, 29 characters in all;
        /// lowercase input does not match.
        /// </summary>
        private static readonly Regex _licenseKeyRegex = new Regex(@"^[A-Z0-9]{4}(-[A-Z0-9]{4}){5}$", RegexOptions.Compiled);
        /// <summary>
        /// Requires text, one at-sign, then a dot with text on both sides, with no whitespace
        /// anywhere.
        /// </summary>
        private static readonly Regex _emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public string LicenseKey => LicenseKeyTextBox.Text;
        public string Email => EmailTextBox.Text;

        public LicenseActivationDialog()
        {
            InitializeComponent();
            _settingsService = new SettingsService();
            _licenseService = new LicenseService(_settingsService);

            UpdateTrialInfo();
            EmailTextBox.Focus();
        }

        public void PositionDialog()
        {
            if (Owner == null) return;

            // Uses Width and Height rather than the rendered sizes; an owner at Left 100 and Width
            // 800 with a dialog 400 wide gives Left 300.
            Left = Owner.Left + (Owner.Width - this.Width) / 2;
            Top = Owner.Top + (Owner.Height - this.Height) / 2;
        }

        private void UpdateTrialInfo()
        {
            var days = _settingsService.GetRemainingTrialDays();
            // Zero or a negative count both show the expired text in red.
            if (days > 0)
            {
                TrialInfoText.Text = $"Trial Version - {days} days remaining";
            }
            else
            {
                TrialInfoText.Text = "Trial period has expired";
                TrialInfoText.Foreground = Brushes.Red;
            }
        }

        private void ValidationFields_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == LicenseKeyTextBox)
            {
                var input = LicenseKeyTextBox.Text.ToUpper();
                // Reformatting happens only while the text has no dash, so a pasted 24-character
                // key is grouped in one step, but once a dash exists later typing is left as
                // entered.
                if (input.Length > 0 && !input.Contains("-"))
                {
                    var formatted = FormatLicenseKey(input);
                    if (formatted != input)
                    {
                        // Setting Text raises this handler again; the new text contains a dash, so
                        // it is not reformatted a second time.
                        LicenseKeyTextBox.Text = formatted;
                        // Moves the caret to the end, since replacing the text would otherwise
                        // reset it.
                        LicenseKeyTextBox.CaretIndex = formatted.Length;
                    }
                }
            }
            UpdateActivateButtonState();
        }

        private void UpdateActivateButtonState()
        {
            bool isEmailValid = IsValidEmail(EmailTextBox.Text);
            bool isLicenseValid = IsValidLicenseKeyFormat(LicenseKeyTextBox.Text);
            ActivateButton.IsEnabled = isEmailValid && isLicenseValid;
        }

        private bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && _emailRegex.IsMatch(email);
        }

        private bool IsValidLicenseKeyFormat(string licenseKey)
        {
            return !string.IsNullOrWhiteSpace(licenseKey) && _licenseKeyRegex.IsMatch(licenseKey);
        }

        private string FormatLicenseKey(string input)
        {
            // Strips everything but uppercase letters and digits, so the caller must uppercase
            // first or lowercase letters are lost.
            input = Regex.Replace(input, @"[^A-Z0-9]", "");

            var formatted = "";
            for (int i = 0; i < input.Length; i++)
            {
                // Puts a dash before every fourth character up to index 20: "ABCDEFGH" becomes
                // "ABCD-EFGH". Characters from index 24 on go into the last group with no dash,
                // which then fails the key pattern.
                if (i > 0 && i % 4 == 0 && i < 24)
                    formatted += "-";
                formatted += input[i];
            }

            return formatted;
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Both formats are checked again here, each with its own warning, before the service
            // is called.
            if (!IsValidEmail(Email))
            {
                MessageBox.Show("Please enter a valid email address.", "Invalid Email",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!IsValidLicenseKeyFormat(LicenseKey))
            {
                MessageBox.Show("Please enter a valid license key in the correct format.", "Invalid Format",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var (success, message) = _licenseService.ActivateLicense(Email, LicenseKey);
            if (success)
            {
                MessageBox.Show("License activated successfully!", "Success",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            else
            {
                // The dialog stays open so the user can correct the input and try again.
                MessageBox.Show(message, "Activation Failed",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shell execution hands the address to the system's default handler; any failure
                // to launch is caught below.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://purchase.example/",
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
                MessageBox.Show(
                    "Unable to open the purchase page. Please visit our website manually.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
