/*
 * Holds one calendar change for the event queue: the appointment, the kind of change, who it came
 * from, and whether the current user made it.
 */
using QuabeLio.Descriptors;
using Tallerel;

namespace QuabeLio.Calendar
{
	public class CalendarEvent
	{
		public AppointmentDescriptor AppointmentDescriptor { get; set; }

		public EventType EventType { get; set; }

		public string Originator { get; set; }

		public bool GeneratedByCurrentUser { get; set; }
	}

    public class CopyCalendarEvent : CalendarEvent
    {
        public CopyCalendarEvent()
        {
            // The queue casts ItemCopied events to this type so it can read Original.
            EventType = EventType.ItemCopied;
            GeneratedByCurrentUser = true;
        }

        public AppointmentDescriptor Original { get; set; }
    }
}
