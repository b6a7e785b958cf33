using System.Globalization;

namespace Tallerel.Localization
{
    /// <summary>
    /// Looks up the text stored under a resource key of a resource class, in a culture.
    /// </summary>
    public interface ILocalizationResourceProvider
    {
        /// <summary>
        /// The text, or null when there is none.
        /// </summary>
        string GetLocalizationResource(string classKey, string resourceKey, CultureInfo culture);
    }
}
