using System;
using Tallerel;

namespace QuabeLio.Modules
{
	/// <summary>
	/// A module factory that resolves module instances from the application's <see cref="Tallerel.IoC"/> container.
	/// </summary>
	public class DefaultModuleFactory : IModuleFactory
	{
		/// <summary>
		/// Resolves the module via the <see cref="Tallerel.IoC"/> container.
		/// </summary>
		/// <exception cref="InvalidCastException">The resolved instance does not implement <see cref="IAddInModule"/></exception>
		public IAddInModule GetModuleInstance(Type moduleType)
		{
			// Each module type must be registered with, or resolvable by, the container; a failure
			// is reported by the caller as a Loading exception.
			return (IAddInModule)IoC.Resolve(moduleType);
		}
	}
}
