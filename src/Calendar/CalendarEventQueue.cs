/*
 * Runs queued calendar events through the base processing queue, which is given the
 * single-threaded apartment state. Each event is dispatched by its type to one of four abstract
 * handlers that a subclass supplies. Added, changed and removed events pass the appointment, the
 * originator and the current-user flag. Copied events pass the source appointment and the copy,
 * but no flag. An unknown type throws, failures reported to OnProcessingFailure are logged, and
 * the explicit interface method exposes the base Enqueue through ICalendarEventQueue.
 */
using System;
using System.Threading;
using QuabeLio.Descriptors;
using Tallerel;

namespace QuabeLio.Calendar
{                         
    public abstract class CalendarEventQueue : Tallerel.Processing.ProcessingQueue<CalendarEvent>, ICalendarEventQueue
    {
        protected CalendarEventQueue()
            : base(ApartmentState.STA)
        {
        }

        protected override void Process(CalendarEvent task)
        {
            var descr = task.AppointmentDescriptor;
            switch (task.EventType)
            {
                case EventType.ItemChanged:
                    HandleItemChanged(descr, task.Originator, task.GeneratedByCurrentUser);
                    break;

                case EventType.ItemRemoved:
                    HandleItemRemoved(descr, task.Originator, task.GeneratedByCurrentUser);
                    break;

                case EventType.ItemAdded:
                    HandleItemAdded(descr, task.Originator, task.GeneratedByCurrentUser);
                    break;

                case EventType.ItemCopied:
					// The cast throws InvalidCastException if an ItemCopied event is not a
					// CopyCalendarEvent; the CopyCalendarEvent constructor sets this type, so
					// events built through it match.
					HandleItemCopied(((CopyCalendarEvent)task).Original, descr, task.Originator);
					break;

                default:
                throw new NotSupportedException("The event type is unknown or is not supported");
            }
        }

        protected abstract void HandleItemCopied(AppointmentDescriptor originalAppointment, AppointmentDescriptor appointmentCopy, string originator);
        protected abstract void HandleItemAdded(AppointmentDescriptor appointment, string originator, bool wasAddedByCurrentUser);
        protected abstract void HandleItemChanged(AppointmentDescriptor appointment, string originator, bool wasChangedByCurrentUser);
        protected abstract void HandleItemRemoved(AppointmentDescriptor appointment, string originator, bool wasRemovedByCurrentUser);

        protected override void OnProcessingFailure(CalendarEvent task, Exception exception)
        {
            // Only the exception message is written; the event itself and the stack trace are not
            // recorded.
            Log.Error(UncategorizedLogEvents.Uncategorized_578, string.Format("An item event handler (Add, Change or Remove) generated an error: {0}", exception.Message));
        }

        void ICalendarEventQueue.Enqueue(CalendarEvent calendarEvent)
        {
            Enqueue(calendarEvent);
        }
    }
}
