/*
 * Server-facing service that adds, on top of synchronization, connection and authentication status
 * and user and secretary lookups by distinguished name. It also gives meeting status and
 * description by appointment id, and resource lists.
 */
using System;
using System.Collections.Generic;
using Tallerel.Interchange;
using QuabeLio.Descriptors;

namespace QuabeLio.Services
{
    public interface IApplicationService : ISynchronizationService
    {
        bool IsConnected { get; }

        bool IsAuthenticated { get; }

        bool Connect();
        int GetUserIdByDistinguishedName(string distinguishedName);

        bool IsPrincipalSecretaryForUserWithDistinguishedName(string distinguishedName);

        TallerelAppointmentStatus GetTallerelAppointmentStatus(AppointmentId appointmentId);
        MeetingDescription GetMeetingDescriptionByAppointmentId(AppointmentId outlookAppointmentId);

        IList<ResourceDescription> GetExchangeResources(string ownerDistinguishedName);
        IList<ResourceDescription> GetResources(DateTime from, DateTime to, string ownerDistinguishedName);
    }
}
