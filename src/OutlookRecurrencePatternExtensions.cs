/*
 * Lets an OutlookRecurrencePattern be tested for an occurrence at a given start by presenting it
 * as an IRecurrencePatternDefinition, so IsOccurrence logic written against that interface runs on
 * it unchanged. The adapter keeps no values of its own: every read goes straight to the wrapped
 * pattern and from there to the native object, so results reflect the pattern at the moment of the
 * call.
 */
using System;
using Tallerel.Interchange;
using QuabeLio.Descriptors;


namespace QuabeLio
{
    public static class OutlookRecurrencePatternExtensions
    {
        /// <summary>
        /// A new adapter is made for each call and holds only the pattern reference.
        /// </summary>
        public static bool IsOccurrence(this OutlookRecurrencePattern pattern, DateTimeWithZone start)
        {
            return new OutlookRecurrencePatternAdapter(pattern).IsOccurrence(start);
        }

        // This class adapts the outlook recurrence pattern object model to the model declared in Tallerel.Interchange, allowing us to write
        // reusable code that works against RecurrencePatterns originating from the exchange server or Outlook impl.
        private class OutlookRecurrencePatternAdapter : IRecurrencePatternDefinition
        {
            private readonly OutlookRecurrencePattern _pattern;

            public OutlookRecurrencePatternAdapter(OutlookRecurrencePattern pattern)
            {
                _pattern = pattern;
            }

            public int DayOfMonth
            {
                get { return _pattern.DayOfMonth; }
            }

            public DaysOfWeek DayOfWeekMask
            {
                get { return _pattern.DayOfWeekMask; }
            }

            public int Duration
            {
                get { return _pattern.Duration; }
            }

            public DateTimeWithZone EndTime
            {
                get { return _pattern.EndTime; }
            }

            public int Instance
            {
                get { return _pattern.Instance; }
            }

            public int Interval
            {
                get { return _pattern.Interval; }
            }

            public int MonthOfYear
            {
                get { return _pattern.MonthOfYear; }
            }

            /// <summary>
            /// Two members take the interface's names: NoEndDate is exposed as
            /// IsInfiniteRecurrence, and Occurrences, just below, as NumberOfOccurrences.
            /// </summary>
            public bool IsInfiniteRecurrence
            {
                get { return _pattern.NoEndDate; }
            }

            public int NumberOfOccurrences
            {
                get { return _pattern.Occurrences; }
            }

            public DateTimeWithZone PatternEndDate
            {
                get { return _pattern.PatternEndDate; }
            }

            public DateTimeWithZone PatternStartDate
            {
                get { return _pattern.PatternStartDate; }
            }

            public RecurrenceType RecurrenceType
            {
                get { return _pattern.RecurrenceType; }
            }

            public bool Regenerate
            {
                get { return _pattern.Regenerate; }
            }

            public DateTimeWithZone StartTime
            {
                get { return _pattern.StartTime; }
            }
        }
    }
}
