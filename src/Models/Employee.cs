/*
 * Describes a staff member with a PIN, an optional hourly rate, active and admin flags, and the
 * punch records linked to them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SimplePunchTimeTracker.Services;

namespace SimplePunchTimeTracker.Models
{
    public class Employee
    {
        /// <summary>
        /// All Employee instances share one SettingsService. FormattedSalary reloads settings on
        /// every read, so the currency symbol follows the current default.
        /// </summary>
        private static readonly SettingsService _settingsService = new SettingsService();

        [Key]
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string Pin { get; set; }

        public decimal? HourlySalary { get; set; }

        public bool IsActive { get; set; }
        
        public bool IsAdmin { get; set; }

        public DateTime CreatedDate { get; set; }

        public virtual ICollection<PunchRecord> PunchRecords { get; set; }

        public Employee()
        {
            PunchRecords = new HashSet<PunchRecord>();
            // Uses local time, unlike the UTC timestamps kept in TrialInfo.
            CreatedDate = DateTime.Now;
        }

        public string FormattedSalary
        {
            get
            {
                if (!HourlySalary.HasValue)
                    return "Not set";
                    
                var settings = _settingsService.LoadSettings();
                // Example: 18.5 with USD as the default currency gives "$18.50".
                return $"{settings.DefaultCurrency.GetSymbol()}{HourlySalary.Value:N2}";
            }
        }
    }
}
