using Newtonsoft.Json;

namespace System
{
    /// <summary>
    /// A period in one time zone. Start and End are wall times in TimeZoneInfo, StartUtc and EndUtc
    /// the instants. Two periods are equal when their starts and their ends are the same instants.
    /// In JSON it is written as Start and End, each a DateTimeWithZone.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DateTimeRangeWithZone
    {
        public static readonly DateTimeRangeWithZone EMPTY = new DateTimeRangeWithZone(DateTime.MinValue, DateTime.MinValue, TimeZoneInfo.Utc);

        [JsonProperty("Start")]
        private readonly DateTimeWithZone _start;

        [JsonProperty("End")]
        private readonly DateTimeWithZone _end;

        /// <summary>
        /// The end is read in the start's zone.
        /// </summary>
        [JsonConstructor]
        public DateTimeRangeWithZone(DateTimeWithZone start, DateTimeWithZone end)
        {
            _start = start;
            _end = ReferenceEquals(start.TimeZone, end.TimeZone) ? end : DateTimeWithZone.FromUtc(end.UtcTime, start.TimeZone);
        }

        public DateTimeRangeWithZone(DateTime start, DateTime end, TimeZoneInfo timeZone)
            : this(new DateTimeWithZone(start, timeZone), new DateTimeWithZone(end, timeZone))
        {
        }

        public DateTimeRangeWithZone(DateTimeRange range, TimeZoneInfo timeZone)
            : this(range.Start, range.End, timeZone)
        {
        }

        public DateTime Start
        {
            get { return _start.LocalTime; }
        }

        public DateTime End
        {
            get { return _end.LocalTime; }
        }

        public DateTime StartUtc
        {
            get { return _start.UtcTime; }
        }

        public DateTime EndUtc
        {
            get { return _end.UtcTime; }
        }

        public TimeZoneInfo TimeZoneInfo
        {
            get { return _start.TimeZone; }
        }

        /// <summary>
        /// End minus Start in wall time, so that start.Add(DurationTimeSpan) gives the end again.
        /// </summary>
        public TimeSpan DurationTimeSpan
        {
            get { return End - Start; }
        }

        /// <summary>
        /// The same instants read in timeZone.
        /// </summary>
        public DateTimeRangeWithZone ConvertToTimeZone(TimeZoneInfo timeZone)
        {
            return new DateTimeRangeWithZone(DateTimeWithZone.FromUtc(StartUtc, timeZone), DateTimeWithZone.FromUtc(EndUtc, timeZone));
        }

        /// <summary>
        /// The wall times in this period's own zone, without the zone.
        /// </summary>
        public DateTimeRange ToLocalRange()
        {
            return new DateTimeRange(Start, End);
        }

        public string ToTimeString()
        {
            return ToLocalRange().ToTimeString();
        }

        public static bool operator ==(DateTimeRangeWithZone a, DateTimeRangeWithZone b)
        {
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            return !ReferenceEquals(b, null) && a._start == b._start && a._end == b._end;
        }

        public static bool operator !=(DateTimeRangeWithZone a, DateTimeRangeWithZone b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as DateTimeRangeWithZone;
        }

        public override int GetHashCode()
        {
            return _start.GetHashCode() ^ (_end.GetHashCode() * 31);
        }
    }
}
