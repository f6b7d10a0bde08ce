/*
 * Builds time and pay reports for a date range and either all active employees or one of them, and
 * shows the result as a summary grid or a per-day list with totals. GenerateReportButton_Click
 * validates the inputs, asks ReportService for the report and stores it in _currentReport; the
 * display methods then work from that stored report, so switching radio buttons or changing
 * settings redraws without querying again. Date format and currency are read from SettingsService
 * whenever they are shown, and the main window's SettingsUpdated event rebuilds the export service
 * and redraws. Export hands the stored report and the chosen view to a dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using SimplePunchTimeTracker.Services;
using SimplePunchTimeTracker.Models;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;

namespace SimplePunchTimeTracker.Views.Pages
{
    public partial class ReportsPage : Page
    {
      private readonly DatabaseService _databaseService;
        private readonly TimeService _timeService;
        private readonly ReportService _reportService;
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Not readonly because the SettingsUpdated handler replaces it; it carries the date format
        /// read when it was last built.
        /// </summary>
        private ExportService _exportService;
        /// <summary>
        /// Null until a report is generated; the display, radio and export paths check it before
        /// using it.
        /// </summary>
        private CompleteReport? _currentReport;
        /// <summary>
        /// Bound once as the detailed list's ItemsSource and then refilled in place, so the control
        /// keeps one collection and is notified of each addition.
        /// </summary>
        private ObservableCollection<DailyReport> _detailedReportData;
        /// <summary>
        /// Reads settings on each access rather than caching the format.
        /// </summary>
        public string DateFormat => _settingsService.GetCurrentDateFormatString();

        public ReportsPage()
        {
            InitializeComponent();
            _settingsService = new SettingsService();
            _databaseService = new DatabaseService();
            _timeService = new TimeService(_settingsService);
            // The export service takes the date format read here, and is built again when the
            // settings change.
            _exportService = new ExportService(_settingsService.LoadSettings().DateFormat);
            _reportService = new ReportService(_databaseService, _timeService, _settingsService);
            
            // Initialize our observable collection
            _detailedReportData = new ObservableCollection<DailyReport>();
            
            // InitializeControls is async void: it runs up to its first await, setting the default
            // dates, and then returns, so the employee list and the rest of its setup finish after
            // the calls below.
            InitializeControls();
            ConfigureDatePickers();
            // With no report yet, the period text is not touched here.
            UpdateDateFormat();
            
            // Wire up the radio button events
            SummaryRadio.Checked += ReportTypeRadio_Checked;
            // Both radios share one handler, attached after InitializeComponent, so a Checked
            // event raised while the XAML loads does not reach it.
            DetailedRadio.Checked += ReportTypeRadio_Checked;
            
            // The subscription is made only if the main window is already a MainWindow when the
            // page is built; otherwise settings changes do not reach this page this way.
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.SettingsUpdated += (s, e) =>
                {
                    // The export service is rebuilt first so later exports use the new format,
                    // then the report and the period text are redrawn with it.
                    _exportService = new ExportService(_settingsService.LoadSettings().DateFormat);
                    RefreshReportDisplay();
                    UpdateDateFormat();
                };
            }
        }

        private async void InitializeControls()
        {
            try
            {
                // Set default date range (last 7 days)
                StartDatePicker.SelectedDate = DateTime.Today.AddDays(-7);
                EndDatePicker.SelectedDate = DateTime.Today;

                using var context = _databaseService.GetContext();
                // Only active employees are offered; this query is awaited, so from here on the
                // method runs after the constructor has returned.
                var employees = await context.Employees
                    .Where(e => e.IsActive)
                    .OrderBy(e => e.Name)
                    .ToListAsync();

                // Insert "All Employees" option at the beginning
                var allEmployees = new System.Collections.Generic.List<Employee>
                {
                    new Employee { Id = -1, Name = "All Employees" }
                };
                // The placeholder with Id -1 sits first and is selected below;
                // GenerateReportButton_Click turns -1 into a null employee filter.
                allEmployees.AddRange(employees);

                EmployeeComboBox.ItemsSource = allEmployees;
                EmployeeComboBox.DisplayMemberPath = "Name";
                // With this path, SelectedValue yields the Id as an int, which
                // GenerateReportButton_Click casts directly.
                EmployeeComboBox.SelectedValuePath = "Id";
                EmployeeComboBox.SelectedIndex = 0;

                // Set initial empty state for the totals display area (period, etc.)
                PeriodTextBlock.Text = string.Empty;
                ClearTotalsDisplay();

                // Ensure both display controls start hidden and empty
                SummaryDataGrid.Visibility = Visibility.Collapsed;
                DetailedReportControl.Visibility = Visibility.Collapsed;

                // The collection is attached once here; later reports refill it rather than
                // replacing the source.
                DetailedReportControl.ItemsSource = _detailedReportData;
            }
            catch (Exception ex)
            {
                // Errors from the employee query land here, since an async void method has no
                // caller to pass them to.
                MessageBox.Show($"Error initializing controls: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdateDateFormat()
        {
            var formatString = _settingsService.GetCurrentDateFormatString();
            if (_currentReport != null)
            {
                // The period is shown again with the current setting, so a format change appears
                // without generating a new report.
                PeriodTextBlock.Text = $"Period: {_currentReport.StartDate.ToString(formatString)} - " +
                                     $"{_currentReport.EndDate.ToString(formatString)}";
            }

            if (DetailedReportControl.ItemTemplate is DataTemplate template)
            {
                var binding = new System.Windows.Data.Binding("Date")
                {
                    StringFormat = formatString
                };
                DetailedReportControl.ItemTemplate.Seal();
            }
        }

        private void ConfigureDatePickers()
        {
            try
            {
                // Get current date format from settings
                var dateFormat = _settingsService.GetCurrentDateFormatString();
                
                // Set the date format
                var cultureInfo = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                // Both patterns take the settings format, so the pickers show the same text
                // whichever pattern they use.
                cultureInfo.DateTimeFormat.ShortDatePattern = dateFormat;
                cultureInfo.DateTimeFormat.LongDatePattern = dateFormat;
                
                // The pickers read the thread's culture; a Language would carry only the tag
                CultureInfo.CurrentCulture = cultureInfo;
            }
            catch (Exception ex)
            {
                // Failures are shown rather than thrown, so page construction goes on; the culture
                // is assigned last, so an earlier failure leaves it unchanged.
                MessageBox.Show($"Error configuring date pickers: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Hours show as hours:minutes through TimeService.FormatDuration, which counts past 24
        /// hours. Pay shows with two decimals after the currency symbol from settings.
        /// </summary>
        private void UpdateTotalsDisplay()
        {
            if (_currentReport == null)
            {
                ClearTotalsDisplay();
                return;
            }
            
            // Settings are read on every call, so a currency change shows on the next redraw; for
            // example, TotalPay 1234.5 with the symbol "$" gives "Total Pay: $1,234.50", with
            // separators taken from the thread's culture.
            var settings = _settingsService.LoadSettings();
            var symbol = settings.DefaultCurrency.GetSymbol();
            
            TotalEmployeesBlock.Text = $"Employees: {_currentReport.TotalEmployees}";
            TotalHoursBlock.Text = $"Total Hours: {_timeService.FormatDuration(_currentReport.TotalHours)}";
            TotalPayBlock.Text = $"Total Pay: {symbol}{_currentReport.TotalPay:N2}";
        }

        /// <summary>
        /// Empties the three total lines; the period text is handled on its own.
        /// </summary>
        private void ClearTotalsDisplay()
        {
            TotalEmployeesBlock.Text = string.Empty;
            TotalHoursBlock.Text = string.Empty;
            TotalPayBlock.Text = string.Empty;
        }
        /// <summary>
        /// Public hook used by the settings handler; without a report there is nothing to redraw.
        /// </summary>
        public void RefreshReportDisplay()
        {
            if (_currentReport != null)
            {
                UpdateDisplayForCurrentReport();
            }
        }

        private void UpdateDisplayForCurrentReport()
        {
            if (_currentReport == null) return;
            
            var formatString = _settingsService.GetCurrentDateFormatString();
            // The period is rebuilt from the report's own dates with the current format on every
            // redraw.
            PeriodTextBlock.Text = $"Period: {_currentReport.StartDate.ToString(formatString)} - " +
                                 $"{_currentReport.EndDate.ToString(formatString)}";
            
            // Any state other than SummaryRadio checked, including neither radio checked, falls
            // through to the detailed view.
            if (SummaryRadio.IsChecked == true)
            {
                DetailedReportControl.Visibility = Visibility.Collapsed;
                SummaryDataGrid.Visibility = Visibility.Visible;
                // Summaries are shown in the order the report holds them; only the detailed days
                // are sorted here, oldest first.
                SummaryDataGrid.ItemsSource = _currentReport.Summaries;
            }
            else
            {
                SummaryDataGrid.Visibility = Visibility.Collapsed;
                DetailedReportControl.Visibility = Visibility.Visible;
                
                // Clear existing items
                _detailedReportData.Clear();
                // Add sorted items to collection (this will notify UI properly)
                foreach (var day in _currentReport.DailyReports.OrderBy(d => d.Date))
                {
                    _detailedReportData.Add(day);
                }
            }
            
            // Totals are refreshed after either view, since they come from the report and not from
            // the chosen view.
            UpdateTotalsDisplay();
        }

        private async void GenerateReportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!StartDatePicker.SelectedDate.HasValue || !EndDatePicker.SelectedDate.HasValue)
                {
                    MessageBox.Show("Please select both start and end dates.",
                        "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var startDate = StartDatePicker.SelectedDate.Value;
                var endDate = EndDatePicker.SelectedDate.Value;

                // Equal dates pass and give a one-day report; only a start after the end is
                // rejected.
                if (startDate > endDate)
                {
                    MessageBox.Show("Start date must be before or equal to end date.",
                        "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var selectedEmployeeId = (int)EmployeeComboBox.SelectedValue;
                // The -1 placeholder becomes a null filter; any other Id is passed on as it is.
                int? employeeFilter = selectedEmployeeId == -1 ? null : selectedEmployeeId;

                // The wait cursor and disabled button stop a second report from starting while
                // this one runs; the inner finally restores both even if the report call throws,
                // before the outer catch shows the error.
                Mouse.OverrideCursor = Cursors.Wait;
                GenerateReportButton.IsEnabled = false;

                try
                {
                    var (report, periodDisplay) = await _reportService.GetCompleteReportAsync(
                        startDate, endDate, employeeFilter);
                    
                    // The report is stored before drawing, so radio switches, settings changes and
                    // export all reuse it.
                    _currentReport = report;

                    // Update only what we need
                    UpdateDisplayForCurrentReport();
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                    GenerateReportButton.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error generating report: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Switching view redraws the stored report without calling ReportService again; before any
        /// report exists it does nothing.
        /// </summary>
        private void ReportTypeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_currentReport != null)
            {
                UpdateDisplayForCurrentReport();
            }
        }
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_currentReport == null)
                {
                    MessageBox.Show("Please generate a report first.", "Export Error", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Create and show the export dialog
         var dialog = new ReportExportDialog(_currentReport, SummaryRadio.IsChecked ?? false, _exportService, PeriodTextBlock.Text);
        var parentWindow = Window.GetWindow(this);
        dialog.Owner = parentWindow;
                
                // The success message appears only when the dialog returns true; a cancelled
                // dialog shows nothing.
                if (dialog.ShowDialog() == true)
                {
                    MessageBox.Show("Report exported successfully!", "Success", 
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting report: {ex.Message}", "Export Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
