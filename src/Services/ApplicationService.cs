using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel.Interchange;
using QuabeLio.Descriptors;
using QuabeLio.Net;

namespace QuabeLio.Services
{
    /// <summary>
    /// The add-in's server operations: connection state from ServiceConnectivity, everything
    /// else through the booking server session.
    /// </summary>
    public class ApplicationService : IApplicationService
    {
        private readonly ITallerelHttpSession _session;

        public ApplicationService(ITallerelHttpSession session)
        {
            _session = session;
        }

        public bool IsConnected
        {
            get { return ServiceConnectivity.Instance.IsConnected; }
        }

        public bool IsAuthenticated
        {
            get { return ServiceConnectivity.Instance.IsAuthenticated; }
        }

        public bool Connect()
        {
            return ServiceConnectivity.Instance.Connect();
        }

        public int GetUserIdByDistinguishedName(string distinguishedName)
        {
            return _session.GetUserIdByDistinguishedName(distinguishedName);
        }

        public bool IsPrincipalSecretaryForUserWithDistinguishedName(string distinguishedName)
        {
            return _session.IsPrincipalSecretaryForUserWithDistinguishedName(distinguishedName);
        }

        /// <summary>
        /// The server answers a meeting id, or a negative response code when there is none.
        /// </summary>
        public TallerelAppointmentStatus GetTallerelAppointmentStatus(AppointmentId appointmentId)
        {
            return new TallerelAppointmentStatus(_session.GetMeetingIdByOutlookAppointmentId(appointmentId));
        }

        public MeetingDescription GetMeetingDescriptionByAppointmentId(AppointmentId outlookAppointmentId)
        {
            return _session.GetMeetingInfoByOutlookAppointmentId(outlookAppointmentId);
        }

        /// <summary>
        /// The owner's resources that have an Exchange mailbox; availability plays no part here.
        /// </summary>
        public IList<ResourceDescription> GetExchangeResources(string ownerDistinguishedName)
        {
            return GetResources(DateTime.Today, DateTime.Today, ownerDistinguishedName).Where(x => x.IsExchangeResource).ToList();
        }

        public IList<ResourceDescription> GetResources(DateTime from, DateTime to, string ownerDistinguishedName)
        {
            return _session.GetResources(from, to, GetUserIdByDistinguishedName(ownerDistinguishedName));
        }

        public void SynchronizeWith(SyncRequest syncRequest)
        {
            _session.Synchronize(syncRequest);
        }
    }
}
