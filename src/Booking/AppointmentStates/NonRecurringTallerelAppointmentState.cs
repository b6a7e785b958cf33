/*
 * State for a single appointment bound to a server meeting. Rescheduling keeps the old meeting
 * description, so the appointment reads as disabled until a save supplies the updated description.
 * Choosing a recurrence moves it to the unsaved recurring state.
 */
using System;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    internal sealed class NonRecurringTallerelAppointmentState : AbstractTallerelAppointmentState
    {
        public NonRecurringTallerelAppointmentState(Tallerel.Interchange.MeetingDescription tallerelMeeting, AppointmentStateSnapshot snapshot)
            : base(tallerelMeeting, snapshot)
        {
        }

        public override sealed string GetDisabledReason()
        {
            // For example, after a move from 10:00 to 11:00 the server period still says 10:00, so
            // the user is asked to save before booking.
            if (TallerelMeetingPeriod != AppointmentPeriod)
            {
                return Localizer.Localize(Messages.SaveAppointmentToReschedule);
            }

            return "";
        }

        protected sealed override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            return TransitionTo(new NonRecurringTallerelAppointmentState(TallerelMeeting, Snapshot.WithPeriod(newAppointmentPeriod)));
        }

        protected sealed override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            // An infinite recurrence comes with the warning notification; a finite one comes with
            // an empty string.
            return TransitionTo(new UnsavedRecurringTallerelAppointmentState(TallerelMeeting, Snapshot, info)
                , info.Infinite ? GetInfiniteRecurrenceWarningNotification() : "");
        }

        protected sealed override AppointmentStateTransition Saved(Tallerel.Interchange.MeetingDescription updatedDescription)
        {
            return TransitionTo(new NonRecurringTallerelAppointmentState(updatedDescription, Snapshot.AsSaved()));
        }
    }
}
