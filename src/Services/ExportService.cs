/*
 * Turns punch records and prebuilt report data into Excel workbooks (ClosedXML), CSV files and PDF
 * documents (iText). ExportToExcel and ExportToCsv write a flat list of punches.
 * ExportCompleteReport picks a writer from the file extension and hands it a CompleteReport made
 * of employee summaries and daily reports, each daily report listing per-employee punch pairs. The
 * public entry points each catch their own exceptions, show a WPF message box and return false, so
 * callers only see a success flag. The complete-report path keeps the report in a field for the
 * length of the call, because two helpers read the period dates from it.
 */
using System.IO;
using System.Text;
using ClosedXML.Excel;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Layout.Borders;
using iText.Kernel.Events;
using SimplePunchTimeTracker.Models;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.TextFormatting;
using TextAlignment = iText.Layout.Properties.TextAlignment;
using PdfWriter = iText.Kernel.Pdf.PdfWriter;
using Table = iText.Layout.Element.Table;
using Document = iText.Layout.Document;
using Cell = iText.Layout.Element.Cell;
using Paragraph = iText.Layout.Element.Paragraph;
using Border = iText.Layout.Borders.Border;
using SolidBorder = iText.Layout.Borders.SolidBorder;
using XLColor = ClosedXML.Excel.XLColor;
using XLAlignmentHorizontalValues = ClosedXML.Excel.XLAlignmentHorizontalValues;

namespace SimplePunchTimeTracker.Services
{
    /// <summary>
    /// Holds one date format chosen at construction and applies it to report dates in Excel and CSV
    /// output; the PDF header and daily headings use the current culture's short date pattern
    /// instead.
    /// </summary>
    public class ExportService
    {
        /// <summary>
        /// Set once in the constructor and never changed; GetFormatString turns it into the .NET
        /// format string used for every date column in Excel and CSV output.
        /// </summary>
        private readonly DateFormatType _dateFormat;
        /// <summary>
        /// Set only while ExportCompleteReport runs and cleared in its finally block.
        /// AddSummaryToExcel and ExportSummaryToCsv read the period start and end from it with a
        /// null-forgiving operator, so they only work inside that window.
        /// </summary>
        private CompleteReport? _currentReport;

        public ExportService(DateFormatType dateFormat)
        {
            _dateFormat = dateFormat;
        }

        /// <summary>
        /// Writes whole hours rather than the 0–23 hour component, so totals longer than a day stay
        /// intact: 49 h 30 m gives "49:30" and 100 h 5 m gives "100:05". The hh\:mm pattern used
        /// elsewhere would print 26 h 15 m as "02:15". The 00 format only sets a two-digit minimum.
        /// </summary>
        private static string FormatTotalHours(TimeSpan span)
        {
            return $"{(int)span.TotalHours:00}:{span.Minutes:00}";
        }

        /// <summary>
        /// Writes one worksheet with a header row and one row per record, in the order the records
        /// are enumerated, then saves to filePath. Any failure, including an exception thrown while
        /// enumerating records, is shown in a message box and yields false.
        /// </summary>
        public bool ExportToExcel(IEnumerable<PunchRecord> records, string filePath)
        {
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add("Punch Logs");

                    // Headers
                    worksheet.Cell(1, 1).Value = "Employee";
                    worksheet.Cell(1, 2).Value = "Date";
                    worksheet.Cell(1, 3).Value = "Time";
                    worksheet.Cell(1, 4).Value = "Punch Type";
                    worksheet.Cell(1, 5).Value = "Modified By Admin";

                    // Style headers
                    var headerRow = worksheet.Row(1);
                    headerRow.Style.Font.Bold = true;
                    headerRow.Style.Fill.BackgroundColor = XLColor.LightGray;

                    // Data
                    int row = 2;
                    // Fetched once before the loop, so every row uses the same pattern.
                    string formatString = _dateFormat.GetFormatString();
                    foreach (var record in records)
                    {
                        // A record without an employee still gets a row, labelled Unknown.
                        worksheet.Cell(row, 1).Value = record.Employee?.Name ?? "Unknown";
                        worksheet.Cell(row, 2).Value = record.PunchTime.ToString(formatString);
                        // The time column uses the current culture's short time pattern, so it can
                        // be 12- or 24-hour depending on the machine, unlike the fixed HH:mm used
                        // in the report sheets.
                        worksheet.Cell(row, 3).Value = record.PunchTime.ToShortTimeString();
                        worksheet.Cell(row, 4).Value = record.PunchType.ToString();
                        worksheet.Cell(row, 5).Value = record.IsModifiedByAdmin ? "Yes" : "No";
                        row++;
                    }

                    // Auto-fit columns
                    worksheet.Columns().AdjustToContents();

                    workbook.SaveAs(filePath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to Excel: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the same five columns as ExportToExcel, one text line per record. Only the
        /// employee name is wrapped in quotes, with embedded quotes doubled per CSV convention: the
        /// value A "B" becomes "A ""B""".
        /// </summary>
        public bool ExportToCsv(IEnumerable<PunchRecord> records, string filePath)
        {
            try
            {
                // Passing false overwrites an existing file instead of appending; Encoding.UTF8
                // also makes the writer emit a byte-order mark before the header line.
                using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    // Write headers
                    writer.WriteLine("Employee,Date,Time,Punch Type,Modified By Admin");

                    // Write data
                    string formatString = _dateFormat.GetFormatString();
                    foreach (var record in records)
                    {
                        // When Employee or Name is null, the ?. chain yields null before Replace
                        // is reached, and ?? substitutes Unknown inside the quotes.
                        var line = $"\"{record.Employee?.Name?.Replace("\"", "\"\"") ?? "Unknown"}\"," +
                                 $"{record.PunchTime.ToString(formatString)}," +
                                 $"{record.PunchTime.ToShortTimeString()}," +
                                 $"{record.PunchType}," +
                                 $"{(record.IsModifiedByAdmin ? "Yes" : "No")}";
                        writer.WriteLine(line);
                    }
                    // The return value is taken inside the using block, but the writer is disposed
                    // and flushed before control leaves, still inside the try. An error while
                    // flushing is therefore caught below and turns into false.
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to CSV: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Dispatches on the lowercased extension, so ".XLSX" and ".xlsx" behave alike. Any other
        /// extension returns false without writing a file or showing a message. summaryOnly limits
        /// every format to the per-employee summary section.
        /// </summary>
        public bool ExportCompleteReport(CompleteReport report, bool summaryOnly, string filePath)
        {
            // Must be set before dispatch, because the Excel and CSV summary helpers take the
            // period dates from this field rather than from a parameter.
            _currentReport = report;
            
            try
            {
                var extension = Path.GetExtension(filePath).ToLowerInvariant();
                return extension switch
                {
                    ".xlsx" => ExportCompleteReportToExcel(report, summaryOnly, filePath),
                    ".csv" => ExportCompleteReportToCsv(report, summaryOnly, filePath),
                    ".pdf" => ExportToPdf(report, summaryOnly, filePath),
                    _ => false
                };
            }
            finally
            {
                // Cleared in finally so the field never outlives the call, even if something in
                // the try throws.
                _currentReport = null;
            }
        }

        /// <summary>
        /// Always writes the Summary Report sheet. When summaryOnly is false it adds the Detailed
        /// Report and Punch Details sheets after it, in that order, all in one workbook saved to
        /// filePath.
        /// </summary>
        private bool ExportCompleteReportToExcel(CompleteReport report, bool summaryOnly, string filePath)
        {
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    // Add summary worksheet
                    var summarySheet = workbook.Worksheets.Add("Summary Report");
                    AddSummaryToExcel(summarySheet, report.Summaries);

                    if (!summaryOnly)
                    {
                        // Add detailed worksheet
                        var detailedSheet = workbook.Worksheets.Add("Detailed Report");
                        AddDetailedToExcel(detailedSheet, report.DailyReports);

                        // Add punch details worksheet
                        var punchSheet = workbook.Worksheets.Add("Punch Details");
                        AddPunchDetailsToExcel(punchSheet, report.DailyReports);
                    }

                    workbook.SaveAs(filePath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to Excel: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Row 1 holds a merged title and row 2 a merged period line, both across columns A to E.
        /// The header is in row 3, and one row per summary follows from row 4, in the list's own
        /// order; the PDF summary sorts by name instead.
        /// </summary>
        private void AddSummaryToExcel(IXLWorksheet worksheet, List<EmployeeSummary> summaries)
        {
            // Relies on ExportCompleteReport having set the field; only StartDate and EndDate are
            // taken from it.
            var report = _currentReport!;

            // Add title
            worksheet.Cell(1, 1).Value = "Summary Report";
            // The title value and style are set on cell (1,1), the anchor of the merged A1:E1
            // range.
            worksheet.Range(1, 1, 1, 5).Merge();
            worksheet.Cell(1, 1).Style.Font.Bold = true;
            worksheet.Cell(1, 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            // Add date range
            var dateRange = $"Period: {report.StartDate.ToString(_dateFormat.GetFormatString())} - {report.EndDate.ToString(_dateFormat.GetFormatString())}";
            worksheet.Cell(2, 1).Value = dateRange;
            worksheet.Range(2, 1, 2, 5).Merge();
            worksheet.Cell(2, 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;

            // Headers
            worksheet.Cell(3, 1).Value = "Employee Name";
            worksheet.Cell(3, 2).Value = "Days Worked";
            worksheet.Cell(3, 3).Value = "Total Hours";
            worksheet.Cell(3, 4).Value = "Average Hours/Day";
            worksheet.Cell(3, 5).Value = "Total Pay";

            // Style headers
            var headerRow = worksheet.Row(3);
            headerRow.Style.Font.Bold = true;
            headerRow.Style.Fill.BackgroundColor = XLColor.LightGray;

            // Data
            int row = 4;
            foreach (var summary in summaries)
            {
                worksheet.Cell(row, 1).Value = summary.EmployeeName;
                // Days worked is written as a number, while the hour and pay columns below are
                // written as text strings, so they are not numeric cells.
                worksheet.Cell(row, 2).Value = summary.DaysWorked;
                worksheet.Cell(row, 3).Value = FormatTotalHours(summary.TotalHours);
                // hh\:mm shows only the 0–23 hour component, so any whole days in the average are
                // not printed.
                worksheet.Cell(row, 4).Value = summary.AverageHoursPerDay.ToString(@"hh\:mm");
                // N2 uses the current culture's grouping and decimal separators. For example,
                // 1234.5 with symbol $ gives "$1,234.50" under en-US, and a missing pay shows N/A.
                worksheet.Cell(row, 5).Value = summary.TotalPay.HasValue ? $"{summary.CurrencySymbol}{summary.TotalPay:N2}" : "N/A";
                row++;
            }

            worksheet.Columns().AdjustToContents();
        }

        /// <summary>
        /// Writes one row per employee per day. Days run in ascending order, and within a day
        /// employees are sorted by name.
        /// </summary>
        private void AddDetailedToExcel(IXLWorksheet worksheet, List<DailyReport> dailyReports)
        {
            // Headers for detailed view
            worksheet.Cell(1, 1).Value = "Date";
            worksheet.Cell(1, 2).Value = "Employee Name";
            worksheet.Cell(1, 3).Value = "Total Hours";
            worksheet.Cell(1, 4).Value = "Daily Pay";

            // Style headers
            var headerRow = worksheet.Row(1);
            headerRow.Style.Font.Bold = true;
            headerRow.Style.Fill.BackgroundColor = XLColor.LightGray;

            // Data
            int row = 2;
            foreach (var daily in dailyReports.OrderBy(d => d.Date))
            {
                foreach (var employee in daily.EmployeeDetails.OrderBy(e => e.EmployeeName))
                {
                    worksheet.Cell(row, 1).Value = daily.Date.ToString(_dateFormat.GetFormatString());
                    worksheet.Cell(row, 2).Value = employee.EmployeeName;
                    // hh\:mm prints only the 0–23 hour part of the daily total; FormatTotalHours
                    // is used only for summary and period totals.
                    worksheet.Cell(row, 3).Value = employee.TotalHours.ToString(@"hh\:mm");
                    worksheet.Cell(row, 4).Value = employee.DailyPay.HasValue ? $"{employee.CurrencySymbol}{employee.DailyPay:N2}" : "N/A";
                    row++;
                }
            }

            worksheet.Columns().AdjustToContents();
        }

        /// <summary>
        /// Uses the same date-then-name ordering as the detailed sheet, but writes one row per
        /// punch pair, so an employee with no pairs on a day gets no row here. Times use the fixed
        /// 24-hour HH:mm pattern, independent of culture and of _dateFormat.
        /// </summary>
        private void AddPunchDetailsToExcel(IXLWorksheet worksheet, List<DailyReport> dailyReports)
        {
            // Headers for punch details
            worksheet.Cell(1, 1).Value = "Date";
            worksheet.Cell(1, 2).Value = "Employee Name";
            worksheet.Cell(1, 3).Value = "Actual In";
            worksheet.Cell(1, 4).Value = "Actual Out";
            worksheet.Cell(1, 5).Value = "Rounded In";
            worksheet.Cell(1, 6).Value = "Rounded Out";
            worksheet.Cell(1, 7).Value = "Duration";

            // Style headers
            var headerRow = worksheet.Row(1);
            headerRow.Style.Font.Bold = true;
            headerRow.Style.Fill.BackgroundColor = XLColor.LightGray;

            // Data
            int row = 2;
            foreach (var daily in dailyReports.OrderBy(d => d.Date))
            {
                foreach (var employee in daily.EmployeeDetails.OrderBy(e => e.EmployeeName))
                {
                    foreach (var punch in employee.PunchPairs)
                    {
                        worksheet.Cell(row, 1).Value = daily.Date.ToString(_dateFormat.GetFormatString());
                        worksheet.Cell(row, 2).Value = employee.EmployeeName;
                        worksheet.Cell(row, 3).Value = punch.ActualInTime.ToString("HH:mm");
                        worksheet.Cell(row, 4).Value = punch.ActualOutTime.ToString("HH:mm");
                        worksheet.Cell(row, 5).Value = punch.RoundedInTime.ToString("HH:mm");
                        worksheet.Cell(row, 6).Value = punch.RoundedOutTime.ToString("HH:mm");
                        worksheet.Cell(row, 7).Value = punch.Duration.ToString(@"hh\:mm");
                        row++;
                    }
                }
            }

            worksheet.Columns().AdjustToContents();
        }

        /// <summary>
        /// Writes up to three sibling files named after filePath and never creates filePath itself.
        /// For C:\Reports\week.csv it writes week_Summary.csv, plus week_Detailed.csv and
        /// week_PunchDetails.csv unless summaryOnly, all in C:\Reports. If a later file fails, the
        /// earlier ones stay on disk while the method shows the error and returns false.
        /// </summary>
        private bool ExportCompleteReportToCsv(CompleteReport report, bool summaryOnly, string filePath)
        {
            try
            {
                // Export summary data
                var summaryPath = Path.Combine(
                    Path.GetDirectoryName(filePath),
                    Path.GetFileNameWithoutExtension(filePath) + "_Summary.csv"
                );
                ExportSummaryToCsv(report.Summaries, summaryPath);

                if (!summaryOnly)
                {
                    // Export detailed data
                    var detailedPath = Path.Combine(
                        Path.GetDirectoryName(filePath),
                        Path.GetFileNameWithoutExtension(filePath) + "_Detailed.csv"
                    );
                    ExportDetailedToCsv(report.DailyReports, detailedPath);

                    // Export punch details
                    var punchPath = Path.Combine(
                        Path.GetDirectoryName(filePath),
                        Path.GetFileNameWithoutExtension(filePath) + "_PunchDetails.csv"
                    );
                    ExportPunchDetailsToCsv(report.DailyReports, punchPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to CSV: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// A title line, a period line and a blank line come before the column header, so the
        /// header is the fourth line of this file. The detailed and punch files start directly with
        /// their headers.
        /// </summary>
        private void ExportSummaryToCsv(List<EmployeeSummary> summaries, string filePath)
        {
            var report = _currentReport!;
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                writer.WriteLine("Summary Report");
                writer.WriteLine($"Period: {report.StartDate.ToString(_dateFormat.GetFormatString())} - {report.EndDate.ToString(_dateFormat.GetFormatString())}");
                writer.WriteLine();
                writer.WriteLine("Employee Name,Days Worked,Total Hours,Average Hours/Day,Total Pay");

                foreach (var summary in summaries)
                {
                    // The name is quoted with its inner quotes doubled. The pay is quoted because
                    // N2 can insert a grouping comma, and "$1,234.50" would otherwise split into
                    // two fields. N/A is left bare.
                    var line = $"\"{summary.EmployeeName.Replace("\"", "\"\"")}\"," +
                              $"{summary.DaysWorked}," +
                              $"{FormatTotalHours(summary.TotalHours)}," +
                              $"{summary.AverageHoursPerDay.ToString(@"hh\:mm")}," +
                              $"{(summary.TotalPay.HasValue ? $"\"{summary.CurrencySymbol}{summary.TotalPay:N2}\"" : "N/A")}";
                    writer.WriteLine(line);
                }
            }
        }

        private void ExportDetailedToCsv(List<DailyReport> dailyReports, string filePath)
        {
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                writer.WriteLine("Date,Employee Name,Total Hours,Daily Pay");

                foreach (var daily in dailyReports.OrderBy(d => d.Date))
                {
                    foreach (var employee in daily.EmployeeDetails.OrderBy(e => e.EmployeeName))
                    {
                        // The date is quoted because a custom date format may contain commas or
                        // spaces, and the pay because N2 may put a comma in it.
                        var line = $"\"{daily.Date.ToString(_dateFormat.GetFormatString())}\"," +
                                  $"\"{employee.EmployeeName.Replace("\"", "\"\"")}\"," +
                                  $"{employee.TotalHours.ToString(@"hh\:mm")}," +
                                  $"{(employee.DailyPay.HasValue ? $"\"{employee.CurrencySymbol}{employee.DailyPay:N2}\"" : "N/A")}";
                        writer.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddPunchDetailsToExcel: one line per punch pair in date-then-name order. The
        /// date and name are quoted, while the HH:mm times and the hh\:mm duration are left bare,
        /// since those patterns produce no commas.
        /// </summary>
        private void ExportPunchDetailsToCsv(List<DailyReport> dailyReports, string filePath)
        {
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                writer.WriteLine("Date,Employee Name,Actual In,Actual Out,Rounded In,Rounded Out,Duration");

                foreach (var daily in dailyReports.OrderBy(d => d.Date))
                {
                    foreach (var employee in daily.EmployeeDetails.OrderBy(e => e.EmployeeName))
                    {
                        foreach (var punch in employee.PunchPairs)
                        {
                            var line = $"\"{daily.Date.ToString(_dateFormat.GetFormatString())}\"," +
                                      $"\"{employee.EmployeeName.Replace("\"", "\"\"")}\"," +
                                      $"{punch.ActualInTime.ToString("HH:mm")}," +
                                      $"{punch.ActualOutTime.ToString("HH:mm")}," +
                                      $"{punch.RoundedInTime.ToString("HH:mm")}," +
                                      $"{punch.RoundedOutTime.ToString("HH:mm")}," +
                                      $"{punch.Duration.ToString(@"hh\:mm")}";
                            writer.WriteLine(line);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public, so it can be called directly as well as through ExportCompleteReport. It takes
        /// everything from the report argument and never reads _currentReport. Sections are added
        /// in this order: header, period statistics and employee summaries, then, unless
        /// summaryOnly, the daily details starting on a new page.
        /// </summary>
        public bool ExportToPdf(CompleteReport report, bool summaryOnly, string filePath)
        {
            try
            {
                // The three usings dispose in reverse order: document, then pdf, then writer.
                // Disposing the document finishes the PDF on disk, and this happens inside the
                // try, so a failure there is also caught.
                using (var writer = new PdfWriter(filePath))
                using (var pdf = new PdfDocument(writer))
                using (var document = new Document(pdf))
                {
                    // Add header
                    AddReportHeader(document, report);

                    // Add summary section
                    AddPeriodStatistics(document, report);
                    AddSummaryToPdf(document, report);

                    if (!summaryOnly)
                    {
                        // Add detailed section
                        AddDetailedToPdf(document, report);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting to PDF: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Dates here use the :d standard format, the current culture's short date, not the
        /// _dateFormat that the Excel and CSV output use.
        /// </summary>
        private void AddReportHeader(Document document, CompleteReport report)
        {
            // Title
            var title = new Paragraph("Time Tracking Report")
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontSize(20);
            title.GetAccessibilityProperties().SetRole("H1");
            document.Add(title);

            // Date Range
            var dateRange = new Paragraph($"Period: {report.StartDate:d} - {report.EndDate:d}")
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontSize(12);
            document.Add(dateRange);
            document.Add(new Paragraph("\n")); // Add some spacing
        }

        /// <summary>
        /// Builds a two-row, four-column table of report-wide totals under an H2 heading.
        /// </summary>
        private void AddPeriodStatistics(Document document, CompleteReport report)
        {
            var section = new Paragraph("Period Statistics").SetFontSize(14);
            section.GetAccessibilityProperties().SetRole("H2");
            document.Add(section);

            // iText fills a table cell by cell, left to right, wrapping after every fourth cell.
            // The four headers therefore form the first row and the four values added next form
            // the second, so labels and values line up only if both are added in the same order.
            var stats = new Table(4).UseAllAvailableWidth()
                .SetMarginBottom(20);

            var cells = new[]
            {
                new Cell().Add(new Paragraph("Total Employees")).SetBorderBottom(new SolidBorder(1)),
                new Cell().Add(new Paragraph("Total Work Days")).SetBorderBottom(new SolidBorder(1)),
                new Cell().Add(new Paragraph("Total Hours")).SetBorderBottom(new SolidBorder(1)),
                new Cell().Add(new Paragraph("Average Hours/Day")).SetBorderBottom(new SolidBorder(1))
            };

            foreach (var cell in cells)
            {
                stats.AddCell(cell);
            }

            stats.AddCell(new Cell().Add(new Paragraph(report.TotalEmployees.ToString())));
            stats.AddCell(new Cell().Add(new Paragraph(report.TotalWorkDays.ToString())));
            // Total hours use FormatTotalHours because a period total can exceed 24 hours; the
            // average uses hh\:mm and shows only the hour part under a day.
            stats.AddCell(new Cell().Add(new Paragraph(FormatTotalHours(report.TotalHours))));
            stats.AddCell(new Cell().Add(new Paragraph(report.AverageHoursPerDay.ToString(@"hh\:mm"))));

            document.Add(stats);
        }

        /// <summary>
        /// Builds a five-column table: a header row, then one row per employee sorted by name. Pay
        /// shows N/A when TotalPay has no value.
        /// </summary>
        private void AddSummaryToPdf(Document document, CompleteReport report)
        {
            var section = new Paragraph("Employee Summaries").SetFontSize(14);
            section.GetAccessibilityProperties().SetRole("H2");
            document.Add(section);

            var summary = new Table(5).UseAllAvailableWidth()
                .SetMarginBottom(20);

            var headerCells = new[]
            {
                new Cell().Add(new Paragraph("Employee")).SetBorderBottom(new SolidBorder(1)),
                new Cell().Add(new Paragraph("Days Worked")).SetBorderBottom(new SolidBorder(1)),
                new Cell().Add(new Paragraph("Total Hours")).SetBorderBottom(new SolidBorder(1)),
                new Cell().Add(new Paragraph("Avg Hours/Day")).SetBorderBottom(new SolidBorder(1)),
                new Cell().Add(new Paragraph("Total Pay")).SetBorderBottom(new SolidBorder(1))
            };

            foreach (var cell in headerCells)
            {
                summary.AddCell(cell);
            }

            foreach (var emp in report.Summaries.OrderBy(s => s.EmployeeName))
            {
                summary.AddCell(new Cell().Add(new Paragraph(emp.EmployeeName)));
                summary.AddCell(new Cell().Add(new Paragraph(emp.DaysWorked.ToString())));
                summary.AddCell(new Cell().Add(new Paragraph(FormatTotalHours(emp.TotalHours))));
                summary.AddCell(new Cell().Add(new Paragraph(emp.AverageHoursPerDay.ToString(@"hh\:mm"))));
                summary.AddCell(new Cell().Add(new Paragraph(emp.TotalPay.HasValue ? $"{emp.CurrencySymbol}{emp.TotalPay:N2}" : "N/A")));
            }

            document.Add(summary);
        }

        /// <summary>
        /// Handles each day in date order: a heading, a one-row totals table, a table of employees
        /// sorted by name, and a punch table only when at least one employee has a punch pair.
        /// </summary>
        private void AddDetailedToPdf(Document document, CompleteReport report)
        {
            // AreaBreak moves the daily details onto a fresh page, apart from the summary tables.
            document.Add(new AreaBreak());

            var section = new Paragraph("Daily Details").SetFontSize(14);
            section.GetAccessibilityProperties().SetRole("H2");
            document.Add(section);

            foreach (var daily in report.DailyReports.OrderBy(d => d.Date))
            {
                var dateHeader = new Paragraph($"Date: {daily.Date:d}")
                    .SetFontSize(12);
                dateHeader.GetAccessibilityProperties().SetRole("H3");
                document.Add(dateHeader.SetMarginTop(20));

                var dailySummary = new Table(3).UseAllAvailableWidth()
                    .SetMarginBottom(10);

                var summaryHeaders = new[]
                {
                    new Cell().Add(new Paragraph("Total Employees")).SetBorderBottom(new SolidBorder(1)),
                    new Cell().Add(new Paragraph("Total Hours")).SetBorderBottom(new SolidBorder(1)),
                    new Cell().Add(new Paragraph("Total Pay")).SetBorderBottom(new SolidBorder(1))
                };

                foreach (var cell in summaryHeaders)
                {
                    dailySummary.AddCell(cell);
                }

                dailySummary.AddCell(new Cell().Add(new Paragraph(daily.TotalEmployees.ToString())));
                dailySummary.AddCell(new Cell().Add(new Paragraph(FormatTotalHours(daily.TotalHours))));
                // The day's total carries the currency symbol of its employees' pay.
                dailySummary.AddCell(new Cell().Add(new Paragraph($"{daily.EmployeeDetails.FirstOrDefault()?.CurrencySymbol}{daily.TotalPay:N2}")));

                document.Add(dailySummary);

                // Employee details for the day
                var employeeDetails = new Table(4).UseAllAvailableWidth()
                    .SetMarginBottom(20);

                var employeeHeaders = new[]
                {
                    new Cell().Add(new Paragraph("Employee")).SetBorderBottom(new SolidBorder(1)),
                    new Cell().Add(new Paragraph("Total Hours")).SetBorderBottom(new SolidBorder(1)),
                    new Cell().Add(new Paragraph("Punch Count")).SetBorderBottom(new SolidBorder(1)),
                    new Cell().Add(new Paragraph("Daily Pay")).SetBorderBottom(new SolidBorder(1))
                };

                foreach (var cell in employeeHeaders)
                {
                    employeeDetails.AddCell(cell);
                }

                foreach (var emp in daily.EmployeeDetails.OrderBy(e => e.EmployeeName))
                {
                    employeeDetails.AddCell(new Cell().Add(new Paragraph(emp.EmployeeName)));
                    employeeDetails.AddCell(new Cell().Add(new Paragraph(emp.TotalHours.ToString(@"hh\:mm"))));
                    employeeDetails.AddCell(new Cell().Add(new Paragraph(emp.PunchCount.ToString())));
                    employeeDetails.AddCell(new Cell().Add(new Paragraph(emp.DailyPay.HasValue ? $"{emp.CurrencySymbol}{emp.DailyPay:N2}" : "N/A")));
                }

                document.Add(employeeDetails);

                // Add punch details if any exist
                if (daily.EmployeeDetails.Any(d => d.PunchPairs.Any()))
                {
                    var punchHeader = new Paragraph("Punch Details").SetFontSize(12);
                    punchHeader.GetAccessibilityProperties().SetRole("H4");
                    document.Add(punchHeader.SetMarginTop(10));

                    var punchDetails = new Table(5).UseAllAvailableWidth()
                        .SetMarginBottom(20);

                    var punchHeaders = new[]
                    {
                        new Cell().Add(new Paragraph("Employee")).SetBorderBottom(new SolidBorder(1)),
                        new Cell().Add(new Paragraph("In Time")).SetBorderBottom(new SolidBorder(1)),
                        new Cell().Add(new Paragraph("Out Time")).SetBorderBottom(new SolidBorder(1)),
                        new Cell().Add(new Paragraph("Duration")).SetBorderBottom(new SolidBorder(1)),
                        new Cell().Add(new Paragraph("Rounded")).SetBorderBottom(new SolidBorder(1))
                    };

                    foreach (var cell in punchHeaders)
                    {
                        punchDetails.AddCell(cell);
                    }

                    foreach (var emp in daily.EmployeeDetails.OrderBy(e => e.EmployeeName))
                    {
                        // Rows follow each employee's own PunchPairs order; only the employee list
                        // is sorted.
                        foreach (var punch in emp.PunchPairs)
                        {
                            punchDetails.AddCell(new Cell().Add(new Paragraph(emp.EmployeeName)));
                            punchDetails.AddCell(new Cell().Add(new Paragraph(punch.ActualInTime.ToString("HH:mm"))));
                            punchDetails.AddCell(new Cell().Add(new Paragraph(punch.ActualOutTime.ToString("HH:mm"))));
                            punchDetails.AddCell(new Cell().Add(new Paragraph(punch.Duration.ToString(@"hh\:mm"))));
                            // Rounded is Yes when rounding changed the in time, the out time or
                            // both. For example, actual in 08:07 with rounded in 08:00 gives Yes
                            // even if the out time is unchanged. This table prints only the actual
                            // times.
                            punchDetails.AddCell(new Cell().Add(new Paragraph(punch.ActualInTime != punch.RoundedInTime || 
                                                                            punch.ActualOutTime != punch.RoundedOutTime ? "Yes" : "No")));
                        }
                    }

                    document.Add(punchDetails);
                }
            }
        }
    }
}
