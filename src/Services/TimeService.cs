/*
 * Rounds punch times to the configured interval, formats times and durations as text, and totals
 * hours from punch records. RoundTime loads settings through the injected SettingsService on every
 * call, so a changed RoundingInterval applies to the next punch. CalculateTotalHours pairs raw
 * punch times itself and does not call RoundTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimplePunchTimeTracker.Models;

namespace SimplePunchTimeTracker.Services
{
    public class TimeService
    {
        private readonly SettingsService _settingsService;

        public TimeService(SettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Rounds to the nearest interval mark within the hour, drops seconds and keeps the Kind.
        /// Missing settings, or an interval outside 1 to 60, fall back to 5. Example with 5:
        /// 10:12:59 is 2 minutes in and becomes 10:10, while 10:13 is 3 minutes in and becomes
        /// 10:15.
        /// </summary>
        public DateTime RoundTime(DateTime time)
        {
            var settings = _settingsService.LoadSettings();
            int roundingInterval = settings?.RoundingInterval ?? 5;
            
            // Ensure valid interval
            if (roundingInterval <= 0 || roundingInterval > 60)
                roundingInterval = 5;

            // Get current minutes
            int minutes = time.Minute;
            
            // Calculate how many complete intervals have passed
            int completeIntervals = minutes / roundingInterval;
            
            // Calculate minutes into current interval
            int minutesIntoInterval = minutes % roundingInterval;
            
            // Calculate the threshold for rounding up (just over half of the interval)
            double halfInterval = Math.Ceiling(roundingInterval * 0.51);
            
            // Determine if we should round up or down based on the threshold
            int roundedMinutes;
            // The threshold is ceil(interval × 0.51), so an exact midpoint rounds down: 5 gives 3,
            // 10 gives 6 (5 minutes in rounds down), and 15 gives 8. Because the rounded minutes
            // are added to the top of the hour, 10:58 with an interval of 5 becomes 11:00 and can
            // cross into the next day.
            if (minutesIntoInterval >= halfInterval)
            {
                // Round up: go to next interval
                roundedMinutes = (completeIntervals + 1) * roundingInterval;
            }
            else
            {
                // Round down: stay at current interval
                roundedMinutes = completeIntervals * roundingInterval;
            }
            
            // Create new time with rounded minutes, dropping seconds and milliseconds
            var roundedTime = new DateTime(
                time.Year, time.Month, time.Day, 
                time.Hour, 0, 0, 
                time.Kind
            ).AddMinutes(roundedMinutes);
            
            // Handle hour overflow properly when rounding up to 60 minutes
            if (roundedMinutes >= 60)
            {
                int hoursToAdd = roundedMinutes / 60;
                int remainingMinutes = roundedMinutes % 60;
                roundedTime = roundedTime.AddHours(hoursToAdd).AddMinutes(-roundedMinutes).AddMinutes(remainingMinutes);
            }
            
            return roundedTime;
        }

        public string GetCurrentTimeString()
        {
            return DateTime.Now.ToString("HH:mm:ss");
        }

        public string GetCurrentDateString()
        {
            return DateTime.Now.ToString("dddd, MMMM d, yyyy");
        }

        /// <summary>
        /// Returns true when fewer than minimumMinutes separate the two punches. For example, 30
        /// seconds apart gives 0.5, which is below 1. A currentTime earlier than lastPunch also
        /// gives true.
        /// </summary>
        public bool IsWithinMinimumInterval(DateTime lastPunch, DateTime currentTime, int minimumMinutes = 1)
        {
            return (currentTime - lastPunch).TotalMinutes < minimumMinutes;
        }

        public string FormatTimeForDisplay(DateTime time)
        {
            return time.ToString("HH:mm");
        }

        public string FormatTimeForDetailedDisplay(DateTime time)
        {
            return time.ToString("HH:mm:ss");
        }

        public string FormatTimeForExport(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public TimeSpan CalculateDuration(DateTime punchIn, DateTime punchOut)
        {
            return punchOut - punchIn;
        }

        public string FormatDuration(TimeSpan duration)
        {
            // Allow more than 24 hours
            var totalHours = Math.Floor(duration.TotalHours);
            // Hours come from TotalHours, so 1 day, 2 hours and 5 minutes prints as "26:05".
            return $"{totalHours:00}:{duration.Minutes:00}";
        }

        public string FormatDurationDetailed(TimeSpan duration)
        {
            // Allow more than 24 hours
            var totalHours = Math.Floor(duration.TotalHours);
            return $"{totalHours:00}:{duration.Minutes:00}:{duration.Seconds:00}";
        }

        /// <summary>
        /// Sorts by PunchTime and pairs each In with the next Out. A second In before an Out
        /// replaces the first, an Out with no open In is ignored, and a trailing In adds nothing.
        /// Example: 09:00–12:30 and 13:00–17:15 give 3.5 + 4.25 = 7.75, rounded to two places only
        /// after summing.
        /// </summary>
        public decimal CalculateTotalHours(IEnumerable<PunchRecord> records)
        {
            decimal totalHours = 0;
            var punchPairs = records.OrderBy(r => r.PunchTime).ToList();
            
            PunchRecord? clockIn = null;
            foreach (var record in punchPairs)
            {
                if (record.PunchType == PunchType.In)
                {
                    clockIn = record;
                }
                else if (record.PunchType == PunchType.Out && clockIn != null)
                {
                    var duration = CalculateDuration(clockIn.PunchTime, record.PunchTime);
                    totalHours += (decimal)duration.TotalHours;
                    clockIn = null; // Reset for next pair
                }
            }

            return Math.Round(totalHours, 2);
        }

        public string FormatHoursAndAmount(decimal hours, decimal? hourlyRate, Currency currency)
        {
            if (!hourlyRate.HasValue)
                return $"{hours:N2} hrs";

            // Example: 7.75 hours at 20 in USD gives "7.75 hrs ($155.00)".
            decimal amount = hours * hourlyRate.Value;
            return $"{hours:N2} hrs ({currency.GetSymbol()}{amount:N2})";
        }

        public IEnumerable<int> GetAvailableRoundingIntervals()
        {
            return new[] { 5, 10, 15 };
        }

        /// <summary>
        /// Checks only against 5, 10 and 15, while RoundTime itself accepts any interval from 1 to
        /// 60.
        /// </summary>
        public bool IsValidRoundingInterval(int interval)
        {
            return GetAvailableRoundingIntervals().Contains(interval);
        }
    }
}
