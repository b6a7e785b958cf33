/*
 * Initialization failure severity: none, fatal or non-fatal.
 */
namespace QuabeLio.Modules
{
    public enum InitializationFailureStatus
    {
        None,
        Fatal,
        NonFatal
    }
}
