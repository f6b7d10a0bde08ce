/*
 * Holds one employee's hours, pay and matched punch pairs for a single day.
 */
using System;
using System.Collections.Generic;

namespace SimplePunchTimeTracker.Models
{
    public class DailyEmployeeDetail
    {
        public string EmployeeName { get; set; }
        public int EmployeeId { get; set; }
        public TimeSpan TotalHours { get; set; }
        public decimal? DailyPay { get; set; }
        public string CurrencySymbol { get; set; }
        public List<PunchPair> PunchPairs { get; set; } = new();
        /// <summary>
        /// Counts two punches per pair, so a punch without a partner is not counted.
        /// </summary>
        public int PunchCount => PunchPairs.Count * 2;
    }
}
