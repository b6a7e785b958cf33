/*
 * Blocks booking on an existing server meeting and absorbs any further reschedules and pattern
 * edits. On save, it picks the next state from two things: whether the pattern still recurs, and
 * whether the meeting is attached to Tallerel. It then asks the context to update.
 */
using System;
using Tallerel.Interchange;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    // This state should be a transient one displayed when we change the recurrence pattern of meeting but don't save.
    internal sealed class PatternChangedRecurringTallerelAppointmentState : AbstractRecurringTallerelAppointmentState
    {
        public PatternChangedRecurringTallerelAppointmentState(MeetingDescription tallerelMeeting, AppointmentStateSnapshot snapshot, RecurrenceInfo recurrenceInfo)
            : base(tallerelMeeting, snapshot, recurrenceInfo)
        {
            // Only existing appointments may enter this state; a new snapshot throws.
            if(snapshot.IsNew)
                throw new ArgumentException("");
        }

        public override sealed string GetDisabledReason()
        {
            // Always disabled, whatever the pattern is, so the user must save first.
            return Localizer.Localize(Messages.SaveAppointmentToCreateRecurrence);
        }

        protected override AppointmentStateTransition Saved(MeetingDescription updatedDescription)
        {
            // The chosen state gets the saved snapshot; only the Tallerel states take the returned
            // description.
            var snapshot = Snapshot.AsSaved();
            AppointmentState nextState;
            if (RecurrenceInfo.IsRecurring)
            {
                // Takes the meeting description the save brought back.
                if (AttachedToTallerel)
                    nextState = new RecurringTallerelAppointmentState(updatedDescription, snapshot, RecurrenceInfo);
                else
                    nextState = new RecurringNonTallerelAppointmentState(snapshot, RecurrenceInfo);
            }
            else
            {
                if (AttachedToTallerel)
                    nextState = new NonRecurringTallerelAppointmentState(updatedDescription, snapshot);
                else
                    nextState = new NonRecurringNonTallerelAppointmentState(snapshot);
            }

            // Update is requested whichever of the four states is chosen.
            return TransitionTo(nextState, StateTransitionAction.Update);
        }

        protected override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            return TransitionTo(Clone(Snapshot.WithPeriod(newAppointmentPeriod)));
        }

        protected override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            // Each edit replaces the recurrence info while staying in this state.
            return TransitionTo(Clone(info));
        }
    }
}
