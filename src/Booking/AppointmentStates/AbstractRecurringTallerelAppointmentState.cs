/*
 * Shared base for Tallerel states that carry a recurrence: on top of its base's meeting and
 * snapshot handling, it only stores the recurrence info given at construction.
 */
using Tallerel.Interchange;

namespace QuabeLio.Booking.AppointmentStates
{
    internal abstract class AbstractRecurringTallerelAppointmentState : AbstractTallerelAppointmentState, IRecurringAppointmentState
    {
        protected AbstractRecurringTallerelAppointmentState(MeetingDescription tallerelMeeting, AppointmentStateSnapshot snapshot, RecurrenceInfo recurrenceInfo) : base(tallerelMeeting, snapshot)
        {
            RecurrenceInfo = recurrenceInfo;
        }
    }
}
