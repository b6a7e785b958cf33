/*
 * Describes a recurring series's pattern through get-only properties, so callers can read but not
 * set its interval, day, month, occurrence count and end settings through this interface; every
 * start and end time is a zone-aware DateTimeWithZone.
 */
using System;
using QuabeLio;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange
{
    /// <summary>
    /// Read-only recurrence settings of a series; dates carry their time zone.
    /// </summary>
    public interface IRecurrencePatternDefinition
    {
        int DayOfMonth { get; }
        DaysOfWeek DayOfWeekMask { get; }
        int Duration { get; }
        DateTimeWithZone EndTime { get; }
        int Instance { get; }
        int Interval { get; }
        int MonthOfYear { get; }
        bool IsInfiniteRecurrence { get; }
        int NumberOfOccurrences { get; }
        DateTimeWithZone PatternEndDate { get; }
        DateTimeWithZone PatternStartDate { get; }
        RecurrenceType RecurrenceType { get; }
        bool Regenerate { get; }
        DateTimeWithZone StartTime { get;  }
    }
}
