/*
 * State for a recurrence chosen on a server meeting but not yet saved. An infinite recurrence
 * reports that it needs no synchronization and always reads as disabled; on save, it drops the
 * server meeting and becomes a non-Tallerel recurring state. A finite recurrence becomes the
 * recurring Tallerel state with the returned description.
 */
using System;
using Tallerel.Interchange;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    // What makes this a tallerel state is the fact that the saved end of recurrence implies the creation of meetings which can reflect in the exchange availability.
    internal sealed class UnsavedRecurringTallerelAppointmentState : AbstractRecurringTallerelAppointmentState
    {
        public override bool NeedsSynchronization
        {
            get
            {
                if (RecurrenceInfo.Infinite)
                    return false;

                return base.NeedsSynchronization;
            }
        } 

        public UnsavedRecurringTallerelAppointmentState(MeetingDescription meetingInfo, AppointmentStateSnapshot snapshot, RecurrenceInfo recurrenceInfo) : base(meetingInfo, snapshot, recurrenceInfo)
        {
        }

        public sealed override string GetDisabledReason()
        {
            // A finite pattern still reports that a save is needed, so this state is disabled in
            // both branches.
            if (RecurrenceInfo.Infinite)
            {
                return Localizer.Localize(Messages.InfiniteRecurrenceNotSupported);
            }

                return Localizer.Localize(Messages.SaveAppointmentToCreateRecurrence);
        }

        protected sealed override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            return TransitionTo(Clone(Snapshot.WithPeriod(newAppointmentPeriod)));
        }

        protected sealed override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            if (info.IsRecurring)
                return TransitionTo(Clone(info),info.Infinite? GetInfiniteRecurrenceWarningNotification() : "");
            // Removing the recurrence returns to the single-meeting state with the current
            // description, and no action is requested.
            return TransitionTo(new NonRecurringTallerelAppointmentState(TallerelMeeting, Snapshot), StateTransitionAction.None);
        }

        protected sealed override AppointmentStateTransition Saved(MeetingDescription updatedDescription)
        {
            if (RecurrenceInfo.Infinite)
            {
                return TransitionTo(new RecurringNonTallerelAppointmentState(Snapshot.AsSaved(), RecurrenceInfo), StateTransitionAction.Delete);
            }

            // IsNew is read from the snapshot before it is marked saved, so a first save requests
            // no action and a later one requests Update.
            return TransitionTo(new RecurringTallerelAppointmentState(updatedDescription, Snapshot.AsSaved(), RecurrenceInfo), Snapshot.IsNew ? StateTransitionAction.None : StateTransitionAction.Update);
        }
    }
}
