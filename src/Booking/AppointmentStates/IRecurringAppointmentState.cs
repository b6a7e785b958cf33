/*
 * Exposes whether a recurring state is attached to a server meeting, and what its recurrence is.
 */
namespace QuabeLio.Booking.AppointmentStates
{
    public interface IRecurringAppointmentState
    {
        bool AttachedToTallerel { get; }
        RecurrenceInfo RecurrenceInfo { get; }
    }
}
