/*
 * Exercises employee records and punch-log exports against a fresh installation from
 * TestEnvironment.FirstRunSetup with day-month-year dates, so each test starts from settings plus
 * a database holding only the seeded admin with id 1. Employee tests go through DatabaseService to
 * add, edit, delete and check PINs, then read rows back through a fresh non-tracking context to
 * see what was stored rather than the objects in memory. Export tests share PunchLogsAsync, which
 * stores two punches and appends one unsaved punch with no employee. They hand that list to an
 * ExportService built from the saved date format and read back the CSV or Excel file it wrote.
 */
using System.Windows;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using Xunit;

namespace SimplePunchTimeTracker.Tests;

public class EmployeesAndPunchLogsTests
{
    /// <summary>
    /// Kept after setup so tests can end the trial and read the saved date format.
    /// </summary>
    private readonly SettingsService _settingsService;
    private readonly DatabaseService _databaseService;

    public EmployeesAndPunchLogsTests()
    {
        // Resetting in the constructor gives every test method its own settings and database,
        // since xUnit builds a new instance per test; DDMMYYYY is what makes the exports below
        // show dates such as 02/03/2026.
        _settingsService = TestEnvironment.FirstRunSetup(DateFormatType.DDMMYYYY);
        _databaseService = new DatabaseService();
    }

    private async Task<Employee> AddEmployeeAsync(string name, string pin)
    {
        // Every helper-added employee earns 20 an hour, and a failed add stops the test at once;
        // callers use the Id the employee object carries after the add.
        var employee = new Employee { Name = name, Pin = pin, IsActive = true, HourlySalary = 20m };
        Assert.True(await _databaseService.AddEmployeeAsync(employee));
        return employee;
    }

    private Employee? FindEmployee(int id)
    {
        using var context = _databaseService.GetContext();
        // A short-lived context with AsNoTracking reads the stored row rather than a cached
        // entity; null means no row has that id.
        return context.Employees.AsNoTracking().FirstOrDefault(e => e.Id == id);
    }

    [Fact]
    public async Task Employee_IsAddedEditedAndDeletedWithTheirPunches()
    {
        var ann = await AddEmployeeAsync("Ann", "2345");
        // Once Ann is stored her PIN counts as taken.
        Assert.False(await _databaseService.IsPinUniqueAsync("2345"));
        // This punch lets the delete below show that an employee's punches go with them.
        await _databaseService.AddPunchRecordAsync(new PunchRecord { EmployeeId = ann.Id, PunchTime = DateTime.Now, PunchType = PunchType.In });

        ann.Name = "Ann Lee";
        // Clearing the salary checks that null is saved rather than the old 20 being kept.
        ann.HourlySalary = null;
        Assert.True(await _databaseService.UpdateEmployeeAsync(ann));
        var edited = FindEmployee(ann.Id)!;
        Assert.Equal("Ann Lee", edited.Name);
        Assert.Null(edited.HourlySalary);

        Assert.True(await _databaseService.DeleteEmployeeAsync(edited));
        Assert.Null(FindEmployee(ann.Id));
        using var context = _databaseService.GetContext();
        // The punch table is empty afterwards because Ann's single punch was its only row.
        Assert.Empty(context.PunchRecords.ToList());
        // Deleting the employee frees the PIN for reuse.
        Assert.True(await _databaseService.IsPinUniqueAsync("2345"));
    }

    [Fact]
    public async Task PinUniqueness_LetsAnEmployeeKeepTheirOwnPin()
    {
        var ann = await AddEmployeeAsync("Ann", "2345");
        var bob = await AddEmployeeAsync("Bob", "3456");

        // Passing an employee id leaves that employee out of the check, so Ann may keep 2345 while
        // Bob may not take it.
        Assert.True(await _databaseService.IsPinUniqueAsync("2345", ann.Id));
        Assert.False(await _databaseService.IsPinUniqueAsync("2345", bob.Id));
        // With no id given, 1234 is taken, held by the seeded admin.
        Assert.False(await _databaseService.IsPinUniqueAsync("1234"));
    }

    [Fact]
    public async Task Admin_StaysAnActiveAdminAndCannotBeDeleted()
    {
        // Id 1 is the admin every new database is seeded with.
        var admin = FindEmployee(1)!;
        admin.Name = "Boss";
        admin.IsAdmin = false;
        admin.IsActive = false;

        // The update reports success and takes the new name, yet the stored admin stays both admin
        // and active.
        Assert.True(await _databaseService.UpdateEmployeeAsync(admin));
        var stored = FindEmployee(1)!;
        Assert.Equal("Boss", stored.Name);
        Assert.True(stored.IsAdmin);
        Assert.True(stored.IsActive);

        // Deleting the admin throws InvalidOperationException instead of returning false, and the
        // row remains.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _databaseService.DeleteEmployeeAsync(stored));
        Assert.NotNull(FindEmployee(1));
    }

    [Fact]
    public async Task ExpiredTrial_RefusesEveryChange()
    {
        var ann = await AddEmployeeAsync("Ann", "2345");
        var punch = new PunchRecord { EmployeeId = ann.Id, PunchTime = DateTime.Now, PunchType = PunchType.In };
        await _databaseService.AddPunchRecordAsync(punch);
        // Ann and a punch exist before the trial ends, so there are rows to update and delete;
        // each write below then throws UnauthorizedAccessException rather than returning false.
        TestEnvironment.EndTrial(_settingsService);

        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _databaseService.AddEmployeeAsync(new Employee { Name = "Bob", Pin = "3456" }));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _databaseService.UpdateEmployeeAsync(ann));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _databaseService.DeleteEmployeeAsync(ann));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _databaseService.AddPunchRecordAsync(new PunchRecord { EmployeeId = ann.Id, PunchTime = DateTime.Now }));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _databaseService.UpdatePunchRecordAsync(punch));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _databaseService.DeletePunchRecordAsync(punch));
    }

    /// <summary>Punch records of two employees, loaded as the Punch Logs page loads them, and one with no employee.</summary>
    private async Task<List<PunchRecord>> PunchLogsAsync()
    {
        // The quotes and the comma in these names test CSV quoting: inner quotes are doubled and
        // the name is wrapped in quotes.
        var ann = await AddEmployeeAsync("Ann \"Annie\" Lee", "2345");
        var bob = await AddEmployeeAsync("Bob, Jr", "3456");
        await _databaseService.AddPunchRecordAsync(new PunchRecord { EmployeeId = ann.Id, PunchTime = new DateTime(2026, 3, 2, 9, 5, 0), PunchType = PunchType.In });
        // Only Bob's punch is admin-modified, so only his row shows Yes in the last column.
        await _databaseService.AddPunchRecordAsync(new PunchRecord { EmployeeId = bob.Id, PunchTime = new DateTime(2026, 3, 4, 17, 30, 0), PunchType = PunchType.Out, IsModifiedByAdmin = true });

        using var context = _databaseService.GetContext();
        // Include loads each punch's Employee so the exporters can print names; ordering by time
        // puts Ann's row before Bob's.
        var records = context.PunchRecords.Include(p => p.Employee).OrderBy(p => p.PunchTime).ToList();
        // Never saved and with no Employee, this record is exported under the name Unknown.
        records.Add(new PunchRecord { PunchTime = new DateTime(2026, 3, 5, 8, 0, 0), PunchType = PunchType.In });
        return records;
    }

    /// <summary>
    /// The exporter takes its date format from saved settings, so the constructor's DDMMYYYY yields
    /// dd/MM/yyyy dates.
    /// </summary>
    private ExportService ExportServiceFromSettings() => new(_settingsService.LoadSettings()!.DateFormat);

    [Fact]
    public async Task PunchLogs_ExportToCsv()
    {
        var records = await PunchLogsAsync();
        var path = Path.Combine(TestEnvironment.DataFolder, "logs.csv");

        Assert.True(ExportServiceFromSettings().ExportToCsv(records, path));

        // Expected times use the current culture's short time pattern, so the test holds on 12- or
        // 24-hour systems alike.
        string Time(int day, int hour, int minute) => new DateTime(2026, 3, day, hour, minute, 0).ToShortTimeString();
        // The name column is quoted on every row, Unknown included, while date, time and flag
        // columns are not.
        Assert.Equal(new[]
        {
            "Employee,Date,Time,Punch Type,Modified By Admin",
            $"\"Ann \"\"Annie\"\" Lee\",02/03/2026,{Time(2, 9, 5)},In,No",
            $"\"Bob, Jr\",04/03/2026,{Time(4, 17, 30)},Out,Yes",
            $"\"Unknown\",05/03/2026,{Time(5, 8, 0)},In,No"
        }, File.ReadAllLines(path));
    }

    [Fact]
    public async Task PunchLogs_ExportToExcel()
    {
        var records = await PunchLogsAsync();
        var path = Path.Combine(TestEnvironment.DataFolder, "logs.xlsx");

        Assert.True(ExportServiceFromSettings().ExportToExcel(records, path));

        using var workbook = new XLWorkbook(path);
        var sheet = workbook.Worksheet("Punch Logs");
        // Reads cells 1 to 5 of a sheet row as text.
        string[] Row(int row) => Enumerable.Range(1, 5).Select(c => sheet.Cell(row, c).GetString()).ToArray();
        Assert.Equal(new[] { "Employee", "Date", "Time", "Punch Type", "Modified By Admin" }, Row(1));
        Assert.Equal(new[] { "Ann \"Annie\" Lee", "02/03/2026", records[0].PunchTime.ToShortTimeString(), "In", "No" }, Row(2));
        Assert.Equal(new[] { "Bob, Jr", "04/03/2026", records[1].PunchTime.ToShortTimeString(), "Out", "Yes" }, Row(3));
        // Row 4 is the employee-less punch and row 5 is blank, so exactly three data rows follow
        // the header.
        Assert.Equal("Unknown", sheet.Cell(4, 1).GetString());
        Assert.True(sheet.Cell(5, 1).IsEmpty());
    }

    [Fact]
    public async Task PunchLogs_ExportToAMissingFolder_FailsWithAMessage()
    {
        var records = await PunchLogsAsync();
        var missingFolder = Path.Combine(TestEnvironment.DataFolder, "missing");
        // Clearing the list of shown messages first lets the test expect exactly one.
        MessageBox.ShownMessages.Clear();

        // A path in a folder that does not exist makes ExportToCsv return false and show one error
        // message instead of throwing.
        Assert.False(ExportServiceFromSettings().ExportToCsv(records, Path.Combine(missingFolder, "logs.csv")));

        var message = Assert.Single(MessageBox.ShownMessages);
        Assert.StartsWith("Error exporting to CSV:", message);
    }
}
