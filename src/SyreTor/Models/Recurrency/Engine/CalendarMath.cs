using System;
using System.Globalization;

namespace SyreTor.Models.Recurrency.Engine
{
    /// <summary>
    /// Day arithmetic the patterns share.
    /// </summary>
    internal static class CalendarMath
    {
        /// <summary>
        /// The given day of a month, or the month's last day when the month is shorter.
        /// </summary>
        public static DateTime DayInMonth(int year, int month, int day)
        {
            return new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
        }

        /// <summary>
        /// The instance-th day of a month that the selection accepts, or the last such day.
        /// </summary>
        public static DateTime NthDayInMonth(int year, int month, IntervalPeriod instance, DaySelection selection)
        {
            DateTime found = DateTime.MinValue;
            var matches = 0;
            for (var day = 1; day <= DateTime.DaysInMonth(year, month); day++)
            {
                var date = new DateTime(year, month, day);
                if (!selection.Matches(date.DayOfWeek)) continue;

                found = date;
                if (instance != IntervalPeriod.Last && ++matches == (int)instance) break;
            }
            // Every selection matches at least four days of any month, so First to Fourth always
            // stop on their day; Last runs to the month's end and keeps the last match.
            return found;
        }

        /// <summary>
        /// First day of the week holding the date, weeks starting on the current culture's first
        /// day of the week.
        /// </summary>
        public static DateTime WeekStart(DateTime date)
        {
            var firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            return date.Date.AddDays(-(((int)date.DayOfWeek - (int)firstDay + 7) % 7));
        }
    }
}
