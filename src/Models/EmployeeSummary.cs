/*
 * Holds one employee's totals over a report range.
 */
using System;

namespace SimplePunchTimeTracker.Models
{
    public class EmployeeSummary
    {
        public string EmployeeName { get; set; }
        public int EmployeeId { get; set; }
        public TimeSpan TotalHours { get; set; }
        public decimal? TotalPay { get; set; }
        public string CurrencySymbol { get; set; }
        public int DaysWorked { get; set; }
        /// <summary>
        /// Example: 40 hours over 5 days worked gives 8 hours. Zero days gives zero.
        /// </summary>
        public TimeSpan AverageHoursPerDay => DaysWorked > 0 
            ? TimeSpan.FromTicks(TotalHours.Ticks / DaysWorked) 
            : TimeSpan.Zero;
    }
}
