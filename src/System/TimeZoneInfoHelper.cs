namespace System
{
    /// <summary>
    /// The time zones the add-in reads its times in.
    /// </summary>
    public static class TimeZoneInfoHelper
    {
        /// <summary>
        /// The machine's zone, in which Outlook shows an item's Start and End.
        /// </summary>
        public static TimeZoneInfo Local
        {
            get { return TimeZoneInfo.Local; }
        }
    }
}
