/*
 * Drives a state machine for one appointment: the item's save, close, property, attendee and
 * recurrence events become transition functions applied to the current AppointmentState. Each
 * resulting transition can run an action, show a notification and replace the state. Transitions
 * requested before Initiate are queued and replayed once the initial state is set. Changed
 * property names are concatenated and compared with fixed sequences to recognise a reschedule made
 * in the appointment window, which then becomes a reschedule transition. All transitions run under
 * one static lock shared by every controller instance.
 */
namespace QuabeLio.Booking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using Tallerel;
    using Tallerel.Interchange;
    using Tallerel.Threading;

    using QuabeLio.Booking.AppointmentStates;
    using QuabeLio.Descriptors;
    using QuabeLio.Localization;
    using QuabeLio.Services;

    using RecurrenceState = QuabeLio.RecurrenceState;

    /// <summary>
    /// Owns the event subscriptions on one appointment and the state that reflects it; consumers
    /// watch AppointmentStateChanged and pass in workflow results through ProcessApplicationResult.
    /// Dispose only flushes and disposes the property pattern matcher; it leaves the appointment
    /// event handlers attached.
    /// </summary>
    internal class AppointmentStateController : IDisposable
    {
        /// <summary>
        /// Static, so the transitions of every controller in the process are serialized against
        /// each other, not only those of one appointment. Monitor locks are reentrant, which lets
        /// Initiate hold this lock while PerformTransition takes it again.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Supplies the appointment, the Office version, the application service, synchronization,
        /// action execution and notification display that the transitions rely on.
        /// </summary>
        private readonly IAppointmentStateContext context;

        /// <summary>
        /// Transitions requested before Initiate, kept in arrival order as expression trees and
        /// compiled only when they are replayed.
        /// </summary>
        private readonly List<Expression<Func<AppointmentState, AppointmentStateTransition>>> unPerformedStateTransitions =
            new List<Expression<Func<AppointmentState, AppointmentStateTransition>>>();

        private readonly OutlookAppointmentItem appointment;

        /// <summary>
        /// Collects changed property names and raises PatternMatched when the collected sequence
        /// equals a known reschedule sequence.
        /// </summary>
        private readonly PropertyChangedPatternMatcher patternRecognizer;

        /// <summary>
        /// Null until Initiate applies the first transition; the handlers that read it directly
        /// check for null first.
        /// </summary>
        private AppointmentState currentState;

        /// <summary>
        /// Set once by Initiate; until then PerformTransition queues transitions instead of
        /// applying them.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Subscribes to every appointment event at once, so events that fire before Initiate still
        /// reach PerformTransition and are queued rather than lost.
        /// </summary>
        public AppointmentStateController(IAppointmentStateContext context)
        {
            this.context = context;
            appointment = context.GetAppointment();
            patternRecognizer = new PropertyChangedPatternMatcher(context.OfficeVersion);

            // These handlers stay attached until IgnoreAppointment removes them.
            appointment.WasSaved += HandleAppointmentSaved;
            appointment.Closed += HandleAppointmentClosed;
            appointment.PropertyChanged += HandlePropertyChanged;
            appointment.AttendeesChanged += HandleAttendeesChanged;
            appointment.RecurrenceChanged += HandleRecurrenceChanged;

            // Reschedules recognised from property sequences arrive through this event rather than
            // from the appointment directly.
            patternRecognizer.PatternMatched += HandlePatternMatched;
        }

        /// <summary>
        /// Raised after each transition that leaves a non-null state; the old state it reports is
        /// null for the first transition.
        /// </summary>
        public event EventHandler<AppointmentStateChangedEventArgs> AppointmentStateChanged;

        public AppointmentState CurrentState
        {
            get
            {
                return currentState;
            }
        }

        /// <summary>
        /// Sets the starting state, replays queued transitions and may synchronize at once.
        /// Example: an event queued a subject change before this call; the initial transition below
        /// sets initialState, and the subject change is then applied to that state.
        /// </summary>
        public void Initiate(AppointmentState initialState)
        {
            lock (syncRoot)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_294, "Initial state: '" + initialState + "' (" + appointment + ")");

                // Must be set before the first PerformTransition; otherwise the initial transition
                // would itself be queued and no state would ever be set.
                initialized = true;
                // The lambda ignores the incoming state; because currentState is still null,
                // UpdateCurrentState skips its transition log and the change event reports a null
                // old state.
                PerformTransition(st => new AppointmentStateTransition { Action = StateTransitionAction.None, NextState = initialState });

                // Checked against the state left after queued transitions were replayed, so a
                // replayed change can decide whether synchronization happens.
                if (ShouldPerformSynchronization())
                {
                    var updatedDescription = SynchronizeMeeting();
                    PerformTransition(state => state.OnSaved(updatedDescription));
                }

                // A disabled state that does not wait for authentication stops all further
                // event-driven transitions for this appointment; a disabled state that needs
                // authentication keeps listening.
                if (initialState.IsDisabled && !initialState.NeedsAuthentication)
                {
                    IgnoreAppointment();
                }
            }
        }

        /// <summary>
        /// Removes each handler the constructor added, including PatternMatched, so property
        /// sequences recorded later no longer lead to transitions.
        /// </summary>
        private void IgnoreAppointment()
        {
            appointment.WasSaved -= HandleAppointmentSaved;
            appointment.Closed -= HandleAppointmentClosed;
            appointment.PropertyChanged -= HandlePropertyChanged;
            appointment.AttendeesChanged -= HandleAttendeesChanged;
            appointment.RecurrenceChanged -= HandleRecurrenceChanged;
            patternRecognizer.PatternMatched -= HandlePatternMatched;
        }

        /// <summary>
        /// True only for a state attached to Tallerel, on an item that is not the master of a
        /// recurring series and that has no unsaved changes.
        /// </summary>
        private bool ShouldPerformSynchronization()
        {
            return CurrentState.AttachedToTallerel && appointment.RecurrenceState != RecurrenceState.ApptMaster && !IsPendingUpdateBeingSentToParticipants();
        }

        /// <summary>
        /// An unsaved item is treated as one whose update is still being sent, so synchronization
        /// waits for the next save event.
        /// </summary>
        private bool IsPendingUpdateBeingSentToParticipants()
        {
            return !appointment.Saved;
        }

        /// <summary>
        /// Applies a finished booking workflow. The attendee list is passed as a function, so the
        /// state reads it only if it needs it. When meeting info comes back, the Exchange resources
        /// on the item are synchronized with it, and a differing period is written to the item
        /// before the reschedule transition, so that transition receives the period the item now
        /// has.
        /// </summary>
        public void ProcessApplicationResult(AppointmentScenarioResult result)
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_295, String.Format("Booking workflow was completed (Status: {0})", result.WasSuccessful ? "Finalized" : "Aborted"));

            PerformTransition((state) => state.OnBookingWorkflowCompleted(result, () => appointment.Attendees));

            if (result.MeetingInfo != null)
            {
                // Resolved from the container on each call rather than held by the controller.
                IExchangeResourceSynchronizer synchronizer = IoC.Resolve<IExchangeResourceSynchronizer>();
                IApplicationService service = context.GetApplicationService();

                synchronizer.SyncAppointmentWithMeetingDescription(appointment, result.MeetingInfo, service.GetExchangeResources(appointment.ItemOwnerAddress));

                // Compares the returned meeting period with the item's current one; equal periods
                // skip both the item update and the reschedule transition.
                if (result.MeetingInfo.MeetingPeriod != appointment.CurrentAppointmentPeriod)
                {
                    UpdateMeetingPeriod(result.MeetingInfo);
                    PerformTransition(state => state.OnRescheduled(appointment.CurrentAppointmentPeriod));
                }
            }
        }

        /// <summary>
        /// Flushes any property names still waiting in the matcher, which can raise a reschedule
        /// transition before this returns, then disposes its debouncer.
        /// </summary>
        public void Dispose()
        {
            patternRecognizer.Dispose();
        }

        /// <summary>
        /// Applies one transition under the shared lock, or queues it before Initiate. When queued
        /// transitions exist, the incoming transition runs first and the queue follows in order;
        /// during Initiate the incoming transition is the initial one, so replayed transitions
        /// apply to the initial state.
        /// </summary>
        private void PerformTransition(Expression<Func<AppointmentState, AppointmentStateTransition>> stateTransition)
        {
            lock (syncRoot)
            {
                if (!initialized)
                {
                    unPerformedStateTransitions.Add(stateTransition);
                    return;
                }

                // This branch applies transitions without the catch below; only the
                // single-transition path turns a throwing transition into a disabled state.
                if (unPerformedStateTransitions.Count > 0)
                {
                    UpdateCurrentState(stateTransition.Compile()(currentState));

                    foreach (var unPerformedTransition in unPerformedStateTransitions)
                    {
                        UpdateCurrentState(unPerformedTransition.Compile()(currentState));
                    }

                    unPerformedStateTransitions.Clear();
                }
                else
                {
                    // Compiling turns the expression tree into a delegate, which is invoked with
                    // the state held at this moment, not the state held when the transition was
                    // requested.
                    var compiledTransition = stateTransition.Compile();

                    // The try also covers UpdateCurrentState, so an exception from the action, the
                    // notification or an AppointmentStateChanged subscriber also ends here and
                    // moves the appointment to a disabled state carrying the localized error
                    // message.
                    try
                    {
                        UpdateCurrentState(compiledTransition(currentState));
                    }
                    catch (Exception exception)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_600, "An error occurred during a state transition:", exception);
                        AppointmentStateTransition errorTransition = new AppointmentStateTransition
                                                                         {
                                                                             Action = StateTransitionAction.None,
                                                                             NextState = new DisabledAppointmentState(Localizer.Localize(Messages.ErrorEncountered))
                                                                         };
                        UpdateCurrentState(errorTransition);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a transition in a fixed order: action, then notification, then state
        /// replacement, then the change event. Subscribers therefore see the new state only after
        /// the action and the notification have run.
        /// </summary>
        private void UpdateCurrentState(AppointmentStateTransition stateTransition)
        {
            // Skipped for the first transition, when no state exists yet.
            if (currentState != null)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_296, "Transition: '" + stateTransition + "' (" + appointment + ")");
            }

            // StateTransitionAction.None means no action is passed to the context.
            if (stateTransition.Action != StateTransitionAction.None)
            {
                context.PerformAction(stateTransition.Action);
            }

            // Null or empty notification text shows nothing.
            if (!String.IsNullOrEmpty(stateTransition.Notification))
            {
                context.DisplayNotification(stateTransition.Notification);
            }

            var oldState = currentState;
            currentState = stateTransition.NextState;

            // A transition whose NextState is null clears the state without raising the change
            // event.
            if (currentState != null)
            {
                if (AppointmentStateChanged != null)
                {
                    AppointmentStateChanged(this, new AppointmentStateChangedEventArgs(oldState, currentState));
                }
            }
        }

        /// <summary>
        /// When recurrence is removed the item is treated as not recurring. Otherwise it
        /// becomes a series, flagged as infinite or as newly created. A recurrence change can also
        /// move the item's period, so the period is compared after the recurrence transition.
        /// </summary>
        private void HandleRecurrenceChanged(object sender, RecurrenceChangeEventArgs e)
        {
            // Built before the transition and captured by the lambda, so a queued transition
            // replays with this event's values. Example: ChangeState Created with no end date
            // gives State ApptMaster, Infinite true and Created true; any other change that is not
            // a deletion gives Created false.
            var recurrenceInfo = new RecurrenceInfo
                                 {
                                     State = RecurrenceState.ApptNotRecurring
                                 };

            if (e.ChangeState != RecurrenceChangeState.Deleted)
            {
                recurrenceInfo = new RecurrenceInfo
                                 {
                                     State = RecurrenceState.ApptMaster,
                                     Infinite = e.RecurrenceHasNoEndDate,
                                     Created = e.ChangeState == RecurrenceChangeState.Created
                                 };
            }

            Log.Info(UncategorizedLogEvents.Uncategorized_297, "Event -> [Recurrence changed]: (" + e.ChangeState + ") (" + appointment + ")");

            PerformTransition(state => state.OnRecurrenceChanged(recurrenceInfo));

            // Captured in a local so that the reschedule transition uses the period read here, not
            // a period read later at replay time.
            var newAppointmentPeriod = appointment.CurrentAppointmentPeriod;

            // Compares against the state produced by the recurrence transition. A reschedule
            // transition follows only when the period actually differs; before Initiate there is
            // no state yet, and the recurrence transition is queued alone.
            if (CurrentState != null && CurrentState.AppointmentPeriod != newAppointmentPeriod)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_298, "Event -> [Rescheduled via recurrence change]: '" + appointment.CurrentAppointmentPeriod.ToTimeString() + "' (" + appointment + ")");

                PerformTransition(state => state.OnRescheduled(newAppointmentPeriod));
            }
        }

        /// <summary>
        /// Every property name goes to the pattern matcher first, so subject and sensitivity
        /// changes also become part of the recorded sequence; any extra name in a burst prevents an
        /// exact reschedule match.
        /// </summary>
        private void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            patternRecognizer.RecordPropertyChanged(e.PropertyName);

            if (e.PropertyName == "Subject")
            {
                // Value captured now, so a queued transition replays the subject the item had at
                // this event rather than a later one.
                var subject = appointment.Subject;
                PerformTransition(state => state.OnSubjectChanged(subject));
            }

            if (e.PropertyName == "Sensitivity")
            {
                // Captured for the same reason as the subject above.
                var sensitivity = appointment.Sensitivity;
                PerformTransition(state => state.OnSensitivityChanged(sensitivity));
            }
        }

        private void HandleAttendeesChanged(object sender, Tallerel.Collections.CollectionChangedEventArgs<ParticipantDescriptor> collectionChangedEventArgs)
        {
            // Resources are fetched for the item owner's address on every attendee change.
            IList<ResourceDescription> exchangeResources = context.GetApplicationService().GetExchangeResources(appointment.ItemOwnerAddress);
            foreach (ParticipantDescriptor attendee in appointment.Attendees)
            {
                // Null addresses become empty strings, and the empty checks below keep an attendee
                // without an SMTP address or distinguished name from matching a resource that also
                // lacks one.
                string attendeeSmtpAddress = attendee.SmtpAddress ?? String.Empty;
                string attendeeDistinguishedName = attendee.ExchangeAddress ?? String.Empty;
                // Flags each attendee as an Exchange resource when either address equals the
                // resource's, ignoring case. Example: an attendee whose SMTP address differs from
                // a resource's email address only in letter case is flagged.
                attendee.IsExchangeResource = exchangeResources.Any(x =>
                                                                     (!String.IsNullOrEmpty(attendeeSmtpAddress) &&
                                                                      attendeeSmtpAddress.Equals(x.ExchangeEmailAddress, StringComparison.OrdinalIgnoreCase)) ||
                                                                     (!String.IsNullOrEmpty(attendeeDistinguishedName) &&
                                                                      attendeeDistinguishedName.Equals(x.ExchangeDistinguishedName, StringComparison.OrdinalIgnoreCase)));
            }

            // Unlike the subject handler, the attendee list is read inside the expression, so a
            // queued transition sees the list as it is at replay time, including the flags set
            // above.
            PerformTransition(state => state.OnParticipantsChanged(appointment.Attendees, context));
        }

        /// <summary>
        /// Only inspector reschedules lead to a transition; a matched calendar pattern is ignored
        /// here.
        /// </summary>
        private void HandlePatternMatched(object sender, PatternMatchedEventArgs e)
        {
            if (e.Matched == PropertyChangedPattern.RescheduledInInspector)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_299, "Event -> [Rescheduled]: '" + appointment.CurrentAppointmentPeriod.ToTimeString() + "' (" + appointment + ")");

                // Read when the match is reported, which can be some time after the property
                // changes that formed the sequence.
                var newAppointmentPeriod = appointment.CurrentAppointmentPeriod;

                PerformTransition(state => state.OnRescheduled(newAppointmentPeriod));
            }
        }

        /// <summary>
        /// Disposing first flushes pending property names, so a reschedule still waiting in the
        /// matcher is applied before the closing transition.
        /// </summary>
        private void HandleAppointmentClosed(object sender, AppointmentItemEventArgs e)
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_300, "Event -> [Closed]: " + appointment);

            Dispose();

            // A cancelled meeting that was sent gets the cancel-and-close transition; every other
            // close passes a snapshot of the item, a lazy attendee getter and a callback that
            // checks resources against a given meeting description.
            if (appointment.MeetingStatus == MeetingStatus.MeetingCanceled && appointment.WasSent)
            {
                PerformTransition(state => state.OnCancelledAndClosed());
            }
            else
            {
                PerformTransition(state => state.OnClosed(
                    AppointmentStateSnapshot.TakeSnapshot(appointment),
                    () => appointment.Attendees,
                    coexistedResourcesDescription => AreCoexistedResourcesInSync(coexistedResourcesDescription)));
            }
        }

        /// <summary>
        /// Saves before Initiate are logged and dropped, not queued, because UpdateAppointmentId
        /// and SynchronizeMeeting read CurrentState directly.
        /// </summary>
        private void HandleAppointmentSaved(object sender, AppointmentItemEventArgs e)
        {
            if (CurrentState == null)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_601, "CurrentState was null in HandleAppointmentSaved");
                return;
            }

            // Saves of cancelled meetings neither update the id nor synchronize.
            if (appointment.MeetingStatus != MeetingStatus.MeetingCanceled)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_301, "Event -> [Saved]:" + appointment);

                // Runs before synchronization so the state already holds the item id when
                // SynchronizeMeeting reads CurrentState.
                UpdateAppointmentId();

                var updatedDescription = SynchronizeMeeting();
                PerformTransition(state => state.OnSaved(updatedDescription));
            }
        }

        /// <summary>
        /// Used by the closed state to test whether the item's Exchange resources still agree with
        /// a meeting description, looking resources up by the item owner's address.
        /// </summary>
        private bool AreCoexistedResourcesInSync(MeetingDescription description)
        {
            IExchangeResourceSynchronizer synchronizer = IoC.Resolve<IExchangeResourceSynchronizer>();
            IApplicationService service = context.GetApplicationService();
            return synchronizer.IsInSyncWithMeetingDescription(appointment, description, service.GetExchangeResources(appointment.ItemOwnerAddress));
        }

        /// <summary>
        /// Fires only while the state lacks an id; once the state reports HasId, later saves skip
        /// this.
        /// </summary>
        private void UpdateAppointmentId()
        {
            if (appointment.HasId && !CurrentState.HasId)
            {
                var appointmentId = appointment.GlobalAppointmentID;
                PerformTransition(state => state.OnIdChanged(appointmentId));
            }
        }

        /// <summary>
        /// Returns the state's current Tallerel meeting unless the state needs synchronization and
        /// the context returns a description; a null result from Synchronize keeps the current
        /// description.
        /// </summary>
        private MeetingDescription SynchronizeMeeting()
        {
            var updatedDescription = CurrentState.TallerelMeeting;

            if (CurrentState.NeedsSynchronization)
            {
                var syncedDescription = context.Synchronize();

                if (syncedDescription != null)
                {
                    updatedDescription = syncedDescription;
                }
            }

            return updatedDescription;
        }

        /// <summary>
        /// Writes the description's period converted to the local time zone, setting Start before
        /// End.
        /// </summary>
        private void UpdateMeetingPeriod(MeetingDescription description)
        {
            DateTimeRangeWithZone localMeetingPeriod = description.MeetingPeriod.ConvertToTimeZone(TimeZoneInfoHelper.Local);

            appointment.Start = localMeetingPeriod.Start;
            appointment.End = localMeetingPeriod.End;
        }

        #region Nested type: PatternMatchedEventArgs

        /// <summary>
        /// Carries the pattern type that matched when a recorded property sequence is recognised.
        /// </summary>
        public class PatternMatchedEventArgs : EventArgs
        {
            public PatternMatchedEventArgs(PropertyChangedPattern pattern)
            {
                Matched = pattern;
            }

            public PropertyChangedPattern Matched { get; private set; }
        }

        #endregion

        #region Nested type: PropertyChangedPattern

        /// <summary>
        /// Result of matching a recorded property sequence; NoMatch is never raised as an event.
        /// </summary>
        public enum PropertyChangedPattern
        {
            NoMatch,
            RescheduledInInspector,
            RescheduledInCalendar
        }

        #endregion

        #region Nested type: PropertyChangedPatternMatcher

        /// <summary>
        /// Accumulates changed property names and matches the whole sequence when the debouncer
        /// runs MatchPattern or when Dispose flushes it.
        /// </summary>
        private class PropertyChangedPatternMatcher : IDisposable
        {
            private readonly OfficeVersion officeVersion;
            private readonly Debouncer _debouncer;

            public PropertyChangedPatternMatcher(OfficeVersion officeVersion)
            {
                this.officeVersion = officeVersion;
                // Each RecordPropertyChanged hands MatchPattern to this debouncer with a 100
                // millisecond window.
                _debouncer = new Debouncer(TimeSpan.FromMilliseconds(100));
            }

            public event EventHandler<PatternMatchedEventArgs> PatternMatched;

            /// <summary>
            /// Names are appended with no separator, so the sequence is compared as one string.
            /// Example: Duration then End gives DurationEnd.
            /// </summary>
            private string recordedPattern = "";

            public void RecordPropertyChanged(string name)
            {
                recordedPattern += name;
                _debouncer.Schedule(MatchPattern);
            }

            /// <summary>
            /// Disposes the debouncer, then matches any names still recorded, synchronously on the
            /// caller's thread.
            /// </summary>
            public void Dispose()
            {
                _debouncer.Dispose();
                MatchPattern();
            }

            private void MatchPattern()
            {
                // Empty means nothing was recorded since the last match, for example when a
                // scheduled run follows a flush by Dispose.
                if (recordedPattern == "")
                {
                    return;
                }

                var matchedPattern = ReschedulingPatternMatcher.GetInstance(officeVersion).Match(recordedPattern);
                // Cleared whether or not a pattern matched, so a burst that did not match does not
                // carry over into the next sequence.
                recordedPattern = "";

                if (matchedPattern != PropertyChangedPattern.NoMatch)
                {
                    if (PatternMatched != null)
                    {
                        PatternMatched(this, new PatternMatchedEventArgs(matchedPattern));
                    }
                }
            }

            #region Nested type: ReschedulingPattern

            /// <summary>
            /// Pairs a sequence with its pattern type; the private constructor means instances come
            /// only from the two factories, each of which fixes the type.
            /// </summary>
            private class ReschedulingPattern
            {
                private ReschedulingPattern(string pattern, PropertyChangedPattern patternType)
                {
                    Pattern = pattern;
                    PatternType = patternType;
                }

                public string Pattern { get; private set; }

                public PropertyChangedPattern PatternType { get; private set; }

                public static ReschedulingPattern InspectorPattern(string pattern)
                {
                    return new ReschedulingPattern(pattern, PropertyChangedPattern.RescheduledInInspector);
                }

                public static ReschedulingPattern CalendarPattern(string pattern)
                {
                    return new ReschedulingPattern(pattern, PropertyChangedPattern.RescheduledInCalendar);
                }
            }

            #endregion

            #region Nested type: ReschedulingPatternMatcher

            private abstract class ReschedulingPatternMatcher
            {
                /// <summary>
                /// One shared matcher per kind, built once and used by every controller.
                /// </summary>
                private static readonly Outlook2003ReschedulingPatternMatcher Outlook2003ReschedulingPatternMatcher = new Outlook2003ReschedulingPatternMatcher();

                private static readonly DefaultReschedulingPatternMatcher DefaultReschedulingPatternMatcher = new DefaultReschedulingPatternMatcher();

                private readonly IList<ReschedulingPattern> patterns;

                protected ReschedulingPatternMatcher(params ReschedulingPattern[] patterns)
                {
                    this.patterns = patterns.ToList();
                }

                /// <summary>
                /// Office 2003 gets its own sequences; every other Office version uses the default
                /// set.
                /// </summary>
                public static ReschedulingPatternMatcher GetInstance(OfficeVersion officeVersion)
                {
                    if (officeVersion == OfficeVersion.Office2003)
                    {
                        return Outlook2003ReschedulingPatternMatcher;
                    }

                    return DefaultReschedulingPatternMatcher;
                }

                /// <summary>
                /// Exact, case-sensitive string equality against each sequence in constructor
                /// order; the first equal sequence decides the type. A recorded sequence with any
                /// extra or missing name yields NoMatch.
                /// </summary>
                public PropertyChangedPattern Match(string recordedPattern)
                {
                    foreach (var pattern in patterns)
                    {
                        if (recordedPattern == pattern.Pattern)
                        {
                            return pattern.PatternType;
                        }
                    }

                    return PropertyChangedPattern.NoMatch;
                }
            }

            #endregion

            #region Nested type: DefaultReschedulingPatternMatcher

            /// <summary>
            /// Sequences for the Office versions that report time-zone and UTC variants of start
            /// and end alongside each time change.
            /// </summary>
            private class DefaultReschedulingPatternMatcher : ReschedulingPatternMatcher
            {
                /// <summary>
                /// The only calendar pattern in this set; it ends with AllDayEvent, and a match on
                /// it is ignored by HandlePatternMatched.
                /// </summary>
                private static readonly ReschedulingPattern CalendarReschedulingPattern =
                    ReschedulingPattern.CalendarPattern(string.Concat(
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Start",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Duration",
                                                                      "End",
                                                                      "Start",
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Duration",
                                                                      "AllDayEvent"));

                private static readonly ReschedulingPattern SchedulingAssistantReschedulingPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Start",
                                                                      "StartInStartTimeZone",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Duration",
                                                                      "End"));

                private static readonly ReschedulingPattern StartTimeChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Start",
                                                                      "StartInStartTimeZone"));

                /// <summary>
                /// Also the prefix of the start-time, start-time-zone, scheduling-assistant and
                /// room-finder sequences, but matching is exact, so only a burst that stops right
                /// after Start matches this one.
                /// </summary>
                private static readonly ReschedulingPattern StartDateChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Start"));

                /// <summary>
                /// Example: recording EndInEndTimeZone, EndUTC, Duration, End and EndInEndTimeZone
                /// gives exactly this string, so MatchPattern raises RescheduledInInspector.
                /// </summary>
                private static readonly ReschedulingPattern EndTimeChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Duration",
                                                                      "End",
                                                                      "EndInEndTimeZone"));

                private static readonly ReschedulingPattern EndDateChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Duration",
                                                                      "End"));

                private static readonly ReschedulingPattern StartTimeZoneChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Start",
                                                                      "StartInStartTimeZone",
                                                                      "EndInEndTimeZone"));

                private static readonly ReschedulingPattern RoomFinderReschedulingPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Start",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Duration",
                                                                      "End"));


                /// <summary>
                /// A single name: a burst that changes only EndInEndTimeZone counts as an inspector
                /// reschedule.
                /// </summary>
                private static readonly ReschedulingPattern EndTimeZoneChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat("EndInEndTimeZone"));

                /// <summary>
                /// Switching the all-day flag in the window is treated as an inspector reschedule,
                /// including the busy status and reminder names that arrive with it.
                /// </summary>
                private static readonly ReschedulingPattern WholeDayEventChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "BusyStatus",
                                                                      "Start",
                                                                      "StartInStartTimeZone",
                                                                      "StartUTC",
                                                                      "End",
                                                                      "EndInEndTimeZone",
                                                                      "EndUTC",
                                                                      "Duration",
                                                                      "AllDayEvent",
                                                                      "ReminderMinutesBeforeStart"));

                /// <summary>
                /// Order decides only between equal sequences; all but the calendar sequence in
                /// this list yield RescheduledInInspector.
                /// </summary>
                public DefaultReschedulingPatternMatcher()
                    : base(
                        CalendarReschedulingPattern,
                        SchedulingAssistantReschedulingPattern,
                        StartTimeChangedInAppointmentWindowPattern,
                        StartDateChangedInAppointmentWindowPattern,
                        EndTimeChangedInAppointmentWindowPattern,
                        EndDateChangedInAppointmentWindowPattern,
                        StartTimeZoneChangedInAppointmentWindowPattern,
                        EndTimeZoneChangedInAppointmentWindowPattern,
                        RoomFinderReschedulingPattern,
                        WholeDayEventChangedInAppointmentWindowPattern)
                {
                }
            }

            #endregion

            #region Nested type: Outlook2003ReschedulingPatternMatcher

            /// <summary>
            /// Shorter sequences that contain only End, Start, Duration and AllDayEvent names, with
            /// no time-zone or UTC variants.
            /// </summary>
            private class Outlook2003ReschedulingPatternMatcher : ReschedulingPatternMatcher
            {
                private static readonly ReschedulingPattern CalendarReschedulingPattern =
                    ReschedulingPattern.CalendarPattern(string.Concat(
                                                                     "End",
                                                                     "Start",
                                                                     "Duration",
                                                                     "End",
                                                                     "Start",
                                                                     "End",
                                                                     "Duration",
                                                                     "AllDayEvent"));

                private static readonly ReschedulingPattern SchedulingAssistantReschedulingPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "End",
                                                                      "Start",
                                                                      "Duration",
                                                                      "End"));

                /// <summary>
                /// Same string as the start-date sequence below; the first listed wins, and both
                /// give RescheduledInInspector, so the result is the same.
                /// </summary>
                private static readonly ReschedulingPattern StartTimeChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "End",
                                                                      "Start"));

                private static readonly ReschedulingPattern StartDateChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "End",
                                                                      "Start"));

                private static readonly ReschedulingPattern EndTimeChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "Duration",
                                                                      "End"));

                private static readonly ReschedulingPattern EndDateChangedInAppointmentWindowPattern =
                    ReschedulingPattern.InspectorPattern(string.Concat(
                                                                      "End",
                                                                      "Duration"));

                /// <summary>
                /// Unlike the default set, no time-zone, room-finder or all-day sequences are
                /// listed, so those bursts yield NoMatch here.
                /// </summary>
                public Outlook2003ReschedulingPatternMatcher()
                    : base(
                        CalendarReschedulingPattern,
                        SchedulingAssistantReschedulingPattern,
                        StartTimeChangedInAppointmentWindowPattern,
                        StartDateChangedInAppointmentWindowPattern,
                        EndTimeChangedInAppointmentWindowPattern,
                        EndDateChangedInAppointmentWindowPattern)
                {
                }
            }

            #endregion
        }

        #endregion
    }
}
