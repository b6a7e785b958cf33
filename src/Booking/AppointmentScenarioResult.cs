/*
 * Outcome of a browser scenario, set once through the constructor: whether it succeeded, the
 * meeting description it produced or that was fetched, and the message it left.
 */
using Tallerel.Interchange;

namespace QuabeLio.Booking
{
    public class AppointmentScenarioResult
    {
        public AppointmentScenarioResult(bool success, MeetingDescription description, string message)
        {
            WasSuccessful = success;
            MeetingInfo = description;
            Message = message;
        }

        public bool WasSuccessful { get; private set; }
        public MeetingDescription MeetingInfo { get; private set; }
        public string Message { get; private set; }
    }
}
