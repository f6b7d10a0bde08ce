/*
 * Lets the user export a prepared report as a summary or in full, to Excel or CSV, by choosing a
 * target file and passing it to the supplied ExportService. The constructor presets the scope
 * radio buttons from the caller's default and shows the period text. The export click builds the
 * file filter, opens a save dialog, and calls the service under a wait cursor. The dialog closes
 * with DialogResult true only when the service reports success; exceptions are shown in a message
 * box and the dialog stays open.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using Microsoft.Win32;

namespace SimplePunchTimeTracker.Views
{
    public partial class ReportExportDialog : Window
    {
        private readonly ExportService _exportService;
        private readonly CompleteReport _report;
        private readonly string _periodText;

        public ReportExportDialog(CompleteReport report, bool defaultToSummary, ExportService exportService, string periodText)
        {
            InitializeComponent();
            _report = report;
            _exportService = exportService;
            _periodText = periodText;
            PeriodTextBlock.Text = _periodText;
            // One scope button starts checked; ExportButton_Click reads an unset summary button as
            // a complete report.
            SummaryOnlyRadioButton.IsChecked = defaultToSummary;
            CompleteReportRadioButton.IsChecked = !defaultToSummary;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var exportSummaryOnly = SummaryOnlyRadioButton.IsChecked ?? false;
                var reportType = exportSummaryOnly ? "Summary" : "Complete";
                // Example: a summary export yields Summary_Report_ followed by the current year,
                // month and day as eight digits; the save dialog adds the extension.
                var defaultFileName = $"{reportType}_Report_{DateTime.Now:yyyyMMdd}";

                string filter;
                string extension;

                // Excel is checked first, then PDF, and CSV is the fallback when neither of the
                // first two is checked.
                if (ExcelRadioButton.IsChecked ?? false)
                {
                    filter = "Excel Files (*.xlsx)|*.xlsx";
                    extension = "xlsx";
                }
                else if (PdfRadioButton.IsChecked ?? false)
                {
                    MessageBox.Show(
                        "PDF export is coming soon!",
                        "Feature Not Available",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }
                else
                {
                    filter = "CSV Files (*.csv)|*.csv";
                    extension = "csv";
                }

                var dialog = new SaveFileDialog
                {
                    Filter = filter,
                    DefaultExt = extension,
                    FileName = defaultFileName
                };

                // Cancelling the save dialog gives false, so nothing is exported and this dialog
                // stays open.
                if (dialog.ShowDialog() == true)
                {
                    // The finally block restores the cursor even when the export throws; the
                    // exception then reaches the outer catch.
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        var result = _exportService.ExportCompleteReport(
                            _report,
                            exportSummaryOnly,
                            dialog.FileName);

                        // A false result sets no DialogResult and shows no message, so the dialog
                        // simply stays open.
                        if (result)
                        {
                            // A complete CSV export produces several files, so the user is shown
                            // the folder rather than the single chosen file name.
                            if (CsvRadioButton.IsChecked == true && !exportSummaryOnly)
                            {
                                var directory = Path.GetDirectoryName(dialog.FileName);
                                MessageBox.Show(
                                    $"Multiple CSV files have been created in:\n{directory}",
                                    "Export Successful",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                            }

                            DialogResult = true;
                        }
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error exporting report: {ex.Message}",
                    "Export Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without exporting anything.
            DialogResult = false;
        }
    }
}
