using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using SimplePunchTimeTracker.Models;
using SimplePunchTimeTracker.Services;
using Xunit;

// The tests share the settings file and the database under the application-data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimplePunchTimeTracker.Tests;

internal static class TestEnvironment
{
    private static string _appDataRoot = "";

    /// <summary>
    /// SettingsService fixes its folder on first use, so the application-data folder is pointed
    /// at a fresh temporary folder before any test code runs.
    /// </summary>
    [ModuleInitializer]
    internal static void PointAppDataAtTemporaryFolder()
    {
        _appDataRoot = Path.Combine(Path.GetTempPath(), "sptt-tests-" + Guid.NewGuid().ToString("N"));
        // GetFolderPath answers "" for a folder that does not exist.
        Directory.CreateDirectory(_appDataRoot);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appDataRoot);
    }

    public static string DataFolder => Path.Combine(_appDataRoot, "SimplePunchTimeTracker");

    public static string SettingsPath => Path.Combine(DataFolder, "settings.json");

    /// <summary>Removes the settings and the database, as on a machine that never ran the program.</summary>
    public static void Reset()
    {
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(DataFolder))
            Directory.Delete(DataFolder, true);
    }

    /// <summary>A new installation set up as FirstRunSetupWindow does it.</summary>
    public static SettingsService FirstRunSetup(DateFormatType dateFormat = DateFormatType.YYYYMMDD)
    {
        Reset();
        var settingsService = new SettingsService();
        settingsService.CreateDefaultSettings("secret", Currency.EUR, dateFormat);
        return settingsService;
    }

    /// <summary>Ends the installation's trial, as 31 days of use would.</summary>
    public static void EndTrial(SettingsService settingsService)
    {
        var settings = settingsService.LoadSettings()!;
        settings.TrialInfo.ElapsedTime = TimeSpan.FromDays(31);
        settingsService.SaveSettings(settings);
    }
}
