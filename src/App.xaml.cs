/*
 * Runs the application's startup sequence and holds small shared UI helpers. OnStartup builds the
 * services around one shared SettingsService. Control then passes through first-run setup, a clock
 * check for trial installs, trial initialisation, license status and activation dialogs, an update
 * check, and finally the main window. Several of these steps can end the process instead, and a
 * trial install keeps a dispatcher timer that repeats the clock check. Static helpers let other
 * code show message boxes and DialogHost content, and ActiveWorker pairs a worker name with a
 * punch-in time kept as text.
 */
using System.Windows;
using System.Windows.Controls;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using SimplePunchTimeTracker.Views;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SimplePunchTimeTracker
{
    public partial class App : Application
    {
        /// <summary>
        /// These are set once in OnStartup and then read by the timer and dialog methods, so those
        /// methods assume OnStartup has already run.
        /// </summary>
        private DatabaseService _databaseService;
        private SettingsService _settingsService;
        private LicenseService _licenseService;
        private UpdateService _updateService;
        private TimeValidationService _timeValidationService;
        /// <summary>
        /// Used both as the shell target for opening the purchase page and as the text shown in the
        /// license prompt and failure messages.
        /// </summary>
        private const string WEBSITE_URL = "https://vendor-site.example/";

        /// <summary>
        /// This is async void so it can await the checks; the try block still covers the code after
        /// each await, so a failure at any stage lands in the single catch below.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                // Initialize services first
                _settingsService = new SettingsService();
                // The same SettingsService instance goes to the license, update and time services,
                // so the trial and license state that any of them reads comes from one place.
                _licenseService = new LicenseService(_settingsService);
                _databaseService = new DatabaseService();
                _updateService = new UpdateService(_settingsService);
                _timeValidationService = new TimeValidationService(_settingsService);

                // Load settings and check for existing installation
                var settings = _settingsService.LoadSettings();
                bool isExisting = _settingsService.IsExistingInstallation();

                // Configure application to not shutdown when the setup or main window is closed;
                // MainWindow shuts it down when it is closed.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // Show first run setup window for new installations
                if (!isExisting || (settings == null && !isExisting))
                {
                    Debug.WriteLine("New installation detected, showing setup window");
                    // Modal setup blocks until finished. Closing it without success shuts down; on
                    // success startup goes on through the trial, license and update checks to the
                    // main window.
                    var setupWindow = new FirstRunSetupWindow(_settingsService);
                    // ShowDialog returns a nullable bool, and GetValueOrDefault turns a null
                    // result into false, so only an explicit true lets startup continue.
                    if (!setupWindow.ShowDialog().GetValueOrDefault())
                    {
                        // User closed the setup window without completing it
                        Shutdown();
                        return;
                    }
                }

                // Check time validation for trial versions
                if (_settingsService.IsTrialVersion())
                {
                    try
                    {
                        // The asynchronous validation is awaited first, and only then does the
                        // synchronous ValidateTime supply the pass flag and message that decide
                        // whether to exit.
                        await _timeValidationService.ValidateTimeAsync();
                        var (isTimeValid, timeMessage) = _timeValidationService.ValidateTime();
                        
                        if (!isTimeValid)
                        {
                            MessageBox.Show(timeMessage,
                                "Time Validation Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            // Environment.Exit ends the process at once rather than going through
                            // the Application shutdown path used elsewhere in this method.
                            Environment.Exit(0);
                            return;
                        }
                    }
                    catch (TimeValidationService.TimeManipulationException ex)
                    {
                        // A time manipulation reported by either call arrives as this exception
                        // and gets the same message box and exit as a failed check.
                        MessageBox.Show(ex.Message,
                            "Time Validation Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                        return;
                    }
                }

                // Initialize trial if needed
                _licenseService.InitializeTrialIfNeeded();

                // Check license first and handle any activation
                if (!await ValidateLicenseAndShowDialogs())
                {
                    // False comes back when the user declines to enter a key, cancels the
                    // activation dialog, or activation fails. Because ShutdownMode is
                    // OnExplicitShutdown, this explicit call is what ends the app.
                    Shutdown();
                    return;
                }

                // Check for updates after license validation
                await _updateService.CheckForUpdatesAsync();

                // Create and show main window
                var mainWindow = new MainWindow();
                // WPF treats the first window created as MainWindow, and the setup dialog may have
                // been that window, so the property is assigned explicitly.
                Application.Current.MainWindow = mainWindow;
                mainWindow.Show();

                // Start periodic time validation
                StartPeriodicTimeValidation();
            }
            catch (Exception ex)
            {
                // This catches anything from service construction through showing the main window;
                // the user sees one generic message and the app shuts down.
                Debug.WriteLine($"Startup error: {ex.Message}");
                MessageBox.Show(
                    "An error occurred during application startup. Please reinstall the application.",
                    "Startup Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Shutdown();
            }
        }

        /// <summary>
        /// Repeats the startup clock check every 12 hours, and only for trial installs. The first
        /// check happens 12 hours after startup, not immediately. The Tick handler captures the
        /// local timer so it can stop it, and DispatcherTimer raises Tick on the UI thread, so the
        /// message box and Shutdown run there.
        /// </summary>
        private void StartPeriodicTimeValidation()
        {
            // Only run periodic validation for trial versions
            if (!_settingsService.IsTrialVersion())
                return;

            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromHours(12);
            timer.Tick += async (sender, e) =>
            {
                // Double-check that this is still a trial version before validating
                if (!_settingsService.IsTrialVersion())
                {
                    // Stopping here means a license activated after startup ends the periodic
                    // checks at the next tick.
                    timer.Stop();
                    return;
                }

                await _timeValidationService.ValidateTimeAsync();
                var (isTimeValid, timeMessage) = _timeValidationService.ValidateTime();

                if (!isTimeValid)
                {
                    MessageBox.Show(timeMessage,
                        "Time Validation Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    // Unlike the startup check, this closes the app through Shutdown rather than
                    // Environment.Exit.
                    Shutdown();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Returns whether startup may continue. An invalid status offers key entry, and the
        /// activation result becomes the return value; declining opens the purchase page and
        /// returns false. A valid status returns true, after a purchase reminder when a trial has 1
        /// to 5 days left.
        /// </summary>
        private async Task<bool> ValidateLicenseAndShowDialogs()
        {
            var (isValid, message) = _settingsService.CheckApplicationStatus();

            if (!isValid)
            {
                var result = MessageBox.Show(
                    $"{message}\n\n" +
                    $"Visit {WEBSITE_URL} to purchase a license.\n\n" +
                    "Would you like to enter a license key now?",
                    "License Required",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    return ShowLicenseActivationDialog();
                }
                else
                {
                    try
                    {
                        // Open website
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = WEBSITE_URL,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"Error opening website: {ex.Message}");
                    }
                    return false;
                }
            }

            // If we're in trial mode but still valid, show a friendly reminder
            if (_settingsService.IsTrialVersion())
            {
                int remainingDays = _licenseService.GetRemainingTrialDays();
                // Only the last five days prompt the user: with 5 or 1 days remaining the box
                // shows, with 6 or 0 it does not.
                if (remainingDays <= 5 && remainingDays > 0)
                {
                    var result = MessageBox.Show(
                        $"Trial version - {remainingDays} days remaining.\n\n" +
                        "Please purchase a license to continue using the application after the trial period.\n\n" +
                        "Visit https://vendor-site.example/ to purchase a license.\n\n" +
                        "Would you like to visit our website now?",
                        "Trial Version",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information);

                    // The answer only decides whether the page opens; the method returns true
                    // either way.
                    if (result == MessageBoxResult.Yes)
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = WEBSITE_URL,
                                UseShellExecute = true
                            });
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine($"Error opening website: {ex.Message}");
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog and ActivateLicense reports success.
        /// Cancelling, a failed activation or any exception returns false, and the failure and
        /// exception cases first tell the user. A true result goes straight back to OnStartup,
        /// which moves on to the update check.
        /// </summary>
        private bool ShowLicenseActivationDialog()
        {
            try
            {
                var activationDialog = new LicenseActivationDialog();
                // The result is compared with true because ShowDialog returns a nullable bool, and
                // a cancelled dialog falls through to return false.
                if (activationDialog.ShowDialog() == true)
                {
                    var (success, licenseMessage) = _licenseService.ActivateLicense(
                        activationDialog.Email, 
                        activationDialog.LicenseKey);

                    if (success)
                    {
                        MessageBox.Show(
                            "License activated successfully!",
                            "Success",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(
                            $"License activation failed: {licenseMessage}\n\n" +
                            $"Visit {WEBSITE_URL} to purchase a valid license.",
                            "Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"License activation error: {ex.Message}");
                MessageBox.Show(
                    "An error occurred during license activation. Please try again.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Shows the content in the DialogHost whose identifier is RootDialog and completes when
        /// that dialog closes, so a host with that identifier must be loaded in an open window.
        /// </summary>
        public static async Task ShowDialog(object content)
        {
            var dialog = new MaterialDesignThemes.Wpf.DialogHost();
            await MaterialDesignThemes.Wpf.DialogHost.Show(content, "RootDialog");
        }

        /// <summary>
        /// Static, so any code can report an error through App.ShowError without holding a window
        /// reference.
        /// </summary>
        public static void ShowError(string message)
        {
            MessageBox.Show(
                message,
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        /// <summary>
        /// Works like ShowError but uses an information title and icon.
        /// </summary>
        public static void ShowInfo(string message)
        {
            MessageBox.Show(
                message,
                "Information",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Plain holder pairing a worker's name with a punch-in time; the time stays a string, so no
    /// parsing or format check happens here.
    /// </summary>
    public class ActiveWorker
    {
        public string Name { get; set; }
        public string PunchInTime { get; set; }
    }
}
