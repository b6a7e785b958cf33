namespace System
{
    /// <summary>
    /// Attaches a time zone to a DateTime.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The same instant read in timeZone. A DateTime of Kind Utc is taken as UTC, any other as
        /// local time (as TimeZoneInfo.ConvertTime does).
        /// </summary>
        public static DateTimeWithZone InTimeZone(this DateTime dateTime, TimeZoneInfo timeZone)
        {
            return new DateTimeWithZone(TimeZoneInfo.ConvertTime(dateTime, timeZone), timeZone);
        }

        public static DateTimeWithZone InLocalTimeZone(this DateTime dateTime)
        {
            return dateTime.InTimeZone(TimeZoneInfoHelper.Local);
        }
    }
}
