using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Tallerel.Localization
{
    /// <summary>
    /// Reads texts through the resource class a Localizable names: the class key is the class's
    /// assembly-qualified name, and the class's static ResourceManager property (public or not,
    /// as on generated designer classes) supplies the string for the culture.
    /// </summary>
    public class DefaultLocalizationResourceProvider : ILocalizationResourceProvider
    {
        private static readonly ConcurrentDictionary<string, ResourceManager> ResourceManagers =
            new ConcurrentDictionary<string, ResourceManager>();

        public string GetLocalizationResource(string classKey, string resourceKey, CultureInfo culture)
        {
            return ResourceManagers.GetOrAdd(classKey, FindResourceManager).GetString(resourceKey, culture);
        }

        private static ResourceManager FindResourceManager(string classKey)
        {
            // Assemblies already loaded are searched first, so a resource class in an add-in
            // loaded from a file is found too.
            var resourceClass = Type.GetType(classKey,
                name => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName) ?? Assembly.Load(name),
                null, true);
            var property = resourceClass.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (ResourceManager)property.GetValue(null, null);
        }
    }
}
