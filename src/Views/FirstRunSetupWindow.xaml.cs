/*
 * Runs the one-time setup dialog that collects an admin password, a default currency and a date
 * format, then stores them through SettingsService. When the service reports an existing
 * installation, the window closes itself on Loaded and the combo boxes are never filled. Otherwise
 * the flow is: the complete button validates the inputs, builds and saves the settings, reloads
 * them to verify, and closes with DialogResult true. The _isClosing flag and DialogResult together
 * tell OnClosing whether to ask the user before cancelling.
 */
using SimplePunchTimeTracker.Services;
using SimplePunchTimeTracker.Models;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Diagnostics;

namespace SimplePunchTimeTracker.Views
{
    public partial class FirstRunSetupWindow : Window
    {
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Set by CompleteSetup before it closes the window, so OnClosing skips the cancel prompt;
        /// it is reset if that close fails.
        /// </summary>
        private bool _isClosing = false;

        public FirstRunSetupWindow(SettingsService settingsService)
        {
            InitializeComponent();
            _settingsService = settingsService;

            // On an existing installation the window closes as soon as it is shown as a dialog,
            // without filling the combo boxes; callers get DialogResult false and no settings are
            // written.
            if (_settingsService.IsExistingInstallation())
            {
                Debug.WriteLine("Preventing setup window for existing installation");
                Loaded += (s, e) =>
                {
                    DialogResult = false;
                    Close();
                };
                return;
            }

            // Skipped on the existing-installation path by the return above.
            InitializeControls();
        }

        private void InitializeControls()
        {
            try
            {
                // Each item pairs the enum value with a label of its name and symbol; items appear
                // in enum declaration order.
                var currencies = Enum.GetValues(typeof(Currency))
                    .Cast<Currency>()
                    .Select(c => new
                    {
                        Value = c,
                        Display = $"{c} ({c.GetSymbol()})"
                    })
                    .ToList();

                DefaultCurrencyComboBox.ItemsSource = currencies;
                DefaultCurrencyComboBox.DisplayMemberPath = "Display";
                // With SelectedValuePath set to "Value", SelectedValue yields the enum itself,
                // which SaveSettingsAndComplete casts straight back to Currency.
                DefaultCurrencyComboBox.SelectedValuePath = "Value";
                DefaultCurrencyComboBox.SelectedValue = Currency.USD;

                var dateFormats = new[]
                {
                    new { Value = DateFormatType.DDMMYYYY, Display = "31/12/2024 (DD/MM/YYYY)" },
                    new { Value = DateFormatType.MMDDYYYY, Display = "12/31/2024 (MM/DD/YYYY)" },
                    new { Value = DateFormatType.YYYYMMDD, Display = "2024-12-31 (YYYY-MM-DD)" }
                };

                DateFormatComboBox.ItemsSource = dateFormats;
                DateFormatComboBox.DisplayMemberPath = "Display";
                DateFormatComboBox.SelectedValuePath = "Value";
                DateFormatComboBox.SelectedValue = DateFormatExtensions.GetDefaultDateFormat();

                Debug.WriteLine("Controls initialized successfully");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error initializing controls: {ex}");
                // If this fails part way, a combo box may have no selection, and ValidateInputs
                // then blocks completion with its own message.
                ShowError("Error initializing application. Please restart.");
            }
        }

        private void CompleteSetupButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hides any message from an earlier attempt; each failing check below shows only
                // its own message.
                ErrorMessage.Visibility = Visibility.Collapsed;
                Debug.WriteLine("Starting setup completion process");

                if (!ValidateInputs())
                {
                    return;
                }

                SaveSettingsAndComplete();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in CompleteSetupButton_Click: {ex}");
                ShowError("An unexpected error occurred. Please try again.");
            }
        }

        /// <summary>
        /// Checks run in order and the first failure wins, so an empty password reports that before
        /// any mismatch. A password of only spaces fails the first check; "abc" fails the length
        /// check and "abcd" passes. The confirm box must match exactly, including case.
        /// </summary>
        private bool ValidateInputs()
        {
            if (string.IsNullOrWhiteSpace(AdminPasswordBox.Password))
            {
                ShowError("Please enter an admin password.");
                return false;
            }

            if (AdminPasswordBox.Password.Length < 4)
            {
                ShowError("Password must be at least 4 characters long.");
                return false;
            }

            if (AdminPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                ShowError("Passwords do not match.");
                return false;
            }

            if (DefaultCurrencyComboBox.SelectedValue == null)
            {
                ShowError("Please select a default currency.");
                return false;
            }

            if (DateFormatComboBox.SelectedValue == null)
            {
                ShowError("Please select a date format.");
                return false;
            }

            return true;
        }

        private void SaveSettingsAndComplete()
        {
            try
            {
                Debug.WriteLine("Creating default settings");

                // The casts rely on SelectedValuePath returning the enum values set up in
                // InitializeControls; ValidateInputs has already ruled out null.
                var settings = _settingsService.CreateDefaultSettings(
                    AdminPasswordBox.Password,
                    (Currency)DefaultCurrencyComboBox.SelectedValue,
                    (DateFormatType)DateFormatComboBox.SelectedValue);

                // Explicitly set trial info and save
                if (settings.TrialInfo != null)
                {
                    // SaveSettings is only called here when TrialInfo is present.
                    settings.TrialInfo.IsInitialized = true;
                    _settingsService.SaveSettings(settings);
                }

                // Verify settings were saved
                var savedSettings = _settingsService.LoadSettings();
                // A missing settings object or an empty admin password after the reload throws
                // into the catch below, so the user sees the save error and the window stays open.
                if (savedSettings == null || string.IsNullOrEmpty(savedSettings.AdminPassword))
                {
                    throw new Exception("Settings verification failed");
                }

                Debug.WriteLine("Settings saved and verified successfully");
                CompleteSetup();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error saving settings: {ex}");
                ShowError("Failed to save settings. Please try again.");
            }
        }

        private void CompleteSetup()
        {
            // Guards against a second completion while the first is still showing its message box
            // or closing.
            if (_isClosing) return;
            _isClosing = true;

            try
            {
                MessageBox.Show(
                    "Initial setup is complete. The application will now start.",
                    "Setup Complete",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // WPF closes a window shown with ShowDialog once DialogResult is set; on a window
                // not shown as a dialog this setter throws, landing in the catch below.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in CompleteSetup: {ex}");
                // Lets a later close attempt go through the cancel prompt again.
                _isClosing = false;
            }
        }

        private void ShowError(string message)
        {
            Debug.WriteLine($"Showing error: {message}");
            // Only one message is shown at a time; each call replaces the previous text.
            ErrorMessage.Text = message;
            ErrorMessage.Visibility = Visibility.Visible;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only a user-started close reaches here with both unset; CompleteSetup sets
            // _isClosing before closing, and the existing-installation path already set
            // DialogResult.
            if (!_isClosing && DialogResult == null)
            {
                var result = MessageBox.Show(
                    "Are you sure you want to cancel the initial setup? The application will close.",
                    "Cancel Setup",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.No)
                {
                    // Cancelling the close keeps the window open with the user's inputs intact.
                    e.Cancel = true;
                    return;
                }

                // A confirmed cancel leaves DialogResult false, so callers see the same result as
                // on the existing-installation path.
                DialogResult = false;
            }
            base.OnClosing(e);
        }
    }
}
