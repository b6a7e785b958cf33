/*
 * Answers whether a given moment is an occurrence of a recurrence pattern definition, and compares
 * two definitions property by property. IsOccurrence picks a recurrence-type object from the
 * pattern's RecurrenceType and converts the moment to local time. That object first runs a shared
 * range check (start, time of day, end) and then its own FitsPattern test. The nested types hold
 * only the pattern they wrap, and share helpers for month and week distances and for a day's
 * ordinal (instance) within its month. Week boundaries come from the current culture's first day
 * of week, so weekly results can differ between cultures.
 */
using System;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange
{
    public static class IRecurrencePatternDefintionExtensions
    {

        /// <summary>
        /// An Interval of zero counts as unspecified; the weekly test treats that as matching every
        /// week.
        /// </summary>
        public static bool IsUnspecified(this IRecurrencePatternDefinition pattern) {
            return pattern.Interval == 0;
        }

        /// <summary>
        /// Determines whether the specified date time is an occurrence within this recurrence pattern.
        /// </summary>
        public static bool IsOccurrence(this IRecurrencePatternDefinition pattern, System.DateTimeWithZone start) {
            // A new recurrence-type object is built on each call; a RecurrenceType outside the six
            // handled values makes GetRecurrenceType throw InvalidOperationException.
            return GetRecurrenceType(pattern).IsOccurrence(start.LocalTime);
        }



        /// <summary>
        /// Determines whether the two definitions referenced by <paramref name="pattern"/> and <paramref name="other"/> are the same.
        /// </summary>
        public static bool HasSameDefinitionAs(this IRecurrencePatternDefinition pattern, IRecurrencePatternDefinition other) {
            return AreSameDefinitions(pattern, other);
        }

        /// <summary>
        /// Two nulls are equal and a single null is not; otherwise all fourteen listed properties
        /// must match under their != operator, and the first difference ends the check.
        /// </summary>
        private static bool AreSameDefinitions(IRecurrencePatternDefinition x, IRecurrencePatternDefinition y) {
            if (x == null && y == null) return true;
            if (x == null) return false;
            if (y == null) return false;

            if (x.IsInfiniteRecurrence != y.IsInfiniteRecurrence) return false;
            if (x.Regenerate != y.Regenerate) return false;
            if (x.DayOfMonth != y.DayOfMonth) return false;
            if (x.DayOfWeekMask != y.DayOfWeekMask) return false;
            if (x.Duration != y.Duration) return false;
            if (x.EndTime != y.EndTime) return false;
            if (x.Instance != y.Instance) return false;
            if (x.Interval != y.Interval) return false;
            if (x.MonthOfYear != y.MonthOfYear) return false;
            if (x.NumberOfOccurrences != y.NumberOfOccurrences) return false;
            if (x.PatternEndDate != y.PatternEndDate) return false;
            if (x.PatternStartDate != y.PatternStartDate) return false;
            if (x.RecurrenceType != y.RecurrenceType) return false;
            if (x.StartTime != y.StartTime) return false;
            return true;
        }


        /// <summary>
        /// IsOccurrence applies WithinPattern before the subclass's FitsPattern, so FitsPattern can
        /// rely on the date being no earlier than the start and having the start's time of day.
        /// </summary>
        abstract class AbstractRecurrenceType
        {
            private readonly IRecurrencePatternDefinition _pattern;

            protected abstract bool FitsPattern(System.DateTime dateTime);

            protected IRecurrencePatternDefinition Pattern {
                get { return _pattern; }
            }

            protected System.DayOfWeek FirstDayOfWeek {
                get { return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek; }
            }

            /// <summary>
            /// Adds the time of day of StartTime to the local PatternStartDate; for example, a
            /// start date at midnight and a StartTime of 09:30 give that date at 09:30.
            /// </summary>
            protected System.DateTime PatternStartDateAndTime {
                get {
                    System.DateTime startDate = _pattern.PatternStartDate.LocalTime;
                    return startDate.Add(_pattern.StartTime.LocalTime.TimeOfDay);
                }
            }

            protected AbstractRecurrenceType(IRecurrencePatternDefinition pattern) {
                _pattern = pattern;
            }

            /// <summary>
            /// Rejects moments before the start and moments whose time of day differs from the
            /// start's by even a tick. Unless the pattern is infinite, it also rejects moments
            /// after the end date taken at the start's time of day.
            /// </summary>
            protected bool WithinPattern(System.DateTime StartDate) {
                System.DateTime patternStartDateAndTime = PatternStartDateAndTime;
                if (StartDate < patternStartDateAndTime)
                    return false;

                if (StartDate.TimeOfDay != patternStartDateAndTime.TimeOfDay)
                    return false;

                if (!Pattern.IsInfiniteRecurrence) {
                    System.DateTime patternEndDateAndTime = Pattern.PatternEndDate.LocalTime.Add(Pattern.StartTime.LocalTime.TimeOfDay);

                    if (StartDate > patternEndDateAndTime)
                        return false;

                }
                return true;
            }

            /// <summary>
            /// Returns the 1-based ordinal of the date among the matching days of its month, with 5
            /// meaning last and -1 meaning no match. The every-day, weekday and weekend masks count
            /// across all of their days; any other mask counts only the date's own weekday, so the
            /// 15th gives ceil(15 / 7) = 3, the third such weekday.
            /// </summary>
            protected int CalculateInstanceFromDate(System.DateTime date) {
                if (Pattern.DayOfWeekMask == (QuabeLio.Descriptors.DaysOfWeek.Sunday | QuabeLio.Descriptors.DaysOfWeek.Monday | QuabeLio.Descriptors.DaysOfWeek.Tuesday | QuabeLio.Descriptors.DaysOfWeek.Wednesday | QuabeLio.Descriptors.DaysOfWeek.Thursday | QuabeLio.Descriptors.DaysOfWeek.Friday | QuabeLio.Descriptors.DaysOfWeek.Saturday))
                    return GetInstanceForAnyDay(date);

                if (Pattern.DayOfWeekMask == (QuabeLio.Descriptors.DaysOfWeek.Monday | QuabeLio.Descriptors.DaysOfWeek.Tuesday | QuabeLio.Descriptors.DaysOfWeek.Wednesday | QuabeLio.Descriptors.DaysOfWeek.Thursday | QuabeLio.Descriptors.DaysOfWeek.Friday))
                    return GetInstanceForWeekDay(date);

                if (Pattern.DayOfWeekMask == (QuabeLio.Descriptors.DaysOfWeek.Sunday | QuabeLio.Descriptors.DaysOfWeek.Saturday))
                    return GetInstanceForWeekendDay(date);

                // Under Instance 5, a date is last when the same weekday a week later falls in the
                // next month; for example, the 27th of a 30-day month.
                if (Pattern.Instance == 5) {
                    if (date.AddDays(7d).Month != date.Month)
                        return 5;
                }

                return (int)System.Math.Ceiling(date.Day / 7d);
            }



            /// <summary>
            /// Saturdays and Sundays are counted together, so the first weekend day of a month has
            /// ordinal 1 whichever of the two it is.
            /// </summary>
            private int GetInstanceForWeekendDay(System.DateTime date) {
                if (date.DayOfWeek != System.DayOfWeek.Saturday && date.DayOfWeek != System.DayOfWeek.Sunday)
                    return -1;

                // For the last weekend day, a Saturday followed by a Sunday in the same month is
                // not last; the Sunday is, unless a Saturday follows it in the month.
                if (Pattern.Instance == 5) {
                    if (date.DayOfWeek == System.DayOfWeek.Saturday && (date.AddDays(1d).Month == date.Month))
                        return -1;

                    // A Sunday is last when the Saturday six days later is in the next month; a
                    // Saturday that reaches this line already ends the month.
                    if (date.AddDays(6d).Month != date.Month)
                        return 5;
                }

                // Other dates, including non-last ones under Instance 5, get their running count,
                // and counts above 4 map to -1.
                int weekendDayOccuranceIndex = GetWeekendDayOccurrenceIndex(date);
                if (weekendDayOccuranceIndex <= 4)
                    return weekendDayOccuranceIndex;

                return -1;
            }

            /// <summary>
            /// Only Monday to Friday are counted, so weekend dates never match.
            /// </summary>
            private int GetInstanceForWeekDay(System.DateTime date) {
                if (date.DayOfWeek == System.DayOfWeek.Saturday || date.DayOfWeek == System.DayOfWeek.Sunday)
                    return -1;

                // The last weekday is the one whose next weekday is in another month; that next
                // weekday is three days after a Friday and one day after any other weekday.
                if (Pattern.Instance == 5) {
                    int daysToAdd = 1;
                    if (date.DayOfWeek == System.DayOfWeek.Friday) {
                        daysToAdd = 3;
                    }

                    if (date.AddDays(daysToAdd).Month != date.Month)
                        return 5;

                    return -1;
                }

                // Days 1 to Day split into Day/7 seven-day runs, each holding exactly two weekend
                // days, plus the first Day%7 days, which are handled below.
                int weekendDaysToAdd = (date.Day / 7) * 2;
                int weekRemainder = date.Day % 7;

                if (weekRemainder > 0) {
                    // Day r of the month shares the date's weekday, so it is Monday to Friday; r
                    // minus its Monday-based number, capped at 2, is the count of weekend days
                    // before it. For example, in a month starting on a Saturday the 3rd is a
                    // Monday: 3 - 1 = 2 weekend days, giving index 3 - 2 = 1.
                    DateTime weekRemainderDate = new DateTime(date.Year, date.Month, weekRemainder);
                    int weekendDaysInRemainder = -(GetWeekDayNumber(weekRemainderDate.DayOfWeek) - weekRemainderDate.Day);

                    if (weekendDaysInRemainder > 0) {
                        weekendDaysInRemainder = Math.Min(2, weekendDaysInRemainder);
                        weekendDaysToAdd += weekendDaysInRemainder;
                    }
                }

                // This is the count of weekdays from the 1st up to the date; only the first four
                // ordinals are returned.
                int weekdayIndex = date.Day - weekendDaysToAdd;
                if (weekdayIndex > 4) return -1;
                return weekdayIndex;
            }

            /// <summary>
            /// With every day allowed, the ordinal is the day number itself, and 5 stands for the
            /// month's last day.
            /// </summary>
            private int GetInstanceForAnyDay(System.DateTime date) {
                if (Pattern.Instance == 5)
                    if (date.AddDays(1d).Month != date.Month)
                        return 5;
                    else
                        return -1;

                if (date.Day <= 4)
                    return date.Day;

                return -1;
            }


            /// <summary>
            /// Walks from the 1st to the date inclusive, counting the days that
            /// DayExtensions.IsWeekendDay accepts; the walk starts at midnight, so the date's own
            /// day is counted whatever its time.
            /// </summary>
            private static int GetWeekendDayOccurrenceIndex(System.DateTime date) {
                if (date.DayOfWeek != System.DayOfWeek.Saturday && date.DayOfWeek != System.DayOfWeek.Sunday)
                    throw new System.ArgumentException("This method cannot only be called with dates that are Saturdays or Sundays.");

                DateTime firstOfMonth = new DateTime(date.Year, date.Month, 1);

                int weekendDayCount = 0;
                DateTime i = firstOfMonth;
                while (i <= date) {
                    if (DayExtensions.IsWeekendDay(i.DayOfWeek))
                        weekendDayCount++;

                    i = i.AddDays(1d);
                }
                return weekendDayCount;
            }

            /// <summary>
            /// Counts whole weeks between the weeks that hold the two dates, so dates in the same
            /// week are 0 apart. Both dates keep their time of day when moved back, and
            /// IsOccurrence only gets here with matching times, so the day difference is an exact
            /// multiple of 7.
            /// </summary>
            protected int CalculateWeeklyDistance(System.DateTime date1, System.DateTime date2) {
                return Math.Abs((GetWeekStartDate(date1).Subtract(GetWeekStartDate(date2))).Days / 7);
            }

            /// <summary>
            /// For example, a Wednesday (3) in a culture whose weeks start on Sunday (7) gives (3 -
            /// 7 + 7) % 7 = 3 days back.
            /// </summary>
            private System.DateTime GetWeekStartDate(System.DateTime dateTime) {
                // Days back to the week's first day, 0 to 6, also when the week starts on a Sunday.
                int dayOfWeekOffset = (GetWeekDayNumber(dateTime.DayOfWeek) - GetWeekDayNumber(FirstDayOfWeek) + 7) % 7;
                return dateTime.AddDays(-dayOfWeekOffset);
            }


            /// <summary>
            /// Numbers days from Monday as 1 to Sunday as 7, unlike DayOfWeek, where Sunday is 0.
            /// </summary>
            protected static int GetWeekDayNumber(System.DayOfWeek dayOfWeek) {
                if (dayOfWeek == System.DayOfWeek.Sunday)
                    return 7;
                return (int)dayOfWeek;
            }

            /// <summary>
            /// Returns true when the pattern's DayOfWeekMask holds the flag for the given day.
            /// </summary>
            protected bool IsDayOfWeekDefined(System.DayOfWeek dayOfWeek) {
                switch (dayOfWeek) {
                    case System.DayOfWeek.Monday:
                        return ((Pattern.DayOfWeekMask & QuabeLio.Descriptors.DaysOfWeek.Monday) == QuabeLio.Descriptors.DaysOfWeek.Monday);
                    case System.DayOfWeek.Tuesday:
                        return ((Pattern.DayOfWeekMask & QuabeLio.Descriptors.DaysOfWeek.Tuesday) == QuabeLio.Descriptors.DaysOfWeek.Tuesday);
                    case System.DayOfWeek.Wednesday:
                        return ((Pattern.DayOfWeekMask & QuabeLio.Descriptors.DaysOfWeek.Wednesday) == QuabeLio.Descriptors.DaysOfWeek.Wednesday);
                    case System.DayOfWeek.Thursday:
                        return ((Pattern.DayOfWeekMask & QuabeLio.Descriptors.DaysOfWeek.Thursday) == QuabeLio.Descriptors.DaysOfWeek.Thursday);
                    case System.DayOfWeek.Friday:
                        return ((Pattern.DayOfWeekMask & QuabeLio.Descriptors.DaysOfWeek.Friday) == QuabeLio.Descriptors.DaysOfWeek.Friday);
                    case System.DayOfWeek.Saturday:
                        return ((Pattern.DayOfWeekMask & QuabeLio.Descriptors.DaysOfWeek.Saturday) == QuabeLio.Descriptors.DaysOfWeek.Saturday);
                    case System.DayOfWeek.Sunday:
                        return ((Pattern.DayOfWeekMask & QuabeLio.Descriptors.DaysOfWeek.Sunday) == QuabeLio.Descriptors.DaysOfWeek.Sunday);
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Counts calendar months between the dates in either order, ignoring the day of the
            /// month; November to February two years later gives (12 - 11) + 12 + 2 = 15.
            /// </summary>
            protected static int CalculateMonthlyDistance(System.DateTime date1, System.DateTime date2) {
                System.DateTime earlyDate = date2;
                System.DateTime laterDate = date1;

                if (date1 < date2) {
                    earlyDate = date1;
                    laterDate = date2;
                }

                if (date1.Year == date2.Year)
                    return laterDate.Month - earlyDate.Month;

                int monthsInEarlyLeftOfYear = (12 - earlyDate.Month);
                int yearDistance = ((laterDate.Year - earlyDate.Year) - 1) * 12;

                return (laterDate.Month + monthsInEarlyLeftOfYear + yearDistance);
            }

            public bool IsOccurrence(System.DateTime dateTime) {
                if (!WithinPattern(dateTime))
                    return false;

                return FitsPattern(dateTime);
            }

        }

        private class DailyRecurrenceType : AbstractRecurrenceType
        {
            public DailyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            /// <summary>
            /// Whole days since the start must be a multiple of Interval, and since WithinPattern
            /// has matched the times of day, Days is exact. For example, with Interval 3 and a
            /// start on the 1st, the 7th is 6 days on and 6 % 3 = 0, so it matches.
            /// </summary>
            protected override bool FitsPattern(System.DateTime dateTime) {
                if (((dateTime.Subtract(PatternStartDateAndTime).Days % Pattern.Interval) == 0))
                    return true;

                return false;
            }


        }

        private class MonthlyRecurrenceType : AbstractRecurrenceType
        {
            public MonthlyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(System.DateTime dateTime) {
                if ((CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval) != 0)
                    return false;

                // A DayOfMonth of 31 matches the last day of any month, such as 30 April.
                if (Pattern.DayOfMonth == 31) {
                    if (dateTime.AddDays(1d).Month != dateTime.Month)
                        return true;
                }

                // A DayOfMonth of 29 or 30 also matches the last day of February, which is the
                // 28th in a non-leap year.
                if (Pattern.DayOfMonth == 29 || Pattern.DayOfMonth == 30) {
                    if (dateTime.Month == 2) {
                        if (dateTime.AddDays(1d).Month != dateTime.Month)
                            return true;
                    }
                }


                if ((dateTime.Day == Pattern.DayOfMonth)) {
                    return true;
                }
                return false;
            }


        }

        private class MonthNthRecurrenceType : AbstractRecurrenceType
        {
            public MonthNthRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }
            /// <summary>
            /// Matches when the weekday is in the mask, the month lies a multiple of Interval
            /// months from the start, and the date's ordinal equals Instance. For example, the
            /// 10th, a Tuesday under a Tuesday mask, has ordinal ceil(10 / 7) = 2.
            /// </summary>
            protected override bool FitsPattern(System.DateTime dateTime) {
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek))
                    return false;

                if ((CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval) != 0)
                    return false;

                if ((CalculateInstanceFromDate(dateTime) == Pattern.Instance)) {
                    return true;
                }

                return false;
            }
        }

        private class WeeklyRecurrenceType : AbstractRecurrenceType
        {
            public WeeklyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(System.DateTime dateTime) {
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek))
                    return false;

                // An Interval of zero matches every allowed weekday and keeps the modulo below
                // from dividing by zero.
                if ((Pattern.Interval == 0))
                    return true;


                // With Interval 2, a date counts when its week, bounded by the culture's first day
                // of week, is an even number of weeks from the start's week.
                if ((CalculateWeeklyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval) == 0)
                    return true;

                return false;
            }


        }

        class YearlyRecurrenceType : AbstractRecurrenceType
        {
            public YearlyRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }
            /// <summary>
            /// Interval is a count of months between the start's month and the date's month.
            /// DayOfMonth must match exactly, with no last-day fallback, so a DayOfMonth of 29 in
            /// February occurs only in leap years.
            /// </summary>
            protected override bool FitsPattern(System.DateTime dateTime) {

                if ((CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval) != 0)
                    return false;

                if ((dateTime.Month == Pattern.MonthOfYear && dateTime.Day == Pattern.DayOfMonth))
                    return true;

                return false;
            }
        }

        class YearNthRecurrenceType : AbstractRecurrenceType
        {
            public YearNthRecurrenceType(IRecurrencePatternDefinition pattern) : base(pattern) { }

            protected override bool FitsPattern(System.DateTime dateTime) {
                // The weekday, month and interval filters come first, and the ordinal is computed
                // only for dates that pass them.
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek))
                    return false;

                if ((dateTime.Month != Pattern.MonthOfYear))
                    return false;

                // As in the yearly type, Interval is counted in months.
                if ((CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval) != 0)
                    return false;

                if ((CalculateInstanceFromDate(dateTime) == Pattern.Instance))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Maps RecurrenceType to a newly built type object wrapping the pattern.
        /// </summary>
        private static AbstractRecurrenceType GetRecurrenceType(IRecurrencePatternDefinition pattern) {

            switch (pattern.RecurrenceType) {
                case QuabeLio.Descriptors.RecurrenceType.RecursDaily:
                    return new DailyRecurrenceType(pattern);
                case QuabeLio.Descriptors.RecurrenceType.RecursMonthly:
                    return new MonthlyRecurrenceType(pattern);
                case QuabeLio.Descriptors.RecurrenceType.RecursMonthNth:
                    return new MonthNthRecurrenceType(pattern);
                case QuabeLio.Descriptors.RecurrenceType.RecursWeekly:
                    return new WeeklyRecurrenceType(pattern);
                case QuabeLio.Descriptors.RecurrenceType.RecursYearly:
                    return new YearlyRecurrenceType(pattern);
                case QuabeLio.Descriptors.RecurrenceType.RecursYearNth:
                    return new YearNthRecurrenceType(pattern);
                default:
                    throw new System.InvalidOperationException();
            }

        }


    }
}
