/*
 * State for a recurring appointment without a server meeting. It reports why booking is blocked
 * and moves to the unsaved recurring Tallerel state after a successful workflow. When the
 * recurrence is removed, it falls back to the non-recurring state.
 */
using QuabeLio.Descriptors;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    internal sealed class RecurringNonTallerelAppointmentState : AbstractNonTallerelAppointmentState, IRecurringAppointmentState
    {
        public RecurringNonTallerelAppointmentState(AppointmentStateSnapshot snapshot, RecurrenceInfo recurrenceInfo) : base(snapshot)
        {
            RecurrenceInfo = recurrenceInfo;
        }

        public sealed override string GetDisabledReason()
        {
            // The first matching check wins, in this order: an existing appointment whose
            // recurrence was not created here, then an infinite series, then a start in the past.
            // For example, a new, infinite series starting tomorrow reports only the infinite
            // message.
            if (!IsNew && !RecurrenceInfo.Created)
                return Localizer.Localize(Messages.ExistingRecurrenceNotSupported);

            if (RecurrenceInfo.Infinite)
            {
                return Localizer.Localize(Messages.InfiniteRecurrenceNotSupported);
            }

            if (AppointmentPeriod.StartUtc < Tallerel.SystemTime.UtcNow())
            {
                return Localizer.Localize(Messages.PastAppointmentNotSupported);
            }

            return "";
        }

        protected sealed override AppointmentStateTransition BookingWorkflowCompleted(AppointmentScenarioResult result)
        {
            if (result.WasSuccessful)
            {
                return TransitionTo(new UnsavedRecurringTallerelAppointmentState(result.MeetingInfo, Snapshot, RecurrenceInfo));
            }

            return TransitionTo(Clone());
        }

        protected sealed override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            if (!info.IsRecurring)
                return TransitionTo(new NonRecurringNonTallerelAppointmentState(Snapshot));

            return TransitionTo(new RecurringNonTallerelAppointmentState(Snapshot, info));
        }
    }
}
