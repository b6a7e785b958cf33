// Stand-in for the booking server, written from the add-in's calls: the state it loads from
// seed.json and the wire JSON the add-in sends and reads (only the fields it uses; names as the
// add-in's DTOs spell them).
namespace QuabeLio.Server
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    #region State (seed.json)

    internal class Seed
    {
        public ServerSettings Settings { get; set; }
        public List<User> Users { get; set; } = new List<User>();
        public List<Resource> Resources { get; set; } = new List<Resource>();
        public List<Meeting> Meetings { get; set; } = new List<Meeting>();
    }

    internal class ServerSettings
    {
        // Returned by Connect as it stands; its Settings object is the server-defined configuration.
        public HandshakeToken Handshake { get; set; }

        // Zip served by CheckForNewVersion (relative to the seed's folder), or null for none.
        public string UpdateFile { get; set; }

        // Version of UpdateFile; add-ins reporting this version or a later one get no update.
        public string UpdateVersion { get; set; }
    }

    internal class HandshakeToken
    {
        public VersionInfo ServerVersion { get; set; }
        public int AuthenticationMode { get; set; }
        public bool Suspended { get; set; }
        public string SuspendedReason { get; set; }
        public string[] DisabledModules { get; set; }
        public string Message { get; set; }
        public string OutlookAuthCookieName { get; set; }
        public string WebAuthCookieName { get; set; }
        public JObject Settings { get; set; }
    }

    internal class VersionInfo
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
    }

    internal class User
    {
        public int Id { get; set; }
        public string DistinguishedName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }

        // Ids of the users this user books for.
        public List<int> SecretaryOf { get; set; } = new List<int>();
    }

    // A bookable resource; also the wire ResourceDescription (Available is computed per request).
    internal class Resource
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Available { get; set; }
        public string Location { get; set; }
        public int LocationId { get; set; }
        public string LocationGroup { get; set; }
        public string Category { get; set; }
        public int Capacity { get; set; }
        public string ResourceType { get; set; }
        public string ExchangeEmailAddress { get; set; }
        public string ExchangeDistinguishedName { get; set; }
        public string[] ExchangeEmailAliases { get; set; }

        public Resource WithAvailability(bool available)
        {
            var copy = (Resource)MemberwiseClone();
            copy.Available = available;
            return copy;
        }
    }

    // A booking meeting, keyed by the Outlook appointment it belongs to (OccurrenceStart is set
    // for a meeting of one occurrence, null for a single appointment or a series).
    internal class Meeting
    {
        public int Id { get; set; }
        public string GlobalAppointmentId { get; set; }
        public Guid ApplicationGuid { get; set; }
        public string EntryId { get; set; }
        public DateTime? OccurrenceStart { get; set; }
        public string Subject { get; set; }
        public bool IsPrivate { get; set; }
        public string OutlookEntryId { get; set; }
        public Period MeetingPeriod { get; set; }
        public List<JObject> OutlookParticipants { get; set; } = new List<JObject>();
        public List<Booking> Bookings { get; set; } = new List<Booking>();
        public List<DateTime> DeletedOccurrences { get; set; } = new List<DateTime>();

        // The original starts of a series' occurrences, the first at MeetingPeriod (empty for a
        // single appointment or a meeting of one occurrence).
        public List<DateTime> Occurrences { get; set; } = new List<DateTime>();
    }

    internal class Booking
    {
        public int Id { get; set; }
        public int ResourceId { get; set; }
        public int Quantity { get; set; }
        public Period Period { get; set; }
    }

    #endregion

    #region Wire

    // DateTimeWithZone: wall-clock time and the client's zone id, echoed back unchanged
    // (fields the stand-in does not know are kept too).
    internal class ZonedTime
    {
        public DateTime LocalTime { get; set; }
        public string TimeZoneId { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Other { get; set; }
    }

    // DateTimeRangeWithZone.
    internal class Period
    {
        public ZonedTime Start { get; set; }
        public ZonedTime End { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Other { get; set; }

        public static Period Of(DateTime start, DateTime end, string timeZoneId)
        {
            return new Period
            {
                Start = new ZonedTime { LocalTime = start, TimeZoneId = timeZoneId },
                End = new ZonedTime { LocalTime = end, TimeZoneId = timeZoneId }
            };
        }
    }

    internal class MeetingDescription
    {
        public string Subject { get; set; }
        public bool IsPrivate { get; set; }
        public string Location { get; set; }
        public string OutlookEntryId { get; set; }
        public Period MeetingPeriod { get; set; }
        public List<BookingDescription> BookingInfo { get; set; }
        public List<JObject> OutlookParticipants { get; set; }
    }

    internal class BookingDescription
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string BookingPeriod { get; set; }
        public Resource Resource { get; set; }
    }

    // The add-in's SyncAction numbers.
    internal enum SyncAction
    {
        Delete,
        Update,
        Copy,
        Cancel
    }

    internal class SyncRequest
    {
        public AppointmentDescriptor Appointment { get; set; }
        public AppointmentDescriptor AppointmentCopy { get; set; }
        public SyncAction Action { get; set; }
    }

    internal class CalendarSyncRequest
    {
        public AppointmentDescriptor[] Appointments { get; set; }
        public AppointmentId[] IgnoreIds { get; set; }
    }

    internal class AppointmentId
    {
        public Guid ApplicationGuid { get; set; }
        public string EntryId { get; set; }
        public string GlobalAppointmentId { get; set; }
        public ZonedTime OriginalOccurrenceStartTime { get; set; }

        public DateTime? Occurrence
        {
            get { return OriginalOccurrenceStartTime == null ? (DateTime?)null : OriginalOccurrenceStartTime.LocalTime; }
        }

        // The add-in's AppointmentId.Equals: global id when this one has it, else the guid; then the occurrence.
        public bool Matches(AppointmentId other)
        {
            return (string.IsNullOrEmpty(GlobalAppointmentId) ? ApplicationGuid == other.ApplicationGuid : GlobalAppointmentId == other.GlobalAppointmentId)
                && Occurrence == other.Occurrence;
        }
    }

    internal class AppointmentDescriptor
    {
        public AppointmentId Id { get; set; }
        public AppointmentData Definition { get; set; }
        public RecurrenceData Recurrence { get; set; }
        public bool IsOccurrence { get; set; }
    }

    // AppointmentDefinition, and AppointmentOccurrenceDescriptor for exceptions.
    internal class AppointmentData
    {
        public string Subject { get; set; }
        public Period Period { get; set; }
        public List<JObject> Participants { get; set; }
        public bool IsPublic { get; set; }
        public ZonedTime OriginalStartTime { get; set; }
        public bool IsDeleted { get; set; }
    }

    // RecurrenceDescriptor: Outlook's RecurrencePattern (types 0 daily, 1 weekly, 2 monthly,
    // 3 month-nth, 5 yearly, 6 year-nth; days Sunday 1 to Saturday 64; Instance 5 is the last).
    internal class RecurrenceData
    {
        public AppointmentData[] Exceptions { get; set; }

        public int RecurrenceType { get; set; }

        public int Interval { get; set; }

        public int DayOfWeekMask { get; set; }

        public int DayOfMonth { get; set; }

        public int MonthOfYear { get; set; }

        public int Instance { get; set; }

        public int NumberOfOccurrences { get; set; }

        public bool IsInfiniteRecurrence { get; set; }

        public ZonedTime PatternEndDate { get; set; }
    }

    #endregion
}
