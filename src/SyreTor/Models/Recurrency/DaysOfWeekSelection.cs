/*
 * Holds one freely settable flag for each day of the week. The weekly pattern calls IsSelected for
 * each day it walks, and its constructor rejects a selection that has no flag set.
 */
using System;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The days of the week a weekly pattern occurs on.
    /// </summary>
    public class DaysOfWeekSelection
    {
        public bool MondaySelected { get; set; }
        public bool TuesdaySelected { get; set; }
        public bool WednesdaySelected { get; set; }
        public bool ThursdaySelected { get; set; }
        public bool FridaySelected { get; set; }
        public bool SaturdaySelected { get; set; }
        public bool SundaySelected { get; set; }

        internal bool IsSelected(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday: return MondaySelected;
                case DayOfWeek.Tuesday: return TuesdaySelected;
                case DayOfWeek.Wednesday: return WednesdaySelected;
                case DayOfWeek.Thursday: return ThursdaySelected;
                case DayOfWeek.Friday: return FridaySelected;
                case DayOfWeek.Saturday: return SaturdaySelected;
                // Sunday is the only named DayOfWeek left, so the default arm returns
                // SundaySelected; a cast value outside the enum also lands here.
                default: return SundaySelected;
            }
        }
    }
}
