/*
 * The phase in which a module exception occurred: loading, initializing or disposing.
 */
namespace QuabeLio.Run
{
    public enum ModuleExceptionKind
    {
        Loading,
        Intializing,
        Disposing
    }
}
