using System;
using System.Linq;
using Tallerel.Interchange;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Recurrence pattern of a series plus its exceptions; the Get methods return an exception's
    /// value when one matches the original start, else the master definition's.
    /// </summary>
    [Serializable]
    public class RecurrenceDescriptor : IRecurrencePatternDefinition
    {
        public RecurrenceDescriptor()
        {
        }


        /// <summary>
        /// Lookups match on OriginalStartTime; may be null or empty when the series has no
        /// exceptions.
        /// </summary>
        public AppointmentOccurrenceDescriptor[] Exceptions { get; set; }
        //
        // Summary:
        //     Gets or sets the DayOfMonth property, which specifies the day upon which an
        //     appointment recurs.
        //
        // Returns:
        //     The DayOfMonth.
        public int DayOfMonth { get; set; }
        //
        // Summary:
        //     Gets or sets the DayOfWeekMask property, which specifies the days on which
        //     an appointment occurs.
        //
        // Returns:
        //     The DOW Mask.
        public DaysOfWeek DayOfWeekMask { get; set; }
        //
        // Summary:
        //     Gets or sets the duration of a recurring pattern.
        //
        // Returns:
        //     The Duration.
        public int Duration { get; set; }
        //
        // Summary:
        //     Gets or sets the end time for a recurring pattern.
        //
        // Returns:
        //     The End Time.
        public DateTimeWithZone EndTime { get; set; }
        //
        // Summary:
        //     Gets or sets the Instance property, which stores the week of month that an
        //     appointment recurs.
        //
        // Returns:
        //     The Instance.
        public int Instance { get; set; }
        //
        // Summary:
        //     Gets or sets the Interval property, which specifies how often an appointment
        //     recurs.
        //
        // Returns:
        //     The Interval.
        public int Interval { get; set; }
        //
        // Summary:
        //     Gets or sets the Month Of Year property, which stores the month of the year
        //     that an appointment recurs.
        //
        // Returns:
        //     The Month Of Year.
        public int MonthOfYear { get; set; }
        //
        // Summary:
        //     Gets or sets a value that indicates whether a recurring pattern has no end
        //     date.
        //
        // Returns:
        //     True if the recurrence is infinite.
        public bool IsInfiniteRecurrence { get; set; }
        //
        // Summary:
        //     Gets or sets the number which defines how often an appointment should be repeated.
        //
        // Returns:
        //     The Number Of Occurrences.
        public int NumberOfOccurrences { get; set; }
        //
        // Summary:
        //     Gets or sets the end date for a pattern.
        //
        // Returns:
        //     The Pattern End Date.
        public DateTimeWithZone PatternEndDate { get; set; }
        //
        // Summary:
        //     Gets or sets the Pattern Start Date.
        //
        // Returns:
        //     The Pattern Start Date.
        public DateTimeWithZone PatternStartDate { get; set; }
        //
        // Summary:
        //     Gets or sets the RecurrenceType property, which specifies the type of recurrence.
        //
        // Returns:
        //     The Recurrence Type.
        public RecurrenceType RecurrenceType { get; set; }
        //
        // Summary:
        //     Gets or sets a value that indicates whether to regenerate the appointments
        //     that are part of a recurring pattern.
        //
        // Returns:
        //     A value that indicates whether to regenerate the appointments that are part
        //     of a recurring pattern.
        public bool Regenerate { get; set; }
        //
        // Summary:
        //     Gets or sets the beginning time for your recurring pattern.
        //
        // Returns:
        //     The Time.
        public DateTimeWithZone StartTime { get; set; }

        /// <summary>
        /// True when some exception entry was recorded for this original start time, including
        /// deleted occurrences.
        /// </summary>
        public bool IsException(DateTimeWithZone originalStartTime)
        {
            AppointmentOccurrenceDescriptor exception;
            return FindAsException(originalStartTime, out exception); 
        }

        public int? GetSequenceNumber(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (!FindAsException(originalStartTime, out exception))
                return definition.SequenceNumber;

            // An exception's own value is used even when null; it does not fall back to the
            // definition.
            return exception.SequenceNumber;
        }

        public string GetSubject(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (!FindAsException(originalStartTime, out exception))
                return definition.Subject;

            // A null exception subject is returned as null, not replaced by the master subject.
            return exception.Subject;
        }

        /// <summary>
        /// Plain occurrences are derived, e.g. start 10:00 with a 30 minute definition gives
        /// 10:00-10:30.
        /// </summary>
        public DateTimeRangeWithZone GetPeriod(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (FindAsException(originalStartTime, out exception))
                return exception.Period;
            
            var endTime = originalStartTime.Add(definition.Period.DurationTimeSpan);
            return new DateTimeRangeWithZone(originalStartTime, endTime);
        }

        public ParticipantDescriptor[] GetParticipants(DateTimeWithZone originalStartTime, AppointmentDefinition definition)
        {
            AppointmentOccurrenceDescriptor exception;
            if (!FindAsException(originalStartTime, out exception))
                return definition.Participants;

            return exception.Participants;
        }


        /// <summary>
        /// SingleOrDefault throws if two exceptions share one original start time, so entries must
        /// be unique per start.
        /// </summary>
        private bool FindAsException(DateTimeWithZone originalStartTime, out AppointmentOccurrenceDescriptor exception)
        {
            exception = null;
            // Skips the query for null or empty arrays, which both mean no exception.
            if (Exceptions != null && Exceptions.Length > 0)
            {
                exception = Exceptions.SingleOrDefault(ex =>
                    ex.OriginalStartTime == originalStartTime);
            }

            return exception != null;
        }
    }
}
