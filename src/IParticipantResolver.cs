/*
 * Lists an appointment's participants, with free/busy data included or left out on request.
 */
using System.Collections.Generic;
using QuabeLio.Descriptors;

namespace QuabeLio
{
    public interface IParticipantResolver
    {
        IList<ParticipantDescriptor> GetAppointmentParticipants(OutlookAppointmentItem appointmentItem, bool includeFreeBusy);
    }
}
