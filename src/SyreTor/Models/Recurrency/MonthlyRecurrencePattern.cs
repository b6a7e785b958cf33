using System;
using System.Collections.Generic;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// One day of every interval-th month, counted from the month of the first occurrence. In a
    /// month too short for the day the month's last day is taken (the 31st gives 30 April).
    /// </summary>
    public class MonthlyRecurrencePattern : RecurrencePattern
    {
        private readonly int _dayOfMonth;
        private readonly int _interval;

        public MonthlyRecurrencePattern(int dayOfMonth, int interval)
        {
            if (dayOfMonth < 1 || dayOfMonth > 31) throw new ArgumentOutOfRangeException("dayOfMonth");
            CheckInterval(interval);

            _dayOfMonth = dayOfMonth;
            _interval = interval;
        }

        internal override IEnumerable<DateTime> GetDates(DateTime firstDate)
        {
            for (var month = new DateTime(firstDate.Year, firstDate.Month, 1); ; month = month.AddMonths(_interval))
            {
                yield return CalendarMath.DayInMonth(month.Year, month.Month, _dayOfMonth);
            }
        }
    }
}
