/*
 * Lets the user export a given set of punch records. The chosen radio button picks Excel or CSV, a
 * save dialog picks the file, and ExportService writes it using the date format read from
 * settings. Success shows a confirmation and closes the dialog with a true result, and Cancel
 * closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using Microsoft.Win32;

namespace SimplePunchTimeTracker.Views
{
    /// <summary>
    /// Exports the punch records that the Punch Logs grid shows to Excel or CSV.
    /// </summary>
    public partial class ExportDialog : Window
    {
        private readonly IEnumerable<PunchRecord> _records;
        private readonly ExportService _exportService;

        public ExportDialog(IEnumerable<PunchRecord> records)
        {
            InitializeComponent();
            _records = records;
            // The date format is read once here; a later settings change does not reach a dialog
            // that is already open.
            _exportService = new ExportService(new SettingsService().LoadSettings()!.DateFormat);
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool; an unset Excel button falls through to CSV.
                var isExcel = ExcelRadioButton.IsChecked ?? false;
                var dialog = new SaveFileDialog
                {
                    Filter = isExcel ? "Excel Files (*.xlsx)|*.xlsx" : "CSV Files (*.csv)|*.csv",
                    DefaultExt = isExcel ? "xlsx" : "csv",
                    FileName = $"Punch_Logs_{DateTime.Now:yyyyMMdd}"
                };

                // Cancelling the save dialog leaves this dialog open with nothing written.
                if (dialog.ShowDialog() == true)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    bool result;
                    try
                    {
                        result = isExcel
                            ? _exportService.ExportToExcel(_records, dialog.FileName)
                            : _exportService.ExportToCsv(_records, dialog.FileName);
                    }
                    finally
                    {
                        // Reset in finally so the wait cursor goes away even when the export
                        // throws and the outer catch reports it.
                        Mouse.OverrideCursor = null;
                    }

                    // ExportService has already shown the error on a false result; the dialog
                    // stays open so the user can try again.
                    if (result)
                    {
                        MessageBox.Show(
                            $"Punch logs exported successfully to:\n{dialog.FileName}",
                            "Export Successful",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        // Setting DialogResult closes a window opened with ShowDialog and hands
                        // true back to its caller.
                        DialogResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error exporting punch logs: {ex.Message}",
                    "Export Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
