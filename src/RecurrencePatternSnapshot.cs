/*
 * Copies every value of a live recurrence pattern into fixed properties, so the pattern can be
 * kept and compared later after the native object has changed or been released. Besides the
 * interface values it records the number of exceptions, which takes part in equality but is not
 * exposed. Comparison reuses RecurrencePatternEqualityComparer and then adds the exception count.
 */
using System;
using System.Linq;
using Tallerel.Interchange;
using QuabeLio.Descriptors;

namespace QuabeLio
{
    public class RecurrencePatternSnapshot : IRecurrencePatternDefinition
    {
        public RecurrencePatternSnapshot(OutlookRecurrencePattern recurrencePatten)
        {
            if(recurrencePatten == null)
                throw new ArgumentNullException("recurrencePatten");

            DayOfMonth = recurrencePatten.DayOfMonth;
            DayOfWeekMask = recurrencePatten.DayOfWeekMask;
            Duration = recurrencePatten.Duration;
            EndTime = recurrencePatten.EndTime;

            // Count performs the wrapper's only allowed enumeration, and the using releases it
            // once counted.
            using (RecurrenceExceptions exceptions = recurrencePatten.Exceptions)
            {
                ExceptionsCount = exceptions.Count();
            }

            Instance = recurrencePatten.Instance;
            Interval = recurrencePatten.Interval;
            MonthOfYear = recurrencePatten.MonthOfYear;
            IsInfiniteRecurrence = recurrencePatten.NoEndDate;
            NumberOfOccurrences = recurrencePatten.Occurrences;
            PatternEndDate = recurrencePatten.PatternEndDate;
            PatternStartDate = recurrencePatten.PatternStartDate;
            RecurrenceType = recurrencePatten.RecurrenceType;
            Regenerate = recurrencePatten.Regenerate;
            StartTime = recurrencePatten.StartTime;
        }


        // Properties
        public int DayOfMonth { get; private set; }
        public DaysOfWeek DayOfWeekMask { get; private set; }
        public int Duration { get; private set; }
        public DateTimeWithZone EndTime { get; private set; }
        public int Instance { get; private set; }
        public int Interval { get; private set; }
        public int MonthOfYear { get; private set; }
        public bool IsInfiniteRecurrence { get; private set; }
        public int NumberOfOccurrences { get; private set; }
        public DateTimeWithZone PatternEndDate { get; private set; }
        public DateTimeWithZone PatternStartDate { get; private set; }
        public RecurrenceType RecurrenceType { get; private set; }
        public bool Regenerate { get; private set; }
        public DateTimeWithZone StartTime { get; private set; }
        /// <summary>
        /// Private, so patterns that differ only in their number of exceptions compare unequal
        /// without the count becoming part of the interface.
        /// </summary>
        private int ExceptionsCount { get; set; }

        // Members
        public bool Equals(RecurrencePatternSnapshot other)
        {
            if (other == null) return false;

            RecurrencePatternEqualityComparer comparer = new RecurrencePatternEqualityComparer();

            // Both the comparer's field checks and equal exception counts are required; one added
            // exception makes otherwise identical snapshots unequal.
            return comparer.Equals(this, other) && ExceptionsCount == other.ExceptionsCount;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a snapshot becomes null here and so compares unequal.
            RecurrencePatternSnapshot snapshot = obj as RecurrencePatternSnapshot;

            return Equals(snapshot);
        }

        public override int GetHashCode()
        {
            // Built from values Equals compares exactly, so equal snapshots hash alike.
            return (int)RecurrenceType ^ DayOfMonth ^ (int)DayOfWeekMask ^ Duration ^ Instance ^ NumberOfOccurrences;
        }
    }
}
