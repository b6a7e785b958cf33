/*
 * Describes one calendar item, either a whole appointment or a single occurrence of a recurring
 * one. Identity comes from Id, shared fields from Definition, and the pattern with its exceptions
 * from Recurrence. The SequenceNumber, Subject, Period and Participants getters use Definition
 * unless Id carries an original occurrence start, IsOccurrence is set and a recurrence exists. In
 * that case Recurrence answers, from a matching exception or, for Period, from a computed range.
 * ToString and GetTimeZone build on the resolved Period.
 */
using System;
using Tallerel;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public class AppointmentDescriptor : IAppointmentData
    {
        public AppointmentId Id { get; set; }


        public AppointmentDefinition Definition { get; set; }
        public RecurrenceDescriptor Recurrence { get; set; }

        public ParticipantDescriptor Owner { get; set; }


        public bool IsRecurring
        {
            // Any descriptor with a recurrence attached counts as recurring, including occurrence
            // descriptors built from a master.
            get { return Recurrence != null; }
        }

        public bool IsPublic
        {
            // Throws NullReferenceException when Definition is null, as do the other members that
            // read Definition.
            get { return Definition.IsPublic; }
        }

        public bool IsDeleted { get; set; }
        public bool IsOccurrence { get; set; }

        public string ParentEntryId { get; set; }
        public bool IsMeetingInvitation { get; set; }
        public bool IsInferred { get; set; }

        public int? SequenceNumber
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue)
                    return Definition.SequenceNumber;
    
                if (!IsOccurrence || Recurrence == null)
                    return Definition.SequenceNumber;

                // An occurrence whose original start matches an exception entry gets that entry's
                // number; otherwise it gets the definition's number.
                return Recurrence.GetSequenceNumber(Id.OriginalOccurrenceStartTime.Value, Definition);
            }
        }

        public string Subject
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue)
                    return Definition.Subject;

                if (!IsOccurrence || Recurrence == null)
                    return Definition.Subject;

                return Recurrence.GetSubject(Id.OriginalOccurrenceStartTime.Value, Definition);
            }
        }

        public DateTimeRangeWithZone Period
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue)
                    return Definition.Period;
                
                if (!IsOccurrence || Recurrence == null)
                    return Definition.Period;

                // For a non-exception occurrence, the range starts at the original start and lasts
                // as long as the definition's period.
                return Recurrence.GetPeriod(Id.OriginalOccurrenceStartTime.Value, Definition);                
            }
        }

        public ParticipantDescriptor[] Participants
        {
            get
            {
                if (!Id.OriginalOccurrenceStartTime.HasValue)
                    return Definition.Participants;

                if (!IsOccurrence || Recurrence == null)
                    return Definition.Participants;

                return Recurrence.GetParticipants(Id.OriginalOccurrenceStartTime.Value, Definition);
            }
        }

        public TimeZoneInfo GetTimeZone()
        {
            return Period.TimeZoneInfo;
        }

        public override string ToString()
        {
            return ToString(Period.TimeZoneInfo);
        }

        public string ToString(TimeZoneInfo timeZone)
        {
            // A null subject prints as NULL SUBJECT, and the brackets mark masters and occurrences
            // only when a recurrence is attached.
            return string.Format("{0} [{1}{2}] ({3})",
                Subject ?? "NULL SUBJECT",
                IsRecurring ? (IsOccurrence ? "Occurrence: " : "Recurring master: ") : "",
                Period.ConvertToTimeZone(timeZone).ToTimeString(),
                Id
                );
        }

        public AppointmentId GetAppointmentId(AppointmentDescriptor descriptor)
        {
            // Uses AppointmentId equality, so any descriptor whose id equals this one by global id
            // or Guid, plus occurrence start, passes, not only this instance.
            if (descriptor.Id != Id)
                throw new InvalidOperationException("Should only be used on the descriptor itself.");
            
            return Id;
        }
    }
}
