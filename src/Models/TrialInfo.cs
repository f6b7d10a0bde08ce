/*
 * Tracks trial use: the first and last run times, the accumulated use time and an installation
 * identifier. AppSettings treats a record whose IsInitialized is false as not expired.
 */
using System;

namespace SimplePunchTimeTracker.Models
{
    public class TrialInfo
    {
        private TimeSpan _elapsedTime;
        private string _installationId;

        public DateTime FirstRunTimestamp { get; set; }
        
        public TimeSpan ElapsedTime 
        { 
            get => _elapsedTime;
            // Negative values are clamped to zero, so the counter never goes below zero.
            set => _elapsedTime = value < TimeSpan.Zero ? TimeSpan.Zero : value;
        }
        
        public DateTime LastRunTimestamp { get; set; }
        
        public bool IsInitialized { get; set; }
        
        public string InstallationID 
        { 
            get => _installationId;
            // Null or empty input is replaced with a fresh GUID, so the property is never empty
            // after an assignment.
            set => _installationId = string.IsNullOrEmpty(value) ? Guid.NewGuid().ToString() : value;
        }

        public TrialInfo()
        {
            FirstRunTimestamp = DateTime.UtcNow;
            LastRunTimestamp = DateTime.UtcNow;
            ElapsedTime = TimeSpan.Zero;
            IsInitialized = false;
            InstallationID = Guid.NewGuid().ToString();
        }
    }
}
