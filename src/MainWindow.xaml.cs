/*
 * Runs the punch clock window. A one-second timer keeps the time and date text current. Each punch
 * button opens a PIN dialog, PunchService checks the PIN, and a successful punch reloads the list
 * of employees currently punched in. The admin password enables the four admin navigation buttons,
 * and going back to the punch clock disables them again. Admin pages are built on their first
 * visit and reused afterwards, and OnSettingsUpdated refreshes what depends on settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using SimplePunchTimeTracker.Views;
using SimplePunchTimeTracker.Views.Pages;

namespace SimplePunchTimeTracker
{
    /// <summary>
    /// The punch clock, with the admin pages behind the admin password in the navigation strip.
    /// Pages are created on their first visit and kept.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly SettingsService _settingsService;
        private readonly DatabaseService _databaseService;
        private readonly TimeService _timeService;
        private readonly PunchService _punchService;
        /// <summary>
        /// Runs on the UI thread's dispatcher, so its Tick handler can write to the clock text
        /// blocks directly.
        /// </summary>
        private readonly DispatcherTimer _clockTimer;
        /// <summary>
        /// Null until the page is first visited; OnSettingsUpdated skips pages that are still null.
        /// </summary>
        private EmployeesPage? _employeesPage;
        private PunchLogsPage? _punchLogsPage;
        private ReportsPage? _reportsPage;
        private SettingsPage? _settingsPage;

        public event EventHandler? SettingsUpdated;

        public MainWindow()
        {
            InitializeComponent();
            _settingsService = new SettingsService();
            _databaseService = new DatabaseService();
            _timeService = new TimeService(_settingsService);
            _punchService = new PunchService(_databaseService, _timeService);

            _clockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _clockTimer.Tick += (s, e) => UpdateClock();
            // Filled once before the timer starts, otherwise the clock text would stay empty for
            // the first second.
            UpdateClock();
            _clockTimer.Start();

            UpdateLicenseStatus();
            RefreshActiveWorkers();
        }

        public void ShowStatusMessage(string message)
        {
            StatusText.Text = message;
        }

        /// <summary>
        /// Subscribers to SettingsUpdated run first, then the punch logs page reloads its
        /// configuration only if it has been created, then the license text is reread.
        /// </summary>
        public void OnSettingsUpdated()
        {
            SettingsUpdated?.Invoke(this, EventArgs.Empty);
            _punchLogsPage?.RefreshConfiguration();
            UpdateLicenseStatus();
        }

        protected override void OnClosed(EventArgs e)
        {
            _clockTimer.Stop();
            base.OnClosed(e);
            // The application runs with an explicit shutdown mode, so closing this window ends it.
            Application.Current.Shutdown();
        }

        private void UpdateClock()
        {
            CurrentTimeText.Text = _timeService.GetCurrentTimeString();
            CurrentDateText.Text = _timeService.GetCurrentDateString();
        }

        private void UpdateLicenseStatus()
        {
            LicenseStatusText.Text = _settingsService.GetLicenseStatus();
        }

        /// <summary>
        /// Async void and called without await, so the list changes whenever the query finishes;
        /// any exception is caught here and shown in the status bar, since it could not reach a
        /// caller.
        /// </summary>
        private async void RefreshActiveWorkers()
        {
            try
            {
                using var context = _databaseService.GetContext();
                // Fetches each active employee with their latest punch by PunchTime; the In filter
                // then runs in memory. An employee whose last punch is In shows with that time,
                // one whose last punch is Out does not, and one with no punches gets a null
                // LastPunch and is left out. Inactive employees never appear.
                var lastPunches = await context.Employees
                    .Where(e => e.IsActive)
                    .OrderBy(e => e.Name)
                    .Select(e => new
                    {
                        e.Name,
                        LastPunch = e.PunchRecords.OrderByDescending(p => p.PunchTime).FirstOrDefault()
                    })
                    .ToListAsync();

                ActiveWorkersList.ItemsSource = lastPunches
                    .Where(w => w.LastPunch != null && w.LastPunch.PunchType == PunchType.In)
                    .Select(w => new ActiveWorker
                    {
                        Name = w.Name,
                        PunchInTime = _timeService.FormatTimeForDisplay(w.LastPunch!.PunchTime)
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                ShowStatusMessage($"Could not load the employees punched in: {ex.Message}");
            }
        }

        private void PunchInButton_Click(object sender, RoutedEventArgs e)
        {
            Punch(PunchInButton, PunchType.In);
        }

        private void PunchOutButton_Click(object sender, RoutedEventArgs e)
        {
            Punch(PunchOutButton, PunchType.Out);
        }

        /// <summary>
        /// Only a successful punch reloads the list of employees punched in; a failed one just
        /// shows PunchService's message.
        /// </summary>
        private async void Punch(Button sourceButton, PunchType punchType)
        {
            var dialog = new PinDialog { Owner = this };
            dialog.PositionDialog(sourceButton);
            // ShowDialog returns a nullable bool, so both false and null count as cancelled.
            if (dialog.ShowDialog() != true) return;

            var result = await _punchService.ValidateAndPunchAsync(dialog.EnteredPin, punchType);
            if (result.IsSuccess)
            {
                App.ShowInfo(result.Message);
                RefreshActiveWorkers();
            }
            else
            {
                App.ShowError(result.Message);
            }
        }

        private void UnlockAdmin_Click(object sender, RoutedEventArgs e)
        {
            UnlockAdmin();
        }

        private void AdminPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) UnlockAdmin();
        }

        private void UnlockAdmin()
        {
            // Settings are read on each attempt, so a password changed elsewhere applies to the
            // next unlock.
            var settings = _settingsService.LoadSettings();
            var password = AdminPasswordBox.Password;
            // Cleared before checking, so the box is empty after both a failed and a successful
            // attempt.
            AdminPasswordBox.Clear();

            // An empty password, or settings that cannot be loaded, is refused before
            // VerifyPassword is reached.
            if (string.IsNullOrEmpty(password) || settings == null || !SettingsService.VerifyPassword(password, settings.AdminPassword))
            {
                ShowStatusMessage("Incorrect admin password.");
                return;
            }

            SetAdminUnlocked(true);
            ShowStatusMessage("Admin pages unlocked.");
        }

        private void SetAdminUnlocked(bool unlocked)
        {
            EmployeesNavButton.IsEnabled = unlocked;
            PunchLogsNavButton.IsEnabled = unlocked;
            ReportsNavButton.IsEnabled = unlocked;
            SettingsNavButton.IsEnabled = unlocked;
            AdminLoginPanel.Visibility = unlocked ? Visibility.Collapsed : Visibility.Visible;
        }

        private void PunchClockNav_Click(object sender, RoutedEventArgs e)
        {
            // Leaving the admin pages always relocks them; the cached pages are kept but need the
            // password again.
            SetAdminUnlocked(false);
            ContentFrame.Visibility = Visibility.Collapsed;
            PunchClockPanel.Visibility = Visibility.Visible;
            ShowStatusMessage(string.Empty);
            RefreshActiveWorkers();
        }

        private void EmployeesNav_Click(object sender, RoutedEventArgs e)
        {
            // ??= builds the page on the first click and reuses that instance afterwards, so its
            // state is kept between visits.
            ShowPage(_employeesPage ??= new EmployeesPage());
        }

        private void PunchLogsNav_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(_punchLogsPage ??= new PunchLogsPage());
        }

        private void ReportsNav_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(_reportsPage ??= new ReportsPage());
        }

        private void SettingsNav_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(_settingsPage ??= new SettingsPage());
        }

        private void ShowPage(Page page)
        {
            PunchClockPanel.Visibility = Visibility.Collapsed;
            ContentFrame.Visibility = Visibility.Visible;
            ContentFrame.Navigate(page);
        }
    }
}
