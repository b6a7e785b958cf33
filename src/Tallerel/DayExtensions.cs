using System;

namespace Tallerel
{
    /// <summary>
    /// Day-of-week helpers.
    /// </summary>
    public static class DayExtensions
    {
        /// <summary>
        /// Saturday and Sunday are weekend days.
        /// </summary>
        public static bool IsWeekendDay(this DayOfWeek day)
        {
            return day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;
        }
    }
}
