using System;

namespace Tallerel.InversionOfControl
{
    /// <summary>
    /// Gives out the application's services by type.
    /// </summary>
    public interface IDependencyResolver
    {
        T Resolve<T>();

        object Resolve(Type type);
    }
}
