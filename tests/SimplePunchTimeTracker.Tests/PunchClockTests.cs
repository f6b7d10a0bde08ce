/*
 * Drives the punch clock through PunchService, built over DatabaseService and a TimeService that
 * reads its rounding interval from settings, on a fresh installation per test. Punches are made by
 * PIN and type, then the stored rows are read back ordered by Id and compared with the returned
 * result, its message and its rounded time. Refused punches are checked to leave the table
 * unchanged. RoundTime is tested on its own by writing intervals through SettingsService and
 * rounding fixed times.
 */
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using Xunit;

namespace SimplePunchTimeTracker.Tests;

public class PunchClockTests
{
    private readonly SettingsService _settingsService;
    private readonly DatabaseService _databaseService;
    /// <summary>
    /// Used both inside PunchService and directly, so tests can compute the rounded time a punch
    /// should report.
    /// </summary>
    private readonly TimeService _timeService;
    private readonly PunchService _punchService;

    public PunchClockTests()
    {
        // Built as MainWindow builds them, on an installation set up as first-run setup does.
        _settingsService = TestEnvironment.FirstRunSetup();
        _databaseService = new DatabaseService();
        _timeService = new TimeService(_settingsService);
        _punchService = new PunchService(_databaseService, _timeService);
    }

    private async Task<Employee> AddEmployeeAsync(string name, string pin, bool isActive = true)
    {
        var employee = new Employee { Name = name, Pin = pin, IsActive = isActive };
        Assert.True(await _databaseService.AddEmployeeAsync(employee));
        return employee;
    }

    private List<PunchRecord> StoredPunches()
    {
        using var context = _databaseService.GetContext();
        // Ordered by Id, the first element is the first punch stored in these tests.
        return context.PunchRecords.OrderBy(p => p.Id).ToList();
    }

    [Fact]
    public async Task Employee_PunchesInThenOut()
    {
        var ann = await AddEmployeeAsync("Ann", "4321");

        var punchIn = await _punchService.ValidateAndPunchAsync("4321", PunchType.In);
        var punchOut = await _punchService.ValidateAndPunchAsync("4321", PunchType.Out);

        var stored = StoredPunches();
        Assert.Equal(2, stored.Count);
        Assert.Equal(new[] { PunchType.In, PunchType.Out }, stored.Select(p => p.PunchType));
        Assert.All(stored, p => Assert.Equal(ann.Id, p.EmployeeId));
        Assert.All(stored, p => Assert.False(p.IsModifiedByAdmin));

        Assert.True(punchIn.IsSuccess);
        // The reported time equals the stored time passed through RoundTime with the default
        // 5-minute interval.
        Assert.Equal(_timeService.RoundTime(stored[0].PunchTime), punchIn.PunchTime);
        // Messages greet by name and print the rounded time as 24-hour HH:mm.
        Assert.Equal($"Welcome Ann! You have successfully punched in at {punchIn.PunchTime:HH:mm}.", punchIn.Message);
        Assert.True(punchOut.IsSuccess);
        Assert.Equal(_timeService.RoundTime(stored[1].PunchTime), punchOut.PunchTime);
        Assert.Equal($"Goodbye Ann! You have successfully punched out at {punchOut.PunchTime:HH:mm}.", punchOut.Message);
    }

    [Fact]
    public async Task Punches_ThatBreakTheRules_AreRefusedAndNotStored()
    {
        await AddEmployeeAsync("Ann", "4321");
        await AddEmployeeAsync("Gone", "9999", isActive: false);

        // Each refusal must give a non-license failure with the exact message and leave the number
        // of stored punches unchanged.
        async Task AssertRefused(string pin, PunchType type, string message)
        {
            var before = StoredPunches().Count;
            var result = await _punchService.ValidateAndPunchAsync(pin, type);
            Assert.False(result.IsSuccess);
            Assert.False(result.IsLicenseError);
            Assert.Equal(message, result.Message);
            Assert.Equal(before, StoredPunches().Count);
        }

        await AssertRefused("0000", PunchType.In, "Invalid PIN or inactive employee.");
        // An inactive employee's PIN gets the same message as a PIN nobody holds.
        await AssertRefused("9999", PunchType.In, "Invalid PIN or inactive employee.");
        // With no punches yet, an Out is refused with a message naming the employee.
        await AssertRefused("4321", PunchType.Out, "Hi Ann, you need to punch in first.");

        Assert.True((await _punchService.ValidateAndPunchAsync("4321", PunchType.In)).IsSuccess);
        // A second In straight after an In is refused, as is a second Out after an Out below.
        await AssertRefused("4321", PunchType.In, "Hi Ann, you are already punched in. Please punch out first.");

        Assert.True((await _punchService.ValidateAndPunchAsync("4321", PunchType.Out)).IsSuccess);
        await AssertRefused("4321", PunchType.Out, "Hi Ann, you are already punched out. Please punch in first.");
    }

    [Fact]
    public async Task ExpiredTrial_RefusesThePunchAsALicenseError()
    {
        await AddEmployeeAsync("Ann", "4321");
        // With the trial ended the punch returns a failed result flagged IsLicenseError rather
        // than throwing, and stores nothing.
        TestEnvironment.EndTrial(_settingsService);

        var result = await _punchService.ValidateAndPunchAsync("4321", PunchType.In);

        Assert.False(result.IsSuccess);
        Assert.True(result.IsLicenseError);
        Assert.Empty(StoredPunches());
    }

    [Fact]
    public async Task CanPunchInAndOut_FollowTheLastPunch()
    {
        await AddEmployeeAsync("Ann", "4321");

        Assert.True(await _punchService.CanPunchInAsync("4321"));
        Assert.False(await _punchService.CanPunchOutAsync("4321"));

        await _punchService.ValidateAndPunchAsync("4321", PunchType.In);
        Assert.False(await _punchService.CanPunchInAsync("4321"));
        Assert.True(await _punchService.CanPunchOutAsync("4321"));

        await _punchService.ValidateAndPunchAsync("4321", PunchType.Out);
        Assert.True(await _punchService.CanPunchInAsync("4321"));
        Assert.False(await _punchService.CanPunchOutAsync("4321"));

        // A PIN nobody holds cannot punch in.
        Assert.False(await _punchService.CanPunchInAsync("0000"));
    }

    /// <summary>
    /// Seconds do not count: with 5 minutes, 10:02:59 goes down to 10:00 and 10:03:00 up to 10:05;
    /// with 15, 10:07:30 goes down and 10:08 up. 10:58 rounds across the hour to 11:00, an interval
    /// of 0 rounds 10:03 to 10:05, and 61 rounds 10:02 to 10:00.
    /// </summary>
    [Theory]
    [InlineData(5, "10:02:59", "10:00")]
    [InlineData(5, "10:03:00", "10:05")]
    [InlineData(15, "10:07:30", "10:00")]
    [InlineData(15, "10:08:00", "10:15")]
    [InlineData(5, "10:58:00", "11:00")]
    [InlineData(0, "10:03:00", "10:05")]
    [InlineData(61, "10:02:00", "10:00")]
    public void RoundTime_UsesTheIntervalFromSettings(int interval, string time, string expected)
    {
        _settingsService.UpdateRoundingInterval(interval);
        var punch = DateTime.Parse("2026-03-02 " + time);

        var rounded = _timeService.RoundTime(punch);

        Assert.Equal(DateTime.Parse("2026-03-02 " + expected), rounded);
    }
}
