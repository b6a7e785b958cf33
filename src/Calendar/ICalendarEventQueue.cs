/*
 * Contract for handing calendar events to a queue, one at a time.
 */
namespace QuabeLio.Calendar
{
    public interface ICalendarEventQueue
    {
        void Enqueue(CalendarEvent calendarEvent);
    }
}
