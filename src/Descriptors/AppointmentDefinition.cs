/*
 * Holds the fields shared by an appointment and by each of its occurrences, unless an exception
 * entry overrides them.
 */
using System;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public class AppointmentDefinition
    {
        public int? SequenceNumber { get; set; }
        public string Subject { get; set; }
        public DateTimeRangeWithZone Period { get; set; }
        public ParticipantDescriptor[] Participants { get; set; }
        public bool IsPublic { get; set; }
    }
}
