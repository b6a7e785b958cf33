/*
 * Wraps the HTTP session to the booking site. It logs in by posting the stored password, then
 * issues authenticated POST requests that look up user and meeting ids, check secretary rights,
 * fetch resources and send appointment synchronizations. Failed queries come back as fallback
 * values instead of exceptions: an UnknownError code, null, false or an empty list. The
 * distinguished name and the password come from the injected credentials, while the server
 * credential is set from outside through ServerCredential.
 */
namespace QuabeLio.Net
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using Tallerel;
    using Tallerel.Interchange;
    using Tallerel.Net;

    using QuabeLio.Descriptors;
    using QuabeLio.Security;
    using QuabeLio.Web;

    public class TallerelHttpSession : HttpSession, ITallerelHttpSession
    {
        private readonly IQuabeLioCredentials _credentials;

        /// <summary>
        /// Caches the user id once the server has returned a positive one.
        /// </summary>
        private int? sessionUserId;

        public TallerelHttpSession(IQuabeLioCredentials credentials, string userAgent)
        {
            if (credentials == null) throw new ArgumentNullException("credentials");

            _credentials = credentials;

            UserAgent = userAgent;

            MaxNumberOfRetries = Constants.MaxNumberOfHttpRequestRetries;
        }

        /// <summary>
        /// Taken from the injected credentials; it is also sent when user post data is created.
        /// </summary>
        public string DistinguishedName
        {
            get
            {
                return _credentials.DistinguishedName;
            }
        }

        public CookieCollection Cookies
        {
            get
            {
                // Only the cookies the session holds for the base URL are returned.
                return SessionCookies.GetCookies(new Uri(Urls.BaseUrl));
            }
        }

        public int SessionUserId
        {
            get
            {
                // A result of zero or less is returned but not cached, so the next read queries
                // the server again.
                if (sessionUserId.HasValue) return sessionUserId.Value;

                var userId = GetUserIdByDistinguishedName(_credentials.DistinguishedName);
                if (userId > 0)
                {
                    sessionUserId = userId;
                }

                return userId;
            }
        }

        #region ITallerelHttpSession

        /// <summary>
        /// These explicit implementations forward the interface members to the base session's own
        /// IsLoggedIn, Result, Login and Logout.
        /// </summary>
        bool ITallerelHttpSession.IsLoggedIn
        {
            get
            {
                return IsLoggedIn;
            }
        }

        WebRequestResult ITallerelHttpSession.Result
        {
            get
            {
                return Result;
            }
        }

        bool ITallerelHttpSession.Login()
        {
            return Login();
        }

        bool ITallerelHttpSession.Logout()
        {
            return Logout();
        }

        #endregion

        /// <summary>
        /// Reads back null whenever the base Credentials hold something other than a
        /// NetworkCredential.
        /// </summary>
        public NetworkCredential ServerCredential
        {
            get
            {
                return Credentials as NetworkCredential;
            }
            set
            {
                Credentials = value;
            }
        }

        /// <summary>
        /// Login is a single authenticated POST of the stored password to the authenticate URL.
        /// </summary>
        protected override bool DoLogin()
        {
            return TryPerformAuthenticatedRequest(CreateAuthenticateRequest());
        }

        /// <summary>
        /// Clears the stored credentials and then tries to log in again; the logout counts as
        /// successful when that login fails.
        /// </summary>
        protected override bool DoLogout()
        {
            _credentials.ClearCredentials();

            return !DoLogin();
        }

        public void ClearLastResult()
        {
            Result = null;
        }

        /// <summary>
        /// Posts the distinguished name and returns the id the server maps it to.
        /// </summary>
        public int GetUserIdByDistinguishedName(string distinguishedName)
        {
            QueryRequest<int> request = CreatePostRequest<int>(Urls.GetUserIdByDistinguishedNameUrl, CreateDistinguishedNamePostData(distinguishedName));

            int userId;
            // On failure the UnknownError code is returned in place of an id, so callers have to
            // tell it apart from real ids.
            return TryPerformAuthenticatedRequest(request, out userId)
                       ? userId
                       : OutlookResponseCode.UnknownError.IntValue();
        }

        public MeetingDescription GetMeetingInfoByOutlookAppointmentId(AppointmentId outlookAppointmentId)
        {
            var postData = new FormHttpPostData();
            // The appointment id is sent as the form fields built by FormDataFor.
            postData.Add(FormDataFor(outlookAppointmentId));

            var request = CreatePostRequest<MeetingDescription>(Urls.GetMeetingInfoFromAppointmentIdUrl, postData);

            MeetingDescription meeting;
            return TryPerformAuthenticatedRequest(request, out meeting)
                       ? meeting
                       : null;
        }

        public int GetMeetingIdByOutlookAppointmentId(AppointmentId outlookAppointmentId)
        {
            Log.Info(OutlookServiceLogEvents.StartAppointmentController, "Get meeting id by outlook appointmentId");

            // The elapsed time is logged for both the success and the error outcome.
            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            var postData = new FormHttpPostData();
            postData.Add(FormDataFor(outlookAppointmentId));

            var request = CreatePostRequest<int>(Urls.GetMeetingIdFromAppointmentIdUrl,  postData);

            int meetingId;
            if (TryPerformAuthenticatedRequest(request, out meetingId))
            {
                stopWatch.Stop();
                Log.Info(OutlookServiceLogEvents.StartAppointmentController, "Get meeting id by outlook appointmentId success", new { ResponseTime = stopWatch.ElapsedMilliseconds});
                return meetingId;
            }

            stopWatch.Stop();
            Log.Info(OutlookServiceLogEvents.StartAppointmentController, "Get meeting id by outlook appointmentId error", new { ResponseTime = stopWatch.ElapsedMilliseconds});
            return OutlookResponseCode.UnknownError.IntValue();
        }

        public void DeleteMeetingWithAppointmentId(AppointmentId outlookAppointmentId)
        {
            var request = CreatePostRequest(Urls.DeleteMeetingWithAppointmentIdUrl, CreateDeleteMeetingWithAppointmentIdPostData(outlookAppointmentId));
            TryPerformAuthenticatedRequest(request);
        }

        public void Synchronize(SyncRequest syncRequest)
        {
            // Wraps the single request in a one-element array and posts it through the batch
            // overload.
            Synchronize(new[] { syncRequest });
        }

        public bool IsPrincipalSecretaryForUserWithDistinguishedName(string distinguishedName)
        {
            // A user counts as their own secretary, so their own name returns true without a
            // request.
            if (distinguishedName == _credentials.DistinguishedName)
                return true;

            QueryRequest<bool> request = CreatePostRequest<bool>(Urls.IsSecretaryForUserWithDistinguishedNameUrl, CreateDistinguishedNamePostData(distinguishedName));

            bool isPrincipalSecretary;
            // A failed request counts as not being a secretary.
            return TryPerformAuthenticatedRequest(request, out isPrincipalSecretary) && isPrincipalSecretary;
        }

        public void Synchronize(CalendarSyncRequest calendar)
        {
            // The whole calendar object is serialized into the post body.
            HttpPostData postData = new SerializationHttpPostData(calendar);
            CommandRequest request = CreatePostRequest(Urls.SynchronizeWithCalendarUrl, postData);

            TryPerformAuthenticatedRequest(request);
        }

        public void Synchronize(SyncRequest[] syncRequests)
        {
            // Each request is logged with its action and formatted appointment, and then the whole
            // array is posted at once.
            foreach (SyncRequest syncRequest in syncRequests)
            {
                var logBuilder = new System.Text.StringBuilder();
                logBuilder.AppendLine("Sending synchronization request:");
                logBuilder.AppendLine("----------------------------------");
                logBuilder.AppendLine("Action:       " + syncRequest.Action);
                var logFormatter = new AppointmentLogFormatter(syncRequest.Appointment);
                logBuilder.AppendLine(logFormatter.ToString(true));
                Log.Info(UncategorizedLogEvents.Uncategorized_303, logBuilder.ToString());
            }

            HttpPostData postData = new SerializationHttpPostData(syncRequests);
            CommandRequest request = CreatePostRequest(Urls.SynchronizeUrl, postData);

            if (!TryPerformAuthenticatedRequest(request))
            {
                // A failure is logged with the exception held in Result and is not rethrown.
                Log.Error(UncategorizedLogEvents.Uncategorized_604, "Synchronization failed: ", Result.Exception);
            }
        }

        /// <summary>
        /// Posts the time window and the owner id, and returns the resources the server lists; a
        /// failed request yields a new empty list.
        /// </summary>
        public IList<ResourceDescription> GetResources(DateTime from, DateTime to, int ownerId)
        {
            GetResourceListPostData postData = new GetResourceListPostData(from, to, ownerId);
            QueryRequest<IList<ResourceDescription>> request = CreatePostRequest<IList<ResourceDescription>>(Urls.ResourceListUrl,  postData);

            IList<ResourceDescription> list;
            return TryPerformAuthenticatedRequest(request, out list)
                       ? list
                       : new List<ResourceDescription>();
        }

        public string GetCheckForUpdatesUrl()
        {
            return Urls.CheckForNewVersionUrl;
        }

        public HttpPostData CreateUserPostData(string displayName, string email)
        {
            return new CreateUserPostData(displayName, email, DistinguishedName);
        }

        public HttpPostData CreateWorkflowPostData(AppointmentDescriptor descriptor, int ownerId, string bookRooms, string locationId)
        {
            // ContactId reads SessionUserId, which may call the server the first time; the time
            // zone is the local zone's id.
            return new SerializationHttpPostData(new CreateNewOutlookWorkflowModel
            {
                Appointment = descriptor,
                OwnerId = ownerId,
                ContactId = SessionUserId,
                LocationId = locationId,
                BookedRooms = bookRooms,
                TimeZoneId = TimeZoneInfoHelper.Local.Id
            });
        }

        /// <summary>
        /// Only the descriptor itself is serialized for resuming a workflow.
        /// </summary>
        public HttpPostData CreateResumeWorkflowPostData(AppointmentDescriptor descriptor)
        {
            return new SerializationHttpPostData<AppointmentDescriptor>(descriptor);
        }

        private CommandRequest CreateAuthenticateRequest()
        {
            var postData = new FormHttpPostData();
            // Only the stored password is sent as a form field.
            postData.Add("password", _credentials.Password);

            return CreatePostRequest(Urls.AuthenticateUrl, postData);
        }

        private HttpPostData CreateDeleteMeetingWithAppointmentIdPostData(AppointmentId outlookAppointmentId)
        {
            var postData = new FormHttpPostData();
            postData.Add(FormDataFor(outlookAppointmentId));
            return postData;
        }

        private HttpPostData CreateDistinguishedNamePostData(string distinguishedName)
        {
            return new DistinguishedNamePostData(distinguishedName);
        }

        /// <summary>
        /// Flattens an appointment id into dotted form keys; for example, an id without
        /// OriginalOccurrenceStartTime sends an empty LocalTime value, while TimeZoneId is always
        /// the local zone's id.
        /// </summary>
        private List<KeyValuePair<string, string>> FormDataFor(AppointmentId outlookAppointmentId)
        {
            return new List<KeyValuePair<string, string>>
                       {
                           new KeyValuePair<string, string>("AppointmentId.ApplicationGuid", outlookAppointmentId.ApplicationGuid.ToString()),
                           new KeyValuePair<string, string>("AppointmentId.EntryId", outlookAppointmentId.EntryId),
                           new KeyValuePair<string, string>("AppointmentId.GlobalAppointmentId", outlookAppointmentId.GlobalAppointmentId),

                           new KeyValuePair<string, string>("AppointmentId.OriginalOccurrenceStartTime.LocalTime",
                                  outlookAppointmentId.OriginalOccurrenceStartTime.HasValue
                                  ? outlookAppointmentId.OriginalOccurrenceStartTime.Value.LocalTime.ToString(Constants.XmlSerializebleDateFormat)
                                  : string.Empty),

                           new KeyValuePair<string, string>("AppointmentId.OriginalOccurrenceStartTime.TimeZoneId", TimeZoneInfoHelper.Local.Id)
                       };
        }
    }
}
