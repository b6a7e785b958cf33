namespace System
{
    /// <summary>
    /// A period given by two wall times with no zone attached.
    /// </summary>
    [Serializable]
    public class DateTimeRange
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        /// <summary>
        /// Start with date and time in the current culture, then the end; the end's date is left
        /// out when it falls on the start's day, e.g. "3/4/2025 10:00 AM - 11:00 AM".
        /// </summary>
        public string ToTimeString()
        {
            return Start.ToString("g") + " - " + End.ToString(Start.Date == End.Date ? "t" : "g");
        }
    }
}
