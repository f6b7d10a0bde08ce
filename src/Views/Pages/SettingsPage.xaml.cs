/*
 * Backs the settings page: it loads the stored settings into combo boxes, notices when a value
 * differs from what was loaded, and saves the rounding interval, default currency, date format and
 * an optional new admin password. Each selection and password handler compares against
 * _originalSettings and enables the save button. Saving re-reads the stored settings, applies the
 * page's values, notifies the main window and makes the result the new baseline. A license section
 * shows trial or license status from SettingsService and opens an activation dialog, passing the
 * entered email and key to LicenseService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;

namespace SimplePunchTimeTracker.Views.Pages
{
    public partial class SettingsPage : Page
    {
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Baseline that the change handlers compare against; it is replaced by the saved object
        /// after each successful save.
        /// </summary>
        private AppSettings _originalSettings;
        /// <summary>
        /// Set by any handler that sees a difference and cleared only by loading or a successful
        /// save. Choosing the original value again does not clear it.
        /// </summary>
        private bool _hasChanges;
        private readonly LicenseService _licenseService;

        public SettingsPage()
        {
            InitializeComponent();
            _settingsService = new SettingsService();
            // Receives this page's SettingsService, so activation and the status display use the
            // same service instance.
            _licenseService = new LicenseService(_settingsService);
            LoadSettings();
            UpdateLicenseStatus();
        }

        private void LoadSettings()
        {
            // Loaded before any selection is set, because setting a selection can raise a handler
            // that reads this field.
            _originalSettings = _settingsService.LoadSettings();

            // Set rounding interval selection
            int[] roundingValues = new[] { 5, 10, 15 };
            // The index maps to the interval as (index + 1) * 5, the same mapping the handler and
            // the save use, so 10 gives index 1. A stored value not in the array gives -1, which
            // leaves nothing selected.
            RoundingIntervalComboBox.SelectedIndex = Array.IndexOf(roundingValues, _originalSettings.RoundingInterval);

            // Set up currency combo box
            DefaultCurrencyComboBox.ItemsSource = Enum.GetValues(typeof(Currency))
                .Cast<Currency>()
                .Select(c => new
                {
                    Value = c,
                    Display = $"{c} ({c.GetSymbol()})"
                });
            // The items are anonymous objects, and these paths name their Display and Value
            // properties. SelectedValue is therefore a Currency, which the handler and the save
            // cast back.
            DefaultCurrencyComboBox.DisplayMemberPath = "Display";
            DefaultCurrencyComboBox.SelectedValuePath = "Value";
            DefaultCurrencyComboBox.SelectedValue = _originalSettings.DefaultCurrency;

            // Set up date format combo box
            SetupDateFormatComboBox();

            // Reset last, after the selections above may have raised handlers, so a fresh load
            // never counts as a change.
            _hasChanges = false;
            SaveSettingsButton.IsEnabled = false;
        }

        private void SetupDateFormatComboBox()
        {
            // Each display string is fixed sample text; only Value is stored in the settings.
            var dateFormats = new List<DateFormatViewModel>
            {
                new(DateFormatType.DDMMYYYY, "31/12/2024 (DD/MM/YYYY)"),
                new(DateFormatType.MMDDYYYY, "12/31/2024 (MM/DD/YYYY)"),
                new(DateFormatType.YYYYMMDD, "2024-12-31 (YYYY-MM-DD)")
            };

            DateFormatComboBox.ItemsSource = dateFormats;
            DateFormatComboBox.DisplayMemberPath = "Display";
            DateFormatComboBox.SelectedValuePath = "Value";
            DateFormatComboBox.SelectedValue = _originalSettings.DateFormat;
        }

        private void DateFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern match skips the event while nothing is selected.
            if (DateFormatComboBox.SelectedValue is DateFormatType selectedFormat)
            {
                if (_originalSettings.DateFormat != selectedFormat)
                {
                    _hasChanges = true;
                    SaveSettingsButton.IsEnabled = true;
                }
            }
        }

        private void UpdateLicenseStatus()
        {
            var (isValid, message) = _settingsService.CheckApplicationStatus();

            // The trial flag chooses the view. The status message from CheckApplicationStatus is
            // shown only in the non-trial branch.
            if (_settingsService.IsTrialVersion())
            {
                LicenseStatusText.Text = "Trial";
                int remainingDays = _settingsService.GetRemainingTrialDays();
                // Settings are read again to get the last online verification time; without one,
                // the text reads offline mode.
                var settings = _settingsService.LoadSettings();
                string onlineStatus = settings.LastVerifiedTime.HasValue
                    ? $"Last online verification: {settings.LastVerifiedTime.Value.ToLocalTime():g}"
                    : "Offline mode";

                TrialInfoText.Text = $"Trial Period: {remainingDays} days remaining\n{onlineStatus}";

                // Five or fewer days turns the text orange, so 5 days is orange and 6 keeps the
                // default colour.
                if (remainingDays <= 5)
                {
                    TrialInfoText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);
                }

                ActivateLicenseButton.Visibility = Visibility.Visible;
            }
            else
            {
                LicenseStatusText.Text = message;
                TrialInfoText.Text = string.Empty;
                // Hiding the button means activation is offered only while the app is in trial.
                ActivateLicenseButton.Visibility = Visibility.Collapsed;
            }
        }

        private void RoundingIntervalComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RoundingIntervalComboBox.SelectedIndex >= 0)
            {
                // Example: index 2 gives (2 + 1) * 5 = 15.
                int newValue = (RoundingIntervalComboBox.SelectedIndex + 1) * 5; // 5, 10, 15
                if (_originalSettings.RoundingInterval != newValue)
                {
                    _hasChanges = true;
                    SaveSettingsButton.IsEnabled = true;
                }
            }
        }

        private void DefaultCurrencyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DefaultCurrencyComboBox.SelectedValue is Currency selectedCurrency)
            {
                if (_originalSettings.DefaultCurrency != selectedCurrency)
                {
                    _hasChanges = true;
                    SaveSettingsButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Any non-empty box enables saving. Emptying all the boxes again does not disable it.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Only enable save button if there are changes or if password fields are filled
            if (!string.IsNullOrEmpty(NewPasswordBox.Password) ||
                !string.IsNullOrEmpty(CurrentPasswordBox.Password) ||
                !string.IsNullOrEmpty(ConfirmPasswordBox.Password))
            {
                _hasChanges = true;
                SaveSettingsButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true without checking when all three boxes are empty, which means no password
        /// change. Otherwise the checks run in order: current password present, current password
        /// matches the stored hash, new password present, confirmation equal. The first failure
        /// shows a warning, focuses the relevant box and returns false.
        /// </summary>
        private bool ValidatePasswordChange()
        {
            // Skip validation if no password fields are filled
            if (string.IsNullOrEmpty(NewPasswordBox.Password) &&
                string.IsNullOrEmpty(CurrentPasswordBox.Password) &&
                string.IsNullOrEmpty(ConfirmPasswordBox.Password))
            {
                return true;
            }

            // Check if current password is entered
            if (string.IsNullOrEmpty(CurrentPasswordBox.Password))
            {
                MessageBox.Show("Please enter your current password.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                CurrentPasswordBox.Focus();
                return false;
            }

            // Verify current password
            if (!SettingsService.VerifyPassword(CurrentPasswordBox.Password, _originalSettings.AdminPassword))
            {
                MessageBox.Show("Current password is incorrect.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                CurrentPasswordBox.Focus();
                return false;
            }

            // Check new password is entered
            if (string.IsNullOrEmpty(NewPasswordBox.Password))
            {
                MessageBox.Show("Please enter a new password.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                NewPasswordBox.Focus();
                return false;
            }

            // Check if new passwords match
            if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                MessageBox.Show("New passwords do not match.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                NewPasswordBox.Focus();
                return false;
            }

            return true;
        }

        private void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // A typed new password lets the click through even when the change flag is clear.
            if (!_hasChanges && string.IsNullOrEmpty(NewPasswordBox.Password))
                return;

            // Validate password change if attempting
            if (!ValidatePasswordChange())
            {
                return;
            }

            try
            {
                // Disabled during the save and left disabled on success; only the catch re-enables
                // it. Settings are then re-read so that fields this page does not set keep their
                // stored values.
                SaveSettingsButton.IsEnabled = false;

                // Instead of creating a new settings object, update the existing one
                var updatedSettings = _settingsService.LoadSettings() ?? _originalSettings;

                // Update only the fields that have changed
                updatedSettings.RoundingInterval = (RoundingIntervalComboBox.SelectedIndex + 1) * 5;
                // These casts throw if a combo box has no selection, and the catch below reports
                // that.
                updatedSettings.DefaultCurrency = (Currency)DefaultCurrencyComboBox.SelectedValue;
                updatedSettings.DateFormat = (DateFormatType)DateFormatComboBox.SelectedValue;

                // Only update password if a new one is provided
                if (!string.IsNullOrEmpty(NewPasswordBox.Password))
                {
                    // Only the hash is stored; the plain text stays in the box until the boxes are
                    // cleared below.
                    updatedSettings.AdminPassword = SettingsService.HashPassword(NewPasswordBox.Password);
                }

                _settingsService.SaveSettings(updatedSettings);
                // Becomes the new baseline, so later selections compare against what was just
                // saved.
                _originalSettings = updatedSettings;

                _hasChanges = false;
                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    // Lets the main window react to the new settings; skipped when the
                    // application's main window is not a MainWindow.
                    mainWindow.OnSettingsUpdated();
                }

                // Clear password fields
                CurrentPasswordBox.Clear();
                // With all three boxes empty, the password handler no longer enables saving.
                NewPasswordBox.Clear();
                ConfirmPasswordBox.Clear();

                // Shows a three-second confirmation with an OK action that does nothing.
                SettingsSnackbar.MessageQueue.Enqueue(
                    "Settings saved successfully",
                    "OK",
                    param => { },
                    null,
                    false,
                    true,
                    TimeSpan.FromSeconds(3));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // Re-enabled so the user can retry. If SaveSettings threw, _hasChanges is still
                // true, because it is cleared only after that call succeeds.
                SaveSettingsButton.IsEnabled = true;
            }
        }

        private void ActivateLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new LicenseActivationDialog();
            dialog.Owner = Window.GetWindow(this);
            // The owning window is assigned before the dialog is positioned and shown.
            dialog.PositionDialog();

            // ShowDialog returns a nullable bool, and only an explicit true goes on to activation,
            // so cancelling or closing the dialog does nothing.
            if (dialog.ShowDialog() == true)
            {
                var (success, message) = _licenseService.ActivateLicense(dialog.Email, dialog.LicenseKey);
                if (success)
                {
                    MessageBox.Show(
                        "License activated successfully!",
                        "Success",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    // Refreshing can take the page out of trial mode and hide the activate button.
                    UpdateLicenseStatus();
                }
                else
                {
                    MessageBox.Show(
                        $"License activation failed: {message}",
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The property names must match the DisplayMemberPath and SelectedValuePath strings set in
        /// SetupDateFormatComboBox.
        /// </summary>
        private class DateFormatViewModel
        {
            public DateFormatType Value { get; }
            public string Display { get; }

            public DateFormatViewModel(DateFormatType value, string display)
            {
                Value = value;
                Display = display;
            }
        }
    }
}
