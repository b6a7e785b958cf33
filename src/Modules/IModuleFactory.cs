/*
 * Creates an add-in module instance for a given module type.
 */
using System;

namespace QuabeLio.Modules
{
    public interface IModuleFactory
    {
        IAddInModule GetModuleInstance(Type moduleType);
    }
}
