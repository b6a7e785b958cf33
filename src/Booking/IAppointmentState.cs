/*
 * Defines the actions a transition can request, and the context that states use to reach the
 * appointment, the server, notifications and the resource list.
 */
using System.Collections.Generic;
using QuabeLio.Descriptors;
using QuabeLio.Services;

namespace QuabeLio.Booking
{
    public enum StateTransitionAction
    {
        None,
        Update,
        Cancel,
        Delete
    }

    public interface IAppointmentStateContext
    {
        OfficeVersion OfficeVersion { get; }

        OutlookAppointmentItem GetAppointment();

        void PerformAction(StateTransitionAction action);

        void DisplayNotification(string notification);

        Tallerel.Interchange.MeetingDescription Synchronize();

        IApplicationService GetApplicationService();

        IList<Tallerel.Interchange.ResourceDescription> GetResources();
    }
}
