using QuabeLio.Modules;
using QuabeLio.Net;

namespace QuabeLio.Booking
{
	/// <summary>
	/// Base of the booking add-in's modules. The wrapper hands each one the shared connection to
	/// the booking server and the Tallerel menu before it is initialized.
	/// </summary>
	public abstract class TallerelAddInModule<T> : AddInModuleBase<T> where T : IOutlookAddIn
	{
		public ServiceConnectivity Connectivity { get; set; }

		public TallerelMenu Menu { get; set; }
	}
}
