using System;
using System.Collections.Generic;
using System.ComponentModel;
using Tallerel;
using QuabeLio;

// This class recognizes recurrence changes.
// Scenarios:
//      (1) User doesn't commit the recurrence dialog when it's closed, causing properties to change.
//
// Algorithm:
//      When the appointment is an occurrence or exception (we don't care about messing with master appointments),
//      then take a snapshot of the item's recurrence pattern and store it in a static dictionary indexed by it's
//      global appointment id. When/If the item is subsequently opened (which is the case when the appointment instance dialog
//      is closed, (without saving the appointment)), this class gets notified that an appointment instance was opened, and
//      compares the open item against the previous snapshot. If they don't compare then RecurrenceChanged is raised during the item
//      dialog's Opened event.
//      The class also take a snapshot when the pattern was created, or when IsRecurring changes (irrespective of
//      item recurrence state), so that whether an appointment becomes recurring, or non-recurring, or whether and occurrence
//      returns to the master we can report in RecurrenceChanged.

namespace QuabeLio
{
    /// <summary>
    /// Raises RecurrenceChanged when an item's recurrence is created, removed or altered, either on
    /// IsRecurring changes or on reopening after an occurrence was opened.
    /// </summary>
    internal class RecurrencePatternMonitor : DisposableObject
    {
        /// <summary>
        /// Static, so snapshots recorded by one monitor can be compared by the monitor of a later
        /// opened item with the same global ID.
        /// </summary>
        private static readonly Dictionary<string, RecurrencePatternSnapshot> RecurrencePatternSnapshots =
            new Dictionary<string, RecurrencePatternSnapshot>();

        private readonly OutlookAppointmentItem _Item;

        private RecurrencePatternSnapshot currentRecurrencePattern;

        public RecurrencePatternMonitor(OutlookAppointmentItem item)
        {
            _Item = item;
            _Item.Open += _Item_Open;
            _Item.PropertyChanged += _Item_PropertyChanged;

            // Baseline pattern; null when the item is not recurring.
            currentRecurrencePattern = GetRecurrencePatternSnapshot();
        }

        /// <summary>
        /// Raised when a recurrence pattern has changed and the current item has confirmed them.
        /// </summary>
        public event EventHandler<RecurrenceChangeEventArgs> RecurrenceChanged;

        private void _Item_Open(object sender, CancelableAppointmentItemEventArgs e)
        {
            string appointmentIdentifier = _Item.GlobalAppointmentID;

            // If the item is an occurrence, we store a pattern snapshot for the next time it is opened.
            if (_Item.RecurrenceState == RecurrenceState.ApptOccurrence || _Item.RecurrenceState == RecurrenceState.ApptException)
            {
                // Overwrites any earlier snapshot for this ID; the entry is consumed on the next
                // open of a non-occurrence item.
                RecurrencePatternSnapshots[appointmentIdentifier] = currentRecurrencePattern;
                return;
            }

            // Otherwise, if we have a snapshot on file, that was recorded according to the above behavior, so compare it to the current pattern.
            if (!string.IsNullOrEmpty(appointmentIdentifier) && RecurrencePatternSnapshots.ContainsKey(appointmentIdentifier))
            {
                RecurrencePatternSnapshot snapshotRecurrencePattern = RecurrencePatternSnapshots[appointmentIdentifier];

                TestForRecurrencePatternChanges(snapshotRecurrencePattern, currentRecurrencePattern);
            }

            // Every non-occurrence open empties the whole table, not just this ID, so a snapshot
            // survives only until the next such open.
            RecurrencePatternSnapshots.Clear();
        }

        private void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRecurring")
            {
                RecurrencePatternSnapshot newRecurrencePattern = GetRecurrencePatternSnapshot();

                // compare the new pattern against the current pattern, and signal if necessary
                bool patternsDiffer = newRecurrencePattern == null && currentRecurrencePattern != null || // Removed
                                      newRecurrencePattern != null && !newRecurrencePattern.Equals(currentRecurrencePattern); // Created or updated

                // if they differ, signal about the change
                if (patternsDiffer)
                {
                    TestForRecurrencePatternChanges(currentRecurrencePattern, newRecurrencePattern);
                }

                // Updated after signalling so a later IsRecurring change compares against the
                // latest pattern.
                currentRecurrencePattern = newRecurrencePattern;
            }
        }

        /// <summary>
        /// Returns null for non-recurring items; the native pattern is disposed once its values are
        /// copied.
        /// </summary>
        private RecurrencePatternSnapshot GetRecurrencePatternSnapshot()
        {
            if (!_Item.IsRecurring)
                return null;

            using (var pattern = _Item.GetRecurrencePattern())
            {
                return pattern.TakeSnapshot();
            }
        }

        private void TestForRecurrencePatternChanges(RecurrencePatternSnapshot oldRecurrencePattern,
            RecurrencePatternSnapshot newRecurrencePattern)
        {
            // Null to non-null is creation, non-null to null is deletion; two nulls raise nothing.
            if (oldRecurrencePattern == null && newRecurrencePattern != null)
            {
                SignalRecurrencePatternCreated(newRecurrencePattern);
            }
            else if (oldRecurrencePattern != null && newRecurrencePattern == null)
            {
                SignalRecurrencePatternDeleted();
            }
            else if (oldRecurrencePattern != null && !oldRecurrencePattern.Equals(newRecurrencePattern))
            {
                SignalRecurrencePatternAltered(newRecurrencePattern);
            }
        }

        private void SignalRecurrencePatternAltered(RecurrencePatternSnapshot newRecurrencePattern)
        {
            OnRecurrenceChanged(
                new RecurrenceChangeEventArgs(RecurrenceChangeState.Altered, newRecurrencePattern.IsInfiniteRecurrence));
        }

        private void SignalRecurrencePatternCreated(RecurrencePatternSnapshot newRecurrencePattern)
        {
            OnRecurrenceChanged(
                new RecurrenceChangeEventArgs(RecurrenceChangeState.Created, newRecurrencePattern.IsInfiniteRecurrence));
        }

        private void SignalRecurrencePatternDeleted()
        {
            OnRecurrenceChanged(new RecurrenceChangeEventArgs(RecurrenceChangeState.Deleted, false));
        }

        protected virtual void OnRecurrenceChanged(RecurrenceChangeEventArgs e)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave a
            // null handler.
            EventHandler<RecurrenceChangeEventArgs> handler = RecurrenceChanged;
            if (handler != null) handler(this, e);
        }
    }
}
