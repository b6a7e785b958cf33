/*
 * Models how an Outlook appointment relates to its Tallerel meeting as a set of states. Each On*
 * handler returns an AppointmentStateTransition that carries a next state, an action and an
 * optional notification. Most handlers build the next state by shallow-cloning the current one and
 * swapping in a new snapshot, recurrence or meeting, while subclasses supply the remaining
 * transitions and a close action. AppointmentStateSnapshot holds the Outlook-side values, and
 * NeedsSynchronization compares them field by field with the attached MeetingDescription. Closing
 * yields a ClosedAppointmentState, which rejects further booking, reschedule, recurrence and save
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeLio.Descriptors;
using Tallerel.Interchange;

namespace QuabeLio.Booking
{
    /// <summary>
    /// Derived classes decide what booking completion, rescheduling, recurrence changes and saves
    /// lead to, while this class handles id, subject, sensitivity, participant and close events
    /// itself.
    /// </summary>
    public abstract class AppointmentState : ICloneable
    {
        /// <summary>
        /// An empty or null result means the state is not disabled; ToString shows the text only
        /// when it is non-empty.
        /// </summary>
        public abstract string GetDisabledReason();

        #region Event handlers

        /// <summary>
        /// Subclass hooks behind the public On* methods; each returns the transition to apply.
        /// </summary>
        protected abstract AppointmentStateTransition BookingWorkflowCompleted(AppointmentScenarioResult result);
        protected abstract AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod);
        protected abstract AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info);
        protected abstract AppointmentStateTransition Saved(MeetingDescription updatedDescription);

        #endregion
        #region Properties

        public bool IsDisabled { get; protected set; }

        /// <summary>
        /// The sync checks below test this before dereferencing TallerelMeeting.
        /// </summary>
        public bool AttachedToTallerel
        {
            get
            {
                return TallerelMeeting != null;
            }
        }

        /// <summary>
        /// When set, the base NeedsSynchronization check and the closed-state id check both report
        /// no sync needed.
        /// </summary>
        public bool IsSynthesizedTallerelMeeting { get; protected set; }

        public MeetingDescription TallerelMeeting { get; protected set; }

        public bool NeedsAuthentication { get; set; }

        /// <summary>
        /// The calendar appoointment was rescheduled by the user and
        /// Tallerel should be updated with its new time.
        /// </summary>
        public bool NeedsRescheduling
        {
            get
            {
                // Only meaningful when attached, because NeedsSynchronization returns false first
                // when TallerelMeeting is null, which keeps the dereference from happening.
                return NeedsSynchronization
                       && TallerelMeeting.MeetingPeriod != Snapshot.AppointmentPeriod;
            }
        }

        /// <summary>
        /// At least one property of the calendar appointment is different 
        /// from its counterpart in Tallerel, and therefore the appointment 
        /// should be synced. 
        /// </summary>
        public virtual bool NeedsSynchronization
        {
            get
            {
                // Detached states and synthesized meetings never need sync; this check must stay
                // first because the later checks dereference TallerelMeeting.
                if (!AttachedToTallerel || IsSynthesizedTallerelMeeting)
                {
                    return false;
                }

                // Checks run in order and the first difference wins: entry id (open states only),
                // the participants flag, period, subject without the Outlook prefix, then privacy.
                if (!IsClosed && TallerelMeeting.OutlookEntryId != Id)
                {
                    return true;
                }
                else if (ParticipantsOutOfSync)
                {
                    return true;
                }
                else if (TallerelMeeting.MeetingPeriod != Snapshot.AppointmentPeriod)
                {
                    return true;
                }
                else if (ParseTallerelSubject(TallerelMeeting.Subject) != Snapshot.Subject)
                {
                    return true;
                }
                else if (TallerelMeeting.IsPrivate != Snapshot.IsPrivate)
                {
                    return true;
                }

                return false;
            }
        }

        private string ParseTallerelSubject(string subject)
        {
            // A null Tallerel subject is treated as empty, so it matches an empty snapshot subject
            // but not a null one.
            subject = subject ?? "";
            // The prefix is dropped, so "[Outlook] Team" compares as "Team".
            if (subject.StartsWith("[Outlook] "))
            {
                return subject.Substring("[Outlook] ".Length);
            }
            return subject;
        }

        /// <summary>
        /// Always read from the current snapshot; HasId is false when it is null or empty.
        /// </summary>
        public string Id
        {
            get
            {
                return Snapshot.Id;
            }
        }

        public bool HasId
        {
            get
            {
                return !string.IsNullOrEmpty(Id);
            }
        }

        public DateTimeRangeWithZone AppointmentPeriod
        {
            get
            {
                return Snapshot.AppointmentPeriod;
            }
        }

        /// <summary>
        /// False when no recurrence info is attached, not only when the pattern itself is
        /// non-recurring.
        /// </summary>
        public bool IsRecurring
        {
            get { return RecurrenceInfo != null && RecurrenceInfo.IsRecurring; }
        }


        public RecurrenceInfo RecurrenceInfo { get; protected set; }

        public bool IsNew
        {
            get { return Snapshot.IsNew; }
        }

        /// <summary>
        /// A closed stated cannot accept any additional changes. So all changes made to
        /// the originating outlook appointment will result a new state to be synthesized.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Replaced wholesale by Clone(snapshot); the snapshot's With* methods return new objects
        /// instead of editing the existing one.
        /// </summary>
        protected AppointmentStateSnapshot Snapshot { get; private set; }

        /// <summary>
        /// Stored result of the last participant comparison, written by participant, workflow, save
        /// and close handling and read by NeedsSynchronization.
        /// </summary>
        private bool ParticipantsOutOfSync { get; set; }

        #endregion

        /// <summary>
        /// Every state requires a snapshot, since Id, period and all the sync checks read from it.
        /// </summary>
        protected AppointmentState(AppointmentStateSnapshot snapshot)
        {
            if (snapshot == null)
            {
                throw new ArgumentNullException("snapshot");
            }
            Snapshot = snapshot;
        }

        #region Event handling

        /// <summary>
        /// Id, subject and sensitivity changes keep the concrete state type, meeting and
        /// recurrence, swap only the snapshot, and carry no action or notification.
        /// </summary>
        public AppointmentStateTransition OnIdChanged(string globalAppointmentId)
        {
            return TransitionTo(Clone(Snapshot.WithAppointmentId(globalAppointmentId)));
        }

        public AppointmentStateTransition OnSubjectChanged(string subject)
        {
            return TransitionTo(Clone(Snapshot.WithSubject(subject)));
        }

        public AppointmentStateTransition OnSensitivityChanged(Sensitivity sensitivity)
        {
            return TransitionTo(Clone(Snapshot.WithSensitivity(sensitivity)));
        }

        public virtual AppointmentStateTransition OnParticipantsChanged(IEnumerable<ParticipantDescriptor> participants,
            IAppointmentStateContext context)
        {
            // The clone shares this state's TallerelMeeting, so comparing against this state's
            // meeting gives the same answer as against the clone's.
            var newState = Clone(Snapshot.WithParticipants(participants));
            // The lambda defers reading the clone's participants until AreParticipantsInSync needs
            // them, which for a detached state is never, since it returns true.
            newState.ParticipantsOutOfSync =
                !AreParticipantsInSync(() => newState.Snapshot.Participants);
            return TransitionTo(newState);
        }

        /// <summary>
        /// Raised the booking workflow has completed. 
        /// All modifications to Tallerel server are finished and the
        /// BookingInfo contains the latest data from Tallerel server.
        /// </summary>
        public AppointmentStateTransition OnBookingWorkflowCompleted(AppointmentScenarioResult result,
            Func<IEnumerable<ParticipantDescriptor>> participants)
        {
            // Participant sync is reassessed only when the result carries meeting info. The flag
            // is written on this state before the subclass hook runs, so any clone the hook makes
            // carries the new value.
            if (result.MeetingInfo != null)
            {
                var inSync = AreParticipantsInSync(participants);
                ParticipantsOutOfSync = !inSync;    
            }
           
            return BookingWorkflowCompleted(result);
        }

        /// <summary>
        /// Reschedule and recurrence events go straight to the subclass hooks with no shared
        /// bookkeeping.
        /// </summary>
        public AppointmentStateTransition OnRescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            return Rescheduled(newAppointmentPeriod);
        }

        public AppointmentStateTransition OnRecurrenceChanged(RecurrenceInfo recurrenceInfo)
        {
            return RecurrenceChanged(recurrenceInfo);
        }


        public AppointmentStateTransition OnSaved(MeetingDescription updatedDescription)
        {
            // The flag is cleared before the hook, so the saved state and any clone the hook makes
            // of it start out with participants in sync.
            ParticipantsOutOfSync = false;
            return Saved(updatedDescription);
        }

        public AppointmentStateTransition OnClosed(AppointmentStateSnapshot snapshot,
            Func<IEnumerable<ParticipantDescriptor>> participants,
            Func<MeetingDescription, bool> areInSycnWithCoexistedResources)
        {
            // The closed state takes the caller's fresh snapshot but carries over this state's
            // meeting, recurrence and synthesized flag. It is built with wasCancelled false, so it
            // can still need synchronization.
            var closed = new ClosedAppointmentState(snapshot, TallerelMeeting, RecurrenceInfo, false)
                             {
                                 IsSynthesizedTallerelMeeting = IsSynthesizedTallerelMeeting,
                             };
            // IsClosed has a private setter, so only this base class can mark a state closed.
            closed.IsClosed = true;
            if (AttachedToTallerel)
            {
                // Both the deduplicated participant comparison and the coexisting-resource check
                // must agree. When the state is detached, the flag keeps its default of false.
                var participantsInSync = 
                    (AreParticipantsInSync(participants) && areInSycnWithCoexistedResources.Invoke(TallerelMeeting));
                closed.ParticipantsOutOfSync = !participantsInSync;
            }
            // The close action comes from the state being closed, not from the new closed state,
            // whose GetCloseAction returns None.
            return TransitionTo(closed, GetCloseAction());
        }

        public AppointmentStateTransition OnCancelledAndClosed()
        {
            // Reuses the current snapshot and does not carry over IsSynthesizedTallerelMeeting;
            // wasCancelled true means this closed state never needs synchronization.
            var closed = new ClosedAppointmentState(Snapshot, TallerelMeeting, RecurrenceInfo, true);
            closed.IsClosed = true;
            return TransitionTo(closed, GetCloseAction());   
        }

        protected abstract StateTransitionAction GetCloseAction();

        #endregion

        #region State transitions

        /// <summary>
        /// Every overload ends in the four-argument form, with missing parts defaulting to
        /// StateTransitionAction.None and a null notification.
        /// </summary>
        protected AppointmentStateTransition TransitionTo(AppointmentState nextState)
        {
            return TransitionTo(nextState, StateTransitionAction.None);
        }

        protected AppointmentStateTransition TransitionTo(AppointmentState nextState, string notification)
        {
            return TransitionTo(nextState, StateTransitionAction.None, notification);
        }

        protected AppointmentStateTransition TransitionTo(AppointmentState nextState,
            StateTransitionAction transitionAction)
        {
            return TransitionTo(nextState, transitionAction, null);
        }

        protected AppointmentStateTransition TransitionTo(AppointmentState nextState,
            StateTransitionAction transitionAction, string notfication)
        {
            return new AppointmentStateTransition
                       {
                           Action = transitionAction,
                           NextState = nextState,
                           Notification = notfication
                       };
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Each Clone overload shallow-copies the whole state, including its flags and concrete
        /// subclass, then replaces exactly one reference.
        /// </summary>
        protected AppointmentState Clone(AppointmentStateSnapshot snapshot)
        {
            var clone = Clone();
            clone.Snapshot = snapshot;
            return clone;
        }

        protected AppointmentState Clone(RecurrenceInfo recurrenceInfo)
        {
            var clone = Clone();
            clone.RecurrenceInfo = recurrenceInfo;
            return clone;
        }

        protected AppointmentState Clone(MeetingDescription tallerelMeeting)
        {
            var clone = Clone();
            clone.TallerelMeeting = tallerelMeeting;
            return clone;
        }


        /// <summary>
        /// Shallow copy
        /// </summary>
        protected AppointmentState Clone()
        {
            return (AppointmentState)((ICloneable)this).Clone();
        }

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so a cloned subclass state still dispatches to
        /// its own overrides.
        /// </summary>
        object ICloneable.Clone()
        {
            return MemberwiseClone();
        }

        #endregion
        public override string ToString()
        {
            var disabledReason = GetDisabledReason();
            if (!string.IsNullOrEmpty(disabledReason))
            {
                return string.Format("{0}[Disabled message: \"{1}\"]", GetType().Name, disabledReason);
            }
            return GetType().Name;
        }


        /// <summary>
        /// Detached states count as in sync. Otherwise Outlook participants are deduplicated by
        /// email address and compared as a set against the meeting's OutlookParticipants, with null
        /// treated as empty. For example, Outlook [a, a, b] becomes [a, b], which matches Tallerel
        /// [b, a].
        /// </summary>
        private bool AreParticipantsInSync(Func<IEnumerable<ParticipantDescriptor>> participants)
        {
            return !AttachedToTallerel || AreEqual(
                participants().Distinct(ParticipantEmailAddressEqualityComparer.Instance).ToArray(),
                (TallerelMeeting.OutlookParticipants ?? new List<ParticipantDescriptor>()).ToArray());
        }

        /// <summary>
        /// Order-insensitive check: the lengths must be equal and every left entry must be found on
        /// the right by email address.
        /// </summary>
        private static bool AreEqual(ParticipantDescriptor[] left, ParticipantDescriptor[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }
            foreach (var participant in left)
            {
                if (!right.Contains(participant, ParticipantEmailAddressEqualityComparer.Instance))
                {
                    return false;
                }
            }
            return true;
        }

    }

     /// <summary>
    /// Represents part of the appointment data relevant for the Tallerel minimal functionality.
    /// </summary>
    public class AppointmentStateSnapshot
    {
        /// <summary>
        /// Starts with an empty participant array so that Clone has a list to copy.
        /// </summary>
        public AppointmentStateSnapshot()
        {
            Participants = new ParticipantDescriptor[]{};
        }

        public string Id { get; set; }

        public DateTimeRangeWithZone AppointmentPeriod { get; set; }

        public string Subject { get; set; }

        public Sensitivity Sensitivity { get; set; }

        public bool IsNew { get; set; }

        /// <summary>
        /// Any sensitivity other than Normal counts as private.
        /// </summary>
        public bool IsPrivate { get { return Sensitivity != Sensitivity.Normal; } }

        public IList<ParticipantDescriptor> Participants { get; set; }

        /// <summary>
        /// AsSaved and every With* method copy the snapshot, change one value and leave the source
        /// unchanged.
        /// </summary>
        public AppointmentStateSnapshot AsSaved()
        {
            var clone = Clone();
            clone.IsNew = false;
            return clone;
        }

        public AppointmentStateSnapshot WithPeriod(DateTimeRangeWithZone period)
        {
            var clone = Clone();
            clone.AppointmentPeriod = period;
            return clone;
        }

        public AppointmentStateSnapshot WithSensitivity(Sensitivity sensitivity)
        {
            var clone = Clone();
            clone.Sensitivity = sensitivity;
            return clone;
        }

        public AppointmentStateSnapshot WithSubject(string subject)
        {
            var clone = Clone();
            clone.Subject = subject;
            return clone;
        }

        public AppointmentStateSnapshot WithParticipants(IEnumerable<ParticipantDescriptor> participants)
        {
            var clone = Clone();
            // The participants sequence is enumerated once, here, into a new list.
            clone.Participants = new List<ParticipantDescriptor>(participants);
            return clone;
        }

        public AppointmentStateSnapshot WithAppointmentId(string globalAppointmentId)
        {
            var clone = Clone();
            clone.Id = globalAppointmentId;
            return clone;
        }

        /// <summary>
        /// A null participant list yields an empty sequence; only entries whose IsExchangeResource
        /// is true are kept.
        /// </summary>
        public IEnumerable<ParticipantDescriptor> GetExchangeResourceParticipants()
        {
            return (Participants ?? new ParticipantDescriptor[0]).Where(x => x.IsExchangeResource == true);
        }

        #region Implementation

        /// <summary>
        /// Copies the scalar values and gives the copy its own participant list, so adding to one
        /// list does not affect the other. A null Participants list would make the List constructor
        /// throw.
        /// </summary>
        private AppointmentStateSnapshot Clone()
        {
            return new AppointmentStateSnapshot
                       {
                           Id = Id,
                           AppointmentPeriod = AppointmentPeriod,
                           Subject = Subject,
                           Sensitivity = Sensitivity,
                           IsNew = IsNew,
                           Participants =  new List<ParticipantDescriptor>(Participants)
                       };
        }

        /// <summary>
        /// Builds a snapshot straight from the Outlook item's current id, period, subject,
        /// sensitivity, new flag and attendees.
        /// </summary>
        public static AppointmentStateSnapshot TakeSnapshot(OutlookAppointmentItem appointment)
        {
            return new AppointmentStateSnapshot
                       {
                           Id = appointment.GlobalAppointmentID,
                           AppointmentPeriod = appointment.CurrentAppointmentPeriod,
                           Subject = appointment.Subject,
                           Sensitivity = appointment.Sensitivity,
                           IsNew = appointment.IsNew,
                           Participants =  appointment.Attendees,
                       };
        }

        #endregion
    }

    /// <summary>
    /// Result of every On* handler: the action to run, the next state and an optional notification.
    /// Only this assembly can construct or fill one.
    /// </summary>
    public class AppointmentStateTransition
    {
        internal AppointmentStateTransition() { }
        public StateTransitionAction Action { get; internal set; }
        public AppointmentState NextState { get; internal set; }
        public string Notification { get; internal set; }

        public override string ToString()
        {
            // A null NextState prints as [Closed], with sync status Unknown.
            var synch = string.Format("SynchronizationRequired: {0}",(NextState == null ? "Unknown" : NextState.NeedsSynchronization.ToString()));
            return string.Format("Action: {0}, NextState: {1}, {2}, Notification: {3}",
                                 Action, NextState == null ? "[Closed]" : NextState.ToString(), synch,
                                 (!string.IsNullOrEmpty(Notification) ? Notification : "[No notification]"));
        }
    }

    /// <summary>
    /// Terminal state produced by OnClosed and OnCancelledAndClosed. It answers sync queries but
    /// throws InvalidOperationException for booking, reschedule, recurrence and save events.
    /// </summary>
    internal class ClosedAppointmentState : AppointmentState
    {
        /// <summary>
        /// Set by OnCancelledAndClosed; when true, NeedsSynchronization is always false.
        /// </summary>
        private readonly bool wasCancelled;
        public ClosedAppointmentState(AppointmentStateSnapshot snapshot, MeetingDescription tallerelMeeting, RecurrenceInfo recurrenceInfo, bool wasCancelled) : base(snapshot)
        {
            TallerelMeeting = tallerelMeeting;
            RecurrenceInfo = recurrenceInfo;
            this.wasCancelled = wasCancelled;
        }

        public override bool NeedsSynchronization
        {
            get
            {
                // Adds the entry-id check that the base property skips for closed states.
                return !wasCancelled && (base.NeedsSynchronization || NeedsToUpdateGlobalAppointmentId());
            }
        }

        private bool NeedsToUpdateGlobalAppointmentId()
        {
            // New appointments, detached states and synthesized meetings never need an id update.
            // Otherwise one is needed when the meeting's OutlookEntryId differs from the snapshot
            // id.
            if (!AttachedToTallerel || IsSynthesizedTallerelMeeting || Snapshot.IsNew)
            {
                return false;
            }
            return TallerelMeeting.OutlookEntryId != Id;
        }

        public override string GetDisabledReason()
        {
            return "";
        }

        protected override AppointmentStateTransition BookingWorkflowCompleted(AppointmentScenarioResult result)
        {
            throw new InvalidOperationException();
        }

        protected override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            throw new InvalidOperationException();
        }

        protected override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            throw new InvalidOperationException();
        }
        protected override AppointmentStateTransition Saved(MeetingDescription updatedDescription)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// A closed state has no further close work to request.
        /// </summary>
        protected override StateTransitionAction GetCloseAction()
        {
            return StateTransitionAction.None;
        }
    }

    public class RecurrenceInfo
    {
        public bool Created { get; set; }

        public RecurrenceState State { get; set; }

        public bool Infinite { get; set; }

        /// <summary>
        /// True for any State other than ApptNotRecurring.
        /// </summary>
        public bool IsRecurring
        {
            get { return State != RecurrenceState.ApptNotRecurring; }
        }
    }
}
