using System;
using System.Collections.Generic;
using System.Net;
using Tallerel.Interchange;
using Tallerel.Net;
using QuabeLio.Descriptors;

namespace QuabeLio.Net
{
    /// <summary>
    /// Cookie-based session with the booking server. Cookies, user id and distinguished name
    /// reflect the last successful call.
    /// </summary>
    public interface ITallerelHttpSession
    {
        /// <summary>
        /// Gets the cookies returnd by server after a successfull login or previous call.
        /// </summary>
        CookieCollection Cookies { get; }

        /// <summary>
        /// Gets the last known server-side distinguished name of the current user.
        /// </summary>
        string DistinguishedName { get; }

        /// <summary>
        /// Gets the last known server-side user id of the current user.
        /// </summary>
        int SessionUserId { get; }

        /// <summary>
        /// Gets a value indicating if the current session is considered logged in.
        /// </summary>
        bool IsLoggedIn { get; }


        NetworkCredential ServerCredential { get; set; }

        /// <summary>
        /// Outcome of the most recent request, until ClearLastResult resets it.
        /// </summary>
        WebRequestResult Result { get; }

        HttpPostData CreateUserPostData(string displayName, string email);

        /// <summary>
        /// Builds the form data that starts a booking workflow for the appointment.
        /// </summary>
        HttpPostData CreateWorkflowPostData(AppointmentDescriptor descriptor, int ownerId, string bookRooms, string locationId);

        HttpPostData CreateResumeWorkflowPostData(AppointmentDescriptor descriptor);

        /// <summary>
        /// Removes the server meeting linked to this appointment id.
        /// </summary>
        void DeleteMeetingWithAppointmentId(AppointmentId outlookAppointmentId);
        /// <summary>
        /// Gets the id of the associated meeting at the server by the supplied appointment id. Retutns 0 if no association was found.
        /// </summary>
        int GetMeetingIdByOutlookAppointmentId(AppointmentId outlookAppointmentId);

        /// <summary>
        /// Gets the suitable resources by the supplied date range and optionally owner id.
        /// </summary>
        IList<ResourceDescription> GetResources(DateTime from, DateTime to, int ownerId);

        /// <summary>
        /// Gets the <see cref="MeetingDescription"/> containing information about the associated meeting at the server.
        /// </summary>
        MeetingDescription GetMeetingInfoByOutlookAppointmentId(AppointmentId outlookAppointmentId);

        /// <summary>
        /// Gets the id of the user with provided distinguished name.
        /// </summary>
        int GetUserIdByDistinguishedName(string distinguishedName);

        /// <summary>
        /// Reports whether the logged-in user acts as secretary for the given user.
        /// </summary>
        bool IsPrincipalSecretaryForUserWithDistinguishedName(string distinguishedName);

        void Synchronize(SyncRequest syncRequest);

        void Synchronize(CalendarSyncRequest calendar);

        /// <summary>
        /// Try and login to the server and returns a value indicating if this succeeded.
        /// </summary>
        bool Login();

        /// <summary>
        /// Try and logout and returns a value indicating if this succeeded.
        /// </summary>
        bool Logout();

        /// <summary>
        /// Returns the address the add-in uses to check for updates.
        /// </summary>
        string GetCheckForUpdatesUrl();


        void ClearLastResult();
    }
}
