using System;
using System.Collections.Generic;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The rule that picks the days of a series.
    /// </summary>
    public abstract class RecurrencePattern
    {
        /// <summary>
        /// The days the rule picks, in ascending order and without end, for a series whose first
        /// occurrence is on firstDate. Days before firstDate may be included; they are skipped.
        /// </summary>
        internal abstract IEnumerable<DateTime> GetDates(DateTime firstDate);

        protected static void CheckInterval(int interval)
        {
            if (interval < 1) throw new ArgumentOutOfRangeException("interval", interval, "The interval must be at least 1.");
        }
    }
}
