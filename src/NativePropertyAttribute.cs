/*
 * Marks a property; the attribute carries no data and may appear only once per property.
 */
namespace QuabeLio
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    internal class NativePropertyAttribute : System.Attribute
    {
    }
}
