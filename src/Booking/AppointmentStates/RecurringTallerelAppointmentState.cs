/*
 * Models a saved recurring series linked to a server meeting, where each event returns a
 * transition to a newly built state. Rescheduling keeps the old meeting description, so
 * GetDisabledReason reports a mismatch until a save brings back an updated one. Pattern changes
 * hand off to the pattern-changed state, which itself requires a save.
 */
using System;
using Tallerel.Interchange;
using QuabeLio.Descriptors;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    /// <summary>
    /// Saved recurring series linked to a server meeting.
    /// </summary>
    internal sealed class RecurringTallerelAppointmentState : AbstractRecurringTallerelAppointmentState
    {
        public RecurringTallerelAppointmentState(MeetingDescription tallerelMeeting, AppointmentStateSnapshot snapshot, RecurrenceInfo recurrenceInfo) : base(tallerelMeeting, snapshot, recurrenceInfo)
        {
        }

        public sealed override string GetDisabledReason()
        {
            // A closed series must be booked through its individual occurrences.
            if (RecurrenceInfo.State == RecurrenceState.Closed)
            {
                return Localizer.Localize(Messages.OpenIndividualAppointments);
            }

            // Checked only for an open series, so a closed series reports only its own message
            // even when the period has moved.
            if (TallerelMeetingPeriod != AppointmentPeriod)
            {
                return Localizer.Localize(Messages.SaveAppointmentToReschedule);
            }

            return "";
        }

        protected sealed override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            // The meeting description is passed unchanged, so the period check above keeps failing
            // until Saved replaces it.
            return TransitionTo(new RecurringTallerelAppointmentState(TallerelMeeting, Snapshot.WithPeriod(newAppointmentPeriod), RecurrenceInfo));
        }

        protected sealed override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            // Any pattern change needs a save before booking, so it moves to the transient state.
            return TransitionTo(new PatternChangedRecurringTallerelAppointmentState(TallerelMeeting, Snapshot, info));
        }

        protected sealed override AppointmentStateTransition Saved(MeetingDescription updatedDescription)
        {
            // The recurrence info is carried over as is; only the description and the saved
            // snapshot change.
            return TransitionTo(new RecurringTallerelAppointmentState(updatedDescription, Snapshot.AsSaved(), RecurrenceInfo));
        }           
    }
}
