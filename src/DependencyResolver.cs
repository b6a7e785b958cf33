/*
 * Registers the add-in's services in the current TinyIoC container when constructed: some as fixed
 * instances, some as singletons and some as factory lambdas that run at resolve time.
 */
using Tallerel;
using Tallerel.InversionOfControl;
using QuabeLio.Booking;
using QuabeLio.Net;
using QuabeLio.Security;
using QuabeLio.Services;
using TinyIoC;

namespace QuabeLio
{
	/// <summary>
	/// Sets up the IoC container for the add-in.
	/// </summary>
	public class DependencyResolver<T> : BaseTinyIoCDependencyResolver where T : IBookingOutlookAddIn
	{
		public DependencyResolver(IOutlookContext<T> context)
		{
			var container = TinyIoCContainer.Current;

			container.Register<IOutlookContext>(context);

			container.Register<AppointmentDescriptorCache>().AsSingleton();
			container.Register<IApplicationService, ApplicationService>().AsSingleton();
			container.Register<ISynchronizationService>((cContainer, overloads) => Tallerel.IoC.Resolve<IApplicationService>());
			container.Register<IApplicationSettings>(context.AddIn.ApplicationSettingsProvider);
			// The lambda runs only when AddInUpdater is resolved, so it can use the HTTP session
			// even though that is registered on the next line.
			container.Register<AddInUpdater>((cContainer, overloads) => new AddInUpdater(Tallerel.IoC.Resolve<ITallerelHttpSession>().GetCheckForUpdatesUrl(), context.AddInInfo, Tallerel.IoC.Resolve<ITallerelHttpSession>().ServerCredential));
			// The session is built immediately, not lazily, and requests IApplicationSettings
			// through Resolve, which is why the settings registration comes before it.
			container.Register<ITallerelHttpSession>(new TallerelHttpSession(new QuabeLioCredentials(context.CurrentProfile.UserDistinguishedName, Resolve<IApplicationSettings>()), context.AddInInfo.UserAgent));

			container.Register<IExchangeResourceSynchronizer>((cContainer, overloads) => context.Resolve<IExchangeResourceSynchronizer>());
		}
	}
}
