/*
 * Defines the concrete embedded-browser scenarios for the add-in and a factory that creates them.
 * Each scenario supplies its window options and the page requests to open through
 * GetBrowserInteractions. Most also supply a completion test that first defers to the base check
 * and then looks at the current URL. Some hook interaction completion or final completion as well.
 * Code outside the assembly can obtain them only through the public BrowserScenarioFactory, as the
 * concrete classes are internal.
 */
using System;
using System.Collections.Generic;
using Tallerel;
using QuabeLio.Descriptors;
using QuabeLio.Net;

namespace QuabeLio.Web
{
	/// <summary>
	/// Opens the new-account page with the display name and email posted, then fills the page's
	/// form fields itself once the page has loaded.
	/// </summary>
	internal class CreateUserBrowserScenario : BrowserScenario
	{
		private readonly ITallerelHttpSession session;
		private readonly string displayName;
		private readonly string email;
		public CreateUserBrowserScenario(ITallerelHttpSession session, string displayName, string email)
		{
			this.session = session;
			this.displayName = displayName;
			this.email = email;
		}

		public override BrowserWindowOptions PreferredWindowOptions
		{
			get
			{
				return Constants.NewUserWindow;
			}
		}

		protected override void OnInteractionCompleted(BrowserInteraction interaction)
		{
			PersonName personName;
			// If the display name parses into a person name, the first name, last name and
			// initials are written into the form; otherwise those fields keep what the page
			// served, and only the email is set.
			if (PersonName.TryParse(displayName, out personName))
			{
				Browser.CurrentDocument.GetElementById("AppUser.firstname").SetAttribute("value", personName.FirstName);
				Browser.CurrentDocument.GetElementById("AppUser.lastname").SetAttribute("value", personName.LastName);
				Browser.CurrentDocument.GetElementById("AppUser.initial").SetAttribute("value", personName.InitialsString);
			}
			Browser.CurrentDocument.GetElementById("AppUser.email").SetAttribute("value", email);
			base.OnInteractionCompleted(interaction);
		}

		public override bool Resizable
		{
			get
			{
				return false;
			}
		}

		protected override BrowserInteraction[] GetBrowserInteractions()
		{
			return new[]
			{
				CreateBrowserInteraction(Urls.CreateUserUrl, session.CreateUserPostData(displayName, email))
			};
		}

		protected override bool IsScenarioCompleted(ScenarioContext context)
		{
			// The base check must pass first; the flow then counts as done once the browser
			// reaches the login page or the meeting list.
			if (!base.IsScenarioCompleted(context)) {
				return false;
			}

			return context.CurrentUrl.Contains(Urls.LOGIN_WEB_PATH, Urls.MEETING_LIST_PATH);
		}
	}

	/// <summary>
	/// Posts the appointment, the owner id, and the optional room and location selections to the
	/// new-workflow page.
	/// </summary>
	internal class CreateWorkflowBrowserScenario : WorkflowBrowserScenario
	{
		private readonly AppointmentDescriptor descriptor;
		private readonly int ownerId;

		public CreateWorkflowBrowserScenario(ITallerelHttpSession session, AppointmentDescriptor descriptor, int ownerId)
			: base(session)
		{
			this.descriptor = descriptor;
			this.ownerId = ownerId;
		}

		public override BrowserWindowOptions PreferredWindowOptions
		{
			get { return BrowserWindowOptions.Workflow; }
		}

		public string BookRooms { get; set; }
		public string LocationId { get; set; }
		public string TimeZoneId { get; set; }

		/// <summary>
		/// BookRooms and LocationId are read when the interactions are built, so they must be set
		/// before that; the factory sets them in its object initializer.
		/// </summary>
		protected override BrowserInteraction[] GetBrowserInteractions()
		{
			return new List<BrowserInteraction>
			{
				CreateBrowserInteraction(Urls.CreateWorkflowUrl, session.CreateWorkflowPostData(descriptor, ownerId, BookRooms, LocationId))
			}.ToArray();
		}
	}

	internal class EditBookingScenario : BrowserScenario
	{
		private readonly Uri uri;

		/// <summary>
		/// Opens the given booking URI as a plain request with no posted data and finishes when a
		/// close page is reached.
		/// </summary>
		public EditBookingScenario(Uri uri)
		{
			this.uri = uri;
		}

		public override BrowserWindowOptions PreferredWindowOptions
		{
			get
			{
				return Constants.EditBookingWindow;
			}
		}

		protected override BrowserInteraction[] GetBrowserInteractions()
		{
			return new[]
			{
				CreateBrowserInteraction(uri.ToString())
			};
		}

		protected override bool IsScenarioCompleted(ScenarioContext context)
		{
			if (!base.IsScenarioCompleted(context)) {
				return false;
			}

			return Urls.IsCloseUrl(context.CurrentUrl);
		}
	}

	internal class FormsLoginScenario : BrowserScenario
	{
		private readonly ITallerelHttpSession session;

		public FormsLoginScenario(ITallerelHttpSession session)
		{
			this.session = session;
		}

		public override BrowserWindowOptions PreferredWindowOptions
		{
			get
			{
				return Constants.LoginWindow;
			}
		}

		protected override BrowserInteraction[] GetBrowserInteractions()
		{
			// The login page is told whose account this is through a distinguishedName query
			// value, taken from the current Outlook profile and path-encoded.
			return new[]
			{
				CreateBrowserInteraction(Urls.FormsLoginUrl + "?distinguishedName=" + Tallerel.Utils.UrlEncoder.PathEncode(OutlookContext.Current.CurrentProfile.UserDistinguishedName))
			};
		}

		public override bool Resizable
		{
			get
			{
				return false;
			}
		}

		protected override BrowserScenario.CompletionStatus OnScenarioCompleted()
		{
			string password;
			// The password typed into the form is stored under the session's distinguished name,
			// or as empty text if the field could not be read, and InteractionRequired is then
			// returned to the caller.
			Browser.TryGetFormValue("Password", out password);
			ApplicationSettings.SetPasswordForDistinguishedName(session.DistinguishedName, password ?? "");
			return CompletionStatus.InteractionRequired;
		}

		protected override bool IsScenarioCompleted(ScenarioContext context)
		{
			if (!base.IsScenarioCompleted(context)) {
				return false;
			}

			return context.CurrentUrl.Contains(Urls.GENERIC_COMPLETION_PATH);
		}
	}

	internal class ResumeWorkflowScenario : WorkflowBrowserScenario
	{
		private readonly AppointmentDescriptor descriptor;

		public ResumeWorkflowScenario(ITallerelHttpSession session, AppointmentDescriptor descriptor)
			: base(session)
		{
			this.descriptor = descriptor;
		}

		public override BrowserWindowOptions PreferredWindowOptions
		{
			get { return BrowserWindowOptions.Workflow; }
		}

		protected override BrowserInteraction[] GetBrowserInteractions()
		{
			return new[]
			{
				CreateBrowserInteraction(Urls.ResumeWorkflowUrl, session.CreateResumeWorkflowPostData(descriptor))
			};
		}
	}

	internal class SettingsBrowserScenario : BrowserScenario
	{
		private readonly ITallerelHttpSession _session;

		public SettingsBrowserScenario(ITallerelHttpSession session)
		{
			_session = session;
		}

		/// <summary>
		/// Hands the session's cookies to the browser, so the profile page request carries the
		/// cookies of the add-in's HTTP session.
		/// </summary>
		protected override System.Net.CookieCollection GetInitialCookies()
		{
			return _session.Cookies;
		}

		public override BrowserWindowOptions PreferredWindowOptions
		{
			get { return Constants.SettingsWindow; }
		}

		protected override BrowserInteraction[] GetBrowserInteractions()
		{
			return new[]
			{
				CreateBrowserInteraction(Urls.UserProfileFrameUrl)
			};
		}

		public override bool Resizable
		{
			get
			{
				return false;
			}
		}

		protected override bool IsScenarioCompleted(ScenarioContext context)
		{
			if (!base.IsScenarioCompleted(context)) {
				return false;
			}

			return context.CurrentUrl.Contains(Urls.GENERIC_COMPLETION_PATH);
		}
	}

	public static class BrowserScenarioFactory
	{
		public static BrowserScenario CreateWorkflowScenario(ITallerelHttpSession session, AppointmentDescriptor descriptor, int ownerId)
		{
			return new CreateWorkflowBrowserScenario(session, descriptor, ownerId);
		}

		/// <summary>
		/// This overload also fills BookRooms and LocationId; the other overload leaves them null.
		/// </summary>
		public static BrowserScenario CreateWorkflowScenario(ITallerelHttpSession session, AppointmentDescriptor descriptor, int ownerId, string bookRooms, string location)
		{
			return new CreateWorkflowBrowserScenario(session, descriptor, ownerId)
			{
				BookRooms = bookRooms,
				LocationId = location
			};
		}

		public static BrowserScenario ResumeWorkflowScenario(ITallerelHttpSession session, AppointmentDescriptor descriptor)
		{
			return new ResumeWorkflowScenario(session, descriptor);
		}

		public static BrowserScenario CreateUserScenario(ITallerelHttpSession session, string displayName, string email)
		{
			return new CreateUserBrowserScenario(session, displayName, email);
		}

		public static BrowserScenario FormsLoginScenario(ITallerelHttpSession session)
		{
			return new FormsLoginScenario(session);
		}

		public static BrowserScenario EditBookingScenario(Uri uri)
		{
			return new EditBookingScenario(uri);
		}

		public static BrowserScenario SettingsBrowserScenario(ITallerelHttpSession session)
		{
			return new SettingsBrowserScenario(session);
		}
	}
}
