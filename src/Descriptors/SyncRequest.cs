/*
 * Builds and describes single-appointment sync requests. Each factory sets the action, the
 * originator and the appointment, and only the copy factory also fills AppointmentCopy. ToString
 * composes a log line from the action and the appointment descriptors.
 */
namespace QuabeLio.Descriptors
{
    using System;

    [Serializable]
    public class SyncRequest
    {
        public AppointmentDescriptor Appointment { get; set; }
        /// <summary>
        /// Set only by CreateCopyRequest; left null for update, cancel and delete requests.
        /// </summary>
        public AppointmentDescriptor AppointmentCopy { get; set; }
        public SyncAction Action { get; set; }
        public string Originator { get; set; }
        
        public static SyncRequest CreateUpdateRequest(AppointmentDescriptor appointment, string originator)
        {
            return new SyncRequest {
                  Action = SyncAction.Update
                , Originator = originator
                , Appointment = appointment
            };
        }

        public static SyncRequest CreateCancelRequest(AppointmentDescriptor appointment, string originator)
        {
            return new SyncRequest {
                  Action = SyncAction.Cancel
                , Originator = originator
                , Appointment = appointment
            };
        }
        
        public static SyncRequest CreateDeleteRequest(AppointmentDescriptor appointment, string originator)
        {
            return new SyncRequest {
                  Action = SyncAction.Delete
                , Originator = originator
                , Appointment = appointment
            };
        }

        /// <summary>
        /// Appointment holds the original and AppointmentCopy the copy, and ToString describes both
        /// for Copy actions.
        /// </summary>
        public static SyncRequest CreateCopyRequest(AppointmentDescriptor originalAppointment, AppointmentDescriptor appointmentCopy, string originator)
        {
            return new SyncRequest {
                  Action = SyncAction.Copy
                , Originator = originator
                , Appointment = originalAppointment
                , AppointmentCopy = appointmentCopy
            };
        }

        public override string ToString()
        {
            // With Originator "sync", a Delete request reads "SyncRequest (sync ): Delete of
            // [Appointment: ..., Deleted items folder EntryID: ...]"; a null or empty originator
            // drops the parenthesised part.
            string statement = "SyncRequest" + (!string.IsNullOrEmpty(Originator) ? " (" + Originator + " )" : string.Empty);
            if (Action == SyncAction.Copy)
            {
                return statement + ": Copy of Original:" + GetAppointmentStatement(Appointment) + " to Copy:" + GetAppointmentStatement(AppointmentCopy);
            }
            else
            {
                return string.Format("{0}: {1} of {2}", statement, Action, GetAppointmentStatement(Appointment));
            }
        }

        private string GetAppointmentStatement(AppointmentDescriptor descriptor)
        {
            return string.Format("[Appointment: {0}, {1}]", descriptor, GetFolderEntryStatement(descriptor));
        }

        /// <summary>
        /// The label depends on the request's action, not on the descriptor: only Delete reports
        /// the deleted items folder, and every other action reports the calendar folder, while
        /// ParentEntryId is read from the descriptor passed in.
        /// </summary>
        private string GetFolderEntryStatement(AppointmentDescriptor descriptor)
        {
            return (Action == SyncAction.Delete ? "Deleted items folder EntryID: " : "Calendar folder EntryID: ") 
                + descriptor.ParentEntryId;
        }
    }
}
