using System;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The days an Nth pattern counts within a month: one day of the week, or a group of days.
    /// </summary>
    public class DaySelection
    {
        private readonly DayOfWeek? _day;
        private readonly DayKind _dayKind;

        public DaySelection(DayOfWeek day)
        {
            _day = day;
        }

        public DaySelection(DayKind dayKind)
        {
            _dayKind = dayKind;
        }

        internal bool Matches(DayOfWeek day)
        {
            if (_day.HasValue) return day == _day.Value;

            var isWeekend = day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;
            switch (_dayKind)
            {
                case DayKind.DailyOnWeekday:
                    return !isWeekend;
                case DayKind.DailyOnWeekend:
                    return isWeekend;
                default:
                    return true;
            }
        }
    }
}
