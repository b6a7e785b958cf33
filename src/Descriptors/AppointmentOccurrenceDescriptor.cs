/*
 * Holds one occurrence entry of a recurring appointment, with its own sequence number, subject,
 * period, participants and flags. GetAppointmentId builds the occurrence's id from the master's
 * ids plus this entry's original start. AsAppointmentDescriptor wraps the entry into a full
 * descriptor that shares the master's definition and recurrence, so the resolving getters look
 * this start up again in the recurrence.
 */
using System;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public class AppointmentOccurrenceDescriptor : IAppointmentData
    {
        public AppointmentOccurrenceDescriptor()
        {
        }

        public int? SequenceNumber { get; set; }
        public string Subject { get; set; }
        public DateTimeRangeWithZone Period { get; set; }
        public ParticipantDescriptor[] Participants { get; set; }

        public DateTimeWithZone OriginalStartTime { get; set; }
        public bool IsException { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsPublic { get; set; }
        

        public AppointmentId GetAppointmentId(AppointmentDescriptor descriptor)
        {
            // Builds a new id on each call, replacing any occurrence start the master's id had.
            return new AppointmentId()
            {
                ApplicationGuid = descriptor.Id.ApplicationGuid,
                EntryId = descriptor.Id.EntryId,
                GlobalAppointmentId = descriptor.Id.GlobalAppointmentId,
                OriginalOccurrenceStartTime = OriginalStartTime
            };
        }

        public AppointmentDescriptor AsAppointmentDescriptor(AppointmentDescriptor recurrenceMaster)
        {
            return new AppointmentDescriptor
            {
                Id = GetAppointmentId(recurrenceMaster),
                Owner = recurrenceMaster.Owner,
                Definition = recurrenceMaster.Definition,
                
                IsOccurrence = true,
                IsDeleted = this.IsDeleted,
                IsMeetingInvitation = recurrenceMaster.IsMeetingInvitation,
                IsInferred = recurrenceMaster.IsInferred,
                ParentEntryId = recurrenceMaster.ParentEntryId,

                Recurrence = recurrenceMaster.Recurrence,
            };
        }
    }
}
