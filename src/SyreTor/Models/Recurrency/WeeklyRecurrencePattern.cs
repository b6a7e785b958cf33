using System;
using System.Collections.Generic;
using System.Linq;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The selected days of every interval-th week, counted from the week of the first occurrence.
    /// Weeks start on the current culture's first day of the week.
    /// </summary>
    public class WeeklyRecurrencePattern : RecurrencePattern
    {
        private readonly int _interval;
        private readonly DaysOfWeekSelection _days;

        public WeeklyRecurrencePattern(int interval, DaysOfWeekSelection days)
        {
            CheckInterval(interval);
            if (days == null || !Enumerable.Range(0, 7).Any(day => days.IsSelected((DayOfWeek)day)))
                throw new ArgumentException("At least one day of the week must be selected.", "days");

            _interval = interval;
            _days = days;
        }

        internal override IEnumerable<DateTime> GetDates(DateTime firstDate)
        {
            for (var week = CalendarMath.WeekStart(firstDate); ; week = week.AddDays(7 * _interval))
            {
                for (var day = 0; day < 7; day++)
                {
                    var date = week.AddDays(day);
                    if (_days.IsSelected(date.DayOfWeek)) yield return date;
                }
            }
        }
    }
}
