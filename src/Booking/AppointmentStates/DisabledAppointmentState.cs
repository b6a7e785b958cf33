/*
 * Terminal state for an appointment that cannot be booked, holding the reason passed in. It starts
 * from an empty, not-new snapshot, and every event leaves it disabled. Workflow results and
 * recurrence changes are ignored, rescheduling and saving only update the snapshot, and closing
 * takes no action.
 */
using System;
using QuabeLio.Descriptors;

namespace QuabeLio.Booking.AppointmentStates
{
    internal sealed class DisabledAppointmentState : AppointmentState
    {
        public string _disabledReason;
        public DisabledAppointmentState(string disabledReason) : base
        (
            new AppointmentStateSnapshot
            {
                AppointmentPeriod = DateTimeRangeWithZone.EMPTY,
                IsNew = false,
                Subject = ""
            }
        )
        {
            _disabledReason = disabledReason;
            // IsDisabled is set here rather than derived from the reason, so it holds even when
            // the reason is null or empty.
            IsDisabled = true;
        }

        public sealed override string GetDisabledReason()
        {
            // Returns the reason exactly as it was given to the constructor.
            return _disabledReason;
        }

        protected sealed override AppointmentStateTransition BookingWorkflowCompleted(AppointmentScenarioResult result)
        {
            return TransitionTo(Clone());
        }

        protected sealed override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            return TransitionTo(Clone(Snapshot.WithPeriod(newAppointmentPeriod)));
        }

        protected sealed override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            return TransitionTo(Clone());
        }

        protected sealed override AppointmentStateTransition Saved(Tallerel.Interchange.MeetingDescription updatedDescription)
        {
            return TransitionTo(Clone(Snapshot.AsSaved()));
        }

        protected sealed override StateTransitionAction GetCloseAction()
        {
            return StateTransitionAction.None;
        }
    }
}
