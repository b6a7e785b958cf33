using System;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The first occurrence of a series: its date starts the pattern, and every occurrence gets
    /// its time of day and its length.
    /// </summary>
    public class OccurenceTemplate
    {
        public OccurenceTemplate(DateTimeRange period)
        {
            if (period == null) throw new ArgumentNullException("period");

            Period = period;
        }

        internal DateTimeRange Period { get; private set; }
    }
}
