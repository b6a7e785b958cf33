/*
 * Holds one Outlook appointment item as an appointment context, set once in the constructor.
 */
using QuabeLio.Contexts;

namespace QuabeLio
{
    public class AppointmentContext : OutlookContextBase, IAppointmentContext
    {
        public OutlookAppointmentItem Appointment { get; private set; }

        public AppointmentContext(OutlookAppointmentItem appointment)
        {
            Appointment = appointment;
        }
    }
}
