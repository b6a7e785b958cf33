/*
 * Walks forward one day at a time from the first occurrence's date and yields only Monday to
 * Friday, without end; the occurrence generator stops it.
 */
using System;
using System.Collections.Generic;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// Every day from Monday to Friday.
    /// </summary>
    public class DailyWeekdayRecurrencePattern : RecurrencePattern
    {
        private static readonly DaySelection Weekdays = new DaySelection(DayKind.DailyOnWeekday);

        internal override IEnumerable<DateTime> GetDates(DateTime firstDate)
        {
            for (var date = firstDate.Date; ; date = date.AddDays(1))
            {
                // A first date on a Saturday yields the next Monday first.
                if (Weekdays.Matches(date.DayOfWeek)) yield return date;
            }
        }
    }
}
