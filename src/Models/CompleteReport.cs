/*
 * Rolls per-employee summaries and per-day reports for a date range into one report, computing
 * every total and average on read. Hours, pay and the employee count come from Summaries, while
 * the day count, punch count and per-day averages come from DailyReports, and the two lists are
 * filled independently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimplePunchTimeTracker.Models
{
    public class CompleteReport
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int TotalEmployees => Summaries.Count;
        public TimeSpan TotalHours => TimeSpan.FromTicks(Summaries.Sum(s => s.TotalHours.Ticks));
        public decimal TotalPay => Summaries.Where(s => s.TotalPay.HasValue).Sum(s => s.TotalPay.Value);
        public int TotalWorkDays => DailyReports.Count;
        /// <summary>
        /// Example: 24 hours across the summaries and 3 daily reports gives 8 hours per day. No
        /// daily reports gives zero instead of a division by zero.
        /// </summary>
        public TimeSpan AverageHoursPerDay => TotalWorkDays > 0
            ? TimeSpan.FromTicks(TotalHours.Ticks / TotalWorkDays)
            : TimeSpan.Zero;
        public decimal AveragePayPerDay => TotalWorkDays > 0
            ? TotalPay / TotalWorkDays
            : 0;
        public int TotalPunchCount => DailyReports.Sum(dr => dr.EmployeeDetails.Sum(ed => ed.PunchCount));
        public double AverageEmployeesPerDay => TotalWorkDays > 0
            ? DailyReports.Average(dr => dr.TotalEmployees)
            : 0;
        public List<EmployeeSummary> Summaries { get; set; } = new();
        public List<DailyReport> DailyReports { get; set; } = new();
    }
}
