/*
 * Turns calendar events from the base CalendarEventQueue into SyncRequest objects and hands them
 * directly to ISynchronizationService. Except for changes to open appointments, each handler first
 * updates the AppointmentDescriptorCache; change handling reads the cached descriptor before
 * overwriting it so the old and new versions can be compared. Additions are only cached, and
 * copies and removals always produce a request. Changes produce a request only when the current
 * user made them and a compared field differs. PerformSyncRequest gates each request on server
 * configuration and Exchange connectivity, then raises PerformingSyncRequest and
 * PerformedSyncRequest around the call while CurrentlyProcessing names the appointment.
 */
namespace QuabeLio.Calendar
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using QuabeLio.Booking;
    using QuabeLio.Descriptors;
    using QuabeLio.Services;
    using Tallerel;

    /// <summary>
    /// Separates <see cref="CalendarEventQueue">calendar events</see> to synchronization
    /// requests (<see cref="Descriptors.SyncRequest"/>) that are later consumed by
    /// <see cref="ISynchronizationService"/>.
    /// </summary>
    public class TallerelCalendarEventQueue : CalendarEventQueue
    {
        /// <summary>
        /// Occurs when a sync request is about to be performed.
        /// </summary>
        public event EventHandler<SyncRequestEventArgs> PerformingSyncRequest;

        /// <summary>
        /// Occurs when sync request is done and sent to the synchronization service.
        /// </summary>
        public event EventHandler<SyncRequestEventArgs> PerformedSyncRequest;

        /// <summary>
        /// Id of the appointment whose sync request is currently being processed,
        /// or null when none is.
        /// </summary>
        public AppointmentId CurrentlyProcessing { get; private set; }

        /// <summary>
        /// Cache supplied by the caller; this queue adds or overwrites entries on add, change and
        /// copy, and removes them on delete.
        /// </summary>
        private readonly AppointmentDescriptorCache _descriptors;
        private readonly ISynchronizationService _synchronizationService;
        /// <summary>
        /// Supplies the open-appointment check, the server configuration and the Exchange
        /// connection mode.
        /// </summary>
        private readonly IOutlookContext _context;

        public TallerelCalendarEventQueue(AppointmentDescriptorCache descriptorCache, ISynchronizationService synchronizationService, IOutlookContext context)
        {
            _descriptors = descriptorCache;
            _synchronizationService = synchronizationService;
            _context = context;
        }

        /// <summary>
        /// New items are cached so that a later change can be compared against them; an add raises
        /// no sync request.
        /// </summary>
        protected override void HandleItemAdded(AppointmentDescriptor appointment, string originator, bool wadAddedByCurrentUser)
        {
            UpdateCachedDescriptor(appointment);
        }

        protected override void HandleItemChanged(AppointmentDescriptor updatedDescriptor, string originator, bool wasChangedByCurrentUser)
        {
            // ignoring changes to appointments that are currently open.
            if (_context.IsAppointmentOpen(updatedDescriptor.Id.ApplicationGuid))
            {
                return;
            }

            // The old descriptor must be read before the cache is overwritten; otherwise the
            // comparison would compare the new descriptor with itself.
            var oldDescriptor = FindCachedDescriptor(updatedDescriptor.Id);
            UpdateCachedDescriptor(updatedDescriptor);

            // Changes by other users still update the cache, but they are only logged.
            if (wasChangedByCurrentUser)
            {
                if (HasDescriptorChanged(oldDescriptor, updatedDescriptor))
                {
                    OnItemChanged(updatedDescriptor, originator);
                }
            }
            else
            {
                Log.Info(
                    UncategorizedLogEvents.Uncategorized_288,
                    string.Format("Ignoring event caused by other user on: {0}", updatedDescriptor));
            }
        }

        protected override void HandleItemCopied(AppointmentDescriptor originalAppointment, AppointmentDescriptor appointmentCopy, string originator)
        {
            // cache new data
            UpdateCachedDescriptor(originalAppointment);
            UpdateCachedDescriptor(appointmentCopy);

            // A copy always yields a request, with no change comparison.
            AddCopyRequestSync(originalAppointment, appointmentCopy, originator);
        }

        protected override void HandleItemRemoved(AppointmentDescriptor appointment, string originator, bool wasRemovedByCurrentUser)
        {
            // remove outdated data
            RemoveCachedDescriptor(appointment.Id);

            // Deletes are forwarded whoever made them; wasRemovedByCurrentUser is not consulted.
            AddDeleteRequestSync(appointment, originator);
        }

        #region Cache management
        private void UpdateCachedDescriptor(AppointmentDescriptor descriptor)
        {
            _descriptors.UpdateDescriptor(descriptor);
        }

        private AppointmentDescriptor FindCachedDescriptor(AppointmentId id)
        {
            return _descriptors.FindDescriptor(id);
        }

        private void RemoveCachedDescriptor(AppointmentId id)
        {
            _descriptors.RemoveDescriptor(id);
        }
        #endregion Cache management

        #region Descriptors comparer
        /// <summary>
        /// For an appointment not yet in the cache, any change counts and is synced.
        /// </summary>
        private bool HasDescriptorChanged(AppointmentDescriptor oldDescriptor, AppointmentDescriptor newDescriptor)
        {
            if (oldDescriptor == null)
            {
                return true;
            }

            if (newDescriptor.IsRecurring)
            {
                // for recurrence appointment, we only look for recurrence and definition changes.
                return HasRecurrenceChanged(oldDescriptor.Recurrence, newDescriptor.Recurrence) ||  HasDefinitionChanged(oldDescriptor.Definition, newDescriptor.Definition);
            }
            else
            {
                // Non-recurring items compare period, subject, public flag and participants, and
                // the first difference returns true.
                if (HasPeriodChanged(oldDescriptor, newDescriptor))
                { 
                    return true;
                }

                if (HasSubjectChanged(oldDescriptor, newDescriptor))
                {
                    return true;
                }

                if (HasSensitivityChanged(oldDescriptor, newDescriptor))
                {
                    return true;
                }

                if (HasParticipantsChanged(oldDescriptor.Participants, newDescriptor.Participants))
                {
                    return true;
                }                
            }            

            return false;
        }

        /// <summary>
        /// Compares the series definition's public flag, period, subject and participants.
        /// </summary>
        private bool HasDefinitionChanged(AppointmentDefinition oldDefinition, AppointmentDefinition newDefinition)
        {
            if (oldDefinition.IsPublic != newDefinition.IsPublic)
            {
                return true;
            }

            if (oldDefinition.Period != newDefinition.Period)
            {
                return true;
            }

            if (oldDefinition.Subject != newDefinition.Subject)
            {
                return true;
            }

            if (HasParticipantsChanged(oldDefinition.Participants, newDefinition.Participants))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The pattern comparer runs first. Exceptions are then compared by count and pairwise by
        /// index, so the same exceptions in a different order count as a change: old [e1, e2]
        /// against new [e2, e1] compares e1 with e2 first.
        /// </summary>
        private bool HasRecurrenceChanged(RecurrenceDescriptor oldRecurrence, RecurrenceDescriptor updatedRecurrence)
        {
            if (!new RecurrencePatternEqualityComparer().Equals(oldRecurrence, updatedRecurrence))
            {
                return true;
            }

            var oldExceptionsLength = oldRecurrence.Exceptions.Length;
            var newExceptionsLength = updatedRecurrence.Exceptions.Length;

            if (oldExceptionsLength != newExceptionsLength)
            {
                return true;
            }

            for (int i = 0; i < oldExceptionsLength; i++)
            {
                var oldOccurrence = oldRecurrence.Exceptions[i];
                var updatedOccurrence = updatedRecurrence.Exceptions[i];

                if (HasOccurenceChanged(oldOccurrence, updatedOccurrence))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Participants are compared only when the updated occurrence is not deleted, so attendee
        /// differences on a deleted occurrence are ignored.
        /// </summary>
        private bool HasOccurenceChanged(AppointmentOccurrenceDescriptor oldOccurrence, AppointmentOccurrenceDescriptor updatedOccurrence)
        {
            if (!oldOccurrence.Period.Equals(updatedOccurrence.Period))
            {
                return true;
            }

            if (oldOccurrence.Subject != updatedOccurrence.Subject)
            {
                return true;
            }

            if (oldOccurrence.IsDeleted != updatedOccurrence.IsDeleted)
            {
                return true;
            }

            if (oldOccurrence.IsException != updatedOccurrence.IsException)
            {
                return true;
            }

            if (!updatedOccurrence.IsDeleted && HasParticipantsChanged(oldOccurrence.Participants, updatedOccurrence.Participants))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each of these helpers returns true when there is no old descriptor.
        /// </summary>
        private bool HasPeriodChanged(AppointmentDescriptor old, AppointmentDescriptor updated)
        {
            if (old == null)
            {
                return true;
            }

            return !old.Period.Equals(updated.Period);
        }

        private bool HasSubjectChanged(AppointmentDescriptor old, AppointmentDescriptor updated)
        {
            if (old == null)
            {
                return true;
            }

            return old.Subject != updated.Subject;
        }

        private bool HasSensitivityChanged(AppointmentDescriptor old, AppointmentDescriptor updated)
        {
            if (old == null)
            {
                return true;
            }

            // Sensitivity is judged only by the IsPublic flag.
            return old.IsPublic != updated.IsPublic;
        }

        /// <summary>
        /// Order-insensitive check that uses ParticipantDescriptor's default equality rather than
        /// an email comparer. [a, b] against [b, a] counts as unchanged, while a different length
        /// is always a change.
        /// </summary>
        private bool HasParticipantsChanged(ParticipantDescriptor[] old, ParticipantDescriptor[] updated)
        {
            if (old.Length != updated.Length)
            {
                return true;
            }

            foreach (var participant in updated)
            {
                if (!old.Contains(participant))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        private void OnItemChanged(AppointmentDescriptor appointment, string originator)
        {
            AddUpdateRequestSync(appointment, originator);
        }

        #region Sync request queueing
        /// <summary>
        /// Each Add*RequestSync builds a SyncRequest through its factory and performs it at once;
        /// nothing is held for later.
        /// </summary>
        private void AddUpdateRequestSync(AppointmentDescriptor appointment, string originator)
        {
            var syncRequest = SyncRequest.CreateUpdateRequest(appointment, originator);
            PerformSyncRequest(syncRequest);
        }

        private void AddCopyRequestSync(AppointmentDescriptor original, AppointmentDescriptor copy, string originator)
        {
            var syncRequest = SyncRequest.CreateCopyRequest(original, copy, originator);
            PerformSyncRequest(syncRequest);
        }

        private void AddDeleteRequestSync(AppointmentDescriptor appointment, string originator)
        {
            var syncRequest = SyncRequest.CreateDeleteRequest(appointment, originator);
            PerformSyncRequest(syncRequest);
        }
        #endregion

        private void PerformSyncRequest(SyncRequest syncRequest)
        {
            // Requests that are not allowed are dropped silently: no events are raised and nothing
            // is logged.
            if (IsSyncActionAllowed(syncRequest.Action))
            {
                // The timing covers both event handlers as well as the synchronization call.
                var stopwatch = Stopwatch.StartNew();
                var eventArgs = new SyncRequestEventArgs(syncRequest);
                // For a copy, the id of the new copy is reported; otherwise the id of the affected
                // appointment is used.
                CurrentlyProcessing = (syncRequest.Action == SyncAction.Copy) ? syncRequest.AppointmentCopy.Id : syncRequest.Appointment.Id;

                SafeInvokeEventHandler(PerformingSyncRequest, eventArgs);
                try
                {
                    _synchronizationService.SynchronizeWith(syncRequest);
                }
                finally
                {
                    // Also when SynchronizeWith throws, the id is cleared and PerformedSyncRequest
                    // raised.
                    CurrentlyProcessing = null;
                    SafeInvokeEventHandler(PerformedSyncRequest, eventArgs);
                }

                // Reached only when SynchronizeWith returns normally; an exception skips the
                // timing log and propagates to the caller.
                stopwatch.Stop();
                Log.Info(OutlookServiceLogEvents.CalendarSync, "Performed Sync Request", new { stopwatch.ElapsedMilliseconds, syncRequest = syncRequest.ToString() });
            }
        }

        private bool IsSyncActionAllowed(SyncAction action)
        {
            // The configuration is read again on every request.
            var settings = _context.GetServerDefinedConfiguration();

            // An offline Exchange connection blocks all actions unless offline mode is allowed;
            // otherwise the action must appear in AllowedCalendarSyncActions.
            if (!settings.AllowExchangeOfflineMode && !_context.ExchangeConnectionMode.IsExchangeServerOnline()) 
            {
                return false;
            }
            
            return settings.AllowedCalendarSyncActions.Contains(action);
        }

        /// <summary>
        /// Subscriber exceptions are swallowed so they cannot stop the sync. As with any multicast
        /// delegate, though, a throwing subscriber keeps later subscribers in the list from
        /// running.
        /// </summary>
        private void SafeInvokeEventHandler(EventHandler<SyncRequestEventArgs> eventHandler, SyncRequestEventArgs eventArgs)
        {
            if (eventHandler != null)
            {
                try
                {
                    eventHandler(this, eventArgs);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
