using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Models;

namespace SimplePunchTimeTracker.Services;

public class ReportService
{
    private readonly DatabaseService _databaseService;
    private readonly TimeService _timeService;
    private readonly SettingsService _settingsService;

    public ReportService(
        DatabaseService databaseService, 
        TimeService timeService, 
        SettingsService settingsService)
    {
        _databaseService = databaseService;
        _timeService = timeService;
        _settingsService = settingsService;
    }

    /// <summary>
    /// Gets a complete report including daily details and summaries
    /// </summary>
    public async Task<(CompleteReport Report, string PeriodDisplay)> GetCompleteReportAsync(
        DateTime startDate, 
        DateTime endDate, 
        int? employeeId = null)
    {
        using var context = _databaseService.GetContext();
        
        // Base query for the date range, with the day after it for a shift that ends past midnight
        var query = context.PunchRecords
            .Include(p => p.Employee)
            .Where(p => p.PunchTime.Date >= startDate.Date && 
                       p.PunchTime.Date <= endDate.Date.AddDays(1));

        // Add employee filter if specified
        if (employeeId.HasValue)
        {
            query = query.Where(p => p.EmployeeId == employeeId.Value);
        }

        // Get all relevant punches ordered by time
        var fetched = await query
            .OrderBy(p => p.PunchTime)
            .ToListAsync();
        var shiftDates = GetShiftDates(fetched);
        var punches = fetched.Where(p => shiftDates[p] <= endDate.Date).ToList();

        // Generate complete report
        var report = new CompleteReport
        {
            StartDate = startDate,
            EndDate = endDate,
            DailyReports = await GenerateDailyReportsAsync(punches, shiftDates),
            Summaries = await GenerateSummariesAsync(punches, shiftDates, startDate, endDate)
        };

        // Generate period display string
        var periodDisplay = FormatPeriodDisplay(startDate, endDate);

        return (report, periodDisplay);
    }

    /// <summary>
    /// Generates daily reports with employee details and punch pairs
    /// </summary>
    private async Task<List<DailyReport>> GenerateDailyReportsAsync(
        List<PunchRecord> punches, Dictionary<PunchRecord, DateTime> shiftDates)
    {
        var dailyReports = new List<DailyReport>();
        var groupedByDate = punches.GroupBy(p => shiftDates[p]);

        foreach (var dateGroup in groupedByDate.OrderBy(g => g.Key))
        {
            var dailyReport = new DailyReport
            {
                Date = dateGroup.Key,
                EmployeeDetails = await GenerateDailyEmployeeDetailsAsync(dateGroup.ToList())
            };

            dailyReports.Add(dailyReport);
        }

        return dailyReports;
    }

    /// <summary>
    /// Generates employee details for a single day including punch pairs and hours
    /// </summary>
    private async Task<List<DailyEmployeeDetail>> GenerateDailyEmployeeDetailsAsync(List<PunchRecord> dayPunches)
    {
        var employeeDetails = new List<DailyEmployeeDetail>();
        var groupedByEmployee = dayPunches.GroupBy(p => p.EmployeeId);
        var settings = _settingsService.LoadSettings();

        foreach (var employeeGroup in groupedByEmployee)
        {
            var employee = employeeGroup.First().Employee;
            var punchPairs = GeneratePunchPairs(employeeGroup.OrderBy(p => p.PunchTime).ToList());
            var totalHours = TimeSpan.FromTicks(punchPairs.Sum(p => p.Duration.Ticks));

            decimal? dailyPay = null;
            if (employee.HourlySalary.HasValue)
            {
                decimal hourlyRate = employee.HourlySalary.Value;
                double hoursWorked = totalHours.TotalHours;
                dailyPay = Math.Round((decimal)(hoursWorked * (double)hourlyRate), 2);
            }

            employeeDetails.Add(new DailyEmployeeDetail
            {
                EmployeeId = employee.Id,
                EmployeeName = employee.Name,
                PunchPairs = punchPairs,
                TotalHours = totalHours,
                DailyPay = dailyPay,
                CurrencySymbol = settings.DefaultCurrency.GetSymbol()
            });
        }

        return employeeDetails.OrderBy(d => d.EmployeeName).ToList();
    }

    /// <summary>
    /// Generates punch pairs from a list of punch records
    /// </summary>
    private List<PunchPair> GeneratePunchPairs(List<PunchRecord> punches)
    {
        var punchPairs = new List<PunchPair>();
        PunchRecord? currentPunchIn = null;

        foreach (var punch in punches)
        {
            if (punch.PunchType == PunchType.In)
            {
                currentPunchIn = punch;
            }
            else if (punch.PunchType == PunchType.Out && currentPunchIn != null)
            {
                var roundedInTime = _timeService.RoundTime(currentPunchIn.PunchTime);
                var roundedOutTime = _timeService.RoundTime(punch.PunchTime);
                var duration = roundedOutTime - roundedInTime;

                if (duration > TimeSpan.Zero)
                {
                    punchPairs.Add(new PunchPair
                    {
                        ActualInTime = currentPunchIn.PunchTime,
                        ActualOutTime = punch.PunchTime,
                        RoundedInTime = roundedInTime,
                        RoundedOutTime = roundedOutTime,
                        Duration = duration
                    });
                }

                currentPunchIn = null;
            }
        }

        return punchPairs;
    }

    /// <summary>
    /// The day each punch counts for, from punches ordered by time: an Out punch that closes the
    /// employee's In of the day before counts for that day, so a shift across midnight forms one
    /// pair
    /// </summary>
    private static Dictionary<PunchRecord, DateTime> GetShiftDates(List<PunchRecord> punches)
    {
        var shiftDates = new Dictionary<PunchRecord, DateTime>();
        var previousPunches = new Dictionary<int, PunchRecord>();
        foreach (var punch in punches)
        {
            previousPunches.TryGetValue(punch.EmployeeId, out var previous);
            shiftDates[punch] = punch.PunchType == PunchType.Out && previous?.PunchType == PunchType.In &&
                                previous.PunchTime.Date == punch.PunchTime.Date.AddDays(-1)
                ? previous.PunchTime.Date
                : punch.PunchTime.Date;
            previousPunches[punch.EmployeeId] = punch;
        }
        return shiftDates;
    }

    /// <summary>
    /// Generates summary reports for employees
    /// </summary>
    private async Task<List<EmployeeSummary>> GenerateSummariesAsync(
        List<PunchRecord> punches, 
        Dictionary<PunchRecord, DateTime> shiftDates,
        DateTime startDate, 
        DateTime endDate)
    {
        var summaries = new List<EmployeeSummary>();
        var groupedByEmployee = punches.GroupBy(p => p.EmployeeId);
        var settings = _settingsService.LoadSettings();

        foreach (var employeeGroup in groupedByEmployee)
        {
            var employee = employeeGroup.First().Employee;
            var employeePunchPairs = new List<PunchPair>();
            var uniqueDays = employeeGroup.Select(p => shiftDates[p]).Distinct().Count();

            var dailyGroups = employeeGroup.GroupBy(p => shiftDates[p]);

            // Generate punch pairs
            foreach (var dayGroup in dailyGroups)
            {
                var dayPunches = dayGroup.OrderBy(p => p.PunchTime).ToList();
                employeePunchPairs.AddRange(GeneratePunchPairs(dayPunches));
            }

            var totalHours = TimeSpan.FromTicks(employeePunchPairs.Sum(p => p.Duration.Ticks));

            decimal? totalPay = null;
            if (employee.HourlySalary.HasValue)
            {
                decimal hourlyRate = employee.HourlySalary.Value;
                double hoursWorked = totalHours.TotalHours;
                totalPay = Math.Round((decimal)(hoursWorked * (double)hourlyRate), 2);
            }

            summaries.Add(new EmployeeSummary
            {
                EmployeeId = employee.Id,
                EmployeeName = employee.Name,
                TotalHours = totalHours,
                TotalPay = totalPay,
                CurrencySymbol = settings.DefaultCurrency.GetSymbol(),
                DaysWorked = uniqueDays
            });
        }

        return summaries.OrderBy(s => s.EmployeeName).ToList();
    }

    /// <summary>
    /// Formats the period display string based on current settings
    /// </summary>
    private string FormatPeriodDisplay(DateTime startDate, DateTime endDate)
    {
        var formatString = _settingsService.GetCurrentDateFormatString();
        return $"Period: {startDate.ToString(formatString)} - {endDate.ToString(formatString)}";
    }
}
