using System;
using System.Diagnostics;
using System.Linq;
using Tallerel;
using Tallerel.Interchange;
using Tallerel.Threading;
using QuabeLio.Descriptors;
using QuabeLio.Localization;
using QuabeLio.Modules;
using QuabeLio.Net;
using QuabeLio.UI;
using QuabeLio.Web;

namespace QuabeLio.Booking
{
	/// <summary>
	/// Connects to the booking server in the background and keeps the Tallerel menu in step with
	/// the connection: connect, log in, create an account, settings, synchronize the calendar,
	/// open the booking site, about, and the server's important message. It is initialized last,
	/// so every module is ready when the token arrives and can be disabled by it.
	/// </summary>
	[InitializationOrder(InitializationOrderAttribute.LOW_PRIORITY)]
	public class ConnectionModule : TallerelAddInModule<ThisAddIn>
	{
		private readonly ITallerelHttpSession _session;

		public ConnectionModule(ITallerelHttpSession session)
		{
			_session = session;
		}

		public override InitializationResult Initialize()
		{
			Menu.ConnectItem.Click += (sender, e) => Connect();
			Menu.LoginMenuItem.Click += (sender, e) => Login();
			Menu.CreateAccountMenuItem.Click += (sender, e) => BrowserDialog.ShowDialog(BrowserScenarioFactory.CreateUserScenario(_session, Context.CurrentProfile.DisplayName, Context.CurrentProfile.UserEmailAddress));
			Menu.SettingsMenuItem.Click += (sender, e) => BrowserDialog.ShowDialog(BrowserScenarioFactory.SettingsBrowserScenario(_session));
			Menu.SynchronizeMenuItem.Click += (sender, e) => Synchronize();
			Menu.WebMenuItem.Click += (sender, e) => OpenBookingSite();
			Menu.AboutMenuItem.Click += (sender, e) => ShowAbout();
			Menu.ImportantMessageMenuItem.Click += (sender, e) => Notifier.Information(Connectivity.Token.Message);
			Connectivity.ConnectivityChanged += (sender, e) => UpdateMenu();

			Connect();
			return InitializationResult.OK;
		}

		private void Connect()
		{
			if (Connectivity.IsConnecting) return;

			ShowConnectItem(Buttons.ConnectingToTallerelBooking, false);
			SafeThreadPool.Execute(() =>
			{
				Connectivity.Connect();
				UpdateMenu();
			}, exception =>
			{
				Log.Error(UncategorizedLogEvents.Uncategorized_606, "Connecting to the booking server failed.", exception);
				UpdateMenu();
			});
		}

		/// <summary>
		/// Shows what the connection allows: nothing but Connect before a handshake, and once
		/// connected the items that fit the server's authentication mode, the login state and the
		/// server's settings; nothing but About when the server disables this module.
		/// </summary>
		private void UpdateMenu()
		{
			if (Connectivity.IsConnecting) return;

			var connected = Connectivity.IsConnected && Connectivity.Token != null;
			if (!connected)
			{
				ShowConnectItem(Buttons.ConnectToTallerelBooking, true);
			}
			Menu.ConnectItem.Visible = !connected;

			var token = Connectivity.Token;
			var shown = connected && !token.IsModuleDisabled(this);
			var active = shown && !token.GetAddInSuspension().IsSuspended;
			var loggedIn = active && Connectivity.IsAuthenticated;
			Menu.ImportantMessageMenuItem.Visible = shown && !string.IsNullOrEmpty(token.Message);
			Menu.LoginMenuItem.Visible = active && !loggedIn && token.AuthenticationMode != AuthenticationMode.Windows;
			Menu.CreateAccountMenuItem.Visible = active && !loggedIn;
			Menu.SettingsMenuItem.Visible = loggedIn;
			Menu.SynchronizeMenuItem.Visible = loggedIn;
			Menu.WebMenuItem.Visible = shown && Context.GetServerDefinedConfiguration().ShowOpenInWebMenuItem;
		}

		private void ShowConnectItem(Tallerel.Localization.Localizable caption, bool enabled)
		{
			Menu.ConnectItem.Caption = Localizer.Localize(caption);
			Menu.ConnectItem.Enabled = enabled;
			Menu.ConnectItem.Visible = true;
		}

		private void Login()
		{
			BrowserDialog.ShowLoginDialog(_session);
			Connectivity.Authenticate();
			UpdateMenu();
		}

		/// <summary>
		/// Sends every appointment of the owner's calendar to the server in one request.
		/// </summary>
		private void Synchronize()
		{
			var dialog = new ProcessingDialog(processing =>
			{
				processing.StatusMessage = Localizer.Localize(Messages.SyncStatusStart);
				var appointments = AddIn.Calendar.GetProperty<object>("Items");
				var descriptors = Enumerable.Range(1, appointments.GetProperty<int>("Count"))
					.Select(index =>
					{
						using (var appointment = new NativeAppointmentItem(appointments.InvokeMethod("Item", index), Context, false))
						{
							return appointment.ToFullDescriptor();
						}
					})
					.ToArray();
				_session.ClearLastResult();
				_session.Synchronize(new CalendarSyncRequest { OwnerDistinguisedName = Context.CurrentProfile.UserDistinguishedName, Appointments = descriptors });
				processing.StatusMessage = Localizer.Localize(Messages.SyncStatusEnd);
			});
			dialog.StatusMessage = Localizer.Localize(Messages.Synchronizing);
			dialog.ShowDialog(Context.OutlookWindow);

			var failed = _session.Result != null && _session.Result.HasError;
			Notifier.Information(Localizer.Localize(failed ? Messages.SynchronizationWarningMessage : Messages.SyncStatusEnd));
		}

		private void OpenBookingSite()
		{
			try
			{
				Process.Start(Urls.BaseUrl);
			}
			catch (Exception exception)
			{
				Log.Error(OutlookAddInLogEvents.OpeningBookingSiteFailed, "Opening the booking site in the default browser failed.", exception);
				Notifier.Error(Localizer.Localize(Messages.UnableToOpenDefaultBrowser));
			}
		}

		private void ShowAbout()
		{
			Notifier.Information(string.Format("{0}{1}{1}{2} {3}{1}{1}{4}{1}{5}",
				Localizer.Localize(Labels.AboutHeader),
				Environment.NewLine,
				Localizer.Localize(Labels.Version),
				Context.AddInInfo.ProductVersion,
				Localizer.Localize(Labels.HelpDeskText),
				Constants.SupportUrlString));
		}
	}
}
