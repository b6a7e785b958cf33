/*
 * Outlook context that carries one appointment item.
 */
using QuabeLio.Contexts;

namespace QuabeLio
{
    public interface IAppointmentContext : IOutlookContextBase
    {
        OutlookAppointmentItem Appointment { get; }
    }
}
