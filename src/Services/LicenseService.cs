/*
 * Tracks a trial period and checks email-bound license keys, persisting both through
 * SettingsService. Construction runs InitializeTrialIfNeeded, which either seeds default settings
 * with a fresh TrialInfo or, for an initialized trial, adds the time since the last run to the
 * stored elapsed time. GenerateLicenseKey derives a key from an email, ValidateLicenseKey
 * regenerates that key and compares, and ActivateLicense adds a format check before saving the key
 * and email. Once a LicenseKey is stored, elapsed-time updates stop and GetRemainingTrialDays
 * returns -1.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using SimplePunchTimeTracker.Models;

namespace SimplePunchTimeTracker.Services
{
  public class LicenseService
    {
        /// <summary>
        /// Appended to the normalized email before hashing, so changing this value changes every
        /// generated key and makes previously issued keys fail validation.
        /// </summary>
        private const string ENCRYPTION_KEY = "LICENSE_KEY_SALT_PLACEHOLDER";
        private readonly SettingsService _settingsService;

        public LicenseService(SettingsService settingsService)
        {
            _settingsService = settingsService;
            // Building the service reads settings and may write them, so the SettingsService must
            // be usable before this constructor runs.
            InitializeTrialIfNeeded();
        }

        /// <summary>
        /// Takes the first matching case in order: an existing installation without TrialInfo, no
        /// settings at all, settings without TrialInfo, then an initialized trial. Any exception
        /// falls through to writing fallback defaults.
        /// </summary>
        public void InitializeTrialIfNeeded()
        {
            try
            {
                var settings = _settingsService.LoadSettings();
                
                // The && short-circuits, so TrialInfo is read only when IsExistingInstallation
                // returns true.
                if (_settingsService.IsExistingInstallation() && settings.TrialInfo == null)
                {
                    Debug.WriteLine("Upgrading existing installation with new TrialInfo");
                    return;
                }

                if (settings == null)
                {
                    Debug.WriteLine("New installation detected");
                    // Every timestamp starts at the current UTC time and ElapsedTime at zero.
                    // IsInitialized is false here, so the update branch below does not run for
                    // these settings until something else sets it.
                    settings = new AppSettings
                    {
                        RoundingInterval = 5,
                        TrialStartDate = DateTime.UtcNow,
                        DefaultCurrency = Currency.USD,
                        DateFormat = DateFormatExtensions.GetDefaultDateFormat(),
                        TrialInfo = new TrialInfo
                        {
                            FirstRunTimestamp = DateTime.UtcNow,
                            LastRunTimestamp = DateTime.UtcNow,
                            ElapsedTime = TimeSpan.Zero,
                            IsInitialized = false,
                            InstallationID = Guid.NewGuid().ToString()
                        },
                        LastOnlineTimeCheck = null,
                        LastVerifiedTime = null
                    };
                    _settingsService.SaveSettings(settings);
                    Debug.WriteLine("New installation initialized");
                    return;
                }

                if (settings.TrialInfo == null)
                {
                    Debug.WriteLine("Migrating from old trial format");
                    return;
                }

                // Only trials marked initialized accumulate time; other TrialInfo states are left
                // unchanged.
                if (settings.TrialInfo.IsInitialized)
                {
                    Debug.WriteLine("Updating existing trial elapsed time");
                    UpdateTrialElapsedTime();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in InitializeTrialIfNeeded: {ex.Message}");
                try
                {
                    // Unlike the new-installation branch, this one sets IsInitialized to true, so
                    // later calls go on to UpdateTrialElapsedTime. A second failure here is only
                    // logged.
                    var fallbackSettings = new AppSettings
                    {
                        RoundingInterval = 5,
                        TrialStartDate = DateTime.UtcNow,
                        DefaultCurrency = Currency.USD,
                        DateFormat = DateFormatExtensions.GetDefaultDateFormat(),
                        TrialInfo = new TrialInfo
                        {
                            FirstRunTimestamp = DateTime.UtcNow,
                            LastRunTimestamp = DateTime.UtcNow,
                            ElapsedTime = TimeSpan.Zero,
                            IsInitialized = true,
                            InstallationID = Guid.NewGuid().ToString()
                        },
                        LastOnlineTimeCheck = null,
                        LastVerifiedTime = null
                    };
                    _settingsService.SaveSettings(fallbackSettings);
                    Debug.WriteLine("Fallback settings created successfully");
                }
                catch (Exception fallbackEx)
                {
                    Debug.WriteLine($"Critical error in fallback initialization: {fallbackEx.Message}");
                }
            }
        }
        
        /// <summary>
        /// Adds the interval since LastRunTimestamp to ElapsedTime and moves LastRunTimestamp
        /// forward, saving both together.
        /// </summary>
        private void UpdateTrialElapsedTime()
        {
            try
            {
                var settings = _settingsService.LoadSettings();
                if (settings?.TrialInfo == null) return;
                // A stored license key ends trial accounting, so elapsed time stays frozen after
                // activation.
                if (!string.IsNullOrEmpty(settings.LicenseKey)) return;
                
                // A recorded LastVerifiedTime takes precedence over the local clock as the current
                // time.
                var currentTime = settings?.LastVerifiedTime ?? DateTime.UtcNow;
                var timeSinceLastRun = currentTime - settings.TrialInfo.LastRunTimestamp;
                
                // Zero or negative intervals, such as after the clock moves backwards, are
                // ignored, so ElapsedTime never decreases. Example: LastRunTimestamp 10:00 and
                // current time 14:00 add 4 hours and set LastRunTimestamp to 14:00.
                if (timeSinceLastRun > TimeSpan.Zero)
                {
                    var newElapsedTime = settings.TrialInfo.ElapsedTime.Add(timeSinceLastRun);
                    Debug.WriteLine($"Updating elapsed time from {settings.TrialInfo.ElapsedTime.Days} to {newElapsedTime.Days} days");
                    
                    settings.TrialInfo.ElapsedTime = newElapsedTime;
                    settings.TrialInfo.LastRunTimestamp = currentTime;
                    
                    _settingsService.SaveSettings(settings);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in UpdateTrialElapsedTime: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Hashes the lowercased, trimmed email plus the constant with SHA-256 and formats part of
        /// the digest as six dash-separated groups of four characters, 29 characters in all.
        /// </summary>
        public string GenerateLicenseKey(string customerEmail)
        {
            if (string.IsNullOrWhiteSpace(customerEmail))
                throw new ArgumentException("Customer email is required.");

            string normalizedEmail = customerEmail.ToLower().Trim() + ENCRYPTION_KEY;

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(normalizedEmail));
                // BitConverter yields uppercase hex pairs joined by dashes. Removing the dashes
                // leaves 64 hex characters, of which the first 24 are kept.
                var chars = BitConverter.ToString(hashBytes)
                    .Replace("-", "")
                    .Substring(0, 24)
                    .Select((c, i) => new { Char = c, Index = i });

                // Integer division of the index by 4 puts indexes 0 to 3 in group 0 and 4 to 7 in
                // group 1, giving six groups from 24 characters.
                var groups = chars.GroupBy(x => x.Index / 4)
                    .Select(g => new string(g.Select(x => x.Char).ToArray()));
                return string.Join("-", groups);
            }
        }

        /// <summary>
        /// Returns false rather than throwing on empty input or any exception from key generation.
        /// </summary>
        public bool ValidateLicenseKey(string email, string licenseKey)
        {
            try
            {
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(licenseKey))
                    return false;

                string generatedKey = GenerateLicenseKey(email);
                // Case is ignored, so an uppercase or a lowercase key of the right characters
                // matches.
                return licenseKey.Equals(generatedKey, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks format, then the email-to-key match, and saves only when both pass. Failures come
        /// back as a message and are never thrown.
        /// </summary>
        public (bool success, string message) ActivateLicense(string email, string licenseKey)
        {
            try
            {
                // The pattern accepts only uppercase hex, so a lowercase key is rejected here
                // before the case-insensitive comparison runs.
                if (!IsValidKeyFormat(licenseKey))
                    return (false, "Invalid license key format.");

                if (!ValidateLicenseKey(email, licenseKey))
                    return (false, "Invalid license key for this email address.");

                var settings = _settingsService.LoadSettings();
                // The key and email are saved together, which later makes trial updates stop and
                // GetRemainingTrialDays return -1.
                settings.LicenseKey = licenseKey;
                settings.LicensedEmail = email;
                _settingsService.SaveSettings(settings);

                return (true, "License activated successfully.");
            }
            catch (Exception ex)
            {
                return (false, $"Activation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns -1 when settings are missing or a license key is stored, 0 if an exception
        /// occurs, and otherwise the stored remaining days.
        /// </summary>
        public int GetRemainingTrialDays()
        {
            try
            {
                var settings = _settingsService.LoadSettings();
                if (settings == null || !string.IsNullOrEmpty(settings.LicenseKey))
                    return -1;

                if (settings.TrialInfo == null)
                {
                    // Settings are reloaded afterwards because the initializer may have written a
                    // new copy.
                    InitializeTrialIfNeeded();
                    settings = _settingsService.LoadSettings();
                }

                // A null RemainingTrialDays is reported as 30.
                return settings.RemainingTrialDays ?? 30;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in GetRemainingTrialDays: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Requires exactly the shape GenerateLicenseKey produces: six groups of four uppercase hex
        /// digits joined by single dashes.
        /// </summary>
        private bool IsValidKeyFormat(string licenseKey)
        {
            return !string.IsNullOrEmpty(licenseKey) &&
                   Regex.IsMatch(licenseKey, @"^[A-F0-9]{4}(-[A-F0-9]{4}){5}$");
        }
    }
}
