/*
 * State for a single appointment without a server meeting. A successful booking workflow attaches
 * it to the returned meeting, and any recurrence change moves it to the recurring non-Tallerel
 * state.
 */
using QuabeLio.Descriptors;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    internal sealed class NonRecurringNonTallerelAppointmentState : AbstractNonTallerelAppointmentState
    {
        public NonRecurringNonTallerelAppointmentState(AppointmentStateSnapshot snapshot)
            : base(snapshot)
        {
        }

        public override sealed string GetDisabledReason()
        {
            // The check is done in UTC, so an appointment that started one minute ago is already
            // reported as past.
            if (AppointmentPeriod.StartUtc < Tallerel.SystemTime.UtcNow())
            {
                return Localizer.Localize(Messages.PastAppointmentNotSupported);
            }

            return "";
        }

        protected override sealed AppointmentStateTransition BookingWorkflowCompleted(AppointmentScenarioResult result)
        {
            if (result.WasSuccessful)
            {
                return TransitionTo(new NonRecurringTallerelAppointmentState(result.MeetingInfo, Snapshot));
            }

            // A failed workflow leaves the state as it was.
            return TransitionTo(Clone());
        }

        protected sealed override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            return TransitionTo(new RecurringNonTallerelAppointmentState(Snapshot, info));
        }       
    }
}
