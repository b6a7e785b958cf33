/*
 * Hosts the booking add-in in the generic add-in wrapper. The constructor's Bootstrap installs the
 * settings provider and the dependency resolver before anything else resolves services. Initialize
 * builds the connectivity object and the shared menu, then rejects Outlook 2003 below the SP2
 * build (unless that check is off) and a missing or non-HTTP(S) server URL, and sets the web
 * viewer's user-agent tokens. PrepareModuleForInitialization hands the connectivity and menu to
 * booking modules, and the other overrides log before deferring to the base class.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Tallerel;
using Tallerel.Threading;
using QuabeLio.Descriptors;
using QuabeLio.Modules;
using QuabeLio.Net;
using QuabeLio.Run;
using QuabeLio.Runtime;
using QuabeLio.Services;
using QuabeLio.UI;

namespace QuabeLio.Booking
{
	public class BookingAddInWrapper<T> : AddInWrapper<T>, ICredentialsStore where T : IBookingOutlookAddIn
	{
		private TallerelMenu _tallerelMenu;

		/// <summary>
		/// Created at the start of Initialize, before any check, so it exists even when
		/// initialization then fails.
		/// </summary>
		public ServiceConnectivity Connectivity { get; private set; }

		public BookingAddInWrapper( IBookingOutlookAddIn addIn )
			: this( addIn, true )
		{
		}

		public BookingAddInWrapper( IBookingOutlookAddIn addIn, bool trapUnhandledExceptions )
			: base( addIn, trapUnhandledExceptions )
		{
			// Runs after the base constructor, since it reads AddIn and Context, and before
			// Initialize resolves the HTTP session from the container.
			Bootstrap();
		}

		#region Overrides of AddInWrapper

		protected override AddInInitializationResult Initialize()
		{
			var stopwatch = Stopwatch.StartNew();

			// The wrapper passes itself as the credentials store, so credentials are read from and
			// written to application settings.
			Connectivity = new ServiceConnectivity(this, Tallerel.IoC.Resolve<ITallerelHttpSession>(), Context);
			_tallerelMenu = new TallerelMenu(Context);

			var outlookVersion = Context.AddInInfo.OutlookVersion;
			// Compares the build against the SP2 build defined below; any other Office version
			// skips this check.
			if ( outlookVersion.OfficeVersion == OfficeVersion.Office2003 && ShouldOutlook2003SP2CheckBePerformed() && outlookVersion.UpgradeVersion < Outlook2003SP2) {
				return InitializationFailureResult( Messages.RequiresMinimum2003SP2 );
			}
			// Emptiness is checked before format so each case gets its own message.
			if (!IsServerUrlSpecified()) {
				return InitializationFailureResult( Messages.ServerUrlNotSpecified );
			}
			if (!IsServerUrlFormatValid()) {
				return InitializationFailureResult( Messages.ServerUrlFormatInvalid );
			}
			
			WebViewer.SetCustomUserAgentTokens(Context.AddInInfo.ToCustomUserAgentTokens());

			stopwatch.Stop();
			Log.Info( OutlookServiceLogEvents.AddInInitialize, "Core initialization", new {
					millisecondsElapsed = stopwatch.ElapsedMilliseconds
				} );

			return AddInInitializationResult.OK();
		}

		private bool ShouldOutlook2003SP2CheckBePerformed() {
			// Defaults to true, so the check runs unless the setting turns it off.
			var performSP2Check = Tallerel.Configuration.AppConfiguration.GetSetting("PerformSP2Check", true);
            if (!performSP2Check) {
                Log.Info(UncategorizedLogEvents.Uncategorized_282, "Outlook 2003 SP2 check has been disabled in app.config");
            }
            return performSP2Check;
		}

		protected override void OnInitialized()
		{
			// Environment details are logged on a pool thread; a failure there is logged and does
			// not affect initialization.
			SafeThreadPool.Execute( () => {

				Log.Info( UncategorizedLogEvents.Uncategorized_283, "Initialization succeeded.");
				Log.Info( UncategorizedLogEvents.Uncategorized_284, "Add-in environment info:" + Environment.NewLine + Context.GetEnvironmentDebugInfo().Indent(4));

			}, exception => Log.Error( UncategorizedLogEvents.Uncategorized_589, "An error occurred while logging information about the environment", exception));

            base.OnInitialized();
		}

		protected override void ShutDown()
		{
			Log.Info(UncategorizedLogEvents.Uncategorized_286, Context.AddInInfo.AssemblyName + " was shut down because Outlook was closed.");
		}

		protected override void OnIntializationFailed(AddInInitializationResult initializationResult)
		{
			Log.Error(UncategorizedLogEvents.Uncategorized_590, "Initialization failed. Message shown to user: " + initializationResult.Message + ". Current Outlook culture: " + Context?.CurrentCulture + ". HTTP User-Agent: " + Context.AddInInfo.UserAgent);

            Notifier.Information(initializationResult.Message);

		    base.OnIntializationFailed(initializationResult);
		}

		protected override void OnUnhandledExceptionOccurred(UnhandledExceptionEventArgs e)
		{
		    var outerException = e.ExceptionObject as Exception;

            Log.Error( UnhandledLogEvents.BookingAddinUnhandledExceptions, "Unhandled exception in Booking AddIn.",
                new { e.IsTerminating, ExceptionMessage = outerException?.Message, ExceptionType = outerException?.GetType().ToString() },
                outerException );

            base.OnUnhandledExceptionOccurred(e);
		}

		protected override void OnModuleExceptionOccurred(ModuleExceptionEventArgs e)
		{
			Log.Error(UncategorizedLogEvents.Uncategorized_592, string.Format("Error {0} module '{1}': {2}", e.Kind, e.ModuleType.FullName, e.Exception.ToAggregatedErrorMessage()));

			base.OnModuleExceptionOccurred(e);
		}

		protected override void OnModuleInitializationFailed(ModuleInitializationFailureEventsArgs e)
		{
			var description = string.Format("Initalization of module '{0}' failed: {1}({2})", e.Module.GetType().Name, e.Description, e.FailureStatus);
			// Only Fatal and NonFatal failures are logged. Other failure statuses go
			// straight to the base handler.
			if (e.FailureStatus == InitializationFailureStatus.Fatal)
			{
				Log.Error(UncategorizedLogEvents.Uncategorized_593, description);
			}
			else if (e.FailureStatus == InitializationFailureStatus.NonFatal)
			{
				Log.Info(UncategorizedLogEvents.Uncategorized_287, description);
			}

			base.OnModuleInitializationFailed(e);
		}

		protected override void PrepareModuleForInitialization(Modules.IAddInModule module)
		{
			// Modules of any other type are left unchanged.
			var tallerelModule = module as TallerelAddInModule<T>;
			if (tallerelModule != null)
			{
				tallerelModule.Connectivity = Connectivity;
				tallerelModule.Menu = _tallerelMenu;
			}
		}

		#endregion

		void ICredentialsStore.SetCredential( NetworkCredential credential )
		{
			ApplicationSettings.ServerUserName = credential.UserName;
			ApplicationSettings.ServerPassword = credential.Password;
			ApplicationSettings.ServerDomain = credential.Domain;
		}

		NetworkCredential ICredentialsStore.GetCredential()
		{
			return new NetworkCredential(ApplicationSettings.ServerUserName, ApplicationSettings.ServerPassword, ApplicationSettings.ServerDomain);
		}

		private void Bootstrap()
		{
			ApplicationSettings.SettingsProvider = ((IBookingOutlookAddIn)AddIn).ApplicationSettingsProvider;
			// Exceptions from the resolver are reported through the unhandled-exception path as
			// non-terminating.
			Tallerel.IoC.Initialize(Context.CreateDependencyResolver(AddIn, exception => OnUnhandledExceptionOccurred(new UnhandledExceptionEventArgs(exception, false))));
		}

		private bool IsServerUrlSpecified()
		{
			var value = ApplicationSettings.SiteUrl ?? "";
			// A null, empty or whitespace-only URL counts as not specified.
			return !string.IsNullOrEmpty(value.Trim());
		}

		private static readonly Version Outlook2003SP2 = new Version("11.0.7969.0");

		private bool IsServerUrlFormatValid()
		{
			Uri uri;
			return Uri.TryCreate(ApplicationSettings.SiteUrl, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https");
		}

		private AddInInitializationResult InitializationFailureResult(Tallerel.Localization.Localizable message)
		{
			return InitializationFailureResult(Localization.Localizer.Localize(message));
		}

		/// <summary>
		/// The localized "unable to start" text, a space, then the specific message.
		/// </summary>
		private AddInInitializationResult InitializationFailureResult(string message)
		{
			var prefix = Localization.Localizer.Localize( Messages.UnableToStart );
			return AddInInitializationResult.Failure(prefix + " " + message);
		}
	}

}
