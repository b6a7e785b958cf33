using System;
using Tallerel;
using Tallerel.Interchange;
using QuabeLio.Localization;
using QuabeLio.Modules;

namespace QuabeLio.Booking
{
	/// <summary>
	/// Checks the booking server for a newer add-in after the handshake: once per start when the
	/// server says so, otherwise each time the connection is made again, and reports the result.
	/// </summary>
	public class UpdateModule : TallerelAddInModule<ThisAddIn>
	{
		private readonly object _syncRoot = new object();
		private ServiceHandshakeToken _checkedToken;

		public override InitializationResult Initialize()
		{
			Connectivity.HandshakeTokenReceived += (sender, e) => CheckForUpdate();
			return InitializationResult.OK;
		}

		/// <summary>
		/// Every connection brings a new token; the token already checked needs no second check.
		/// </summary>
		private void CheckForUpdate()
		{
			var token = Connectivity.Token;
			lock (_syncRoot)
			{
				if (token == _checkedToken || token.IsModuleDisabled(this)) return;
				if (_checkedToken != null && Context.GetServerDefinedConfiguration().CheckOnlyForAddInUpdatesOnce) return;
				_checkedToken = token;
			}

			var updater = IoC.Resolve<AddInUpdater>();
			updater.UpdateResult += (sender, e) => Notifier.Information(Localizer.Localize(
				e.Status == AddInUpdateEventArgs.UpdateStatus.UpdateAvailable ? Messages.NewVersionAvailable : Messages.NoVersionAvailable));
			updater.DownloadUpdate();
		}
	}
}
