/*
 * Shows punch records in a grid filtered by a date range and an optional employee, and lets the
 * user add, edit, delete, clear and export them. Every read or write opens its own database
 * context and disposes it when done, and each change that goes through ends by calling
 * LoadPunchLogs so the grid is rebuilt from the database. Date display comes from settings:
 * ConfigureDatePickers sets the thread culture's date patterns and the grid column's format, and
 * RefreshConfiguration applies them again and reloads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Services;
using SimplePunchTimeTracker.Models;
using System.Windows.Data;
using System.Globalization;



namespace SimplePunchTimeTracker.Views.Pages
{
    /// <summary>
    /// Interaction logic for PunchLogsPage.xaml
    /// </summary>
    public partial class PunchLogsPage : Page
    {
        /// <summary>
        /// A new context comes from here for each operation and is disposed in a using block, so
        /// the entities shown on the page are detached once loaded.
        /// </summary>
        private readonly DatabaseService _databaseService;
        private readonly SettingsService _settingsService;
        /// <summary>
        /// These hold the bounds last applied by LoadPunchLogs; a cleared picker leaves the old
        /// value in place, but no filter uses it then.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;

        public PunchLogsPage()
        {
            InitializeComponent();
            _databaseService = new DatabaseService();
             _settingsService = new SettingsService();

             // This runs before any date is selected, so the custom pattern is in place when the
             // default dates below are first shown, and its reselect step has nothing to do yet.
             ConfigureDatePickers();
            // Set default date range to last 7 days
            StartDatePicker.SelectedDate = DateTime.Today.AddDays(-7);
            EndDatePicker.SelectedDate = DateTime.Today;

            // Load initial data
            LoadEmployees();
            // EmployeeFilter has no selection yet, so the first load covers every employee within
            // the seven-day range.
            LoadPunchLogs();
        }
        /// <summary>
        /// Only formats and logs are refreshed here; the employee list is not reloaded.
        /// </summary>
        public void RefreshConfiguration()
        {
            ConfigureDatePickers(); // Reconfigure date pickers when settings change
            LoadPunchLogs(); // Reload the data with new date formatting
        }
    
        /// <summary>
        /// The list is sorted by name and materialized before the context is disposed, so the
        /// filter holds detached instances that LoadPunchLogs matches by Id only.
        /// </summary>
        private void LoadEmployees()
        {
            using (var context = _databaseService.GetContext())
            {
                var employees = context.Employees
                    .OrderBy(e => e.Name)
                    .ToList();

                EmployeeFilter.ItemsSource = employees;
                EmployeeFilter.DisplayMemberPath = "Name";
            }
        }

        private void LoadPunchLogs()
        {
            using (var context = _databaseService.GetContext())
            {
                // Include loads each record's Employee with it so the grid can still reach it
                // after the context is disposed; the composed query runs once, at ToList below.
                var punchLogs = context.PunchRecords
                    .Include(p => p.Employee)
                    .AsQueryable();

                // Apply date filter
                if (StartDatePicker.SelectedDate.HasValue)
                {
                    _startDate = StartDatePicker.SelectedDate.Value.Date;
                    punchLogs = punchLogs.Where(p => p.PunchTime.Date >= _startDate);
                }

                if (EndDatePicker.SelectedDate.HasValue)
                {
                    // The end bound is the last second of the chosen day, and each punch is
                    // compared by its date at midnight, so the whole end day passes: a punch at
                    // 18:30 on that day compares as 00:00, which is before 23:59:59.
                    _endDate = EndDatePicker.SelectedDate.Value.Date.AddDays(1).AddSeconds(-1);
                    punchLogs = punchLogs.Where(p => p.PunchTime.Date <= _endDate);
                }

                // Apply employee filter
                if (EmployeeFilter.SelectedItem is Employee selectedEmployee)
                {
                    // Only the Id is compared, because the selected Employee came from the context
                    // used in LoadEmployees.
                    punchLogs = punchLogs.Where(p => p.EmployeeId == selectedEmployee.Id);
                }

                // Order by punch time descending
                var results = punchLogs.OrderByDescending(p => p.PunchTime).ToList();
                // The grid gets a plain list rather than a query, so any later change shows only
                // when this method runs again.
                PunchLogsGrid.ItemsSource = results;
            }
        }

        private void ApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            LoadPunchLogs();
        }

        /// <summary>
        /// The grid reloads only when the dialog reports success; a cancelled dialog leaves the
        /// list as it is.
        /// </summary>
        private void AddPunchRecord_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PunchRecordDialog();
            dialog.Owner = Window.GetWindow(this);
            if (dialog.ShowDialog() == true)
            {
                LoadPunchLogs();
            }
        }

        private void EditPunchRecord_Click(object sender, RoutedEventArgs e)
        {
            if (((Button)sender).CommandParameter is PunchRecord record)
            {
                // The record is read again by Id in a new context instead of using the grid's
                // instance, and this context stays open while the modal dialog is shown, so the
                // instance passed in is tracked by it.
                using (var context = _databaseService.GetContext())
                {
                    var existingRecord = context.PunchRecords
                        .Include(p => p.Employee)
                        .FirstOrDefault(p => p.Id == record.Id);

                    // If no record with that Id is found, nothing happens and no message is shown.
                    if (existingRecord != null)
                    {
                        var dialog = new PunchRecordDialog(existingRecord);
                        dialog.Owner = Window.GetWindow(this);
                        if (dialog.ShowDialog() == true)
                        {
                            LoadPunchLogs();
                        }
                    }
                }
            }
        }

        private void DeletePunchRecord_Click(object sender, RoutedEventArgs e)
        {
            if (((Button)sender).CommandParameter is PunchRecord record)
            {
                var result = MessageBox.Show(
                    "Are you sure you want to delete this punch record?",
                    "Confirm Delete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    using (var context = _databaseService.GetContext())
                    {
                        // The grid's instance comes from an earlier, disposed context; Remove
                        // starts tracking it in the Deleted state and SaveChanges deletes the row
                        // by its key.
                        context.PunchRecords.Remove(record);
                        context.SaveChanges();
                        LoadPunchLogs();
                    }
                }
            }
        }

        private void ClearAllRecords_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "Attention: Are you sure you want to continue? This action will clear all your punch entries.",
                "Clear All Records",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                using (var context = _databaseService.GetContext())
                {
                    // Every record is loaded and removed, whatever date and employee filters the
                    // page currently shows.
                    var records = context.PunchRecords.ToList();
                    context.PunchRecords.RemoveRange(records);
                    context.SaveChanges();
                    LoadPunchLogs();
                }
            }
        }

          /// <summary>
          /// Date formatting comes from settings. The pickers read the thread's culture, which
          /// becomes a copy of the current culture with the custom short and long patterns, and
          /// the grid's second column gets the same format as its StringFormat.
          /// </summary>
          private void ConfigureDatePickers()
        {
            // Get current date format from settings
            var formatString = _settingsService.GetCurrentDateFormatString();
            
            // Set up CultureInfo with custom date format
            var cultureInfo = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            // Both patterns get the same format, so short and long date displays look alike.
            cultureInfo.DateTimeFormat.ShortDatePattern = formatString;
            cultureInfo.DateTimeFormat.LongDatePattern = formatString;
            
            // Update date pickers; a Language would carry only the tag, not the patterns
            CultureInfo.CurrentCulture = cultureInfo;

            // Update DataGrid column format
            if (PunchLogsGrid.Columns.Count >= 2 && 
                PunchLogsGrid.Columns[1] is DataGridTextColumn dateColumn)
            {
                // The column is found by position, so it must stay second and be a text column;
                // the new binding replaces the old one as a whole, including any converter it had.
                var binding = new Binding("PunchTime")
                {
                    StringFormat = formatString
                };
                dateColumn.Binding = binding;
            }

            // Force refresh of the date pickers
            if (StartDatePicker.SelectedDate.HasValue)
            {
                var startDate = StartDatePicker.SelectedDate.Value;
                // Clearing and then restoring the same date makes the picker format its text again
                // with the new pattern, since setting the same value alone is no change.
                StartDatePicker.SelectedDate = null;
                StartDatePicker.SelectedDate = startDate;
            }
            if (EndDatePicker.SelectedDate.HasValue)
            {
                var endDate = EndDatePicker.SelectedDate.Value;
                EndDatePicker.SelectedDate = null;
                EndDatePicker.SelectedDate = endDate;
            }
        }

        private void ExportData_Click(object sender, RoutedEventArgs e)
        {
            // Export takes the grid's current list, so it carries the filters and order the user
            // sees; a null or empty list only shows the message.
            if (PunchLogsGrid.ItemsSource is not System.Collections.Generic.IEnumerable<PunchRecord> records || !records.Any())
            {
                MessageBox.Show("No records available to export.", "Export", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dialog = new ExportDialog(records);
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }
    }
}
