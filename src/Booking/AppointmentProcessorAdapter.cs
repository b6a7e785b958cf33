/*
 * Tracks whether one appointment item is being synchronised, using a local flag and the calendar
 * event queue. The constructor subscribes to the item's Closed event and to the queue's two
 * sync-request events. The queue handlers change the flag and raise ProcessingStateChanged only
 * for requests that match this item's appointment id. Closing the item detaches all three
 * handlers.
 */
using System;
using QuabeLio.Calendar;
using QuabeLio.Descriptors;
using Tallerel.Processing;

namespace QuabeLio.Booking
{
    public class AppointmentProcessorAdapter : IProcessor
    {
        private readonly OutlookAppointmentItem item;
        private readonly TallerelCalendarEventQueue eventQueue;
        /// <summary>
        /// Set between the matching PerformingSyncRequest and PerformedSyncRequest events, so it
        /// covers the time a sync request for this item is running.
        /// </summary>
        private bool isProcessing;

        public event EventHandler<ProcessesingStateChangedEvent> ProcessingStateChanged;

        public bool IsProcessing
        {
            get
            {
                if (isProcessing)
                    return true;

                // When the flag is not set, the getter falls back to the queue's current
                // appointment and matches it on ApplicationGuid, not appointment id; a null
                // current id means nothing is running, so it returns false.
                AppointmentId processingId = this.eventQueue.CurrentlyProcessing;

                if (processingId == null)
                    return false;

                return processingId.ApplicationGuid == this.item.ApplicationGuid;
            }
        }

        public AppointmentProcessorAdapter(OutlookAppointmentItem item, TallerelCalendarEventQueue eventQueue)
        {
            this.item = item;
            this.item.Closed += this.HandleItemClosed;
            this.eventQueue = eventQueue;
            this.eventQueue.PerformingSyncRequest += this.eventQueue_PerformingSyncRequest;
            this.eventQueue.PerformedSyncRequest += this.eventQueue_PerformedSyncRequest;
        }

        private void eventQueue_PerformingSyncRequest(object sender, SyncRequestEventArgs e)
        {
            // Requests for other appointments are ignored, so one queue can serve many adapters.
            if (e.SyncRequest.Appointment.Id != this.item.GetAppointmentId())
                return;
            this.isProcessing = true;
            if (this.ProcessingStateChanged == null)
                return;
            this.ProcessingStateChanged(this, new ProcessesingStateChangedEvent(true));
        }

        private void eventQueue_PerformedSyncRequest(object sender, SyncRequestEventArgs e)
        {
            if (e.SyncRequest.Appointment.Id != item.GetAppointmentId())
                return;
            
            isProcessing = false;

            if (ProcessingStateChanged == null)
                return;

            ProcessingStateChanged(this, new ProcessesingStateChangedEvent(false));
        }

        private void HandleItemClosed(object sender, AppointmentItemEventArgs e)
        {
            // The queue's delegates reference this adapter, so detaching them lets it go once the
            // item is closed.
            this.item.Closed -= this.HandleItemClosed;
            this.eventQueue.PerformingSyncRequest -= eventQueue_PerformingSyncRequest;
            this.eventQueue.PerformedSyncRequest -= eventQueue_PerformedSyncRequest;
        }
    }
}
