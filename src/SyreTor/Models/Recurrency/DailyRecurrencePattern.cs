/*
 * Picks days at a fixed step for the recurrence engine, which bounds this endless sequence by end
 * date or count.
 */
using System;
using System.Collections.Generic;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// Every interval-th day from the first occurrence.
    /// </summary>
    public class DailyRecurrencePattern : RecurrencePattern
    {
        private readonly int _interval;

        public DailyRecurrencePattern(int interval)
        {
            CheckInterval(interval);
            _interval = interval;
        }

        internal override IEnumerable<DateTime> GetDates(DateTime firstDate)
        {
            // Starts at midnight of the first date, so interval 2 from 3 March gives 3, 5, 7 March
            // and so on.
            for (var date = firstDate.Date; ; date = date.AddDays(_interval))
            {
                yield return date;
            }
        }
    }
}
