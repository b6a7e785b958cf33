using System;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Identity of an item or one occurrence of it; equality keys on GlobalAppointmentId when both
    /// ids have one, else on ApplicationGuid, plus the occurrence start.
    /// </summary>
    [Serializable]
    public class AppointmentId : IEquatable<AppointmentId>, IComparable<AppointmentId>
    {
        public Guid ApplicationGuid { get; set; }
        public string EntryId { get; set; }
        public string GlobalAppointmentId { get; set; }
        public DateTimeWithZone? OriginalOccurrenceStartTime { get; set; }

        public bool HasOutlookId
        {
            get { return !string.IsNullOrEmpty(EntryId) || !string.IsNullOrEmpty(GlobalAppointmentId); }
        }

        /// <summary>
        /// Prefers GlobalAppointmentId, then EntryId, and only falls back to the Guid when neither
        /// store id exists.
        /// </summary>
        public string EffectiveId
        {
            get { return HasOutlookId ? (string.IsNullOrEmpty(GlobalAppointmentId) ? EntryId : GlobalAppointmentId) : ApplicationGuid.ToString(); }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AppointmentId);
        }

        public bool Equals(AppointmentId other)
        {
            if (other == null)
                return false;

            // An id without a global id (a new item's) is compared to any other by the Guid, from
            // either side; EntryId never takes part.
            if (string.IsNullOrEmpty(GlobalAppointmentId) || string.IsNullOrEmpty(other.GlobalAppointmentId)
                    ? ApplicationGuid == other.ApplicationGuid
                    : GlobalAppointmentId == other.GlobalAppointmentId)
            {
                return (OriginalOccurrenceStartTime == other.OriginalOccurrenceStartTime);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Neither key takes part, as an id may equal one id by its global id and another by
            // its Guid; occurrences are told apart by their original start time.
            int result = 0;

            if (OriginalOccurrenceStartTime != null)
                result ^= OriginalOccurrenceStartTime.GetHashCode();

            return result;
        }

        public static bool operator ==(AppointmentId id1, AppointmentId id2)
        {
            // ReferenceEquals avoids recursing into this operator while checking for null.
            if (ReferenceEquals(id1, null))
            {
                return (ReferenceEquals(id2, null));
            }

            if (ReferenceEquals(id2, null))
            {
                return false;
            }

            return id1.Equals(id2);
        }

        public static bool operator !=(AppointmentId id1, AppointmentId id2)
        {
            return !(id1 == id2);
        }

        public override string ToString()
        {
            return EffectiveId + (OriginalOccurrenceStartTime.HasValue ? string.Format("({0})", OriginalOccurrenceStartTime) : "");
        }

        int IComparable<AppointmentId>.CompareTo(AppointmentId other)
        {
            if (other == null)
                return 1;
            if (Equals(other))
                return 0;

            // Same effective id: the master (no start time) sorts before its occurrences, which
            // sort by original start time.
            if (EffectiveId == other.EffectiveId)
            {
                // Compare occurrence (non)-equality
                if (!OriginalOccurrenceStartTime.HasValue)
                    return (other.OriginalOccurrenceStartTime.HasValue ? -1 : 0);
                if (other.OriginalOccurrenceStartTime.HasValue)
                {
                    return OriginalOccurrenceStartTime.Value.CompareTo(other.OriginalOccurrenceStartTime.Value);
                }
                return 1;
            }
            
            // Different items order by effective id string, which uses the current culture
            // comparison.
            return EffectiveId.CompareTo(other.EffectiveId);
        }
    }
}
