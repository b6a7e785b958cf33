/*
 * Disposable add-in module with a name, a main-thread initialization flag and an initialize step.
 */
using System;

namespace QuabeLio.Modules
{
    public interface IAddInModule : IDisposable
    {
        string Name { get; }
        bool IntializeOnMainThread { get; }
        InitializationResult Initialize();
    }
}
