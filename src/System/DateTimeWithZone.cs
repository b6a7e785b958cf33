using System.Globalization;
using Newtonsoft.Json;

namespace System
{
    /// <summary>
    /// A wall-clock time together with the time zone it is read in: LocalTime is the time as shown
    /// in TimeZone, UtcTime the instant it stands for. Two values are equal when they stand for the
    /// same instant; default(DateTimeWithZone) has no zone and equals only values without a zone
    /// and with the same LocalTime. In JSON it is written as LocalTime and TimeZoneId.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct DateTimeWithZone : IComparable<DateTimeWithZone>
    {
        private readonly DateTime _localTime;
        private readonly TimeZoneInfo _timeZone;

        /// <summary>
        /// Takes dateTime as the wall time in timeZone, whatever its Kind.
        /// </summary>
        public DateTimeWithZone(DateTime dateTime, TimeZoneInfo timeZone)
        {
            _localTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
            _timeZone = timeZone;
        }

        [JsonConstructor]
        private DateTimeWithZone(string timeZoneId, DateTime localTime)
            : this(localTime, timeZoneId == null ? null : TimeZoneInfo.FindSystemTimeZoneById(timeZoneId))
        {
        }

        /// <summary>
        /// The same instant as utcDateTime, read in timeZone.
        /// </summary>
        public static DateTimeWithZone FromUtc(DateTime utcDateTime, TimeZoneInfo timeZone)
        {
            return new DateTimeWithZone(TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, timeZone), timeZone);
        }

        [JsonProperty]
        public DateTime LocalTime
        {
            get { return _localTime; }
        }

        public DateTime UtcTime
        {
            get { return TimeZoneInfo.ConvertTimeToUtc(_localTime, _timeZone); }
        }

        public TimeZoneInfo TimeZone
        {
            get { return _timeZone; }
        }

        [JsonProperty]
        private string TimeZoneId
        {
            get { return _timeZone == null ? null : _timeZone.Id; }
        }

        /// <summary>
        /// Midnight of the same local day, in the same zone.
        /// </summary>
        public DateTimeWithZone GetDate()
        {
            return new DateTimeWithZone(_localTime.Date, _timeZone);
        }

        /// <summary>
        /// Adds to the wall time, so 00:00 plus 9:30 is 09:30 in the zone even on a day the clocks
        /// change.
        /// </summary>
        public DateTimeWithZone Add(TimeSpan value)
        {
            return new DateTimeWithZone(_localTime.Add(value), _timeZone);
        }

        /// <summary>
        /// Adds to the wall time, as Add does.
        /// </summary>
        public DateTimeWithZone AddMinutes(double minutes)
        {
            return new DateTimeWithZone(_localTime.AddMinutes(minutes), _timeZone);
        }

        public int CompareTo(DateTimeWithZone other)
        {
            return Instant.CompareTo(other.Instant);
        }

        public static bool operator ==(DateTimeWithZone a, DateTimeWithZone b)
        {
            return (a._timeZone == null) == (b._timeZone == null) && a.Instant == b.Instant;
        }

        public static bool operator !=(DateTimeWithZone a, DateTimeWithZone b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is DateTimeWithZone && this == (DateTimeWithZone)obj;
        }

        public override int GetHashCode()
        {
            return Instant.GetHashCode();
        }

        public override string ToString()
        {
            return _localTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " (" + TimeZoneId + ")";
        }

        /// <summary>
        /// UtcTime, or LocalTime when there is no zone.
        /// </summary>
        private DateTime Instant
        {
            get { return _timeZone == null ? _localTime : UtcTime; }
        }
    }
}
