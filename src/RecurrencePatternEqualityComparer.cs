/*
 * Decides whether two recurrence pattern definitions describe the same recurrence by comparing
 * their fields one by one, with two relaxations: the end time is checked against a start plus
 * duration, and a weekly interval of 0 matches a weekly interval of 1.
 */
using System.Collections.Generic;
using Tallerel.Interchange;
using QuabeLio.Descriptors;


namespace QuabeLio
{
    public class RecurrencePatternEqualityComparer : IEqualityComparer<IRecurrencePatternDefinition>
    {
        public bool Equals(IRecurrencePatternDefinition x, IRecurrencePatternDefinition y)
        {
            // Null on either side, including both sides, gives false.
            if (x == null) return false;
            if (y == null) return false;

            if (x.DayOfMonth != y.DayOfMonth) return false;
            if (x.DayOfWeekMask != y.DayOfWeekMask) return false;
            if (x.Duration != y.Duration) return false;
            if (!AreEndTimesEquivalent(x, y)) return false;
            if (x.Instance != y.Instance) return false;
            if (!AreIntervalsEquivalent(x, y)) return false;
            if (x.IsInfiniteRecurrence != y.IsInfiniteRecurrence) return false;
            if (x.MonthOfYear != y.MonthOfYear) return false;
            if (x.NumberOfOccurrences != y.NumberOfOccurrences) return false;
            if (x.PatternEndDate != y.PatternEndDate) return false;
            if (x.PatternStartDate != y.PatternStartDate) return false;
            if (x.RecurrenceType != y.RecurrenceType) return false;
            if (x.Regenerate != y.Regenerate) return false;
            if (x.StartTime != y.StartTime) return false;

            return true;
        }

        public int GetHashCode(IRecurrencePatternDefinition obj)
        {
            return obj.GetHashCode();
        }

        private bool AreEndTimesEquivalent(IRecurrencePatternDefinition x, IRecurrencePatternDefinition y)
        {
            // Reads only x's EndTime and y's StartTime and Duration: y starting at 09:00 with
            // Duration 30 matches when x.EndTime is 09:30.
            return y.StartTime.AddMinutes(y.Duration) == x.EndTime;
        }

        private bool AreIntervalsEquivalent(IRecurrencePatternDefinition x, IRecurrencePatternDefinition y)
        {
            // Example: x weekly with Interval 0 and y weekly with Interval 1 count as equal, and
            // so does the reverse; every other pair must match exactly.
            if (x.RecurrenceType == RecurrenceType.RecursWeekly && x.Interval == 0 && y.RecurrenceType == RecurrenceType.RecursWeekly && y.Interval == 1)
                return true;

            if (y.RecurrenceType == RecurrenceType.RecursWeekly && y.Interval == 0 && x.RecurrenceType == RecurrenceType.RecursWeekly && x.Interval == 1)
                return true;

            return x.Interval == y.Interval;
        }
    }
}
