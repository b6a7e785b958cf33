// A stand-in for the TinyIoC container (a third-party single-file library that no package
// registry here serves), written from the add-in's calls in src/DependencyResolver.cs
// and Tallerel.InversionOfControl.BaseTinyIoCDependencyResolver. It offers only what they call.
// Type registrations give a new instance per resolve unless AsSingleton() is called; factory
// registrations call the factory per resolve; instance registrations return the instance.
// A type that is not registered is still resolved when it is a concrete class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    /// <summary>
    /// Named constructor arguments handed to factory registrations (always empty here).
    /// </summary>
    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
    }

    /// <summary>
    /// An inversion-of-control container: registrations map a type to how its instances are
    /// made, and resolving builds classes through the public constructor with the most
    /// parameters the container can resolve.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        private static readonly TinyIoCContainer _current = new TinyIoCContainer();

        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        /// <summary>
        /// The container shared by the whole application.
        /// </summary>
        public static TinyIoCContainer Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Registers a class to be built by the container.
        /// </summary>
        public RegisterOptions Register<RegisterType>() where RegisterType : class
        {
            return Add(typeof(RegisterType), new Registration(typeof(RegisterType)));
        }

        /// <summary>
        /// Registers a class to be built by the container whenever its interface or base is resolved.
        /// </summary>
        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            return Add(typeof(RegisterType), new Registration(typeof(RegisterImplementation)));
        }

        /// <summary>
        /// Registers an existing instance.
        /// </summary>
        public RegisterOptions Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            return Add(typeof(RegisterType), new Registration(instance));
        }

        /// <summary>
        /// Registers a factory, called on each resolve.
        /// </summary>
        public RegisterOptions Register<RegisterType>(Func<TinyIoCContainer, NamedParameterOverloads, RegisterType> factory) where RegisterType : class
        {
            return Add(typeof(RegisterType), new Registration((container, overloads) => factory(container, overloads)));
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        /// <exception cref="InvalidOperationException">The type is neither registered nor buildable.</exception>
        public object Resolve(Type resolveType)
        {
            var registration = FindRegistration(resolveType);
            if (registration != null)
            {
                return registration.GetInstance(this);
            }
            if (!IsConstructible(resolveType))
            {
                throw new InvalidOperationException("Unable to resolve type: " + resolveType.FullName);
            }
            return Construct(resolveType);
        }

        private RegisterOptions Add(Type registerType, Registration registration)
        {
            lock (_registrations)
            {
                // A later registration of the same type replaces the earlier one.
                _registrations[registerType] = registration;
            }
            return new RegisterOptions(registration);
        }

        private Registration FindRegistration(Type type)
        {
            lock (_registrations)
            {
                Registration registration;
                return _registrations.TryGetValue(type, out registration) ? registration : null;
            }
        }

        private object Construct(Type type)
        {
            var constructor = FindConstructor(type, new HashSet<Type> { type });
            if (constructor == null)
            {
                throw new InvalidOperationException("Unable to resolve type: " + type.FullName + " has no public constructor whose parameters can all be resolved.");
            }

            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                throw new InvalidOperationException("Unable to resolve type: " + type.FullName, ex.InnerException);
            }
        }

        private ConstructorInfo FindConstructor(Type type, HashSet<Type> visiting)
        {
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, visiting)));
        }

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            if (FindRegistration(type) != null)
            {
                return true;
            }
            // A type already being looked at further up would need itself to be built.
            if (!IsConstructible(type) || !visiting.Add(type))
            {
                return false;
            }
            try
            {
                return FindConstructor(type, visiting) != null;
            }
            finally
            {
                visiting.Remove(type);
            }
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string);
        }

        /// <summary>
        /// Options of a registration, returned by the Register methods.
        /// </summary>
        public sealed class RegisterOptions
        {
            private readonly Registration _registration;

            internal RegisterOptions(Registration registration)
            {
                _registration = registration;
            }

            /// <summary>
            /// Makes the registration build one instance, on first resolve, and return it from then on.
            /// </summary>
            public RegisterOptions AsSingleton()
            {
                _registration.IsSingleton = true;
                return this;
            }
        }

        internal sealed class Registration
        {
            private readonly Type _implementationType;
            private readonly Func<TinyIoCContainer, NamedParameterOverloads, object> _factory;
            private object _instance;

            public Registration(Type implementationType)
            {
                _implementationType = implementationType;
            }

            public Registration(Func<TinyIoCContainer, NamedParameterOverloads, object> factory)
            {
                _factory = factory;
            }

            public Registration(object instance)
            {
                _instance = instance;
                IsSingleton = true;
            }

            public bool IsSingleton { get; set; }

            public object GetInstance(TinyIoCContainer container)
            {
                if (!IsSingleton)
                {
                    return Create(container);
                }
                lock (this)
                {
                    if (_instance == null)
                    {
                        _instance = Create(container);
                    }
                    return _instance;
                }
            }

            private object Create(TinyIoCContainer container)
            {
                return _factory != null
                    ? _factory(container, new NamedParameterOverloads())
                    : container.Construct(_implementationType);
            }
        }
    }
}
