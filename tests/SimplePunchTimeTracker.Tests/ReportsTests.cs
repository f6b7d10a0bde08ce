/*
 * Builds complete reports from a fixed week of punches and checks pairing, rounding, totals,
 * filtering and the Excel, CSV and PDF exports. The constructor stores Ann, paid 20 an hour, and
 * Bob, with no salary. Ann works single shifts on 1, 2 and 4 March and two shifts on 3 March; Bob
 * works the morning of 2 March. ReportService, given DatabaseService, a TimeService and the
 * settings, returns the report with a period line. ExportService picks its output from the file
 * extension, and the tests read the results back with ClosedXML, plain file reads and iTextSharp
 * page content.
 */
using System.Text;
using ClosedXML.Excel;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using Xunit;

namespace SimplePunchTimeTracker.Tests;

public class ReportsTests
{
    private readonly SettingsService _settingsService;
    private readonly DatabaseService _databaseService;
    private readonly ReportService _reportService;
    private readonly Employee _ann;
    private readonly Employee _bob;

    public ReportsTests()
    {
        // Built as ReportsPage builds them. Ann earns 20 an hour; Bob has no salary.
        _settingsService = TestEnvironment.FirstRunSetup(DateFormatType.YYYYMMDD);
        _databaseService = new DatabaseService();
        _reportService = new ReportService(_databaseService, new TimeService(_settingsService), _settingsService);
        _ann = new Employee { Name = "Ann", Pin = "2345", IsActive = true, HourlySalary = 20m };
        _bob = new Employee { Name = "Bob", Pin = "3456", IsActive = true };
        // A constructor cannot await, so the adds block; the punches below need the ids the adds
        // assign.
        _databaseService.AddEmployeeAsync(_ann).GetAwaiter().GetResult();
        _databaseService.AddEmployeeAsync(_bob).GetAwaiter().GetResult();

        Punch(_ann, "2026-03-01 09:00", PunchType.In);
        Punch(_ann, "2026-03-01 17:00", PunchType.Out);
        // With the default 5-minute interval 08:58 and 17:02 round to 09:00 and 17:00, giving
        // exactly 8 hours.
        Punch(_ann, "2026-03-02 08:58", PunchType.In);
        Punch(_ann, "2026-03-02 17:02", PunchType.Out);
        // 09:03 rounds up to 09:05, so Bob's 09:05 to 12:00 makes 2 h 55 min.
        Punch(_bob, "2026-03-02 09:03", PunchType.In);
        Punch(_bob, "2026-03-02 12:00", PunchType.Out);
        Punch(_ann, "2026-03-03 09:00", PunchType.In);
        Punch(_ann, "2026-03-03 13:00", PunchType.Out);
        // 14:01 rounds to 14:00, so 3 March gives 4 + 2 = 6 hours.
        Punch(_ann, "2026-03-03 14:01", PunchType.In);
        Punch(_ann, "2026-03-03 16:00", PunchType.Out);
        Punch(_ann, "2026-03-04 09:00", PunchType.In);
        Punch(_ann, "2026-03-04 17:00", PunchType.Out);
    }

    private void Punch(Employee employee, string time, PunchType type)
    {
        var record = new PunchRecord { EmployeeId = employee.Id, PunchTime = DateTime.Parse(time), PunchType = type };
        // Stores the raw parsed time, blocking on the result so the constructor can use it too.
        Assert.True(_databaseService.AddPunchRecordAsync(record).GetAwaiter().GetResult());
    }

    /// <summary>
    /// Both dates parse to midnight, yet the end day is reported in full, as the one-day report for
    /// 4 March shows.
    /// </summary>
    private Task<(CompleteReport Report, string PeriodDisplay)> ReportAsync(string start, string end, int? employeeId = null)
        => _reportService.GetCompleteReportAsync(DateTime.Parse(start), DateTime.Parse(end), employeeId);

    [Fact]
    public async Task CompleteReport_PairsRoundsAndTotalsThePeriod()
    {
        var (report, period) = await ReportAsync("2026-03-02", "2026-03-03");

        // The period line uses the YYYYMMDD format chosen at setup.
        Assert.Equal("Period: 2026-03-02 - 2026-03-03", period);
        Assert.Equal(new[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 3) }, report.DailyReports.Select(d => d.Date));

        var annMonday = report.DailyReports[0].EmployeeDetails[0];
        Assert.Equal("Ann", annMonday.EmployeeName);
        var pair = Assert.Single(annMonday.PunchPairs);
        Assert.Equal(DateTime.Parse("2026-03-02 08:58"), pair.ActualInTime);
        Assert.Equal(DateTime.Parse("2026-03-02 09:00"), pair.RoundedInTime);
        Assert.Equal(DateTime.Parse("2026-03-02 17:00"), pair.RoundedOutTime);
        // Totals use rounded times: 09:00 to 17:00 is 8 hours, and 8 × 20 = 160.
        Assert.Equal(TimeSpan.FromHours(8), annMonday.TotalHours);
        Assert.Equal(160m, annMonday.DailyPay);
        // The symbol follows the EUR currency chosen by TestEnvironment.FirstRunSetup.
        Assert.Equal("€", annMonday.CurrencySymbol);

        // Within a day Ann's details come before Bob's, so index 1 is Bob.
        var bobMonday = report.DailyReports[0].EmployeeDetails[1];
        Assert.Equal(new TimeSpan(2, 55, 0), bobMonday.TotalHours);
        // With no hourly salary the pay is null, not zero.
        Assert.Null(bobMonday.DailyPay);

        var annTuesday = Assert.Single(report.DailyReports[1].EmployeeDetails);
        Assert.Equal(2, annTuesday.PunchPairs.Count);
        Assert.Equal(TimeSpan.FromHours(6), annTuesday.TotalHours);

        Assert.Equal(new[] { "Ann", "Bob" }, report.Summaries.Select(s => s.EmployeeName));
        var (ann, bob) = (report.Summaries[0], report.Summaries[1]);
        // Ann works 8 hours on 2 March and 6 on 3 March: 14 hours over 2 days, and 14 × 20 = 280.
        Assert.Equal((2, TimeSpan.FromHours(14), (decimal?)280m), (ann.DaysWorked, ann.TotalHours, ann.TotalPay));
        Assert.Equal((1, new TimeSpan(2, 55, 0), (decimal?)null), (bob.DaysWorked, bob.TotalHours, bob.TotalPay));

        Assert.Equal(2, report.TotalEmployees);
        // Overall hours are 14:00 + 2:55 = 16:55, while overall pay adds only Ann's 280 because
        // Bob's pay is null.
        Assert.Equal(new TimeSpan(16, 55, 0), report.TotalHours);
        Assert.Equal(280m, report.TotalPay);
        // TotalWorkDays is 2 here, not the 3 employee-days worked.
        Assert.Equal(2, report.TotalWorkDays);
    }

    [Fact]
    public async Task CompleteReport_FiltersByEmployeeAndPeriod()
    {
        var (bobOnly, _) = await ReportAsync("2026-03-01", "2026-03-04", _bob.Id);
        var bob = Assert.Single(bobOnly.Summaries);
        Assert.Equal("Bob", bob.EmployeeName);
        // Filtered to Bob, only his one day is listed; days on which only Ann worked are dropped.
        Assert.Equal(new[] { new DateTime(2026, 3, 2) }, bobOnly.DailyReports.Select(d => d.Date));

        var (oneDay, _) = await ReportAsync("2026-03-04", "2026-03-04");
        // A range that starts and ends on 4 March still includes that day's 09:00 to 17:00 shift.
        Assert.Equal(TimeSpan.FromHours(8), Assert.Single(oneDay.Summaries).TotalHours);
        Assert.Equal(new DateTime(2026, 3, 4), Assert.Single(oneDay.DailyReports).Date);
    }

    [Fact]
    public async Task CompleteReport_MakesNoPairOfAnUnmatchedPunch()
    {
        // Bob's first punch is an Out with no In before it, so it makes no pair; only 09:00 to
        // 12:00 counts.
        Punch(_bob, "2026-03-05 08:00", PunchType.Out);
        Punch(_bob, "2026-03-05 09:00", PunchType.In);
        Punch(_bob, "2026-03-05 12:00", PunchType.Out);
        // Ann's In has no Out that day, so she is listed with no pairs and zero hours.
        Punch(_ann, "2026-03-05 10:00", PunchType.In);

        var (report, _) = await ReportAsync("2026-03-05", "2026-03-05");

        var details = report.DailyReports.Single().EmployeeDetails;
        Assert.Equal(TimeSpan.Zero, details.Single(d => d.EmployeeName == "Ann").TotalHours);
        Assert.Empty(details.Single(d => d.EmployeeName == "Ann").PunchPairs);
        var bobPair = Assert.Single(details.Single(d => d.EmployeeName == "Bob").PunchPairs);
        Assert.Equal(DateTime.Parse("2026-03-05 09:00"), bobPair.ActualInTime);
        // The day total is Bob's 3 hours alone.
        Assert.Equal(TimeSpan.FromHours(3), report.TotalHours);
    }

    [Fact]
    public async Task CompleteReport_KeepsAShiftAcrossMidnightOnItsFirstDay()
    {
        // One shift from 22:00 on 5 March to 06:00 on 6 March.
        Punch(_ann, "2026-03-05 22:00", PunchType.In);
        Punch(_ann, "2026-03-06 06:00", PunchType.Out);

        var (lastDay, _) = await ReportAsync("2026-03-05", "2026-03-05");
        var (bothDays, _) = await ReportAsync("2026-03-05", "2026-03-06");

        // Whether or not 6 March is in range, the pair belongs to 5 March with its out time on 6
        // March, gives 8 hours and 160, and 6 March gets no entry.
        foreach (var report in new[] { lastDay, bothDays })
        {
            var day = Assert.Single(report.DailyReports);
            Assert.Equal(new DateTime(2026, 3, 5), day.Date);
            var pair = Assert.Single(Assert.Single(day.EmployeeDetails).PunchPairs);
            Assert.Equal(DateTime.Parse("2026-03-06 06:00"), pair.ActualOutTime);
            var ann = Assert.Single(report.Summaries);
            Assert.Equal((1, TimeSpan.FromHours(8), (decimal?)160m), (ann.DaysWorked, ann.TotalHours, ann.TotalPay));
        }
    }

    [Fact]
    public async Task CompleteReport_IsExportedToExcelCsvAndPdf()
    {
        var (report, _) = await ReportAsync("2026-03-02", "2026-03-03");
        var exportService = new ExportService(_settingsService.LoadSettings()!.DateFormat);
        var folder = TestEnvironment.DataFolder;

        // The bool asks for the summary only: false writes three sheets, true only Summary Report.
        Assert.True(exportService.ExportCompleteReport(report, false, Path.Combine(folder, "full.xlsx")));
        Assert.True(exportService.ExportCompleteReport(report, true, Path.Combine(folder, "summary.xlsx")));
        using (var full = new XLWorkbook(Path.Combine(folder, "full.xlsx")))
        {
            Assert.Equal(new[] { "Summary Report", "Detailed Report", "Punch Details" }, full.Worksheets.Select(w => w.Name));
            var summary = full.Worksheet("Summary Report");
            Assert.Equal("Period: 2026-03-02 - 2026-03-03", summary.Cell(2, 1).GetString());
            // Row 4 is the first employee row; columns 1, 2, 3 and 5 hold name, days, hours as
            // hh:mm and pay with symbol and two decimals.
            Assert.Equal(new[] { "Ann", "2", "14:00", "€280.00" },
                new[] { 1, 2, 3, 5 }.Select(c => summary.Cell(4, c).GetString()));
            // Bob's pay reads N/A because he has no salary.
            Assert.Equal("N/A", summary.Cell(5, 5).GetString());
            // Row 5 as the last fits one header row plus the period's four punch pairs.
            Assert.Equal(5, full.Worksheet("Punch Details").LastRowUsed()!.RowNumber());
        }
        using (var summaryOnly = new XLWorkbook(Path.Combine(folder, "summary.xlsx")))
        {
            Assert.Equal("Summary Report", summaryOnly.Worksheets.Single().Name);
        }

        Assert.True(exportService.ExportCompleteReport(report, false, Path.Combine(folder, "pay.csv")));
        // For CSV the given file is not written; each section gets the base name with _Summary,
        // _Detailed or _PunchDetails added.
        Assert.False(File.Exists(Path.Combine(folder, "pay.csv")));
        // The summary line holds name, days, total hours, 07:00 (14 hours over 2 days) and pay,
        // with names and pay quoted but numbers and times not.
        Assert.Contains("\"Ann\",2,14:00,07:00,\"€280.00\"", File.ReadAllLines(Path.Combine(folder, "pay_Summary.csv")));
        Assert.Contains("\"2026-03-02\",\"Bob\",02:55,N/A", File.ReadAllLines(Path.Combine(folder, "pay_Detailed.csv")));
        // Actual in and out, then rounded in and out, then the 8-hour total.
        Assert.Contains("\"2026-03-02\",\"Ann\",08:58,17:02,09:00,17:00,08:00", File.ReadAllLines(Path.Combine(folder, "pay_PunchDetails.csv")));
        Assert.True(exportService.ExportCompleteReport(report, true, Path.Combine(folder, "short.csv")));
        // Summary-only CSV writes just the _Summary file.
        Assert.Equal(new[] { "short_Summary.csv" }, Directory.GetFiles(folder, "short*").Select(Path.GetFileName));

        Assert.True(exportService.ExportCompleteReport(report, false, Path.Combine(folder, "full.pdf")));
        Assert.True(exportService.ExportCompleteReport(report, true, Path.Combine(folder, "summary.pdf")));
        // The full PDF has two pages, employee summaries then daily details; the summary-only PDF
        // has one page.
        var fullPdf = PdfPages(Path.Combine(folder, "full.pdf"));
        Assert.Equal(2, fullPdf.Count);
        // Page content is matched raw, where drawn text appears as literal strings in parentheses.
        Assert.Contains("(Employee Summaries)", fullPdf[0]);
        Assert.Contains("(Daily Details)", fullPdf[1]);
        var summaryPdf = Assert.Single(PdfPages(Path.Combine(folder, "summary.pdf")));
        Assert.Contains("(Time Tracking Report)", summaryPdf);
        Assert.DoesNotContain("Daily Details", summaryPdf);
    }

    [Fact]
    public async Task CompleteReport_ToCsv_KeepsAPayOfAThousandInOneColumn()
    {
        // At 150 an hour, 8 hours pay 1,200.00, whose thousands separator is a comma.
        var cy = new Employee { Name = "Cy", Pin = "4567", IsActive = true, HourlySalary = 150m };
        await _databaseService.AddEmployeeAsync(cy);
        Punch(cy, "2026-03-05 09:00", PunchType.In);
        Punch(cy, "2026-03-05 17:00", PunchType.Out);
        var (report, _) = await ReportAsync("2026-03-05", "2026-03-05");
        var path = Path.Combine(TestEnvironment.DataFolder, "pay.csv");

        Assert.True(new ExportService(DateFormatType.YYYYMMDD).ExportCompleteReport(report, false, path));

        // Quoting the pay keeps the comma in 1,200.00 from splitting it into two columns.
        Assert.Equal("\"Cy\",1,08:00,08:00,\"€1,200.00\"", File.ReadAllLines(Path.Combine(TestEnvironment.DataFolder, "pay_Summary.csv"))[4]);
        Assert.Equal("\"2026-03-05\",\"Cy\",08:00,\"€1,200.00\"", File.ReadAllLines(Path.Combine(TestEnvironment.DataFolder, "pay_Detailed.csv"))[1]);
    }

    private static List<string> PdfPages(string path)
    {
        // PdfReader numbers pages from 1; Latin-1 maps each content-stream byte to one character,
        // so the text can be searched.
        var reader = new iTextSharp.text.pdf.PdfReader(path);
        return Enumerable.Range(1, reader.NumberOfPages)
            .Select(page => Encoding.Latin1.GetString(reader.GetPageContent(page)))
            .ToList();
    }

    [Fact]
    public async Task CompleteReport_ToAnotherExtension_IsRefusedAndWritesNothing()
    {
        var (report, _) = await ReportAsync("2026-03-02", "2026-03-03");
        var path = Path.Combine(TestEnvironment.DataFolder, "report.txt");

        // A .txt path returns false and creates no file with that base name.
        Assert.False(new ExportService(DateFormatType.YYYYMMDD).ExportCompleteReport(report, false, path));

        Assert.Empty(Directory.GetFiles(TestEnvironment.DataFolder, "report*"));
    }
}
