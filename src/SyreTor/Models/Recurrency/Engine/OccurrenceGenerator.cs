using System;
using System.Collections.Generic;

namespace SyreTor.Models.Recurrency.Engine
{
    /// <summary>
    /// Turns the days a pattern picks into occurrence periods.
    /// </summary>
    internal static class OccurrenceGenerator
    {
        /// <summary>
        /// Occurrences from the template's date up to lastDate (inclusive), at most maxCount of
        /// them, each at the template's time of day and with its length.
        /// </summary>
        public static IEnumerable<DateTimeRange> Generate(DateTimeRange template, RecurrencePattern pattern, DateTime lastDate, int maxCount)
        {
            var firstDate = template.Start.Date;
            var timeOfDay = template.Start.TimeOfDay;
            var duration = template.End - template.Start;
            var count = 0;

            using (var dates = pattern.GetDates(firstDate).GetEnumerator())
            {
                while (count < maxCount && MoveNextWithinCalendar(dates) && dates.Current <= lastDate)
                {
                    if (dates.Current < firstDate) continue;

                    count++;
                    var start = dates.Current + timeOfDay;
                    yield return new DateTimeRange(start, start + duration);
                }
            }
        }

        private static bool MoveNextWithinCalendar(IEnumerator<DateTime> dates)
        {
            try
            {
                return dates.MoveNext();
            }
            catch (ArgumentOutOfRangeException)
            {
                // The pattern stepped past DateTime.MaxValue: the calendar ends there.
                return false;
            }
        }
    }
}
