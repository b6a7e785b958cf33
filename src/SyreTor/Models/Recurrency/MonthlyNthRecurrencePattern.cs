using System;
using System.Collections.Generic;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The first to fourth or the last selected day of every interval-th month, counted from the
    /// month of the first occurrence (e.g. the last weekday of every month).
    /// </summary>
    public class MonthlyNthRecurrencePattern : RecurrencePattern
    {
        private readonly IntervalPeriod _instance;
        private readonly DaySelection _day;
        private readonly int _interval;

        public MonthlyNthRecurrencePattern(IntervalPeriod instance, DaySelection day, int interval)
        {
            if (day == null) throw new ArgumentNullException("day");
            CheckInterval(interval);

            _instance = instance;
            _day = day;
            _interval = interval;
        }

        internal override IEnumerable<DateTime> GetDates(DateTime firstDate)
        {
            for (var month = new DateTime(firstDate.Year, firstDate.Month, 1); ; month = month.AddMonths(_interval))
            {
                yield return CalendarMath.NthDayInMonth(month.Year, month.Month, _instance, _day);
            }
        }
    }
}
