/*
 * Shared constants for the booking add-in: fixed strings, an HTTP retry limit and window
 * geometries for the browser dialogs.
 */
using QuabeLio.Web;

namespace QuabeLio
{
	/// <summary>
	/// Summary description for Constants.
	/// </summary>
	public static partial class Constants
	{
		public const string LoggedInString = "LoggedIn";
		public const string LoggedOutString = "LoggedOut";
		public const string TalleRelString = "Tallerel";
		public const string SupportUrlString = "support@helpdesk.example";
		/// <summary>
		/// "s" is the .NET sortable date-time pattern, ISO 8601 style without a time zone.
		/// </summary>
		public const string XmlSerializebleDateFormat = "s";

		public const int MaxNumberOfHttpRequestRetries = 4;

		/// <summary>
		/// These option objects are single shared instances whose properties are settable, so
		/// changing one changes it for every scenario that uses it.
		/// </summary>
		public static readonly BrowserWindowOptions EditBookingWindow = new BrowserWindowOptions { Width = 1000, Height = 600, Top = 200, Left = 100 };
		public static readonly BrowserWindowOptions SettingsWindow = new BrowserWindowOptions { Width = 1066, Height = 710, Top = 0, Left = 0 };
		public static readonly BrowserWindowOptions LoginWindow = new BrowserWindowOptions { Width = 550, Height = 550, Top = 0, Left = 0 };
		public static readonly BrowserWindowOptions NewUserWindow = new BrowserWindowOptions { Width = 600, Height = 700, Top = 0, Left = 0 };
		public static readonly BrowserWindowOptions LogoutWindow = new BrowserWindowOptions { Width = 300, Height = 300, Top = 0, Left = 0 };
	}
}
