using System.Reflection;

namespace System
{
    /// <summary>
    /// Versions stamped on an assembly.
    /// </summary>
    public static class AssemblyExtensions
    {
        public static Version GetAssemblyVersion(this Assembly assembly)
        {
            return assembly.GetName().Version;
        }

        /// <summary>
        /// The informational (product) version when it is a version number, otherwise the assembly
        /// version.
        /// </summary>
        public static Version GetProductVersion(this Assembly assembly)
        {
            var attribute = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute));
            Version version;
            return attribute != null && Version.TryParse(attribute.InformationalVersion, out version)
                ? version
                : assembly.GetAssemblyVersion();
        }
    }
}
