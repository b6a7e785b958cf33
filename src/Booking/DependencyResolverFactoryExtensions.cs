/*
 * Wraps the add-in's dependency resolver so that any failure while resolving is passed to a
 * callback and then rethrown unchanged. The generic Resolve goes through the non-generic one, so
 * failures from both reach the callback.
 */
using System;
using Tallerel.InversionOfControl;

namespace QuabeLio.Booking
{
	public static class DependencyResolverFactoryExtensions
	{
		/// <summary>
		/// Builds the add-in's container. A failure while resolving is handed to
		/// <paramref name="onUnhandledException"/> before it is thrown on to the caller.
		/// </summary>
		public static IDependencyResolver CreateDependencyResolver<T>(this IOutlookContext<T> context, IOutlookAddIn addIn, Action<Exception> onUnhandledException) where T : IBookingOutlookAddIn
		{
			return new ReportingDependencyResolver(new DependencyResolver<T>(context), onUnhandledException);
		}

		private class ReportingDependencyResolver : IDependencyResolver
		{
			private readonly IDependencyResolver _resolver;
			private readonly Action<Exception> _onUnhandledException;

			public ReportingDependencyResolver(IDependencyResolver resolver, Action<Exception> onUnhandledException)
			{
				_resolver = resolver;
				_onUnhandledException = onUnhandledException;
			}

			public TService Resolve<TService>()
			{
				return (TService)Resolve(typeof(TService));
			}

			public object Resolve(Type type)
			{
				try
				{
					return _resolver.Resolve(type);
				}
				catch (Exception exception)
				{
					_onUnhandledException(exception);
					// A bare throw keeps the original stack trace, so the caller sees the same
					// exception that the callback was given.
					throw;
				}
			}
		}
	}
}
