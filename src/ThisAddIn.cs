using System;
using System.Globalization;
using QuabeLio.Booking;
using QuabeLio.Run;
using QuabeLio.UI;

namespace QuabeLio
{
	/// <summary>
	/// The booking add-in as Outlook loads it: Outlook sets <see cref="Application"/>, then calls
	/// the startup handler, and the shutdown handler when it closes. Everything Outlook answers is
	/// read late-bound, by member name.
	/// </summary>
	public class ThisAddIn : IBookingOutlookAddIn
	{
		private const int FolderCalendar = 9;

		/// <summary>
		/// Outlook's Application object; OutlookContext reads it by this name.
		/// </summary>
		private object Application;

		private readonly IApplicationSettings _settings = new RegistryApplicationSettings();
		private OutlookUIFactory _uiFactory;
		private OutlookProfile _profile;

		private void ThisAddIn_Startup(object sender, EventArgs e)
		{
			AddInRunner.Run(new BookingAddInWrapper<ThisAddIn>(this));
		}

		private void ThisAddIn_Shutdown(object sender, EventArgs e)
		{
			AddInRunner.Stop();
		}

		private object Session
		{
			get { return Application.GetProperty<object>("Session"); }
		}

		/// <summary>
		/// The calendar folder of the current profile, whose items the add-in follows.
		/// </summary>
		public object Calendar
		{
			get { return Session.InvokeMethod("GetDefaultFolder", FolderCalendar); }
		}

		public object Inspectors
		{
			get { return Application.GetProperty<object>("Inspectors"); }
		}

		private OutlookProfile ReadProfile()
		{
			var user = Session.GetProperty<object>("CurrentUser");
			var addressEntry = user.GetProperty<object>("AddressEntry");
			var exchangeUser = addressEntry.InvokeMethod("GetExchangeUser");
			var distinguishedName = addressEntry.GetProperty<string>("Address");
			return new OutlookProfile(
				user.GetProperty<string>("Name"),
				distinguishedName,
				Utils.ConvertLegacyExchangeDistinguishedNameToEntryID(distinguishedName),
				exchangeUser.GetProperty<string>("PrimarySmtpAddress"),
				addressEntry.GetProperty<string>("Type") == OutlookConstants.EXCHANGE_ADDRESSENTRY_TYPE,
				ExchangeConnectionMode.IsNonCachedMode());
		}

		#region IBookingOutlookAddIn

		public bool ShouldBeActivated(IOutlookContext context)
		{
			return true;
		}

		/// <summary>
		/// The profile of an Outlook session does not change, so it is read from Outlook once.
		/// </summary>
		public OutlookProfile CurrentProfile
		{
			get { return _profile ?? (_profile = ReadProfile()); }
		}

		public OutlookUIFactory UIFactory
		{
			get { return _uiFactory ?? (_uiFactory = new CommandBarUIFactory(Application)); }
		}

		public CultureInfo CurrentCulture
		{
			get { return CultureInfo.CurrentUICulture; }
		}

		public Version OutlookProductVersion
		{
			get { return new Version(Application.GetProperty<string>("Version")); }
		}

		public ExchangeConnectionMode ExchangeConnectionMode
		{
			get { return (ExchangeConnectionMode)Session.GetProperty<int>("ExchangeConnectionMode"); }
		}

		/// <summary>
		/// Hands out the add-in's Outlook-facing services: the resource synchronizer and the
		/// participant resolver.
		/// </summary>
		public T Resolve<T>()
		{
			return typeof(T) == typeof(IParticipantResolver) ? (T)CreateParticipantResolver() : (T)(object)new ExchangeResourceSynchronizer();
		}

		public IParticipantResolver CreateParticipantResolver()
		{
			return new RecipientParticipantResolver();
		}

		public IApplicationSettings ApplicationSettingsProvider
		{
			get { return _settings; }
		}

		#endregion
	}
}
