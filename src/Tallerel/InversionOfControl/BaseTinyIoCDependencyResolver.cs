using System;
using TinyIoC;

namespace Tallerel.InversionOfControl
{
    /// <summary>
    /// A resolver over the shared <see cref="TinyIoCContainer.Current"/> container; a subclass
    /// registers the application's services into it.
    /// </summary>
    public abstract class BaseTinyIoCDependencyResolver : IDependencyResolver
    {
        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            return TinyIoCContainer.Current.Resolve(type);
        }
    }
}
