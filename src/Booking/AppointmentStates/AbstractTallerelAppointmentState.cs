/*
 * Base for states tied to a server meeting description, which the constructor requires to be
 * non-null. It decides the next state after the booking workflow and the action taken on close. It
 * also builds the warning shown when an infinite recurrence is chosen.
 */
using System;
using Tallerel.Interchange;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    internal abstract class AbstractTallerelAppointmentState : AppointmentState
    {
        public DateTimeRangeWithZone TallerelMeetingPeriod
        {
            get { return TallerelMeeting.MeetingPeriod; }
        }

        protected AbstractTallerelAppointmentState(MeetingDescription tallerelMeeting, AppointmentStateSnapshot snapshot) : base(snapshot)
        {
            if (tallerelMeeting == null)
                throw new ArgumentNullException("tallerelMeeting");

            TallerelMeeting = tallerelMeeting;
        }

        protected sealed override AppointmentStateTransition BookingWorkflowCompleted(AppointmentScenarioResult result)
        {
            // This only logs an error; the transition below still runs for the pattern-changed
            // state.
            if (GetType() == typeof(PatternChangedRecurringTallerelAppointmentState))
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_594, "Illegal state transition: BookingWorkflowCompleted should not have been invoked!");
            }

            // With meeting info, a synthesized meeting becomes a plain non-recurring Tallerel
            // state and any other state takes the new info; without it, the state is cloned
            // unchanged.
            return TransitionTo(
                result.MeetingInfo != null
                    ? IsSynthesizedTallerelMeeting
                        ? (AppointmentState)new NonRecurringTallerelAppointmentState(result.MeetingInfo, Snapshot)
                        : Clone(result.MeetingInfo)
                    : Clone());
        }

        protected sealed override StateTransitionAction GetCloseAction()
        {
            // Only a new, non-synthesized meeting is cancelled on close; for example, IsNew true
            // with IsSynthesizedTallerelMeeting false gives Cancel, and every other combination
            // gives None.
            if (!IsNew || IsSynthesizedTallerelMeeting)
                return StateTransitionAction.None;
            return StateTransitionAction.Cancel;
        }


        protected string GetInfiniteRecurrenceWarningNotification()
        {
            return Localizer.Localize(Messages.InfiniteRecurrenceNotSupported) + " " +
                   Localizer.Localize(Messages.IfAppointmentIsSavedMeetingWillBeDeleted);
        }
    }
}
