/*
 * Yields one date in every interval-th year from the first occurrence's year, without end, for the
 * occurrence generator to bound; the constructor checks the ranges of month, day and interval.
 */
using System;
using System.Collections.Generic;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// One date of every interval-th year, counted from the year of the first occurrence. 29
    /// February gives 28 February in other years.
    /// </summary>
    public class YearlyRecurrencePattern : RecurrencePattern
    {
        private readonly int _monthOfYear;
        private readonly int _dayOfMonth;
        private readonly int _interval;

        public YearlyRecurrencePattern(int monthOfYear, int dayOfMonth, int interval)
        {
            if (monthOfYear < 1 || monthOfYear > 12) throw new ArgumentOutOfRangeException("monthOfYear");
            if (dayOfMonth < 1 || dayOfMonth > 31) throw new ArgumentOutOfRangeException("dayOfMonth");
            CheckInterval(interval);

            _monthOfYear = monthOfYear;
            _dayOfMonth = dayOfMonth;
            _interval = interval;
        }

        internal override IEnumerable<DateTime> GetDates(DateTime firstDate)
        {
            // Starting from firstDate.Year can yield a date before firstDate, e.g. 10 March for a
            // series first dated 20 June; the generator skips such a date.
            for (var year = firstDate.Year; ; year += _interval)
            {
                yield return CalendarMath.DayInMonth(year, _monthOfYear, _dayOfMonth);
            }
        }
    }
}
