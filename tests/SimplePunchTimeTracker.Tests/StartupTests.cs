/*
 * Checks first-run setup, the settings file on disk and the database a new DatabaseService
 * creates, each from a cleared application-data folder. Settings are written by one
 * SettingsService and read back through new instances, so the tests see what was stored rather
 * than anything held in memory.
 */
using Microsoft.EntityFrameworkCore;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using Xunit;

namespace SimplePunchTimeTracker.Tests;

public class StartupTests
{
    [Fact]
    public void FirstRunSetup_IsReadBackAndMarksTheInstallation()
    {
        TestEnvironment.Reset();
        var settingsService = new SettingsService();
        Assert.False(settingsService.IsExistingInstallation());

        settingsService.CreateDefaultSettings("secret", Currency.GBP, DateFormatType.DDMMYYYY);

        var settings = new SettingsService().LoadSettings();
        Assert.NotNull(settings);
        // The stored password differs from the typed one yet verifies against it, and the check is
        // case-sensitive.
        Assert.NotEqual("secret", settings.AdminPassword);
        Assert.True(SettingsService.VerifyPassword("secret", settings.AdminPassword));
        Assert.False(SettingsService.VerifyPassword("Secret", settings.AdminPassword));
        // Settings written before the password was hashed hold it as it was typed.
        Assert.True(SettingsService.VerifyPassword("secret", "secret"));
        Assert.Equal(Currency.GBP, settings.DefaultCurrency);
        Assert.Equal(DateFormatType.DDMMYYYY, settings.DateFormat);
        // Rounding starts at 5 minutes.
        Assert.Equal(5, settings.RoundingInterval);
        Assert.True(settings.TrialInfo.IsInitialized);
        // Once settings are written, the same instance reports an existing installation.
        Assert.True(settingsService.IsExistingInstallation());

        var onDisk = File.ReadAllText(TestEnvironment.SettingsPath);
        Assert.DoesNotContain("secret", onDisk);
        // The file holds neither the password nor parseable JSON.
        Assert.ThrowsAny<System.Text.Json.JsonException>(() => System.Text.Json.JsonDocument.Parse(onDisk));
    }

    [Fact]
    public void SettingsFileAlteredByHand_IsRejected()
    {
        var settingsService = TestEnvironment.FirstRunSetup();
        var onDisk = File.ReadAllText(TestEnvironment.SettingsPath);
        // Putting A there, or B where A already stands, changes exactly one character of the file.
        var altered = (onDisk[10] == 'A' ? 'B' : 'A');
        File.WriteAllText(TestEnvironment.SettingsPath, onDisk.Remove(10, 1).Insert(10, altered.ToString()));

        // The altered file loads as null and the installation no longer counts as existing.
        Assert.Null(settingsService.LoadSettings());
        Assert.False(settingsService.IsExistingInstallation());
    }

    [Fact]
    public void SettingsPageChanges_AreKeptAcrossReload()
    {
        var settingsService = TestEnvironment.FirstRunSetup();

        // As SettingsPage saves them.
        var updated = settingsService.LoadSettings()!;
        updated.RoundingInterval = 15;
        updated.DefaultCurrency = Currency.CAD;
        updated.DateFormat = DateFormatType.MMDDYYYY;
        // The password is hashed before saving, matching how setup stores it.
        updated.AdminPassword = SettingsService.HashPassword("changed");
        settingsService.SaveSettings(updated);

        var reloaded = new SettingsService().LoadSettings()!;
        Assert.Equal(15, reloaded.RoundingInterval);
        Assert.Equal(Currency.CAD, reloaded.DefaultCurrency);
        // MMDDYYYY maps to the format string MM/dd/yyyy.
        Assert.Equal("MM/dd/yyyy", new SettingsService().GetCurrentDateFormatString());
        Assert.True(SettingsService.VerifyPassword("changed", reloaded.AdminPassword));
    }

    [Fact]
    public void NewDatabase_HasTheTablesAndTheSeededAdmin()
    {
        TestEnvironment.Reset();

        // On an empty folder, constructing the service creates the database with its tables and
        // the seeded admin.
        var databaseService = new DatabaseService();

        using var context = databaseService.GetContext();
        var admin = Assert.Single(context.Employees.ToList());
        Assert.Equal(1, admin.Id);
        Assert.Equal("Admin", admin.Name);
        Assert.Equal("1234", admin.Pin);
        Assert.True(admin.IsAdmin);
        Assert.True(admin.IsActive);
        Assert.Empty(context.PunchRecords.ToList());
        // Every migration has been applied.
        Assert.Empty(context.Database.GetPendingMigrations());
    }
}
