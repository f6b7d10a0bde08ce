/*
 * Checks for a new release by downloading a plain-text version string, trimming it and comparing
 * it with the running assembly's Major.Minor.Build. Any difference, older or newer, brings up a
 * Yes/No prompt, and Yes opens the download address through the shell. Timeouts, network errors
 * and failures from the prompt or launch are caught and only written to debug output, so the call
 * does not throw.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Threading.Tasks;
using SimplePunchTimeTracker.Models;

namespace SimplePunchTimeTracker.Services
{
    public class UpdateService
    {
        private readonly SettingsService _settingsService;

        public UpdateService(SettingsService settingsService)
        {
            _settingsService = settingsService;
        }


        public async Task CheckForUpdatesAsync()
        {
            try
            {
                using HttpClient client = new();
                // When the timeout elapses the request throws, and the catch below handles it.
                client.Timeout = TimeSpan.FromSeconds(5); // 5 second timeout

                string currentVersion = VersionService.GetCurrentVersion();
                // SPTT_UPDATE_URL points the check at another server, such as a local stand-in.
                string latestVersion = await client.GetStringAsync(
                    Environment.GetEnvironmentVariable("SPTT_UPDATE_URL") ?? "https://updates.example/current.txt");
                
                // Trim the version string to remove any whitespace or newlines
                latestVersion = latestVersion.Trim();

                Debug.WriteLine($"Current version: {currentVersion}");
                Debug.WriteLine($"Latest version: {latestVersion}");

                if (latestVersion != currentVersion)
                {
                    var result = MessageBox.Show(
                        $"A new version ({latestVersion}) is available. Would you like to download it now?\n\n" +
                        $"Your current version: {currentVersion}",
                        "Update Available",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information);

                    if (result == MessageBoxResult.Yes)
                    {
                        // UseShellExecute passes the address to the system's default handler
                        // instead of starting it as an executable.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "https://updates.example/spts.setup.zip",
                            UseShellExecute = true
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Update check failed: {ex.Message}");
            }
        }
    }
}
