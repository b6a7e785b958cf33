/*
 * Checks an appointment against a meeting description and brings it into line with it, given the
 * Exchange resources that coexist with it.
 */
using System.Collections.Generic;
using Tallerel.Interchange;

namespace QuabeLio.Booking
{
    public interface IExchangeResourceSynchronizer
    {
        bool IsInSyncWithMeetingDescription(OutlookAppointmentItem appointmentItem, MeetingDescription description, IList<ResourceDescription> coexistedExchangeResources);

        void SyncAppointmentWithMeetingDescription(OutlookAppointmentItem appointmentItem, MeetingDescription description, IList<ResourceDescription> coexistedExchangeResources);
    }
}
