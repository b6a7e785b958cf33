/*
 * Builds absolute service and web page addresses by joining fixed relative paths onto the
 * configured site URL. Each public URL property recomputes its value on every read, so a changed
 * site setting takes effect at once. The public path constants are also matched by the browser
 * scenarios against the pages the embedded browser reaches.
 */
using System;

namespace QuabeLio.Web
{
	/// <summary>
	/// This class contains all URLs as static properties.
	/// </summary>
	internal static class Urls
	{
		/// <summary>
		/// Paths carry no leading slash, so combining them with the base URI appends them below the
		/// base path instead of resolving them from the host root.
		/// </summary>
		private const string AUTHENTICATE_PATH = "Booking.NET/OutlookService.mvc/Authenticate";
		private const string GET_MEETING_ID_FROM_APPOINTMENT_ID_PATH = "Booking.NET/OutlookService.mvc/GetMeetingIdByAppointmentId";
		private const string GET_MEETING_INFO_FROM_APPOINTMENT_ID_PATH = "Booking.NET/OutlookService.mvc/GetMeetingInfoByAppointmentId";
		private const string GET_USER_ID_FROM_DISTINGUISHED_NAME_PATH = "Booking.NET/OutlookService.mvc/GetUserIdByDistinguishedName";
		private const string IS_SECRETARY_FOR_USER_WITH_DISTINGUISHED_NAME_PATH = "Booking.NET/OutlookService.mvc/IsSecretaryForUserWithDistinguishedName";
		private const string DELETE_MEETING_WITH_APPOINTMENT_ID_PATH = "Booking.NET/OutlookService.mvc/DeleteMeetingWithAppointmentId";
		private const string SYNCHRONIZE_PATH = "Booking.NET/OutlookService.mvc/Synchronize";
		private const string SYNCHRONIZE_WITH_CALENDAR_PATH = "Booking.NET/OutlookService.mvc/SynchronizeWithCalendar";
		private const string RESOURCE_LIST_PATH = "Booking.NET/OutlookService.mvc/GetResourceList";
		private const string CONNECT_PATH = "Booking.NET/OutlookService.mvc/Connect";
		private const string CHECK_FOR_NEW_VERSION_PATH = "Booking.NET/OutlookService.mvc/CheckForNewVersion";

		private const string FORMS_LOGIN_PATH = "Booking.NET/Outlook.mvc/FormsLogin";
		public const string LOGIN_WEB_PATH = "Booking.NET/Login.mvc";
		private const string USER_PROFILE_FRAME_PATH = "Booking.NET/UserProfile.mvc/ShowProfileFrame";

		public const string GENERIC_COMPLETION_PATH = "Booking.NET/Outlook.mvc/Close";
		private const string CREATE_USER_PATH = "Booking.NET/Outlook.mvc/NewAccount";
		private const string CREATE_WORKFLOW_PATH = "Booking.NET/Outlook.mvc/NewWorkflow";
		private const string RESUME_WORKFLOW_PATH = "Booking.NET/Outlook.mvc/ResumeWorkflow";

		public const string FINALIZED_PATH = "Booking.NET/Finalization.mvc/Finalized";
		private const string BOOKINGLINE_EDIT_PATH = "Booking.NET/BookingCartComponent.mvc/Edit";

		private const string CLOSE_ENTITY_PAGE_PATH = "Booking.NET/BookingLine.mvc/CloseEntityPage";
		private const string CLOSE_PAGE_PATH = "Booking.NET/BookingLine.mvc/ClosePage";
		public const string MEETING_LIST_PATH = "Booking.NET/Reservation.mvc/MeetingList";

		/// <summary>
		/// The value is read from the settings each time, and the read fails if
		/// ApplicationSettings.SettingsProvider has not been set.
		/// </summary>
		public static string BaseUrl
		{
			get { return ApplicationSettings.SiteUrl; }
		}

		public static string ConnectUrl
		{
			get { return GetUrl(CONNECT_PATH); }
		}
		
		public static string AuthenticateUrl
		{
			get { return GetUrl(AUTHENTICATE_PATH); }
		}
		
		public static string FormsLoginUrl
		{
			get { return GetUrl(FORMS_LOGIN_PATH); }
		}

		public static string CreateUserUrl
		{
			get { return GetUrl(CREATE_USER_PATH); }
		}

		public static string UserProfileFrameUrl
		{
			get { return GetUrl(USER_PROFILE_FRAME_PATH); }
		}

		public static string ResourceListUrl
		{
			get { return GetUrl(RESOURCE_LIST_PATH); }
		}

		public static string CreateWorkflowUrl
		{
			get { return GetUrl(CREATE_WORKFLOW_PATH); }
		}

		public static string BookingLineEditUrl
		{
			get { return GetUrl(BOOKINGLINE_EDIT_PATH); }
		}

		public static string ResumeWorkflowUrl
		{
			get { return GetUrl(RESUME_WORKFLOW_PATH); }
		}

		public static string GetMeetingIdFromAppointmentIdUrl
		{
			get { return GetUrl(GET_MEETING_ID_FROM_APPOINTMENT_ID_PATH); }
		}

		public static string GetMeetingInfoFromAppointmentIdUrl
		{
			get { return GetUrl(GET_MEETING_INFO_FROM_APPOINTMENT_ID_PATH); }
		}

		public static string GetUserIdByDistinguishedNameUrl
		{
			get { return GetUrl(GET_USER_ID_FROM_DISTINGUISHED_NAME_PATH); }
		}

		public static string IsSecretaryForUserWithDistinguishedNameUrl
		{
			get { return GetUrl(IS_SECRETARY_FOR_USER_WITH_DISTINGUISHED_NAME_PATH); }
		}

		public static string DeleteMeetingWithAppointmentIdUrl
		{
			get { return GetUrl(DELETE_MEETING_WITH_APPOINTMENT_ID_PATH); }
		}

		public static string SynchronizeUrl
		{
			get { return GetUrl(SYNCHRONIZE_PATH); }
		}

		public static string SynchronizeWithCalendarUrl
		{
			get { return GetUrl(SYNCHRONIZE_WITH_CALENDAR_PATH); }
		}

		public static string CheckForNewVersionUrl
		{
			get { return GetUrl(CHECK_FOR_NEW_VERSION_PATH); }
		}

		/// <summary>
		/// Checks the URL with a Contains extension against the two BookingLine close-page paths;
		/// EditBookingScenario uses this to detect that editing has finished.
		/// </summary>
		public static bool IsCloseUrl(Uri url)
		{
			return url.Contains(CLOSE_ENTITY_PAGE_PATH, CLOSE_PAGE_PATH);
		}

		/// <summary>
		/// A slash is appended when the base lacks one, because Uri combination drops the last
		/// segment of a base without a trailing slash: a base ending in app would otherwise lose
		/// app. Adding "" turns the combined Uri into its string form.
		/// </summary>
		private static string GetUrl(string relativeUri)
		{
			return new Uri(new Uri(BaseUrl + (BaseUrl.EndsWith("/") ? "": "/")), relativeUri) + "";
		}
	}
}
