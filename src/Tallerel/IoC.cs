/*
 * Forwards every Resolve call to the resolver passed to Initialize; until Initialize is called
 * each Resolve throws InvalidOperationException, and a later Initialize replaces the resolver.
 */
using System;
using Tallerel.InversionOfControl;

namespace Tallerel
{
    /// <summary>
    /// Application-wide access to the dependency resolver set by Initialize.
    /// </summary>
    public static class IoC
    {
        private static volatile IDependencyResolver _resolver;

        public static void Initialize(IDependencyResolver resolver)
        {
            _resolver = resolver;
        }

        public static T Resolve<T>()
        {
            return Resolver.Resolve<T>();
        }

        public static object Resolve(Type type)
        {
            return Resolver.Resolve(type);
        }

        private static IDependencyResolver Resolver
        {
            get
            {
                // The field is read once into a local, so the null check and the returned value
                // refer to the same resolver.
                var resolver = _resolver;
                if (resolver == null)
                    throw new InvalidOperationException("IoC.Initialize has not been called.");
                return resolver;
            }
        }
    }
}
