using QuabeLio.Modules;
using QuabeLio.Net;

namespace QuabeLio.Booking
{
	/// <summary>
	/// Base of the booking add-in's modules. The wrapper hands each one the shared connection to
	/// the booking server and the Tallerel menu before it is initialized. A module that the
	/// server's handshake token names in DisabledModules is disposed when the token arrives, and
	/// stays so until the add-in starts again.
	/// </summary>
	public abstract class TallerelAddInModule<T> : AddInModuleBase<T> where T : IOutlookAddIn
	{
		private ServiceConnectivity _connectivity;
		private bool _disabled;

		public ServiceConnectivity Connectivity
		{
			get { return _connectivity; }
			set
			{
				_connectivity = value;
				_connectivity.HandshakeTokenReceived += (sender, e) =>
				{
					if (_disabled || !_connectivity.Token.IsModuleDisabled(this)) return;
					_disabled = true;
					Dispose();
				};
			}
		}

		public TallerelMenu Menu { get; set; }
	}
}
