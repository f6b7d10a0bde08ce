/*
 * Checks the trial status, license activation, the clock check and the update check, each on a
 * fresh installation. The trial and clock tests change saved settings and read the outcome back
 * through the services. The update test runs a local UpdateServer, points UpdateService at it
 * through the SPTT_UPDATE_URL environment variable and collects the messages shown.
 */
using System.Windows;
using SimplePunchTimeTracker.Services;
using SimplePunchTimeTracker.Stubs;
using Xunit;

namespace SimplePunchTimeTracker.Tests;

public class TrialLicenseAndUpdateTests
{
    private const string TimeManipulationMessage =
        "Time manipulation detected. Your computer's clock appears to be set incorrectly.\n\n" +
        "Please set your computer's date and time correctly to continue using the application.";

    [Fact]
    public void ApplicationStatus_FollowsTheTrial()
    {
        var settingsService = TestEnvironment.FirstRunSetup();
        // A new installation allows access with 30 days left.
        Assert.Equal((true, "Trial Version - 30 days remaining"), settingsService.CheckApplicationStatus());

        TestEnvironment.EndTrial(settingsService);
        // After 31 days access is refused with a prompt for a license key.
        Assert.Equal((false, "Trial period has expired. Please enter a license key to continue."), settingsService.CheckApplicationStatus());

        TestEnvironment.Reset();
        // With no settings at all, access is refused.
        Assert.False(new SettingsService().CheckApplicationStatus().CanAccess);
    }

    [Fact]
    public void LicenseActivation_RefusesKeysThatDoNotFitTheEmail()
    {
        var settingsService = TestEnvironment.FirstRunSetup();
        var licenseService = new LicenseService(settingsService);

        // A key of the wrong shape is refused as a format error; a well-formed key that does not
        // fit the email gets its own message.
        Assert.Equal((false, "Invalid license key format."), licenseService.ActivateLicense("ann@example.com", "ABCD-1234"));
        Assert.Equal((false, "Invalid license key for this email address."),
            licenseService.ActivateLicense("ann@example.com", "0000-0000-0000-0000-0000-0000"));

        // Failed activations leave the installation on trial with no saved key.
        Assert.True(settingsService.IsTrialVersion());
        Assert.Null(settingsService.LoadSettings()!.LicenseKey);
    }

    [Fact]
    public async Task ClockCheck_RefusesAClockSetBack()
    {
        var settingsService = TestEnvironment.FirstRunSetup();
        var timeValidation = new TimeValidationService(settingsService);

        // A fresh installation passes the synchronous check with no message, and the async check
        // completes without throwing.
        Assert.Equal((true, null), timeValidation.ValidateTime());
        await timeValidation.ValidateTimeAsync();

        // The last verified time is more than 24 hours ahead of this clock; the online check was
        // done less than 12 hours ago, so no time server is asked.
        var settings = settingsService.LoadSettings()!;
        // 25 hours ahead is past the 24-hour tolerance.
        settings.LastVerifiedTime = DateTime.UtcNow.AddHours(25);
        settingsService.SaveSettings(settings);
        Assert.Equal((false, TimeManipulationMessage), timeValidation.ValidateTime());
        // The async check throws TimeManipulationException with the same message.
        var thrown = await Assert.ThrowsAsync<TimeValidationService.TimeManipulationException>(timeValidation.ValidateTimeAsync);
        Assert.Equal(TimeManipulationMessage, thrown.Message);

        settings.LastVerifiedTime = DateTime.UtcNow;
        // A first-run time 25 hours ahead is refused too, even with a current last verified time.
        settings.TrialInfo.FirstRunTimestamp = DateTime.UtcNow.AddHours(25);
        settingsService.SaveSettings(settings);
        Assert.Equal((false, TimeManipulationMessage), timeValidation.ValidateTime());
    }

    [Fact]
    public async Task UpdateCheck_OffersOnlyADifferentVersion()
    {
        var settingsService = TestEnvironment.FirstRunSetup();
        var currentVersion = VersionService.GetCurrentVersion();

        async Task<List<string>> CheckAgainst(string latestVersion)
        {
            using var server = new UpdateServer(latestVersion);
            // Each check gets its own server, and the URL is cleared in finally so later code does
            // not reach a disposed server.
            Environment.SetEnvironmentVariable("SPTT_UPDATE_URL", server.CurrentUrl);
            MessageBox.ShownMessages.Clear();
            try
            {
                await new UpdateService(settingsService).CheckForUpdatesAsync();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SPTT_UPDATE_URL", null);
            }
            return MessageBox.ShownMessages.ToList();
        }

        // A different version gives one message naming it and ending with the current version.
        var offered = Assert.Single(await CheckAgainst("9.9.9"));
        Assert.StartsWith("A new version (9.9.9) is available", offered);
        Assert.EndsWith($"Your current version: {currentVersion}", offered);

        // The current version gives no message.
        Assert.Empty(await CheckAgainst(currentVersion));
    }
}
