using System;

namespace SimplePunchTimeTracker.Models
{
    /// <summary>
    /// Persisted settings, including trial and license state; every DateTime? setter here goes
    /// through EnsureUtc.
    /// </summary>
    public class AppSettings
    {
        private DateTime? _trialStartDate;
        private DateTime? _lastOnlineTimeCheck;
        private DateTime? _lastVerifiedTime;


        public string AdminPassword { get; set; }

        public DateTime? TrialStartDate 
        { 
            get => _trialStartDate;
            set => _trialStartDate = EnsureUtc(value);
        }

        public string LicenseKey { get; set; }
        public string LicenseValidationData { get; set; }
        public string SettingsHash { get; set; }
        public string EncryptedTrialData { get; set; }
        public string LicensedEmail { get; set; }
        public TrialInfo TrialInfo { get; set; }
        public string InstallationId { get; set; }
        
        public DateTime? LastOnlineTimeCheck
        {
            get => _lastOnlineTimeCheck;
            set => _lastOnlineTimeCheck = EnsureUtc(value);
        }
        
        public DateTime? LastVerifiedTime
        {
            get => _lastVerifiedTime;
            set => _lastVerifiedTime = EnsureUtc(value);
        }

        /// <summary>
        /// Only checks that LicenseKey is non-empty; no key content is examined here.
        /// </summary>
        public bool HasValidLicense => !string.IsNullOrEmpty(LicenseKey);

        public int RoundingInterval { get; set; } = 5; // Default 5 minutes
        
        public Currency DefaultCurrency { get; set; } = Currency.USD; // Default to USD
        
        public DateFormatType DateFormat { get; set; } = DateFormatExtensions.GetDefaultDateFormat(); // Default to system culture

        public string Version { get; set; } = "1.2.4";

        /// <summary>
        /// FirstRunTimestamp is a non-nullable DateTime, so this is null only when TrialInfo is
        /// null. It is a calendar date 30 days after first run, while IsTrialExpired counts
        /// accumulated ElapsedTime, so the two can disagree.
        /// </summary>
        public DateTime? TrialEndDate => TrialInfo?.FirstRunTimestamp != null ? 
            EnsureUtc(TrialInfo.FirstRunTimestamp.AddDays(30)) : null;

        /// <summary>
        /// Licensed or uninitialized trials never count as expired. An exception inside counts as
        /// expired.
        /// </summary>
        public bool IsTrialExpired 
        {
            get
            {
                try
                {
                    if (HasValidLicense)
                        return false;

                    if (TrialInfo == null || !TrialInfo.IsInitialized)
                        return false;

                    // Use the last verified time if available, otherwise use current time
                    DateTime currentTimeToUse = LastVerifiedTime ?? DateTime.UtcNow;
                    
                    // Calculate the total elapsed time including the current session
                    TimeSpan elapsedTime = TrialInfo.ElapsedTime;
                    
                    // Only add time if we have a last verified time (meaning the app has been used)
                    if (LastVerifiedTime.HasValue)
                    {
                        // Time set backwards gives a negative span here, which the check below
                        // drops rather than subtracting from ElapsedTime.
                        TimeSpan timeSinceLastRunTimestamp = currentTimeToUse - TrialInfo.LastRunTimestamp;
                        
                        // Only add positive time differences
                        if (timeSinceLastRunTimestamp > TimeSpan.Zero)
                        {
                            elapsedTime = elapsedTime.Add(timeSinceLastRunTimestamp);
                        }
                    }
                    
                    // Only expire the trial if 30 days have actually passed
                    return elapsedTime.TotalDays >= 30;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in IsTrialExpired: {ex.Message}");
                    return true; // Fail safe - treat as expired if there's an error
                }
            }
        }

        /// <summary>
        /// Null means licensed. 30 means the trial is not yet initialized. Otherwise the value is
        /// truncated: 29.9 days left gives 29, and 0.4 gives 0.
        /// </summary>
        public int? RemainingTrialDays
        {
            get
            {
                try
                {
                    if (HasValidLicense)
                        return null;

                    if (TrialInfo == null || !TrialInfo.IsInitialized)
                        return 30;

                    // Use the last verified time if available, otherwise use current time
                    DateTime currentTimeToUse = LastVerifiedTime ?? DateTime.UtcNow;
                    
                    // Calculate the total elapsed time including the current session
                    TimeSpan elapsedTime = TrialInfo.ElapsedTime;
                    
                    // Only add time if we have a last verified time (meaning the app has been used)
                    if (LastVerifiedTime.HasValue)
                    {
                        TimeSpan timeSinceLastRunTimestamp = currentTimeToUse - TrialInfo.LastRunTimestamp;
                        
                        // Only add positive time differences
                        if (timeSinceLastRunTimestamp > TimeSpan.Zero)
                        {
                            elapsedTime = elapsedTime.Add(timeSinceLastRunTimestamp);
                        }
                    }
                    
                    // Use floating point math for better precision
                    double remainingDays = 30.0 - elapsedTime.TotalDays;
                    // The cast truncates toward zero, so a partial last day reads as 0 only once
                    // it is under one day.
                    return remainingDays > 0 ? (int)remainingDays : 0;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in RemainingTrialDays: {ex.Message}");
                    return 0;
                }
            }
        }

        /// <summary>
        /// A license short-circuits, so the trial calculation runs only when unlicensed.
        /// </summary>
        public bool CanUseApplication => HasValidLicense || !IsTrialExpired;

        /// <summary>
        /// A fresh instance never has a null TrialInfo, but later assignment can still set it to
        /// null, which the getters handle.
        /// </summary>
        public AppSettings()
        {
            // Initialize TrialInfo if it's not already set (for backward compatibility)
            if (TrialInfo == null)
            {
                TrialInfo = new TrialInfo();
            }
        }

        /// <summary>
        /// Unspecified values are relabelled as UTC without shifting the clock reading; Local
        /// values are converted. If conversion throws, the current UTC time replaces the input.
        /// </summary>
        private static DateTime? EnsureUtc(DateTime? dateTime)
        {
            if (!dateTime.HasValue)
                return null;

            try
            {
                if (dateTime.Value.Kind == DateTimeKind.Unspecified)
                {
                    return DateTime.SpecifyKind(dateTime.Value, DateTimeKind.Utc);
                }
                else if (dateTime.Value.Kind == DateTimeKind.Local)
                {
                    return dateTime.Value.ToUniversalTime();
                }
                return dateTime;
            }
            catch (Exception ex)
            {
                // Log the error but don't crash
                System.Diagnostics.Debug.WriteLine($"Error converting time to UTC: {ex.Message}");
                return DateTime.UtcNow; // Fallback to current time
            }
        }
    }

    public static class CurrencyExtensions
    {
        /// <summary>
        /// CAD and USD share "$", and unknown values also fall back to "$", so the symbol alone
        /// cannot identify the currency.
        /// </summary>
        public static string GetSymbol(this Currency currency)
        {
            return currency switch
            {
                Currency.USD => "$",
                Currency.EUR => "€",
                Currency.GBP => "£",
                Currency.CAD => "$",
                _ => "$"
            };
        }

        public static Currency GetDefaultCurrency()
        {
            return Currency.USD; // Always use USD as the system default
        }
    }

    public static class DateFormatExtensions
    {
        public static string GetFormatString(this DateFormatType dateFormat)
        {
            return dateFormat switch
            {
                DateFormatType.DDMMYYYY => "dd/MM/yyyy",
                DateFormatType.MMDDYYYY => "MM/dd/yyyy",
                DateFormatType.YYYYMMDD => "yyyy-MM-dd",
                _ => "dd/MM/yyyy" // Default fallback
            };
        }

        /// <summary>
        /// Only the first letter of the culture's short date pattern is inspected: "yyyy-MM-dd"
        /// gives YYYYMMDD, "M/d/yyyy" gives MMDDYYYY, anything else gives DDMMYYYY. The result
        /// depends on the thread culture when called.
        /// </summary>
        public static DateFormatType GetDefaultDateFormat()
        {
            // Get the current culture's date format
            var shortDatePattern = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.ToUpper();
            
            // Check the first part of the format to determine the preferred order
            if (shortDatePattern.StartsWith("Y"))
                return DateFormatType.YYYYMMDD;
            else if (shortDatePattern.StartsWith("M"))
                return DateFormatType.MMDDYYYY;
            else
                return DateFormatType.DDMMYYYY; // Default to DD/MM/YYYY
        }
    }
}
