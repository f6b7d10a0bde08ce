/*
 * Derives a single day's totals from its employee details each time they are read, and skips
 * employees whose pay is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimplePunchTimeTracker.Models
{
    public class DailyReport
    {
        public DateTime Date { get; set; }
        public int TotalEmployees => EmployeeDetails.Count;
        public TimeSpan TotalHours => TimeSpan.FromTicks(EmployeeDetails.Sum(e => e.TotalHours.Ticks));
        public decimal TotalPay => EmployeeDetails.Where(e => e.DailyPay.HasValue).Sum(e => e.DailyPay.Value);
        /// <summary>
        /// Example: 8 and 6 hours give 14 hours in total and a 7 hour average. No employees gives
        /// zero.
        /// </summary>
        public TimeSpan AverageHoursPerEmployee => TotalEmployees > 0 
            ? TimeSpan.FromTicks(TotalHours.Ticks / TotalEmployees) 
            : TimeSpan.Zero;
        public List<DailyEmployeeDetail> EmployeeDetails { get; set; } = new();
    }
}
