/*
 * Read-only view of an appointment: subject, period, visibility, participants, deletion state and
 * sequence number. It also builds an id from a descriptor.
 */
using System;
namespace QuabeLio.Descriptors
{
    public interface IAppointmentData
    {
        string Subject { get; }
        DateTimeRangeWithZone Period { get; }
        bool IsPublic { get; }
        ParticipantDescriptor[] Participants { get; }
        bool IsDeleted { get; }
        int? SequenceNumber { get; }
        AppointmentId GetAppointmentId(AppointmentDescriptor descriptor);
    }
}
