/*
 * Keeps one matched in and out punch with both actual and rounded times. Duration is set by the
 * caller, not computed here.
 */
using System;

namespace SimplePunchTimeTracker.Models
{
    public class PunchPair
    {
        public DateTime ActualInTime { get; set; }
        public DateTime ActualOutTime { get; set; }
        public DateTime RoundedInTime { get; set; }
        public DateTime RoundedOutTime { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
