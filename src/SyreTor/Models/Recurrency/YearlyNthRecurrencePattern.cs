using System;
using System.Collections.Generic;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The first to fourth or the last selected day of one month of every interval-th year,
    /// counted from the year of the first occurrence.
    /// </summary>
    public class YearlyNthRecurrencePattern : RecurrencePattern
    {
        private readonly IntervalPeriod _instance;
        private readonly DaySelection _day;
        private readonly int _monthOfYear;
        private readonly int _interval;

        public YearlyNthRecurrencePattern(IntervalPeriod instance, DaySelection day, int monthOfYear, int interval)
        {
            if (day == null) throw new ArgumentNullException("day");
            if (monthOfYear < 1 || monthOfYear > 12) throw new ArgumentOutOfRangeException("monthOfYear");
            CheckInterval(interval);

            _instance = instance;
            _day = day;
            _monthOfYear = monthOfYear;
            _interval = interval;
        }

        internal override IEnumerable<DateTime> GetDates(DateTime firstDate)
        {
            for (var year = firstDate.Year; ; year += _interval)
            {
                yield return CalendarMath.NthDayInMonth(year, _monthOfYear, _instance, _day);
            }
        }
    }
}
